/*
 * Shows a two-mode radial menu over the battlefield, either move options for a clicked tile or
 * fire options against a clicked enemy, and turns button presses into stance, move, turn or attack
 * commands for the unit whose turn it is. A ShowMenu overload picks the mode, anchors the matching
 * widget group and fills the buttonCosts and accuracies tables that the hover handlers read to
 * show AP cost, hit chance and cover text. FixedUpdate eases progress from 0 to 1 to slide the
 * buttons out, and every handler ignores input until progress reaches 1. HideMenu resets state,
 * unfreezes the cursor and restores the other panels.
 */
using System;
using System.Collections.Generic;
using Evtelio.JAF.Items;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using static EvteLio.Tx.TXC;
using GarroTix.NetworkedCombatSystem.Model.Phases;
using UnityEngine;
using Button = EvteLio.JAF.UI.Button;

namespace EvteLio.JAF.UI
{
    public class RadialMenu : MonoBehaviour
    {
        /// <summary>
        /// Event parameter strings carried by the buttons; handlers compare e.parameter against
        /// them and they double as keys in buttonCosts and accuracies.
        /// </summary>
        public static readonly string AutoFire = "autofire";
        public static readonly string BurstFire = "burstfire";
        public static readonly string SingleFire = "singlefire";

        public static readonly string NormalFire = "normal";
        public static readonly string FocusedFire = "focused";
        public static readonly string SuperFire = "super";

        public static readonly string Walk = "walk";
        public static readonly string Advance = "advance";
        public static readonly string Crawl = "crawl";

        public static readonly string LookButton = "look";
        public static readonly string ShotTile = "shotTile";

        /// <summary>
        /// Widget group shown in ShotMenu state, anchored to the target unit's view.
        /// </summary>
        [SerializeField] private UIWidget OnEnemy;
        [SerializeField] private Button autoFire;
        [SerializeField] private Button burstFire;
        [SerializeField] private Button singleFire;
        [SerializeField] private Button shootNormal;
        [SerializeField] private Button shootFocused;
        [SerializeField] private Button shootSuper;
        [SerializeField] private Button selectedWeapon;
        [SerializeField] private UILabel shootInfoLabel;
        [SerializeField] private UISprite shootInfoSprite;
        [SerializeField] private UILabel shootApLabel;
        [SerializeField] private UISprite shootApSprite;
        [SerializeField] private UILabel hitChanceLabel;
        [SerializeField] private UISprite hitChanceSprite;

        /// <summary>
        /// Widget group shown in MoveMenu state, anchored to guiNode at the clicked tile.
        /// </summary>
        [SerializeField] private UIWidget OnTile;
        [SerializeField] private Button walk;
        [SerializeField] private Button advance;
        [SerializeField] private Button crawl;
        [SerializeField] private Button look;
        [SerializeField] private Button shootTile;
        [SerializeField] private UILabel moveApLabel;
        [SerializeField] private UISprite moveApSprite;
        [SerializeField] private UILabel tileInfoLabel;
        [SerializeField] private UISprite tileInfoSprite;

        [SerializeField] private UILabel aimTarget;

        /// <summary>
        /// None while hidden; FixedUpdate keeps progress at 0 in that state, and SetAPLabel and
        /// SetInfoLabel use it to pick which label group to write.
        /// </summary>
        private MenuState state;

        private JAFTileModel tile;
        /// <summary>
        /// Fraction per second of the remaining distance to 1 that progress covers in FixedUpdate.
        /// </summary>
        private float animationSpeed = 7f;
        /// <summary>
        /// AP cost per button parameter, rebuilt on every opening; -1 marks a mode the weapon
        /// cannot use or a move that cannot be made.
        /// </summary>
        private Dictionary<string, int> buttonCosts;
        /// <summary>
        /// Hit chance in percent, filled only for the normal, focused and super keys.
        /// </summary>
        private Dictionary<string, int> accuracies;
        private Transform frozenTarget;
        /// <summary>
        /// Cover penalty in percent between the current unit and the target, shown by
        /// UpdateShotInfo.
        /// </summary>
        private int cover;

