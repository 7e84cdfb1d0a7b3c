using System.Collections;
using UnityEngine;
using EvteLio.Tx.Messages;
using EvteLio.Tx.Entities;
using EvteLio.Tx.View.InputSystem;
using EvteLio.Tx.View.Entities;
using EvteLio.Tx.View;
using GarroTix.NetworkedCombatSystem;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Lua;
using EvteLio.Tx.AI;
using EvteLio.Tx.View.Interaction;
using EvteLio.Tx.Combat;

namespace EvteLio.Tx
{
    /// <summary>
    /// The main game entry class. Drives the transitions between the game model and its views.
    /// </summary>
	public class GameManager : MonoBehaviour {
        private bool wasUpdated = false;

        void Awake() {
            TXC.GameManager = this;
            TXC.InitGlobal();
        }

        /// <summary>
        /// Subscribe this manager to the message queues
        /// </summary>
        private void SubscribeMessages() {
            var commMessages = new System.Collections.Generic.List<object>();
            commMessages.Add(CommonMessages.StateChanged);
            commMessages.Add(CommonMessages.GameOver);
            MessageBroker.Instance.AddSubscriber(CombatViewQueues.CommonMessages, commMessages, this.OnViewMessage);

            commMessages = new System.Collections.Generic.List<object>();
            commMessages.Add(CombatMessages.ModelUpdated);
            MessageBroker.Instance.AddSubscriber(SystemQueues.CombatMessages, commMessages, this.OnCombatMessage);
        }

        private void UnsubscribeMessages() {
            MessageBroker.Instance.RemoveSubscriber(this.OnViewMessage);
            MessageBroker.Instance.RemoveSubscriber(this.OnCombatMessage);
        }

        private void InitView() {
            Debug.Log(7, "GameManager : InitView");

            TXI.EntityManager.Init();
            GameLuaHandler.Instance.InitWrappers();

            TXC.InputController.Init();
            ViewManager.Instance.Init();
            TXI.InputManager.Init();
            GameAIManager.Instance.Init();

            TXC.GUIManager.Init();

        	TXC.EventManager.Init();

            TXC.InteractionManager.Init();
            TXC.InteractionManager.SetRepresentation(GameRepresentation.ID);
        }

        private void ClearView() {
            Debug.Log(7, "GameManager : ClearView");

            if (TXC.LevelLoader.OnLevelUnload != null) {
                TXC.LevelLoader.OnLevelUnload();
            }
            
            TXC.InteractionManager.Clear();
            TXC.EventManager.Clear();
            TXI.EntityManager.Clear();
            ViewManager.Instance.Clear();
            GameAIManager.Instance.Cleanup();
            TXC.GUIManager.Clear();
            TXC.LevelLoader.CleanScene();
        }

        private void NextState() {
            if (MissionModel.Instance.CurrentGameType == GameType.P2P || MissionModel.Instance.CurrentGameType == GameType.Single) {
                ContinueGame();
            }
        }

        #region PROCESSING

        void ContinueGame() {
            if (MissionModel.Instance.SectorClearCheckEnabled && MissionModel.Instance.SectorClear && !MissionModel.Instance.SectorClearProcessed) {
                Debug.LW("Calling the sector clear ");
                TXC.GUIManager.SectorClear();
                MissionModel.Instance.SectorClearProcessed = true;
            }

            var combatState = TXI.CombatState;
            if (combatState == CombatState.Finished || combatState == CombatState.Intermission) {
                TXI.InputManager.StopUserInput();
                TXC.InteractionManager.ClearView();
                TXC.GUIManager.SetVisible(false);
                var winner = TXI.PlayerManager.GetWinner();
                MessageBroker.Instance.Send(CombatViewQueues.CommonMessages, CommonMessages.GameOver, new System.Collections.Generic.Dictionary<string, object>(){{ "winner", winner}}, this);
            } else {
                SelectNextController();
            }
        }

        void SelectNextController() {
            var currentUnit = TXI.TurnController.GetCurrentUnit();
            UnitControllerType nextController = UnitControllerType.None;
            if(currentUnit != null) {
                nextController = currentUnit.Controller;
            } else {
                nextController = JAFTurnController.Instance.GetCurrentPlayer().Controller;
            }

            switch (nextController) {
                case UnitControllerType.User:
                    StartCoroutine(this.PlayerTurn());
                break;
                case UnitControllerType.AI:
                    StartCoroutine(this.AITurn());
                break;
                case UnitControllerType.None:
                    Debug.LogError("Fatal error. Selected action for the NONE controlled unit!");
                break;
                default:
                    Debug.LogError("Fatal error. Cannot select next controller: " + nextController);
                break;
            }
        }

