/*
 * Creates a unit of a given faction on a requested tile and tells the client it has spawned. If
 * that tile is occupied or blocked, it spawns on a nearby free tile instead. The tile id is turned
 * into a tile in the constructor. StartCommand calls FindTileToSpawn only when needed, adds the
 * unit through MissionModel, places it and sets its facing. For units outside the player faction,
 * it then checks whether combat should start.
 */
using EvteLio.Tx.Combat;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Pathfinding;
using static EvteLio.Tx.TXC;
using static EvteLio.Tx.TXI;
using System.Collections.Generic;
using GarroTix.NetworkedCombatSystem;

namespace EvteLio.Tx.Commands
{
    //
    // Server command
    //

    public class SpawnUnitCommand : Command
    {
        /// <summary>
        /// Starts as the requested tile and may be replaced by the fallback tile in StartCommand.
        /// </summary>
        private JAFTileModel tile;
        private UnitDirections direction;

        // Unit
        private UnitID unitID;
        private UnitFaction faction;
        private string name;

        public SpawnUnitCommand(int tileId, UnitDirections direction,
            UnitFaction faction, UnitID unitID, string name)
        {
            // The tile lookup happens at construction time, not when the command runs.
            this.tile = MissionModel.Instance.GetTile(tileId);
            this.direction = direction;
            this.faction = faction;
            this.unitID = unitID;
            this.name = name;
        }

        /// <summary>
        /// Returns the first search result whose tile is not the requested one, or null when the
        /// search yields no other tile.
        /// </summary>
        private JAFTileModel FindTileToSpawn()
        {
            // Search the surroundings for a free tile
            Dictionary<int, WavePathNode> dict;
            // The first predicate is the negation of this: the neighbour is empty, not blocked for
            // movement by anyone, and accessible from the previous tile. The second predicate is
            // true on every tile except the start.
            PathHelper.Instance.Search(null, tile, -1, (unit, tile1, tile2) =>
            {
                // Check if tile is empty and if it is accessible
                return !(
                    tile2.IsEmpty() && !tile2.IsBlockedForMovementByAnybody()
                    && tile1.IsAccessible(tile2, 2, TileAccessFlags.None));
            }, (unit, tile2) =>
            {
                // Stop on any tile but the start one
                return tile2 != tile;
            }, out dict);

            // Take first tile available
            foreach (WavePathNode node in dict.Values)
            {
                if (node.Tile != tile)
                    return node.Tile;
            }

            return null;
        }

        protected override void StartCommand()
        {
            JAFTileModel requestedTile = tile;
            // The search runs only when the requested tile is occupied or blocked. Otherwise the
            // unit spawns exactly where asked.
            if (!tile.IsEmpty() || tile.IsBlockedForMovementByAnybody())
            {
                tile = FindTileToSpawn();
            }

            // A null tile means the search found no alternative. The log keeps the originally
            // requested tile, because tile has been overwritten.
            if(tile == null)
            {
                Debug.LW("Cannot spawn unit as the tile is busy: " + requestedTile);
                ApplyTransition(CommandTransitions.exitedWithError);
                FinishCommand();
                return;
            }

            Player player = TXI.PlayerManager.GetPlayerByFaction(faction);

            // The identifier string is built from the faction and the final tile's id. For
            // example, a unit whose faction prints as X, placed on tile 12, gets "unit_X_12".
            JAFUnit unit = MissionModel.Instance.AddGameUnit(
                player, unitID, name, string.Empty, "unit_" + faction + "_" + tile.Id, null);

            tile.PoseUnit(unit);

            // A requested direction of None means the facing is chosen at random.
            if (direction == UnitDirections.None)
            {
                unit.Direction = DirectionHelper.RandomDirection;
            }
            else
            {
                unit.Direction = direction;
            }

            // Only non-player spawns trigger the check. It passes null, not the new unit.
            if (unit.Faction != UnitFaction.FF_Player)
            {
                // It is possible an enemy unit appears in front of
                // this unit! We check this here
                bool shouldCombat = CombatPhaseManager.Instance.CheckCombatPhaseShouldStart(null);
                if(shouldCombat)
                {
                    CombatPhaseManager.Instance.TryStartCombatPhase();
                }
            }

            // The spawn message is sent whether or not combat was started.
            SendClientMessage(new UnitSpawned(unit));
        }

        public class UnitSpawned : ClientMessage
        {
            private JAFUnit unit;

            public UnitSpawned(JAFUnit unit)
            {
                this.unit = unit;
            }

            public JAFUnit Unit
            {
                get { return unit; }
            }
        }
    }
}