        /// <summary>
        /// The targeted enemy in ShotMenu state, not the unit whose turn it is.
        /// </summary>
        private JAFUnit unit;
        /// <summary>
        /// Empty object created at the tile position so OnTile has a Transform to anchor to.
        /// </summary>
        private GameObject guiNode;
        /// <summary>
        /// Set once the opening animation finishes and the button already under the cursor has been
        /// given a hover.
        /// </summary>
        private bool initialHover;
        /// <summary>
        /// Opening animation progress from 0 to 1; handlers treat anything below 1 as not yet open.
        /// </summary>
        private float progress;
        private static GUIManager GUIManager { get { return EvteLio.Tx.TXC.GUIManager; } }

        private void Awake()
        {
            progress = 0f;
        }

        /// <summary>
        /// Shows the AP cost of the hovered button and previews the AP left on the current unit's
        /// portrait; in ShotMenu it also shows the hit chance and cover text. A cost of zero or
        /// below (the -1 used for unusable modes) returns before the hit chance step, so unusable
        /// buttons show nothing. Crawl has no cost entry, so hovering it only clears the AP labels.
        /// </summary>
        private void Hover(ForwardEvent e)
        {
            if (progress < 1)
                return;

            shootApLabel.text = string.Empty;
            moveApLabel.text = string.Empty;

            if (buttonCosts == null)
                return;

            int apCost;
            if (buttonCosts.TryGetValue(e.parameter, out apCost))
            {
                if (apCost <= 0)
                    return;

                SetAPLabel(apCost);
                GUIManager.UnitsPanel.GetCurrentPortrait().ShowRemainingAp(apCost);
            }

            if (state == MenuState.ShotMenu)
            {
                int hitChance;
                if (accuracies.TryGetValue(e.parameter, out hitChance))
                {
                    SetHitChanceLabel(hitChance);
                    UpdateShotInfo(); 
                }
                else
                {
                    SetInfoLabel(string.Empty);
                    hitChanceLabel.text = string.Empty;
                }
            }

        }

        /// <summary>
        /// Writes "&lt;cost&gt; AP" to the label of the current mode, turning both AP labels red
        /// when the cost exceeds the current unit's AP, for example a cost of 6 with 4 AP left
        /// shows "6 AP" in red.
        /// </summary>
        private void SetAPLabel(int cost)
        {
            string apLabelText = string.Empty;

            apLabelText = apLabelText + cost + " AP";

            if (cost > TurnController.GetCurrentUnit().AP)
            {
                moveApLabel.color = Color.red;
                shootApLabel.color = Color.red;
            }
            else
            {
                moveApLabel.color = Color.white;
                shootApLabel.color = Color.white;
            }

            if (state == MenuState.MoveMenu)
                moveApLabel.text = apLabelText;
            else
                shootApLabel.text = apLabelText;
        }

        private void SetHitChanceLabel(int hitChance)
        {
            string hitChanceText = string.Empty;
            hitChanceText = hitChanceText + hitChance + "%";

            hitChanceLabel.text = hitChanceText;
        }

        /// <summary>
        /// Writes to the tile info label in MoveMenu and to the shot info label otherwise.
        /// </summary>
        private void SetInfoLabel(string text)
        {
            if (state == MenuState.MoveMenu)
                tileInfoLabel.text = text;
            else
                shootInfoLabel.text = text;
        }

        /// <summary>
        /// Clears the hover labels and, in MoveMenu during combat with a tile other than the unit's
        /// own, puts back the default move cost for the unit's stance: walk if standing, advance
        /// otherwise. Both early returns also skip the portrait AP refresh at the end.
        /// </summary>
        private void UnHover()
        {
            if (progress < 1)
                return;

            moveApLabel.text = string.Empty;
            shootApLabel.text = string.Empty;
            hitChanceLabel.text = string.Empty;
            if (state == MenuState.MoveMenu)
            {
                if (!MissionModel.Instance.IsPhase<CombatPhase>())
                    return;

                JAFUnit unit = TurnController.GetCurrentUnit();
                if (unit.SafeTile == tile)
                    return;

                if (unit.Stance == UnitStance.Standing)
                    SetAPLabel(buttonCosts[Walk]);
                else
                    SetAPLabel(buttonCosts[Advance]);
            }

            GUIManager.UnitsPanel.GetCurrentPortrait().UpdateAp();
        }

