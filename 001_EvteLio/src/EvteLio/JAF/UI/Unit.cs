/*
 * Runs one squad member's panel in the unit bar: AP, nickname and real name, hit point bar,
 * portrait, equipped weapon icon and a world-space marker, all refreshed from a JAFUnit by
 * UpdateGUI. The Selected property stores the selection and also sets a folded flag. Each frame,
 * Update eases a progress value toward 1 when folded or toward 0 when unfolded, and SetFolding
 * lays the panel out for that value. Init must run first, because it stores the unit and the hit
 * point widget that SetFolding moves. Hit points at or below zero mark the unit dead once, which
 * disables its colliders and blocks clicks and selection.
 */
using EvteLio.Tx;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.View.InputSystem;
using EvteLio.Tx.View.Interaction;
using System;
using System.Linq;
using UnityEngine;

namespace EvteLio.JAF.UI
{
    /// <summary>
    /// Represents a unit panel in JAF GUI
    /// </summary>
    public class Unit : MonoBehaviour
    {
        //set from editor
        [SerializeField]
        UIPanel infoPanel;
        [SerializeField]
        UILabel apLabel;
        [SerializeField]
        UILabel nicknameLabel;
        [SerializeField]
        UILabel realNameLabel;
        [SerializeField]
        Progress hitpointsProgress;
        [SerializeField]
        UISprite progressBackground;
        [SerializeField]
        Progress rankProgress;
        [SerializeField]
        Progress staminaProgress;
        [SerializeField]
        UIPanel unfoldedStateOnlyPanel;
        [SerializeField]
        UITexture portraitTexture;
        [SerializeField]
        GameObject deceasedGameObject;
        [SerializeField]
        Button primaryWeapon;


        /// <summary>
        /// Set only by Die and never cleared here; while it is true, UpdateGUI shows only the
        /// deceased marker and Selected stays false.
        /// </summary>
        private bool isDead;

        /// <summary>
        /// Fold state for the layout: 1 is fully folded and 0 fully unfolded; the panel starts
        /// folded.
        /// </summary>
        float progress = 1.0f;
        /// <summary>
        /// Lerp rate per second in Update; at 60 frames per second each step closes about 8% of the
        /// remaining gap.
        /// </summary>
        float foldSpeed = 5.0f;

        bool folded = true;
        bool selected = false;
        JAFUnit unit;
        Vector3 unitPosition;
        Vector2 portraitLocation;

        UIWidget worldspacePanel;
        UIWidget hitpointsWidget;

        
        public UISprite worldPanelSprite;
        

        /// <summary>
        /// Clip regions blended by SetFolding, the folded one at progress 1 and the unfolded one at
        /// 0.
        /// </summary>
        Vector4 foldedClipping = new Vector4(69, 95, 139, 183);
        Vector4 unfoldedClipping = new Vector4(102, 95, 206, 192);


        public UIWidget containerWidget
        {
            get;
            private set;
        }

        private void Awake()
        {
           
            containerWidget = GetComponent<UIWidget>();
        }

        private void Start()
        {
            // Records the resting position; unfolding lifts the container 20 units above it.
            portraitLocation = transform.localPosition;
        }

        /// <summary>
        /// Disables every child BoxCollider so the panel stops taking clicks, then drops selection
        /// while isDead is still false; every branch of the Selected setter then leaves the panel
        /// folded.
        /// </summary>
        private void Die()
        {
            if (isDead)
                return;

            foreach (BoxCollider bc in gameObject.GetComponentsInChildren<BoxCollider>())
                bc.enabled = false;

            this.Selected = false;
            this.isDead = true;
            this.hitpointsProgress.value1 = 0;
            this.hitpointsProgress.value2 = 0;
            this.staminaProgress.value1 = 0;
        }

        private void OpenStats()
        {
            TXC.GUIManager.Stats.TriggerStatsOpenClose(unit);
        }


        public bool Selected
        {
            get
            {
                return this.selected;
            }
            set
            {
                // A dead unit or busy input forces the panel folded and unselected, whatever value
                // is passed.
                if (isDead || TXI.InputManager.State != InputManager.BaseStates.Idle)
                {
                    this.folded = true;
                    this.selected = false;
                }
                else if (MultipleMovementHandler.Instance.HasMultipleSelection())
                {
                    this.folded = true;
                    this.selected = value;
                }
                else
                {
                    this.folded = !value;
                    this.selected = value;
                }
            }
        }