        IEnumerator PlayerTurn() {
            yield return 1;

            if(TXC.TurnController.GetCurrentPlayer().Controller != UnitControllerType.User) {
                yield break;
            }

            TXC.InteractionManager.UpdateView();
        }

        IEnumerator AITurn() {
            // Check whether all the unit are idle
            var mismatch = false;
            foreach (JAFUnit unit in MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Enemy)) {
                if(unit.CurrentCommand != null || unit.CommandQueue.Count > 0) {
                    mismatch = true;
                    break;        
                }
            }

            if(mismatch) {
                yield break;
            }

            yield return 1;

            if(TXC.TurnController.GetCurrentPlayer().Controller != UnitControllerType.AI) {
                yield break;
            }

            GameAIManager.Instance.OnAIInputState();
        }

        public void StartGame() {
            Debug.Log(6, "GameManager : StartGame");

            TXI.Init(new MissionModel(), new JAFTurnController(), new JAFEntityViewFactory());
            // warmup the random generator
            TXI.Random.Warmup();
            MissionModel.Instance.Init("TestLevel", GameType.Single, GameDifficulty.Normal);
            this.SubscribeMessages();
            CombatPhaseManager.Instance.Init();

            #if !UNITY_EDITOR
            try {
            #endif
            MissionModel.Instance.SendUpdate();
            #if !UNITY_EDITOR
            } catch (System.Exception e) {
                Debug.LogError("Fatal error starting the game: " + e.Message + " " + e.StackTrace);
            }
            #endif
        }

        public void ClearGame() {
            Debug.Log(6, "GameManager : Cleanup");
            CombatPhaseManager.Instance.Reset();
            this.UnsubscribeMessages();
            StopAllCoroutines();

            wasUpdated = false;

            // Important to clear view first so all callbacks are not fired after the game cleanup
            ClearView();

            TXI.Reset();
        }

        public void UpdateView() {
            Debug.Log(7, "GameManager : UpdateView");

            // Init View state
            if (!wasUpdated) {
                this.InitView();
            }

            ResetUnitsSelectedState();

            TXI.EntityManager.GlobalUpdateView();

            UpdateGUI();
            ContinueGame();

            if (!wasUpdated) {
                TXC.ClearMemory();
            }

            wasUpdated = true;
        }

        public void SoftUpdateView(params EntityView[] entityViews) {
            if (!wasUpdated) {
                Debug.LogError("Cannot call soft update view before global update view !");
                return;
            }

            foreach(var view in entityViews){
                view.UpdateView();
            }
            ContinueGame();
        }

        public void SoftUpdateView(params Entity[] entities) {
            if (!wasUpdated) {
                Debug.LogError("Cannot call soft update view before global update view !");
                return;
            }

            foreach(var entity in entities){
                var view = TXI.EntityManager.GetView<EntityView>(entity);
                if(view == null) {
                    continue;
                }

                view.UpdateView();
            }
            ContinueGame();
        }


        public void UpdateGUI() {
            TXC.GUIManager.UpdatePortraits();
        }

        public void UpdateGUI(JAFUnit unit) {
        	TXC.GUIManager.UnitsPanel.UpdatePortrait(unit);
        }
        #endregion

        #region METHODS

        public void ExecuteCommand(Command command, Entity entity) {
            if (TXI.InputManager.State != InputManager.BaseStates.Neutral
                && TXC.TurnController.GetCurrentPlayer().Controller != UnitControllerType.AI) {
                Debug.LogError("ActionManager: called ExecuteCommand in the wrong input state: " + TXI.InputManager.State);
                return;
            }

            Debug.Log(7, "Executing command: " + command);

            ProcessBeforeCommand(command, entity);
            TXI.CommandManager.StartCommand(command, entity);
        }

        // Should we display some animations or messages before we execute the command?
        void ProcessBeforeCommand(Command command, Entity entity){
            var unit = entity as JAFUnit;
            if(unit != null) {
                unit.View.MovementHandler.StopMovementOnHold();
            }

            if(command is MoveUnitCommand) {
                var moveUnitEntity = entity as JAFUnit;
                if(moveUnitEntity != null && moveUnitEntity.Faction == UnitFaction.Player) {
                    AudioHandler.Instance.PlayAudioUnique(moveUnitEntity.UnitSpecID + "_acknowledged_0" + UnityEngine.Random.Range(1,8).ToString());
                }

                return;
            }

            if(command is SelectUnitCommand) {
                var unit2 = (command as SelectUnitCommand).Unit;
                if(unit2 != null && unit2.Faction == UnitFaction.Player) {
                    AudioHandler.Instance.PlayAudio(unit2.UnitSpecID + "_clicked_0" + UnityEngine.Random.Range(1,8).ToString());
                }

                return;
            }

            if(command is ChangeStanceCommand) {
                var changeStanceCommand = command as ChangeStanceCommand;
                if(changeStanceCommand.Stance == UnitStance.Crouching) {
                    AudioHandler.Instance.PlayAudio("stance_change_ground_2d");
                } else {
                    AudioHandler.Instance.PlayAudio("stance_change_standing_2d");
                }
                return;
            }
        }