        /// <summary>
        /// Fire mode buttons go through the same path as the aim buttons.
        /// </summary>
        private void SwitchFiremode(ForwardEvent e)
        {
            Shoot(e);
        }

        /// <summary>
        /// Maps the pressed parameter to an attack on the target unit with a random body part; aim
        /// modes use no auto fire and burst and auto use normal aiming. An unmatched parameter
        /// sends no command but still closes the menu.
        /// </summary>
        private void Shoot(ForwardEvent e)
        {

            if (progress < 1)
                return;

            if (e.parameter == NormalFire)
            {
                InteractionManager.PerformCommand<AttackCommand>(unit, AimingMode.Normal,
                    AutoFireMode.None, UnitBodyPart.Random, null);
            }
            else if (e.parameter == FocusedFire)
            {
                InteractionManager.PerformCommand<AttackCommand>(unit, AimingMode.Focused,
                    AutoFireMode.None, UnitBodyPart.Random, null);
            }
            else if (e.parameter == SuperFire)
            {
                InteractionManager.PerformCommand<AttackCommand>(unit, AimingMode.Super,
                    AutoFireMode.None, UnitBodyPart.Random, null);
            }
            else if (e.parameter == BurstFire)
            {
                InteractionManager.PerformCommand<AttackCommand>(unit, AimingMode.Normal,
                    AutoFireMode.Burst, UnitBodyPart.Random, null);
            }
            else if (e.parameter == AutoFire)
            {
                InteractionManager.PerformCommand<AttackCommand>(unit, AimingMode.Normal,
                    AutoFireMode.Auto, UnitBodyPart.Random, null);
            }

            HideMenu();
        }

        /// <summary>
        /// Turns the current unit to face the clicked tile without moving it, then closes the menu.
        /// </summary>
        private void Look(ForwardEvent e)
        {
            if (progress < 1)
                return;

            JAFUnit unit = TurnController.GetCurrentUnit();
            unit.View.ActorController.TurnTowards(tile.View.GetObjectPosition());
            HideMenu();
        }

        /// <summary>
        /// Walk, advance and crawl map to standing, crouching and prone; the stance is applied on
        /// the way to or on the tile by DoMove.
        /// </summary>
        private void Move(ForwardEvent e)
        {
            if (progress < 1)
                return;

            JAFUnit unit = TurnController.GetCurrentUnit();

            if (e.parameter == Walk)
                DoMove(unit, UnitStance.Standing);
            else if (e.parameter == Advance)
                DoMove(unit, UnitStance.Crouching);
            else if (e.parameter == Crawl)
                DoMove(unit, UnitStance.Proning);

            HideMenu();
        }

        /// <summary>
        /// On the unit's own tile only the stance changes; any other tile passes the tile as well,
        /// so the command includes moving there.
        /// </summary>
        private void DoMove(JAFUnit currentUnit, UnitStance stance)
        {
            if (currentUnit.SafeTile == tile)
                InteractionManager.PerformCommand<ChangeStanceCommand>(stance);
            else
                InteractionManager.PerformCommand<ChangeStanceCommand>(stance, tile);
        }