        public float Hitpoints
        {
            set
            {
                // Hit points are read on a 0 to 100 scale, so 75 fills the bar to 0.75.
                hitpointsProgress.value1 = value / 100f;
                // The isDead check lets Die run only on the first drop to zero or below.
                if (value <= 0 && !isDead)
                    this.Die();
            }
        }

        public UIWidget WorldSpacePanel
        {
            set
            {
                worldspacePanel = value;
                // Caches the panel's first child sprite so UpdateGUI can tint it by selection.
                worldPanelSprite = worldspacePanel.GetComponentInChildren<UISprite>();
                
            }
        }

        public JAFUnit GetUnit()
        {
            return this.unit;
        }

        public void SetUnit(JAFUnit u)
        {
            this.unit = u;
        }


        public void UpdateHealth(int hp)
        {
            this.Hitpoints = hp;
        }


        public void UpdateAnchor(JAFUnit unit)
        {
            // Anchors all four sides of the world-space panel to the unit's view transform so the
            // panel follows the unit.
            worldspacePanel.bottomAnchor.target = worldspacePanel.topAnchor.target = worldspacePanel.leftAnchor.target = worldspacePanel.rightAnchor.target = unit.View.transform;
            UpdateGUI(unit);
        }
        
        public void OnClicked()
        {
            // Clicks are ignored while the unit is dead or input is not idle; otherwise the
            // selection goes through the units panel and is not set here.
            if (isDead || TXI.InputManager.State != InputManager.BaseStates.Idle)
                return;

            AudioHandler.Instance.PlayAudio("ui_select_squad");
            EvteLio.Tx.TXC.GUIManager.UnitsPanel.SelectUnit(this.unit);
        }

        /// <summary>
        /// Every value is a lerp between the unfolded layout at 0 and the folded one at 1; at 0.5
        /// the info panel sits at x 72, the nickname is 19 points and the container is 246 wide.
        /// </summary>
        public void SetFolding(float progress)
        {
            infoPanel.transform.localPosition = new Vector3(Mathf.Lerp(144.0f, 0f, progress), 0, 0);
            infoPanel.baseClipRegion = Vector4.Lerp(unfoldedClipping, foldedClipping, progress);
            unfoldedStateOnlyPanel.alpha = 1.0f - progress;
            nicknameLabel.fontSize = Mathf.RoundToInt(Mathf.Lerp(15, 23f, progress));
            nicknameLabel.transform.localPosition = new Vector3(23, Mathf.Lerp(190f, 191f, progress), 0);
            hitpointsWidget.topAnchor.absolute = Mathf.RoundToInt(Mathf.Lerp(-37, 0, progress));
            hitpointsWidget.bottomAnchor.absolute = Mathf.RoundToInt(Mathf.Lerp(139, 164, progress));
            hitpointsWidget.leftAnchor.absolute = Mathf.RoundToInt(Mathf.Lerp(0, 4, progress));
            hitpointsWidget.rightAnchor.absolute = Mathf.RoundToInt(Mathf.Lerp(-4, 0, progress));
            progressBackground.rightAnchor.absolute = Mathf.RoundToInt(Mathf.Lerp(-4, 0, progress));
            portraitTexture.SetDimensions(135, Mathf.RoundToInt(Mathf.Lerp(189, 155, progress)));
            portraitTexture.uvRect = new Rect(0, Mathf.Lerp(0, 0.12f, progress), 1, Mathf.Lerp(1, 0.8f, progress));
            containerWidget.SetDimensions(Mathf.RoundToInt(Mathf.Lerp(349f, 143f, progress)), Mathf.RoundToInt(Mathf.Lerp(197, 190, progress)));
            containerWidget.transform.localPosition = new Vector3(transform.localPosition.x, Mathf.Lerp(portraitLocation.y + 20f, portraitLocation.y, progress));

            // Parts shown only when unfolded are deactivated from half folded onward and
            // reactivated below that, while their alpha fades as 1 - progress.
            if (progress >= 0.5)
                unfoldedStateOnlyPanel.gameObject.SetActive(false);
            else if (progress >= 0.98)
                progress = 1.0f;
            else
                unfoldedStateOnlyPanel.gameObject.SetActive(true);

            if (progress <= 0.02)
                progress = 0.0f;

        }

