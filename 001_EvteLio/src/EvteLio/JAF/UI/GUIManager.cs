/*
 * Acts as the hub of the UI: Awake registers it as TXC.GUIManager and caches the UI panels, found
 * by child path or by scene-wide name. Other code reaches the panels through these properties.
 * Game-flow calls such as sector clear, the AI turn, Init and Clear fan out to the panels and
 * raise OnSectorClear or OnAIModeChange. Each frame it enables or disables game controls depending
 * on whether the pointer is over the UI. Awake must run before the other methods, and
 * StrategicLayer may stay null.
 */
using Evtelio.JAF;
using EvteLio.JAF;
using EvteLio.JAF.UI;
using EvteLio.Tx.Entities.Units;
using System;
using EvteLio.Tx;
using UnityEngine;

namespace EvteLio.JAF.UI
{
    public class AIModeChangeEventArgs : System.EventArgs
    {
        /// <summary>
        /// Mirrors the isActive value passed to SetAIMode.
        /// </summary>
        public bool enemyTurn;

        public AIModeChangeEventArgs( bool enemyTurn){
            this.enemyTurn = enemyTurn;
        }
    }

    public class GUIManager : MonoBehaviour
    {
        //Enumerations
        public enum CursorState
        {
            Normal,
            Crosshair
        };

        //Properties
        public UnitsPanel UnitsPanel { get; protected set; }
        public UIRoot UiRoot { get; protected set; }
        public SceneBlocker SceneBlocker { get; protected set; }
        public ToolsPanel ToolsPanel { get; protected set; }
        public UIWidget TurnStatus { get; protected set; }
        public StrategicLayer StrategicLayer { get; protected set; }
        public RadialMenu RadialMenu { get; protected set; }
        public ESCMenu ESCMenu { get; protected set; }
        public Stats Stats { get; protected set; }
        public GameOver GameOver { get; protected set; }
        public MouseInfo MouseInfo { get; protected set; }
        public TileInfo TileInfo { get; protected set; }
        public MouseCursorController MouseCursorController { get; protected set; }
        public QuestView QuestView { get; protected set; }
        public NotificationView NotificationView { get; protected set; }
        public DialogView DialogView { get; protected set; }
        public StoryView StoryView { get; protected set; }
        public HostileSectorPopupView HostileSectorPopupView { get; protected set; }
        public InventoryView InventoryView { get; protected set; }


        /// <summary>
        /// Public delegate fields that are null when nobody has subscribed, which is why they are
        /// checked before each call.
        /// </summary>
        public System.EventHandler<AIModeChangeEventArgs> OnAIModeChange; 
        public System.EventHandler<System.EventArgs> OnSectorClear; 

        //Functions

        /// <summary>
        /// Sends a SectorClearEvent
        /// </summary>
        public void SectorClear()
        {
            // The order is sound, logic triggers, the strategic layer, then listeners. Persisted
            // data is saved last, after all of these have run.
            AudioHandler.Instance.PlayAudio("ui_sector_won_2d");
            TXC.GameLogicManager.ExecuteTriggers(EvteLio.Tx.GameLogic.EventType.OnSectorClear);
            StrategicLayer.SectorClear();

            if(OnSectorClear != null)
            {
                // Handlers receive null event args, so they must not read them.
                OnSectorClear(this , null);
            }

            TXC.SavePersistedData();
        }

        /// <summary>
        /// Initializes the units panel, minimap and tools panel.
        /// Hides the scene blocker and turn status.
        /// Clears notifications.
        /// </summary>
        public void Init()
        {
            UnitsPanel.Init();
            // Portraits are refreshed right after the panel is initialised.
            UnitsPanel.UpdatePortraits();

            // The minimap camera and the minimap panel are initialised only when both exist.
            if (MinimapCamera.Instance != null && ToolsPanel.Minimap != null)
            {
                MinimapCamera.Instance.Init();
				ToolsPanel.Minimap.Init();
            }
            ToolsPanel.Init();

            SceneBlocker.gameObject.SetActive(false);

            TurnStatus.gameObject.SetActive(false);

            NotificationView.Clear();
        }

        /// <summary>
        /// Updates portraits states.
        /// </summary>
        public void UpdatePortraits()
        {
            UnitsPanel.UpdatePortraits();
        }

        /// <summary>
        /// Clears the units panel and tile info and hides minimap.
        /// </summary>
        public void Clear()
        {
            UnitsPanel.Clear();
            ToolsPanel.Minimap.SetVisible(false);
			TileInfo.Clear();
        }

        /// <summary>
        /// Clears mouse info label and the current unit's text in the units panel.
        /// </summary>
        public void ClearText()
        {
            MouseInfo.ClearText();

            JAFUnit unit = TXC.TurnController.GetCurrentUnit();

            // Nothing more is cleared when there is no current unit or the panel has no data for
            // it.
            if (unit == null)
            {
                return;
            }

            UnitData unitData = UnitsPanel.GetUnitData(unit.Id);

            if (unitData == null)
            {
                return;
            }

            unitData.ClearText();
		}

