using EvteLio.Tx.Combat;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Pathfinding;
using static EvteLio.Tx.TXC;
using static EvteLio.Tx.TXI;
using System;
using System.Collections.Generic;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.NetworkedCombatSystem.Model.Phases;

namespace EvteLio.Tx.Commands
{
    //
    // Server command
    //

    public class MoveUnitCommand : Command 
    {
        // Destination tile, the tile the client clicked on
        private JAFTileModel tile;

        // Calculate path, which is what we really move to
        private List<GamePathNode> path;

        /// <summary>
        /// Pending path set by UpdateDestination and applied on the next NextTile. It starts on the
        /// tile the unit is about to stand on, and is null when no redirect is waiting.
        /// </summary>
        private List<GamePathNode> redirectPath;

        // Start move index inside the path
        private int startMoveIndex;

        // Remove action points if not in player control?
        private bool removeAP;

        // Multiple movement
        private bool multipleMode;

        public MoveUnitCommand(JAFTileModel tile, bool multipleMode = false)
        {
            this.tile = tile;
            this.multipleMode = multipleMode;
        }

        /// <summary>
        /// Releases the two tiles this command still blocks: the tile just left and the one the
        /// unit now stands on.
        /// </summary>
        private void StopMovement(JAFTileModel previousTile, JAFTileModel currentTile,
            Command.CommandTransitions transition)
        {
            previousTile.UnblockForMovement(Unit);
            currentTile.UnblockForMovement(Unit);
            ApplyTransition(transition);

            SendClientMessage(new MovementStopped());
        }

        private void TryHoldMovement()
        {
            // When a unit is moving, if another unit of the same player is moving too,
            // ask him to hold up until our unit has finished moving.
            // This way, units do not collide each other, or pass each other on a path.

            if (Unit.Controller != UnitControllerType.Player)
                return;

            // No holding in combat mode
            if (MissionModel.Instance.IsPhase<CombatPhase>())
                return;

            // At most one HoldMovement is sent, however many other player units are moving.
            List<MoveUnitCommand> movements = TXI.CommandManager.GetRunningCommands<MoveUnitCommand>();
            foreach (MoveUnitCommand move in movements)
            {
                if (move == this)
                    continue;

                // Moves that are not executing, or that are already told to stop, do not make this
                // unit wait.
                if (move.State != CommandStates.executing || move.StopSignalReceived)
                    continue;

                if (move.Unit.Controller == UnitControllerType.Player)
                {
                    SendClientMessage(new HoldMovement());
                    break;
                }
            }
        }

        protected override void StartCommand()
        {
            // Read once at start, so a move begun outside combat never removes IAP on later steps.
            removeAP = MissionModel.Instance.IsPhase<CombatPhase>();

            // Find path
            if (!multipleMode)                                  // single mode  ==> we start from the unit tile
                path = CalculatePath(Unit, Unit.Stance, Tile);
            else                                                // multi mode   ==> we start from the unit tile, ignoring the unit
                path = CalculatePath(Unit.SafeTile, Tile);

            // The path includes the start tile, so at least two nodes are needed for one step. A
            // target equal to the unit's own tile or an unreachable target ends up here.
            if (path.Count < 2)
            {
                Debug.LW("No path ! Unit: " +  Unit.Dump() + "; Wanted tile: " + Tile);
                TryHoldMovement();
                ApplyTransition(CommandTransitions.exitedWithError);
                FinishCommand();
                return;
            }

            // Hack (JAF only): We need to make sure the unit is allowed
            // to stand on the first tile. This is a hack because of our units.
            path[0].Tile.BlockForMovement(Unit);
            // Both tiles are blocked before the unit is moved, so no other unit can claim them in
            // between.
            path[1].Tile.BlockForMovement(Unit);

            // Move the unit from the first tile to the second one

            path[0].Tile.RemoveUnit(Unit);
            // The model moves one tile ahead of the client. The cost of the first step is paid at
            // once.
            path[1].Tile.PoseUnit(Unit);
            if (removeAP)
                Unit.RemoveIAP(path[1].MoveCost);

            // Index 0 while the unit already stands on path[1]. ContinueMovement increments first,
            // so after each NextTile the unit is at path[startMoveIndex].
            startMoveIndex = 0;
            SendClientMessage(new MovementStarted(path));
        }