        private void SetVisible(bool isVisible)
        {
            gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Replaces the previous anchor object, so at most one guiNode exists per opening.
        /// </summary>
        private void SetGuiNode(Vector3 pos)
        {
            Destroy(guiNode);
            guiNode = new GameObject();
            guiNode.transform.position = pos;
        }

        /// <summary>
        /// Fills the walk and advance costs, stance change costs on the unit's own tile and move
        /// costs elsewhere, and disables a button whose cost is negative. Outside the unit's own
        /// tile during combat it shows the cost for the unit's current stance right away, before
        /// any hover.
        /// </summary>
        private void InitMoveButtonCosts()
        {
            tileInfoLabel.text = string.Empty;

            buttonCosts = new Dictionary<string, int>();

            JAFUnit unit = TurnController.GetCurrentUnit();

            if (unit.SafeTile == tile)
            {
                buttonCosts[Walk] =
                    InteractionManager.GetCommandAP<ChangeStanceCommand>(UnitStance.Standing);
                buttonCosts[Advance] =
                    InteractionManager.GetCommandAP<ChangeStanceCommand>(UnitStance.Crouching);
            }
            else
            {
                buttonCosts[Walk] =
                    InteractionManager.GetCommandAP<MoveUnitCommand>(tile, UnitStance.Standing);
                buttonCosts[Advance] =
                    InteractionManager.GetCommandAP<MoveUnitCommand>(tile, UnitStance.Crouching);
                if(this.tile.IPos == 22 && tile.JPos == 10)
                    SetInfoLabel("Dig here !");
            }
            walk.Inactive = buttonCosts[Walk] < 0;
            advance.Inactive = buttonCosts[Advance] < 0;

            if (unit.SafeTile != tile)
            {
                if (MissionModel.Instance.IsPhase<CombatPhase>())
                {
                    if (unit.Stance == UnitStance.Standing)
                        SetAPLabel(buttonCosts[Walk]);
                    else
                        SetAPLabel(buttonCosts[Advance]);
                }
            }

        }


        /// <summary>
        /// Sets every fire key to -1 first so a missing weapon or unsupported mode leaves the
        /// button's cost unusable for Hover. Here the local unit is the shooter (current unit) and
        /// this.unit is the target; distance between their tiles feeds the hit chance for each aim
        /// mode. A button is inactive when the shooter's AP is below its cost, and burst and auto
        /// also when the weapon lacks that mode.
        /// </summary>
        private void InitShotButtonCosts()
        {
            buttonCosts = new Dictionary<string, int>();
            accuracies = new Dictionary<string, int>();

            JAFUnit unit = TurnController.GetCurrentUnit();
            var weapon = unit.GetEquippedWeapon();

            buttonCosts[NormalFire] = -1;
            buttonCosts[FocusedFire] = -1;
            buttonCosts[SuperFire] = -1;
            buttonCosts[BurstFire] = -1;
            buttonCosts[AutoFire] = -1;

            if (weapon == null)
            {
                return;
            }

            int distance = this.unit.SafeTile.Distance(unit.SafeTile);

            int normalFireCost = weapon.GetAPCost(AimingMode.Normal, AutoFireMode.None);
            int focusedFireCost = weapon.GetAPCost(AimingMode.Focused, AutoFireMode.None);
            int superFireCost = weapon.GetAPCost(AimingMode.Super, AutoFireMode.None);
            int burstFireCost = weapon.GetAPCost(AimingMode.Normal, AutoFireMode.Burst);
            int autoFireCost = weapon.GetAPCost(AimingMode.Normal, AutoFireMode.Auto);

            accuracies[NormalFire] = weapon.GetHitChance(this.unit, UnitBodyPart.Random, distance, AimingMode.Normal, AutoFireMode.None, 0);
            accuracies[FocusedFire] = weapon.GetHitChance(this.unit, UnitBodyPart.Random, distance, AimingMode.Focused, AutoFireMode.None, 0);
            accuracies[SuperFire] = weapon.GetHitChance(this.unit, UnitBodyPart.Random, distance, AimingMode.Super, AutoFireMode.None, 0);
            cover = weapon.GetCoverPenalty(unit, this.unit);

            buttonCosts[NormalFire] = normalFireCost;
            buttonCosts[FocusedFire] = focusedFireCost;
            buttonCosts[SuperFire] = superFireCost;

            if (weapon.SupportsBurstFire())
                buttonCosts[BurstFire] = burstFireCost;

            if (weapon.SupportsAutoFire())
                buttonCosts[AutoFire] = autoFireCost;

            shootNormal.Inactive = unit.AP < normalFireCost;
            shootFocused.Inactive = unit.AP < focusedFireCost;
            shootSuper.Inactive = unit.AP < superFireCost;
            burstFire.Inactive = !weapon.SupportsBurstFire() || unit.AP < burstFireCost;
            autoFire.Inactive = !weapon.SupportsAutoFire() || unit.AP < autoFireCost;
        }

        /// <summary>
        /// Shows "N% COVER -" only for a positive cover penalty; otherwise the info label is
        /// cleared.
        /// </summary>
        private void UpdateShotInfo()
        {
            string text = string.Empty;

            if(cover > 0)
                text = text + cover + "% COVER -\n";

            SetInfoLabel(text);
        }

        /// <summary>
        /// Opens the move menu for a tile: freezes the cursor, hides the tile info panel, anchors
        /// OnTile to a fresh guiNode and restarts the opening animation before costs are computed.
        /// this.tile must be set before InitMoveButtonCosts, which compares it with the unit's
        /// tile.
        /// </summary>
        public void ShowMenu(JAFTileModel tile)
        {
            GUIManager.MouseCursorController.Frozen = true;
            
            GUIManager.UnitsPanel.GetCurrentPortrait().UpdateAp();

            GUIManager.TileInfo.SetVisible(false);

            SetGuiNode(tile.View.GetObjectPosition());

            OnTile.leftAnchor.target = guiNode.transform;
            OnTile.rightAnchor.target = guiNode.transform;
            OnTile.topAnchor.target = guiNode.transform;
            OnTile.bottomAnchor.target = guiNode.transform;

            state = MenuState.MoveMenu;
            this.tile = tile;
            OnEnemy.gameObject.SetActive(false);
            OnTile.gameObject.SetActive(true);

            progress = 0f;
            collider.enabled = true;
            initialHover = false;

            InitMoveButtonCosts();
        }

        /// <summary>
        /// Opens the fire menu for a target unit, anchoring OnEnemy directly to the unit's view.
        /// The raycast only hits colliders on layer 9 within 100 units of the camera under the
        /// mouse; when it hits, the cursor controller's frozen target is set to that transform.
        /// </summary>
        public void ShowMenu(JAFUnit unit)
        {
            GUIManager.MouseCursorController.Frozen = true;
            GUIManager.UnitsPanel.SetUnitDataVisibility(false);

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 100, 1 << 9))
            {
                GUIManager.MouseCursorController.frozenTarget = hit.collider.transform;
            }