        public void ProcessTurnEnd() {
            Player CurrentPlayer = JAFTurnController.Instance.GetCurrentPlayer();
            if (CurrentPlayer.Controller == UnitControllerType.User) {
                TXI.InputManager.StartUserInput();
                
                TXC.GUIManager.SetAIMode(false);
            } else {
                TXC.GUIManager.SetAIMode(true);
                TXI.InputManager.StopUserInput();
                GameAIManager.Instance.AITurnPrepare();
            }
            this.UpdateView();
        }

		public void SuspendPlayerInput() {
			Player CurrentPlayer = TXC.TurnController.GetCurrentPlayer();

			if( CurrentPlayer.Controller == UnitControllerType.User ) {
				TXI.InputManager.StopUserInput();
			}

		}

		public void ResetPlayerInput() {
			Player CurrentPlayer = TXC.TurnController.GetCurrentPlayer();

			if( CurrentPlayer.Controller == UnitControllerType.User ) {
				TXI.InputManager.StartUserInput();
			}
		}
        #endregion

        #region MESSAGES & EVENTS

        void OnCombatMessage (Message message) {
            if (message.Is(CombatMessages.ModelUpdated)) {
                this.UpdateView();
			}
		}

        void OnViewMessage(Message message) {
            if (message.Is(CommonMessages.GameOver)) {
                TXC.GUIManager.GameOver.SetVisible(true, false);
            }
        }
        #endregion

        #region UTILS
        public void ResetUnitsSelectedState() {
            foreach (JAFUnit unit in MissionModel.Instance.Units) {
                if (unit.IsDead()) {
                    continue;
                }

                UnitEntityView uv = unit.View;
                if (uv == null) {
                    continue;
                }

                uv.SetDeselected();
            }
        }
        #endregion

        #region DEBUG
        public bool PathGizmos { get; set; }
        public bool LosGizmos { get; set; }
        void OnDrawGizmos() {
            if (!PathGizmos) {
                return;
            }

            bool LoS = LosGizmos;

            if (MissionModel.Instance == null) {
                return;
            }

            if (MissionModel.Instance.State != CombatState.InProgress) {
                return;
            }

            JAFUnit unit = TXC.TurnController.GetCurrentUnit();
            if (unit == null) {
                return;
            }
            int stance = (int)(unit.Stance);

            foreach (JAFTileModel tile in MissionModel.Instance.Grid.Tiles) {
                for (int i = 0; i < 4; ++i) {
                    TileWall wall = tile.Levels[stance].Walls[i];
                    if ((!LoS && wall.Property.BlockMovement) || (LoS && wall.Property.BlockLoS)) {
                        UnitDirections direction = JAFTileModel.GridDirectionToView(DirectionHelper.WallIndexToDirection(i));
                        Vector3 pos = JAFTileModel.GetVectorInDirection(direction) * 0.3f;

                        Gizmos.color = Color.red;
                        if (!LoS) {
                            Gizmos.color = Color.blue;
                        }

                        Gizmos.DrawCube(tile.View.GetObjectPosition() + Vector3.up * TXSetup.blockSize.y * stance + pos, new Vector3(0.1f, TXSetup.blockSize.y, 0.1f));
                    }
                }

                if ((!LoS && tile.Levels[stance].Center.BlockMovement) || (LoS && tile.Levels[stance].Center.BlockLoS)) {
                    Gizmos.color = Color.red;
                    if(!LoS) {
                        Gizmos.color = Color.blue;
                    }
                    Gizmos.DrawSphere(tile.View.GetObjectPosition(), 0.5f);
                } else {
                    if (!LoS && tile.IsBlockedForMovementByAnybody()) {
                        Gizmos.color = Color.white;
                        Gizmos.DrawSphere(tile.View.GetObjectPosition(), 0.5f);
                    }
                }
            }
        }
        #endregion
        #region Exit Game
        public static void ExitGame() {
            TXC.GameManager.ClearGame();
            Application.LoadLevel(Scenes.MainMenu);
        }
        #endregion



    }


}