        private void ContinueMovement()
        {
            // The client reports that it reached path[startMoveIndex], where the model already
            // placed the unit.
            startMoveIndex++;
            JAFTileModel prevtile = path[startMoveIndex - 1].Tile;
            JAFTileModel tile = path[startMoveIndex].Tile;

            // Should we start the combat?
            bool shouldCombat = CombatPhaseManager.Instance.CheckCombatPhaseShouldStart(Unit);
            if (shouldCombat)
            {
                StopMovement(prevtile, tile, CommandTransitions.exitedWithError);
                CombatPhaseManager.Instance.TryStartCombatPhase();
                return;
            }

            // We receive order to stop movement from another command,
            // to switch to another tile or leave the grid.
            if (base.StopSignalReceived)
            {
                StopMovement(prevtile, tile, CommandTransitions.exitedWithError);
                return;
            }

            // We receive order to move to another tile in the middle of a movement,
            // and we have updated our path accordingly
            // We can fall in both the completed and the next scenario so we need to check for this before
            if(redirectPath != null)
            {
                // The redirect path was computed from the tile the unit now stands on, so index 0
                // points to the same tile as the tile and prevtile variables read above.
                path = redirectPath;
                startMoveIndex = 0;
            }

            // Check if we are done with moving
            if(startMoveIndex == path.Count - 1)
            {
                // The destination is reached. Both tiles still blocked are released here.
                StopMovement(prevtile, tile, CommandTransitions.exitedNormally);
                return;
            }

            // Move to the next one
            JAFTileModel nextTile = path[startMoveIndex + 1].Tile;
            // The cost of entering the next tile is paid when the model moves there, one step
            // before the client shows it.
            int nextMoveCost = path[startMoveIndex + 1].MoveCost;

            // Can we move to this tile?
            if (!nextTile.CanPlaceUnit(Unit, !multipleMode))
            {
                // In single mode the tile check is strict (true); in multiple mode it is relaxed.
                TryHoldMovement();
                StopMovement(prevtile, tile, CommandTransitions.exitedWithError);
                return;
            }

            // Move to the next tute

            tile.RemoveUnit(Unit);
            nextTile.PoseUnit(Unit);

            if (removeAP)
                Unit.RemoveIAP(nextMoveCost);

            // Update blocked tiles
            prevtile.UnblockForMovement(Unit);
            // After the step, the unit blocks the tile it left and the tile it stands on; the tile
            // before those is freed.
            tile.BlockForMovement(Unit);
            nextTile.BlockForMovement(Unit);

            if (redirectPath == null) 
            {
                SendClientMessage(new MovementContinue());
            }
            else
            {
                // The redirect is consumed once the client has been sent the new path.
                SendClientMessage(new MovementRedirected(redirectPath));
                redirectPath = null;
            }
        }

        private void UpdateDestination(JAFTileModel tile)
        {
            if (((TileModel)Tile).Id == ((TileModel)tile).Id)
                return;

            // Client requesting to move to a tile during the movement.
            // During the last tile, the request is ignored.
            int nextIndex = startMoveIndex + 1;
            // Checks that a next node exists in the current path; otherwise the request is
            // ignored.
            if (nextIndex >= path.Count)
            {
                Debug.LogError("Called UpdateDistanation during the last tile !");
                return;
            }

            // Calculate new path from the next tile and check whether it is valid.
            // If not, the movement will be unchanged.
            JAFTileModel nextTile = path[nextIndex].Tile;
            // A new path that cannot make a step leaves the current path and destination
            // unchanged.
            List<GamePathNode> newPath = CalculatePath(Unit, Unit.Stance, nextTile, tile);
            if (newPath.Count < 2)
            {
                return;
            }

            // Save the new path.
            // It will be taken into account as soon as the movement reaches the next tile.
            // Those are resolved in ContinueMovement()
            redirectPath = newPath;
            // The destination changes now, so a repeated request for the same tile returns early,
            // even before the redirect has been applied.
            this.tile = tile;
        }

        //
        // Properties
        //

        public bool MultipleMovement
        {
            get { return multipleMode; }
        }

        public JAFUnit Unit
        {
            get { return GetEntity<JAFUnit>(); }
        }

        public JAFTileModel Tile
        {
            get { return tile; }
        }

        public List<GamePathNode> Path
        {
            get { return path; }
        }

        /// <summary>
        /// Starts the search from the unit's SafeTile.
        /// </summary>
        public static List<GamePathNode> CalculatePath(
            JAFUnit unit, UnitStance stance, JAFTileModel tile)
        {
            return CalculatePath(unit, stance, unit.SafeTile, tile);
        }