        public void UpdateGUI(JAFUnit unit)
        {

            // A dead unit only shows the deceased marker, and the rest of the panel keeps its last
            // values.
            if (isDead)
            {
                deceasedGameObject.SetActive(true);
                return;
            }
            else
                deceasedGameObject.SetActive(false);

            this.UpdateAp();
            this.nicknameLabel.text = unit.GetPlayerUnit().Nick.ToUpper();
            this.realNameLabel.text = unit.GetPlayerUnit().Name.ToUpper();
            string s = unit.GetPlayerUnit().Icon;
            Texture result = TXC.AssetManager.GetAsset<Texture2D>("AssetBundleIncludes/UnitPortraits/" + s);
            // Falls back to a default portrait when the unit's icon is not found.
            if (result == null)
                result = TXC.AssetManager.GetAsset<Texture2D>("AssetBundleIncludes/UnitPortraits/DefaultTexture.png");

            portraitTexture.mainTexture = result;
            if(unit.Life <= 0 && isDead)
            {
                portraitTexture.shader = Shader.Find("!EvteLio/DefaultGreyscale");
            }
            // Maximum health uses the same 0 to 100 scale as Hitpoints and goes on the bar's
            // second value.
            this.hitpointsProgress.value2 = (float)unit.MaxHealth / 100; 
            
            this.Hitpoints = unit.Life; 
            rankProgress.value1 = 1f;
            this.staminaProgress.value1 = 1f; 

            // The panel counts as selected when the unit is part of a multiple selection or is the
            // turn controller's current unit; the Selected setter can still override this.
            this.Selected = unit.MultipleSelected || unit == TXC.TurnController.GetCurrentUnit();

            if (worldPanelSprite != null)
            {
                if (Selected)
                {
                    this.worldPanelSprite.color = Color.white;
                }
                else
                {
                    this.worldPanelSprite.color = Color.green;
                }
            }
            // The weapon icon is refreshed only while its button is active in the hierarchy.
            if (!primaryWeapon.gameObject.activeInHierarchy)
                return;

            if (unit.GetEquippedItem<Evtelio.JAF.Items.JAFUnitItem>(EquipmentClass.Hands) == null)
            {
                primaryWeapon.GetComponentInChildren<UITexture>().mainTexture = null;

            }
            else
            {
                // The equipped item's Id string is parsed as an ItemID member name; Enum.Parse
                // throws if no member matches.
                GarroTix.NetworkedCombatSystem.ItemID itemID = (GarroTix.NetworkedCombatSystem.ItemID)Enum.Parse(typeof(GarroTix.NetworkedCombatSystem.ItemID), unit.GetEquippedItem<Evtelio.JAF.Items.JAFUnitItem>(EquipmentClass.Hands).Id);
                string iconName = ItemsLoader.Instance.GetItemKit(itemID.ToString()).Icon.ToString();

                // An empty icon name returns early and leaves the previous weapon texture in
                // place.
                if (iconName == string.Empty)
                    return;

                Texture itemTexture2d = TXC.AssetManager.GetAsset<Texture2D>("AssetBundleIncludes/ItemIcons/" + iconName);
                primaryWeapon.GetComponentInChildren<UITexture>().mainTexture = itemTexture2d;
            }
        }

        public void Init(JAFUnit u)
        {
            this.unit = u;
            // Caches the hit point bar's widget before UpdateGUI or the first SetFolding call uses
            // it.
            hitpointsWidget = hitpointsProgress.GetWidget();
            this.UpdateGUI(unit);

        }

        public UITexture GetPortrait()
        {
            return this.portraitTexture;
        }


        /// <summary>
        /// Previews AP after an action: with 10 AP, a cost of 4 shows 6 in yellow and a cost of 12
        /// shows -2 in red; UpdateAp restores the plain white value.
        /// </summary>
        public void ShowRemainingAp(int apCost)
        {
            if (unit.AP >= apCost)
                this.apLabel.color = Color.yellow;
            else
                this.apLabel.color = Color.red;

            this.apLabel.text = string.Empty + (unit.AP - apCost);
        }

        public void UpdateAp()
        {
            this.apLabel.text = string.Empty + unit.AP;
            this.apLabel.color = Color.white; 
        }

        private void Update()
        {
            if (folded)
            {
                // While folded, SetFolding runs every frame, even after progress has reached 1.
                progress = Mathf.Lerp(progress, 1.0f, Time.deltaTime * foldSpeed);
            }
            else
            {
                // Once the panel is unfolded, layout updates stop as soon as progress is
                // approximately 0.
                if (Mathf.Approximately(progress, 0.0f))
                    return;
                else
                    progress = Mathf.Lerp(progress, 0.0f, Time.deltaTime * foldSpeed);
            }
            SetFolding(progress);
        }

    }
}
