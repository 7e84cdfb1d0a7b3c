/*
 * Switches the mission between the free-movement GamePhase and the turn-based CombatPhase, and
 * holds back end-of-turn until running commands have finished. A lazily created singleton keeps a
 * three-value state. TryStartCombatPhase and TryEndTurn either act at once or, while blocking
 * commands still run, stop user input and enter a waiting state. OnCommandFinished, registered by
 * Init and removed by Reset, re-checks on each CommandFinished message and completes the pending
 * action. Init must run before a waiting state can ever resolve. Starting combat also spreads
 * player units that share a tile onto nearby free tiles.
 */
using System.Collections.Generic;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model.Phases;
using static EvteLio.Tx.TXI;
using static EvteLio.Tx.TXC;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Pathfinding;
using EvteLio.Tx.Commands;
using EvteLio.Tx.AnimationSystem;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Messages;
using EvteLio.Tx.Commands.Messages;

namespace EvteLio.Tx.Combat
{
    public class CombatPhaseManager
    {
        /// <summary>
        /// Sent to the mission entity once combat has begun; it carries no data.
        /// </summary>
        public class CombatPhaseStarted : ClientMessage
        {
        }

        /// <summary>
        /// Sent to the mission entity when TryStopCombatPhase returns to GamePhase.
        /// </summary>
        public class CombatPhaseStopped : ClientMessage
        {
        }

        /// <summary>
        /// Supplied to TryEndTurn and invoked once no other command blocks the end of the turn.
        /// </summary>
        public delegate void EndTurnDelegate();

        /// <summary>
        /// Any value other than None makes CheckCombatPhaseShouldStart, TryStopCombatPhase,
        /// TryStartCombatPhase and TryEndTurn refuse new requests.
        /// </summary>
        private enum State
        {
            None,
            WaitingEndTurn,
            WaitingCombatStart
        }