            state = MenuState.ShotMenu;
            this.unit = unit;
            GUIManager.UnitsPanel.GetCurrentPortrait().UpdateAp();

            OnEnemy.gameObject.SetActive(true);
            OnTile.gameObject.SetActive(false);

            hitChanceLabel.text = string.Empty;

            OnEnemy.leftAnchor.target = unit.View.transform;
            OnEnemy.rightAnchor.target = unit.View.transform;
            OnEnemy.topAnchor.target = unit.View.transform;
            OnEnemy.bottomAnchor.target = unit.View.transform;

            collider.enabled = true;
            initialHover = false;
            // this.unit must be set before InitShotButtonCosts, which reads it as the target.
            progress = 0;

            InitShotButtonCosts();
            UpdateShotInfo();
        }

        /// <summary>
        /// Resets state first so FixedUpdate drops progress to 0 and handlers stay blocked;
        /// disabling the collider stops OnClick until the next opening.
        /// </summary>
        public void HideMenu()
        {
            state = MenuState.None;

            Destroy(guiNode);
            OnEnemy.gameObject.SetActive(false);
            OnTile.gameObject.SetActive(false);

            collider.enabled = false;

            GUIManager.UnitsPanel.SetUnitDataVisibility(true);
            GUIManager.TileInfo.SetVisible(true);


            GUIManager.MouseCursorController.Frozen = false;
            GUIManager.MouseCursorController.SetCursor(MouseCursorController.CursorMode.Normal);
        }