        /// <summary>
        /// Toggles visibility of units and minimap panels.
        /// </summary>
        /// <param name="isVisible">Determines if panels should be visible or hidden.</param>
        public void SetVisible(bool isVisible)
        {
            UnitsPanel.SetVisible(isVisible);
            ToolsPanel.Minimap.SetVisible(isVisible);
        }

        /// <summary>
        /// Turns on/off AI mode.
        /// </summary>
        public void SetAIMode(bool isActive)
        {
            if (isActive)
            {
                // An enemy turn deselects units and shows the turn banner with its text.
                UnitsPanel.DeselectUnits();
                TurnStatus.gameObject.SetActive(true);
                TurnStatus.GetComponentInChildren<UILabel>().text = "ENEMY'S TURN";
            }
            else
            {
                TurnStatus.gameObject.SetActive(false);
            }
            if (OnAIModeChange != null)
            {
                OnAIModeChange(this , new AIModeChangeEventArgs(isActive) );
            }
            // Portraits are refreshed after the listeners have run, whether AI mode is turning on
            // or off.
            UpdatePortraits();
        }

        /// <summary>
        /// Toggles the strategic layer view
        /// </summary>
        public void ToggleStrategicLayerNoHide()
        {
            StrategicLayer.ToggleNoHide();
        }

        /// <summary>
        /// Checks if mouse cursor is over a UI element. If the mouse cursor is not over it, enables input.
        /// </summary>
        void Update()
        {
            // Until an input controller exists this returns early, which also skips the N hotkey
            // and the notification update.
            if (TXC.InputController == null)
            {
                return;
            }

            // Recomputed every frame: game controls are off while NGUI reports a hovered widget
            // and on otherwise.
            if (UICamera.hoveredObject != null)
            {
                TXC.InputController.ControlsEnabled = false;
            }
            else
            {
                TXC.InputController.ControlsEnabled = true;
            }


            // N toggles the strategic layer unless the ESC menu is open. Scenes without a
            // strategic layer skip it.
            if (Input.GetKeyDown(KeyCode.N) && !ESCMenu.IsActive && StrategicLayer != null)
            {
               TXC.GUIManager.StrategicLayer.ToggleStrategicLayer();
            }
            // Notification processing is driven from this per-frame update.
            TXC.NotificationManager.Update();
        }

        /// <summary>
        /// Calls Strategic Layer View Toggle when return to strategic map button is clicked
        /// </summary>
        void OnReturnToSMButtonClicked()
        {
            // Passes true, unlike the N hotkey, which calls the toggle with no argument.
            StrategicLayer.ToggleStrategicLayer(true);
        }

        protected void Awake()
        {
            // Global initialisation runs before this manager registers itself.
            TXC.InitGlobal();
            TXC.GUIManager = this;

            UiRoot = GetComponent<UIRoot>();
            UnitsPanel = GetComponentInChildren<UnitsPanel>();
            // FindChild returns null for a missing path, and GetComponent on that null throws.
            // Every child path below must therefore exist in the hierarchy.
            SceneBlocker = transform.FindChild("AboveGui/SceneBlocker").GetComponent<SceneBlocker>();
            ToolsPanel = GetComponentInChildren<ToolsPanel>();

            // GameObject.Find searches the whole scene by name and only finds active objects.
            TurnStatus = GameObject.Find("TurnStatus").GetComponent<UIWidget>();

            // The strategic layer is optional and stays null when the scene has no object with
            // that name.
            if (GameObject.Find("StrategicLayer") != null)
            {
                StrategicLayer = GameObject.Find("StrategicLayer").GetComponent<StrategicLayer>();
            }

            RadialMenu = GameObject.Find("RadialMenu").GetComponent<RadialMenu>();
            ESCMenu = GameObject.Find("ESCMenu").GetComponent<ESCMenu>();
            Stats = transform.FindChild("AboveGui/StatsView").GetComponent<Stats>();
            GameOver = transform.FindChild("AboveGui/YouDiedPanel").GetComponent<GameOver>();

            MouseInfo = transform.FindChild("MouseInfo").GetComponent<MouseInfo>();
            TileInfo = transform.FindChild("TileInfo").GetComponent<TileInfo>();
            MouseCursorController = transform.FindChild("AboveGui/MouseCursorPanel").GetComponent<MouseCursorController>();

            QuestView = transform.FindChild("AboveGui/QuestView").GetComponent<QuestView>();
            DialogView = transform.FindChild("AboveGui/DialogView").GetComponent<DialogView>();

            NotificationView = transform.FindChild("OnScreenText/NotificationView").GetComponent<NotificationView>();

            StoryView = transform.FindChild("AboveGui/StoryView").GetComponent<StoryView>();

            HostileSectorPopupView = transform.FindChild("AboveGui/HostileSectorPopupView").GetComponent<HostileSectorPopupView>();

            InventoryView = transform.FindChild("AboveGui/InventoryView").GetComponent<InventoryView>();
        }
    }
}
