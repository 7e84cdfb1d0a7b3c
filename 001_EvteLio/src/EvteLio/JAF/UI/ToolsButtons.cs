/*
 * Drives the tool bar's turn and sector indicators from mission state. The playerTurn and
 * enemyTurn objects show whether the player may end the turn, and levelDone and levelNotDone show
 * whether the sector is clear. Init reads the current phase and subscribes to phase changes,
 * AI-turn changes and sector-clear events. SetVisible re-syncs both indicators whenever the bar is
 * shown, and the remaining handlers pass button clicks on to other GUI parts and the game manager.
 */
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Commands;
using UnityEngine;
using GarroTix.NetworkedCombatSystem.Model.Phases;

namespace EvteLio.JAF.UI
{
    public class ToolsButtons : MonoBehaviour
    {
        [SerializeField]
        private Button expandMinimapButton;

        [SerializeField]
        private Button optionsButton;

        [SerializeField]
        private Button strategicMapButton;

        public GameObject enemyTurn;
        public GameObject playerTurn;

        public GameObject levelDone;
        public GameObject levelNotDone;

        /// <summary>
        /// Cached so AI-turn events and SetVisible can combine it without asking the mission model
        /// again.
        /// </summary>
        private bool isInCombat;
        private bool isSectorClear;





        /// <summary>
        /// Each call adds a fresh set of event handlers, so these handlers run once for every Init
        /// call made.
        /// </summary>
        public void Init()
        {
            isInCombat = MissionModel.Instance.IsPhase<CombatPhase>();

            SetEndTurnAvailable(isInCombat);

            UpdateSectorClear();

            MissionModel.Instance.OnModelPhaseChanged += (sender, args) =>
            {
                this.isInCombat = args.phase is CombatPhase;
                SetEndTurnAvailable(isInCombat);

                // Entering combat while the sector is marked clear re-reads the model, so the
                // indicator can switch back to not clear.
                if (isInCombat && isSectorClear)
                    UpdateSectorClear();
            };

            TXC.GUIManager.OnAIModeChange += (sender, args) =>
            {
                // Ending the turn is offered only during combat and only when it is not the
                // enemy's turn.
                SetEndTurnAvailable(isInCombat && !args.enemyTurn);
            };

            TXC.GUIManager.OnSectorClear += (sender, args) =>
            {
                UpdateSectorClear();
            };
        }

        public void UpdateSectorClear()
        {
            bool cleared = MissionModel.Instance.SectorClear;

            // Only a change flips the indicator objects; since the cached flag starts false, a
            // sector that is not clear at start leaves both objects as they were set in the
            // editor.
            if(cleared != this.isSectorClear)
            {
                isSectorClear = cleared;
                NGUITools.SetActive(levelDone, isSectorClear);
                NGUITools.SetActive(levelNotDone, !isSectorClear);
            }

        }


        /// <summary>
        /// Sets visiblity of the tool buttons and the mouse controller
        /// </summary>
        public void SetVisible(bool isVisible)
        {
            gameObject.SetActive(isVisible);

            if (isVisible)
            {
                SetEndTurnAvailable(isInCombat);
                UpdateSectorClear();
            }
        }


        public void SetEndTurnAvailable(bool isAvailable)
        {
            // The two turn objects are always set opposite each other.
            NGUITools.SetActive(enemyTurn, !isAvailable);
            NGUITools.SetActive(playerTurn, isAvailable);
        }
      

        //GUI CALLBACKS
        private void OnEndTurnButtonClicked(ForwardEvent evt)
        {
            // Input is put to sleep right after the end-turn command runs on the mission model.
            TXC.GameManager.ExecuteCommand(new EvteLio.Tx.Commands.EndTurnCommand(), MissionModel.Instance);
            TXC.InputController.Sleep();
        }

        private void OnStrategicButtonClicked(ForwardEvent evt)
        {
            TXC.GUIManager.StrategicLayer.ToggleStrategicLayer(true);
        }
        private void OnExpandButtonClicked(ForwardEvent evt)
        {
            TXC.GUIManager.ToolsPanel.Minimap.EnlargeMap();
        }
        private void OnOptionsButtonClicked(ForwardEvent evt)
        {
            TXC.GUIManager.ESCMenu.Toggle(true);       
        }

    }
}