        /// <summary>
        /// Ignores any unit: standing stance and no start direction, so the moving unit does not
        /// block its own path in multiple mode.
        /// </summary>
        public static List<GamePathNode> CalculatePath(
            JAFTileModel tile1, JAFTileModel tile2)
        {
            GamePathNode targetPathNode = new GamePathNode(
                tile2, null, null, 0, 0, 0, TurnType.None, UnitDirections.None, false, false);

            GamePathNode root = new GamePathNode(
                tile1, null, targetPathNode, 0, 0, 0, TurnType.None, UnitDirections.None, false, false);

            // Calculate path.
            // Find the path, no waypoints.
            GamePathfinder.Instance.FindPath(null, UnitStance.Standing, tile1, root, targetPathNode);

            // Copied into a new list so the caller's path does not share the pathfinder
            // singleton's Solution list.
            List<GamePathNode> list = new List<GamePathNode>(GamePathfinder.Instance.Solution);

            return list;
        }

        public static List<GamePathNode> CalculatePath(
            JAFUnit unit, UnitStance stance,
            JAFTileModel startTile, JAFTileModel tile)
        {
            GamePathNode targetPathNode = new GamePathNode(
                tile, null, null, 0.0, 0, 0, TurnType.None, UnitDirections.None, false, false);

            GamePathNode root = new GamePathNode(
                startTile, null, targetPathNode, 0.0, 0, 0, TurnType.None, unit.Direction, false, false);

            GamePathfinder.Instance.FindPath(unit, stance, unit.SafeTile, root, targetPathNode);

            List<GamePathNode> list = new List<GamePathNode>(GamePathfinder.Instance.Solution);

            return list;
        }

        /// <summary>
        /// Same pathfinder arguments as the two-tile CalculatePath.
        /// </summary>
        public static List<GamePathNode> CalculateFastPath(JAFTileModel startTile, JAFTileModel tile)
        {
            GamePathNode targetPathNode = new GamePathNode(
                tile, null, null, 0, 0, 0, TurnType.None, UnitDirections.None, false, false);

            GamePathNode root = new GamePathNode(
                startTile, null, targetPathNode, 0, 0, 0, TurnType.None, UnitDirections.None, false, false);

            GamePathfinder.Instance.FindPath(null, UnitStance.Standing, startTile, root, targetPathNode);

            List<GamePathNode> list = new List<GamePathNode>(GamePathfinder.Instance.Solution);

            return list;
        }

        protected override void InitMessages()
        {
            // NextTile and UpdateTile are accepted only while the command is executing.
            SetMessageAssertion(typeof(NextTile), CommandStates.executing);
            SetMessageAssertion(typeof(UpdateTile), CommandStates.executing);
        }

        protected override void ProcessMessage(CommandMessage message)
        {
            if (message is NextTile)
            {
                ContinueMovement();
            }
            else if (message is UpdateTile)
            {
                UpdateDestination(((UpdateTile) message).Tile);
            }
            else if (message is FinishMessage)
            {
                FinishCommand();
            }
            else
            {
                Debug.LogError("Unhandled message: " + message);
            }
        }

        /// <summary>
        /// Accepts a queued command only while the entity is running a move. Pending commands are
        /// cleared first, so only the newest request waits.
        /// </summary>
        protected override bool CanQueueNextCommand(Command nextCommand)
        {
            // Me may receive an other move command because the client was
            // too fast to answer to a MoveUnitCommand.ClientMessage.
            // This allows moves to be interrupted, queuing another one.
            // The last command the client send is what he wants. Erase previous ones

            if (Entity.CurrentCommand == null)
                return false;

            // We are not moving, we are waiting for something else
            if (!(Entity.CurrentCommand is MoveUnitCommand))
                return false;

            // We are moving: drop the pending commands
            if (Entity.CommandQueue.Count > 0)
                Entity.CommandQueue.Clear();

            return true;
        }

        //
        // Command Messages
        //

        public class NextTile : CommandMessage
        {
            public NextTile()
            {
            }
        }

        public class UpdateTile : CommandMessage
        {
            private JAFTileModel tile;

            public UpdateTile(JAFTileModel tile)
            {
                this.tile = tile;
            }

            public JAFTileModel Tile
            {
                get { return tile; }
            }
        }

        //
        // Client Messages
        //

        public class MovementStarted : ClientMessage
        {
            private List<GamePathNode> path;

            public MovementStarted(List<GamePathNode> path)
            {
                this.path = path;
            }

            public List<GamePathNode> Path
            {
                get { return path; }
            }
        }

        public class MovementRedirected : ClientMessage
        {
            private List<GamePathNode> path;

            public MovementRedirected(List<GamePathNode> path)
            {
                this.path = path;
            }

            public List<GamePathNode> Path
            {
                get { return path; }
            }
        }

        public class MovementStopped : ClientMessage
        {
            public MovementStopped()
            {
            }
        }

        public class MovementContinue : ClientMessage
        {
            public MovementContinue()
            {
            }
        }

        public class HoldMovement : ClientMessage
        {
            public HoldMovement()
            {
            }
        }
    }
}