        /// <summary>
        /// Moves each button from local 0 toward its open offset by progress, for example at 0.5
        /// the super fire button sits at x 118.5 of 237 and crawl at y -88.5 of -177. Both groups
        /// are moved whichever one is visible.
        /// </summary>
        public void AnimateMenu(float progress)
        {
            autoFire.transform.localPosition = new Vector3(Mathf.Lerp(0, -140, progress), autoFire.transform.localPosition.y);
            burstFire.transform.localPosition = new Vector3(Mathf.Lerp(0, -80, progress), burstFire.transform.localPosition.y);
            shootNormal.transform.localPosition = new Vector3(Mathf.Lerp(0, 91, progress), shootNormal.transform.localPosition.y);
            shootFocused.transform.localPosition = new Vector3(Mathf.Lerp(0, 164, progress), shootFocused.transform.localPosition.y);
            shootSuper.transform.localPosition = new Vector3(Mathf.Lerp(0, 237, progress), shootSuper.transform.localPosition.y); 
            selectedWeapon.transform.localPosition = new Vector3(0, Mathf.Lerp(0f, 127, progress));
            walk.transform.localPosition = new Vector3(walk.transform.localPosition.x, Mathf.Lerp(0f, -45f, progress));
            advance.transform.localPosition = new Vector3(advance.transform.localPosition.x, Mathf.Lerp(0f, -111f, progress));
            crawl.transform.localPosition = new Vector3(crawl.transform.localPosition.x, Mathf.Lerp(0f, -177f, progress));
            look.transform.localPosition = new Vector3(Mathf.Lerp(0, -91, progress), look.transform.localPosition.y);
            shootTile.transform.localPosition = new Vector3(Mathf.Lerp(0, 91, progress), shootTile.transform.localPosition.y);
        }

        public void SetAimTarget(string bodypart)
        {
            aimTarget.text = bodypart.ToUpper();
        }

        /// <summary>
        /// Click on the menu's own collider outside a button closes the menu.
        /// </summary>
        private void OnClick()
        {
            HideMenu();
            progress = 0f;
            Destroy(guiNode);
            state = MenuState.None;
        }

        public enum MenuState
        {
            None = 0,
            ShotMenu,
            MoveMenu
        }

        /// <summary>
        /// Each info sprite's alpha is 1 when its label has text and 0 when empty, since
        /// Convert.ToInt32 of a bool gives 1 or 0. While open, progress eases toward 1: with a 0.02
        /// s step each update covers 14% of the remainder (0, 0.14, 0.26, …), passing 0.98 after 26
        /// steps, about half a second, where it snaps to 1. Any exception is logged instead of
        /// thrown.
        /// </summary>
        private void FixedUpdate()
        {
            try
            {
                moveApSprite.alpha = Convert.ToInt32(moveApLabel.text != string.Empty);
                shootApSprite.alpha = Convert.ToInt32(shootApLabel.text != string.Empty);
                shootInfoSprite.alpha = Convert.ToInt32(shootInfoLabel.text != string.Empty);
                tileInfoSprite.alpha = Convert.ToInt32(tileInfoLabel.text != string.Empty);
                hitChanceSprite.alpha = Convert.ToInt32(hitChanceLabel.text != string.Empty);

                if (state == MenuState.MoveMenu || state == MenuState.ShotMenu)
                {
                    progress = Mathf.Lerp(progress, 1, Time.deltaTime*animationSpeed);

                    if (progress > 0.98)
                    {
                        progress = 1;
                        // Hovers that came during the animation were ignored, so once it ends the
                        // button under the cursor gets its hover replayed, once per opening.
                        if (!initialHover)
                        {
                            initialHover = true;
                            Button button = UICamera.lastHit.collider.gameObject.GetComponent<Button>();
                            if (button != null)
                                Hover(UICamera.lastHit.collider.gameObject.GetComponent<Button>().onRollIn);
                        }
                    }
                }
                else
                {
                    progress = 0;
                }

                AnimateMenu(progress);
            }
            catch (Exception exception)
            {
                Debug.LogError("Exception in the Radial menu code. The code itself looks bad... " +
                               exception.Message + " " + exception.StackTrace);
            }
        }
    }
}