        static CombatPhaseManager instance = null;
        /// <summary>
        /// Created on first access; the constructor is private, so this property is the only way to
        /// obtain the manager.
        /// </summary>
        public static CombatPhaseManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CombatPhaseManager();
                }
                return instance;
            }
        }
        CombatPhaseManager()
        {
        }

        /// <summary>
        /// Overwritten by each accepted TryEndTurn call and invoked by DoEndTurn.
        /// </summary>
        EndTurnDelegate endTurnCallback = null;

        State state = State.None;

        /// <summary>
        /// Reached either directly from TryStartCombatPhase or from OnCommandFinished after the
        /// last move ends. It restarts input that TryStartCombatPhase may have stopped.
        /// </summary>
        private void StartCombatPhase()
        {
            // Runs first so that no two units share a tile when combat begins.
            FixMultipleTilesUnits();

            InputManager.StartUserInput();

            ActorControllerInplace.combatLayerValue = 1f;
            // Clears WaitingCombatStart so later requests are accepted again.
            state = State.None;
            MissionModel.Instance.SetPhase(new CombatPhase());
			MissionModel.Instance.ResetMultipleSelectedUnits();
            TXI.CommandManager.SendEntityMessage(MissionModel.Instance, new CombatPhaseStarted());
        }

        private void DoEndTurn()
        {
            // The state is reset before the callback runs, so a callback that issues new requests
            // is not refused.
            state = State.None;
            endTurnCallback();
        }

        /// <summary>
        /// Skips EndTurnCommand instances. Any other command not yet Finished delays the turn end.
        /// An empty list gives true.
        /// </summary>
        private bool CheckEndTurnCanStart()
        {
            List<Command> runningCommands = TXI.CommandManager.GetRunningCommands<Command>();

            foreach (Command runningCommand in runningCommands)
            {
                if (runningCommand is EndTurnCommand)
                {
                    continue;
                }
                if (runningCommand.State != Command.CommandStates.Finished)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only move commands matter here. The result is true when there are none or all of them
        /// are Finished.
        /// </summary>
        private bool CheckCombatPhaseCanStart()
        {
            List<MoveUnitCommand> runningCommands = TXI.CommandManager.GetRunningCommands<MoveUnitCommand>();
            foreach (MoveUnitCommand runningCommand in runningCommands)
            {
                if (runningCommand.State != Command.CommandStates.Finished)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Handles every CommandFinished system message. In WaitingCombatStart only a finished
        /// MoveUnitCommand triggers a re-check, and the message data must be a dictionary with a
        /// "command" entry for the cast to work. In WaitingEndTurn any finished command triggers a
        /// re-check. In None the message is ignored.
        /// </summary>
        private void OnCommandFinished(EvteLio.Tx.Messages.Message message)
        {
            if (state == State.WaitingCombatStart)
            {
                if (!(((Dictionary<string, object>)message.MessageData)["command"] is MoveUnitCommand))
                {
                    return;
                }
                if (!CheckCombatPhaseCanStart())
                {
                    return;
                }
                StartCombatPhase();
            } else if (state == State.WaitingEndTurn)
            {
                if (!CheckEndTurnCanStart())
                {
                    return;
                }
                DoEndTurn();
            }
        }

        /// <summary>
        /// Skips units whose IsFree returns true. If other player units share a unit's SafeTile,
        /// the unit is posed on that tile again and the others are moved to free tiles found by
        /// GetFreeTileFrom.
        /// </summary>
        private void FixMultipleTilesUnits()
        {
            List<JAFUnit> units = MissionModel.Instance.GetAllAliveUnitsOnBoard();
            foreach (JAFUnit unit in units)
            {
                if (unit.IsFree())
                {
                    continue;
                }

                JAFTileModel tile = unit.SafeTile;
                List<JAFUnit> otherUnitsOnTheSameTile = GetOtherUnitsOnThisTile(unit, tile);
                if (otherUnitsOnTheSameTile.Count == 0)
                {
                    continue;
                }

                tile.PoseUnit(unit);
                Debug.LW("Other units on the same tile count: " + otherUnitsOnTheSameTile.Count + "; With unit: " + unit.Dump());
                PoseOtherUnitsAround(tile, otherUnitsOnTheSameTile);
            }

        }

        /// <summary>
        /// Compares only alive player-faction units, matching them by SafeTileId and excluding the
        /// unit itself.
        /// </summary>
        private List<JAFUnit> GetOtherUnitsOnThisTile(JAFUnit unit, JAFTileModel tileModel)
        {
            List<JAFUnit> result = new List<JAFUnit>();
            var aliveUnits = MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Player);
            foreach (JAFUnit other in aliveUnits)
            {
                if (other == unit)
                {
                    continue;
                }

                if (other.SafeTileId == tileModel.Id)
                {
                    result.Add(other);
                }
            }
            return result;
        }

        private void PoseOtherUnitsAround(JAFTileModel tile, List<JAFUnit> units)
        {
            foreach (JAFUnit unit in units)
            {
                // A fresh search from the shared tile is run for each displaced unit.
                JAFTileModel nextTile = GetFreeTileFrom(tile);
                if (nextTile == null)
                {
                    // If no tile is found, the unit is logged and left in place, and the loop
                    // continues.
                    Debug.LogError("Cannot find free tile to pose unit ! Should not happen! " + unit.Dump());
                    continue;
                }

                nextTile.PoseUnit(unit, false);
                unit.View.ForceUpdatePosition();
            }
        }

        /// <summary>
        /// Runs a wave search from tile with a null unit. The first delegate returns the negation
        /// of "tile2 is empty, not blocked for movement and accessible from tile1". The result is
        /// the first wave node whose tile is not the start, or null when the wave holds only the
        /// start.
        /// </summary>
        private JAFTileModel GetFreeTileFrom(JAFTileModel tile)
        {
            Dictionary<int, WavePathNode> resultWave;
            PathHelper.Instance.Search(
                null,
                tile,
                -1,
                delegate(JAFUnit unit, JAFTileModel tile1, JAFTileModel tile2)
                {
                    return !(tile2.IsEmpty() && !tile2.IsBlockedForMovementByAnybody() && tile1.IsAccessible(tile2, 2, TileAccessFlags.None));
                },
                delegate(JAFUnit unit, JAFTileModel tile2)
                {
                    return tile2 != tile;
                },
                out resultWave);

            foreach (WavePathNode node in resultWave.Values)
            {
                if (node.Tile != tile)
                {
                    return node.Tile;
                }
            }
            return null;
        }

        /// <summary>
        /// Reset removes the subscription again.
        /// </summary>
        public void Init()
        {
            MessageBroker.Instance.AddSubscriber(SystemQueues.SystemMessages, new List<object>() { SystemMessages.CommandFinished }, new MessageDelegate(OnCommandFinished));
        }

        public void Reset()
        {
            MessageBroker.Instance.RemoveSubscriber(new MessageDelegate(OnCommandFinished));
        }

        /// <summary>
        /// Refuses while a request is pending. With a unit, only that unit's line of sight counts;
        /// with null, any player unit's does. Returns true only during GamePhase.
        /// </summary>
        public bool CheckCombatPhaseShouldStart(JAFUnit unit)
        {
            if (state != State.None)
            {
                return false;
            }
            bool hasSpottedEnemy = false;
            if (unit != null)
            {
                hasSpottedEnemy = unit.HasSpottedEnemyInLoS();
            } else
            {
                hasSpottedEnemy = MissionModel.Instance.UnitsHaveEnemiesInLos(UnitFaction.Player);
            }
            bool res = MissionModel.Instance.IsPhase<GamePhase>() && hasSpottedEnemy;

            return res;
        }

        /// <summary>
        /// Stops only move commands that are Processing and have not yet received a stop signal. It
        /// then halts on-hold view movement for every alive player unit.
        /// </summary>
        public void StopAllMovement()
        {
            List<MoveUnitCommand> runningCommands = TXI.CommandManager.GetRunningCommands<MoveUnitCommand>();
            foreach (MoveUnitCommand runningCommand in runningCommands)
            {
                if (runningCommand.State != Command.CommandStates.Processing || runningCommand.StopSignalReceived)
                {
                    continue;
                }
                TXI.CommandManager.StopCommand(runningCommand);
            }

            var playerUnits = MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Player);
            foreach (JAFUnit unit in playerUnits)
            {
                unit.View.MovementHandler.StopMovementOnHold();
            }
        }

        /// <summary>
        /// Acts only when idle and on the player's turn. Combat ends when no enemies are alive, or
        /// when the counter is at least 2 and no enemy is visible now. Otherwise the counter is
        /// reset when an enemy is seen and incremented when none is. Starting from 0 with no
        /// visible enemies, the first two calls raise it to 2, and the third call ends combat.
        /// </summary>
        public bool TryStopCombatPhase()
        {
            if (state != State.None)
            {
                return false;
            }
            Player currentPlayer = TXC.TurnController.GetCurrentPlayer();
            if (currentPlayer.Faction != UnitFaction.Player)
            {
                return false;
            }
            bool resBool = false;
            if (MissionModel.Instance.IsPhase<CombatPhase>())
            {
                bool hasEnemiesVisible = MissionModel.Instance.UnitsHaveEnemiesInLos(UnitFaction.Player);
                bool hasEnemiesAlive = MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Enemy).Count != 0;

                if (!hasEnemiesAlive || (MissionModel.Instance.TurnsWithoutVisibleEnemies >= 2 && !hasEnemiesVisible))
                {
                    resBool = true;
                } else if (hasEnemiesVisible)
                {
                    MissionModel.Instance.TurnsWithoutVisibleEnemies = 0;
                }
                else
                {
                    MissionModel.Instance.TurnsWithoutVisibleEnemies++;
                }
            }

            if (resBool)
            {
                // Cleared so that the next combat starts counting from zero.
                MissionModel.Instance.TurnsWithoutVisibleEnemies = 0;
                MissionModel.Instance.SetPhase(new GamePhase());
                TXI.CommandManager.SendEntityMessage(MissionModel.Instance, new CombatPhaseStopped());
                ActorControllerInplace.combatLayerValue = 0f;
            }

            return resBool;
        }

        /// <summary>
        /// Stops movement first; if any move is still unfinished, input is stopped and the start is
        /// completed later by OnCommandFinished.
        /// </summary>
        public void TryStartCombatPhase()
        {
            if (state != State.None)
            {
                return;
            }

            StopAllMovement();

            if (!CheckCombatPhaseCanStart())
            {
                state = State.WaitingCombatStart;
                InputManager.StopUserInput();
                return;
            }

            StartCombatPhase();
        }

        /// <summary>
        /// Calls rejected while a request is pending are dropped, and their callback is never
        /// invoked.
        /// </summary>
        public void TryEndTurn(EndTurnDelegate callback)
        {
            if (state != State.None)
            {
                return;
            }

            // Stored even when deferred, because OnCommandFinished calls it later through
            // DoEndTurn.
            endTurnCallback = callback;

            if (!CheckEndTurnCanStart())
            {
                state = State.WaitingEndTurn;
                InputManager.StopUserInput();
                return;
            }

            DoEndTurn();
        }
    }
}
