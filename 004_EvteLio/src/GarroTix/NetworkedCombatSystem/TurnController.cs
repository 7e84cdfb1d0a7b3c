/*
 * Drives turn order in combat. It keeps an index into the player list for whose turn it is, and an
 * index into that player's unit list for which unit acts. Both are resolved through the shared
 * player manager and game model on every read. Ending a unit's turn is deferred: callers queue a
 * finish that ProcessQueues runs later. That finish advances to the next living unit or, when none
 * is left, to the next player, spending extra turns first. It then counts the turn, refills action
 * points and notifies the game model. The game-over check counts living units per faction and sets
 * the combat state and each player's result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Diagnostics;

using Random = UnityEngine.Random;

using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Entities.Items;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Serialization;

namespace GarroTix.NetworkedCombatSystem
{
    [System.Serializable]
    public class TurnController : ISerializable
    {
        /// <summary>
        /// This is a position in Players, not a player id. It stays -1 until Start, and until then
        /// GetCurrentPlayer returns null.
        /// </summary>
        protected int currentPlayerNum = -1; // Player # that is in turn
        /// <summary>
        /// This is a position in the list GetUnitsByPlayer returns for the current player.
        /// Advancing skips dead units, and a position past the end makes GetCurrentUnit return
        /// null.
        /// </summary>
        protected int currentUnitNum = 0; // Unit # that is in turn
        protected int turnsCount = 0;
        /// <summary>
        /// These are ids, not positions. They are recorded only when the player changes, and -1
        /// means no switch has happened yet.
        /// </summary>
        protected int previousPlayerId = -1;
        protected int previousUnitId = -1;

        // First player (optional)
        protected Player firstPlayer = null;

        /// <summary>
        /// At most one action waits here; queuing again replaces it, and the field is left out of
        /// serialization.
        /// </summary>
        [NonSerialized]
        protected TCQueueData queuedAction = null;

        // Constructors

        protected TurnController(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Deserialize(this, info, context);
        }

        public TurnController()
        { 
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Serialize(this, info, context);
        }

        /// <summary>
        /// The player is looked up by id through the player manager on each read.
        /// </summary>
        public Player PreviousPlayer
        {
            get
            {
                if (previousPlayerId != -1)
                {
                    return TXI.PlayerManager.GetPlayerById(previousPlayerId);
                }
                else
                {
                    return null;
                }
            }
        }

        public GameUnit PreviousUnit
        {
            get
            {
                if (previousUnitId != -1)
                {
                    return GameModel.Instance.GetUnit(previousUnitId);
                }
                else
                {
                    return null;
                }
            }
        }

        public List<Player> Players
        {
            get { return TXI.PlayerManager.Players;}
        }

        public List<GameUnit> Units
        {
            get { return GameModel.Instance.Units;}
        }

        public int TurnsCount
        {
            get { return turnsCount; }
        }

        /// <summary>
        /// Throws if there are no players or no units. Order matters: InitValues must set the
        /// player position before GetCurrentPlayer reads it. The opening refill passes nextTurn
        /// false. The current unit's turn start comes last. currentUnitNum is not touched here, so
        /// it keeps its field value, 0 on a new instance.
        /// </summary>
        public void Start(Player firstPlayer)
        {
            if (Players.Count == 0)
            {
                throw new Exception("No players exist in model");
            }
            if (Units.Count == 0)
            {
                throw new Exception("No units exist in model");
            }
            this.firstPlayer = firstPlayer;
            InitValues();
            Player curPlayer = GetCurrentPlayer();
            ResetAllUnitsIAPForPlayer(curPlayer, false);
           
            CallUnitTurnStarted();
        }

        public Player GetCurrentPlayer()
        {
            if (currentPlayerNum >= 0)
            {
                return Players[currentPlayerNum];
            }
            else
            {
                return null;
            }
        }

        public bool PlayerCanGo(Player player)
        {
            return GetCurrentPlayer() == player;
        }

        /// <summary>
        /// Before any switch this is true. After one, it is true when the current player differs
        /// from the one recorded at that switch, so it is false while an extra turn keeps the same
        /// player.
        /// </summary>
        public bool IsNewPlayerTurn()
        {
            if (previousPlayerId == -1)
            {
                return true;
            }
            else
            {
                return (previousPlayerId != GetCurrentPlayer().Id);
            }
        }

        /// <summary>
        /// A negative position, or one at or beyond the list length, gives null; for example,
        /// position 3 for a player with 3 units.
        /// </summary>
        public GameUnit GetCurrentUnit(Player pl)
        {
            if (currentUnitNum >= 0)
            {
                ArrayList units = TXI.GameModel.GetUnitsByPlayer(pl);

                if (currentUnitNum > units.Count - 1)
                {
                    return null;
                }

                return units[currentUnitNum] as GameUnit;
            }
            else
            {
                return null;
            }
        }


        public GameUnit GetCurrentUnit()
        {
            return GetCurrentUnit(GetCurrentPlayer());
        }

        /// <summary>
        /// The finish is queued only when the unit has no action points left, so a unit with IAP 2
        /// queues nothing.
        /// </summary>
        public void UnitRemoveIAPQueued(GameUnit unit)
        {
            if (unit.IAP <= 0) // to prevent multiple actions queued at once
            {
                queuedAction = new FinishUnitTurnData();
            }
        }

        public void FinishUnitTurnQueued()
        {
            queuedAction = new FinishUnitTurnData();
        }

        public bool HasNextTurnQueued()
        {
            return (queuedAction != null);
        }

        public void ProcessQueues()
        {

            // The action runs before the field is cleared, and its Execute performs the whole unit
            // or player switch through the global controller.
            if (queuedAction != null)
            {
                queuedAction.Execute();
                queuedAction = null;
            }
        }

        // "ignoreFactionNoUnits" is actual in GUI-menu combat (when player fights with some NPC's)
        public void CheckGameOverByPlayersDeadState()
        {
            CheckGameOverByPlayersDeadState(false, false);
        }

        /// <summary>
        /// Counts living units that have a controller; units whose Controller is None are ignored.
        /// Draw is checked first, then an empty Player faction, then an empty Enemy faction. Example:
        /// 0 Player units and 3 Enemy units with both flags false gives Finished, with Player-faction
        /// players lost and all others won. If neither side is empty, State is left unchanged.
        /// </summary>
        public void CheckGameOverByPlayersDeadState(bool ignoreFaction1NoUnits, bool ignoreFaction2NoUnits)
        {
            // live_factor1 counts Player-faction units and live_factor2 counts Enemy-faction
            // units. Units of any other faction count toward neither.
            int live_factor1 = 0;
            int live_factor2 = 0;
            foreach (GameUnit un in Units)
            {
                if (un.IsDead()) continue;
                
                if (un.Controller == UnitControllerType.None) continue;

                if (un.Faction == UnitFaction.Player) live_factor1++;
                if (un.Faction == UnitFaction.Enemy) live_factor2++;
            }

            // Each flag stops its own side's emptiness from ending combat. With
            // ignoreFaction1NoUnits true and 0 Player units, only an empty Enemy side finishes the
            // fight.
            if (live_factor1 == 0 && !ignoreFaction1NoUnits && live_factor2 == 0 && !ignoreFaction2NoUnits)
            {
                GameModel.Instance.State = CombatState.Draw;
            }
            else if (live_factor1 == 0 && !ignoreFaction1NoUnits)
            {
                // Player has no units
                GameModel.Instance.State = CombatState.Finished;
                // Set WON|LOST states
                foreach (Player dr in Players)
                { 
                    // Every player outside the Player faction is set as won here, not only those
                    // in the Enemy faction.
                    if (dr.Faction == UnitFaction.Player)
                    {
                        TXI.PlayerManager.SetPlayerLost(dr);
                    }
                    else 
                    {
                        TXI.PlayerManager.SetPlayerWon(dr);
                    }
                }
            }
            else if (live_factor2 == 0 && !ignoreFaction2NoUnits)
            {
                // Anyone else has no units
                GameModel.Instance.State = CombatState.Finished;
                // Set WON|LOST states
                foreach (Player dr in Players)
                {
                    if (dr.Faction == UnitFaction.Enemy)
                    {
                        TXI.PlayerManager.SetPlayerLost(dr);
                    }
                    else 
                    {
                        TXI.PlayerManager.SetPlayerWon(dr);                       
                    }
                }
            }
        }

        /// <summary>
        /// All four must hold: the unit is alive, its owner has the turn, it sits at that owner's
        /// current unit position, and it has action points left.
        /// </summary>
        public virtual bool UnitCanGo(GameUnit unit)
        {
            Player pl = unit.OwnerPlayer;
            return !unit.IsDead() &&
                pl == GetCurrentPlayer() &&
                GetCurrentUnit(pl) == unit &&
                unit.IAP > 0;
        }

        /// <summary>
        /// This zeroes the current unit's action points before UnitRemoveIAPQueued, which queues a
        /// finish once IAP is at or below zero.
        /// </summary>
        public virtual void EndTurn()
        {
            GameUnit gameUnit = TXI.TurnController.GetCurrentUnit();
            gameUnit.SetIAP(0);
            UnitRemoveIAPQueued(gameUnit);            
        }


        protected virtual void InitValues()
        {
            currentPlayerNum = PickFirstTurnNumber();
            turnsCount = 0;
        }

        protected virtual void FinishPlayerTurn(bool forced)
        {
            // The outgoing player and unit are captured before SwitchToNextTurn moves the
            // positions, so the handler can record them and pass them to the game model.
            Player oldPlayer = GetCurrentPlayer();
            GameUnit oldUnit = GetCurrentUnit();
            SwitchToNextTurn();
            HandleFinishPlayerTurn(oldUnit, oldPlayer, forced);
        }

        /// <summary>
        /// An extra turn is spent by keeping the same player position. Otherwise the position
        /// advances and wraps: with 3 players, position 2 becomes 0. The unit position restarts at
        /// the first living unit, or 0 when no unit is alive.
        /// </summary>
        protected virtual void SwitchToNextTurn()
        {
            // Select next turn num to use
            Player oldPlayer = GetCurrentPlayer();
            if (oldPlayer.ExtraTurns > 0)
            {
                oldPlayer.ExtraTurns -= 1;
            }
            else
            {
                if (currentPlayerNum < Players.Count - 1)
                {
                    currentPlayerNum++;
                }
                else
                {
                    // Take first turn
                    currentPlayerNum = 0;
                }
            }

            // Starting from -1 lets the increment in SwitchToNextUnit begin the search at position
            // 0.
            currentUnitNum = -1;
            if (!SwitchToNextUnit())
            {
                // With no living unit, position 0 is used, and GetCurrentUnit may then return a
                // dead unit or null.
                currentUnitNum = 0;
            }
        }


        /// <summary>
        /// The queued FinishUnitTurnData reaches this method. If no living unit follows, the old
        /// position is restored so that FinishPlayerTurn reads the unit that just acted, instead of
        /// null from the list count.
        /// </summary>
        protected virtual void FinishUnitTurnHandler()
        {  
            int oldUnitNum = currentUnitNum;
            if (!SwitchToNextUnit())
            {
                currentUnitNum = oldUnitNum;
                FinishPlayerTurn(false);
            }
        }

        protected void HandleFinishPlayerTurn(GameUnit oldUnit, Player oldPlayer, bool forced)
        {
            // turnsCount rises once per player switch, including an extra turn, not once per unit
            // turn.
            turnsCount++;
            Player p = GetCurrentPlayer();
            // The new player's units are refilled with nextTurn true, unlike the opening refill in
            // Start.
            ResetAllUnitsIAPForPlayer(p, true);

            previousPlayerId = oldPlayer.Id;
            if (oldUnit != null)
            {
                previousUnitId = oldUnit.Id;
            }
            else
            {
                previousUnitId = -1;
            }
            // Previous ids are recorded before the game model is notified, and the new unit's turn
            // starts only after that notice.
            GameModel.Instance.OnNextPlayerTurn(oldPlayer, p, forced);

            CallUnitTurnStarted();
        }

        private void ResetAllUnitsIAPForPlayer(Player pl, bool nextTurn)
        {
            ArrayList units = TXI.GameModel.GetUnitsByPlayer(pl);

            for (int i = 0; i < units.Count; i++)
            {
                GameUnit un = units[i] as GameUnit;
                // Dead units are skipped, so their action points stay as they were.
                if (!un.IsDead())
                {
                    un.ResetIAP(nextTurn);
                }
            }
        }

        /// <summary>
        /// The position moves at least one step, then past dead units. On failure it is left at the
        /// list count, for example 3 for a 3-unit list, so callers must reset it.
        /// </summary>
        protected virtual bool SwitchToNextUnit()
        {
            ArrayList units = TXI.GameModel.GetUnitsByPlayer(GetCurrentPlayer());
            currentUnitNum++;
            while (currentUnitNum < units.Count)
            {
                GameUnit unit = units[currentUnitNum] as GameUnit;
                if (!unit.IsDead())
                {
                    return true;
                }
                else
                {
                    currentUnitNum++;
                    continue;
                }
            }

            return false;
        }

        private void CallUnitTurnStarted()
        {
            GameUnit unit = GetCurrentUnit();

            // Nothing happens when no unit is at the current position or that unit is dead.
            if (unit != null)
            {
                if (!unit.IsDead())
                {                    
                    unit.OnTurnStarted();
                }
            }
        }

        private int PickFirstTurnNumber()
        {
            // The requested first player is matched to its position by id. With no request, the
            // first list entry starts.
            if (firstPlayer == null) return 0;

            for (int i = 0; i < Players.Count; i++)
            { 
                if (Players[i].Id == firstPlayer.Id)
                {
                    firstPlayer = null; // Use once
                    return i;
                }
            }

            // When no player has that id, the error is logged and position 0 is used.
            Debug.LogError("Got a requirement for the first player with id " + firstPlayer.Id + " but player with such id is not found in the players list !");
            return 0;
        }

        
        

        // Classes

        protected abstract class TCQueueData
        {
            public abstract void Execute();
        }

        /// <summary>
        /// Both queuing methods create this action kind.
        /// </summary>
        protected class FinishUnitTurnData : TCQueueData
        {
            public FinishUnitTurnData()
            { 
            }

            public override void Execute()
            {
                // The call goes through the global controller, not necessarily the instance that
                // queued the action.
                TXI.TurnController.FinishUnitTurnHandler();
            }
        }
    }
}
