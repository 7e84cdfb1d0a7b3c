/*
 * Supports A* pathfinding over the mission's tile grid. GamePathNode stores only a tile id and
 * resolves the tile, grid and goal node lazily from MissionModel.Instance. GetSuccessors checks
 * the eight neighbouring tiles through PathRules, which reads the moving unit and stance from
 * GamePathfinder.Instance. Each successor's Cost is its parent's Cost plus the step's move cost,
 * and Calculate estimates the remaining distance to the goal tile. WavePathNode is a separate
 * holder for tile, cost, wave number and parent.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Entities;
using UnityEngine;

namespace EvteLio.Tx.Pathfinding
{
    /// <summary>
    /// Each node is one step of a candidate path; the base class supplies Cost, GoalNode and
    /// GoalEstimate, which this class reads and sets.
    /// </summary>
    [Serializable]
    public class GamePathNode : AStarNode, ISerializable
    {
        #region Protected & Private

        protected GamePathNode(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        private bool freeTurn;
        private int moveCost;
        private bool openDoor;

        private bool movementCancelled;

        private bool overwatchAfterTurn;
        private bool overwatchAfterMove;

        #endregion

        #region NonSerialized
        /// <summary>
        /// These fields are caches rebuilt on demand by the properties below, so after
        /// deserialization they start empty and are filled again from tileId and
        /// MissionModel.Instance.
        /// </summary>
        [NonSerialized]
        private GamePathNode gameGoalNode;

        [NonSerialized]
        private bool usedForTurn;

        [NonSerialized]
        private bool usedForLadder;

        [NonSerialized]
        private JAFTileModel _tile;

        [NonSerialized]
        private GridModel gameGrid;
        #endregion

        private JAFUnit pickedObject;

        #region Serialized


        /// <summary>
        /// The tile is kept by id rather than by reference; the -1 default is replaced by the
        /// constructor before any lookup.
        /// </summary>
        private int tileId = -1;

        private UnitDirections direction = UnitDirections.Back;

        private TurnType turn = TurnType.None;


        #endregion
        /// <summary>
        /// The cost argument is the accumulated path cost passed to the base class, while moveCost
        /// is only this step's price; addCost is stored as the base class's preference value.
        /// </summary>
        public GamePathNode(JAFTileModel tile, AStarNode AParent, AStarNode AGoalNode, double cost, int moveCost, double addCost,
                    TurnType turn, UnitDirections dir, bool hasFreeTurn, bool openDoor)
            : base(AParent, cost)
        {
            tileId = tile.Id;
            this.turn = turn;
            this.direction = dir;
            this.freeTurn = hasFreeTurn;
            this.openDoor = openDoor;
            this.preference = addCost;

            this.moveCost = moveCost;

            UsedForTurn = false;

            GoalNode = AGoalNode;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
        #region Readonly

        public GamePathNode GameGoalNode
        {
            get
            {
                if (gameGoalNode == null)
                {
                    gameGoalNode = GoalNode as GamePathNode;
                }
                return gameGoalNode;
            }
        }

        /// <summary>
        /// A tile id unknown to MissionModel leaves the cache empty, so each later read looks it up
        /// again.
        /// </summary>
        public JAFTileModel Tile
        {
            get
            {
                if (_tile == null)
                {
                    _tile = MissionModel.Instance.GetTile(tileId);
                }
                return _tile;
            }
        }


        protected GridModel GameGrid
        {
            get
            {
                if (gameGrid == null)
                {
                    gameGrid = MissionModel.Instance.Grid;
                }
                return gameGrid;
            }
        }

        public bool FreeTurn
        {
            get { return freeTurn; }
        }

        public bool MovementCancelled
        {
            get { return movementCancelled; }
        }

        /// <summary>
        /// Если по этой ноде проходил юнит, или стоял, можно отменить движение след. юнита.
        /// </summary>
        public void CancelMovement()
        {
            movementCancelled = true;
        }

        public JAFUnit PickedObject
        {
            get
            {
                return pickedObject;
            }
        }

        public void SetPickedObject(JAFUnit unit)
        {
            pickedObject = unit;
        }

        /// <summary>
        /// Gets a value indicating whether to overwatch after move.
        /// </summary>
        /// <value><c>true</c> if overwatch after move; otherwise, <c>false</c>.</value>
        public bool OverwatchAfterMove
        {
            get { return overwatchAfterMove; }
        }

        /// <summary>
        /// Gets a value indicating whether to overwatch after turn.
        /// </summary>
        /// <value><c>true</c> if overwatch after turn; otherwise, <c>false</c>.</value>
        public bool OverwatchAfterTurn
        {
            get { return overwatchAfterTurn; }
        }

        public bool UsedForLadder
        {
            get { return usedForLadder; }
            set { usedForLadder = value; }
        }

        public bool UsedForTurn
        {
            get { return usedForTurn; }
            set { usedForTurn = value; }
        }

        public int MoveCost
        {
            get { return moveCost; }
        }

        public bool OpenDoor
        {
            get { return openDoor; }
        }

        public UnitDirections Direction
        {
            get { return direction; }
        }

        public TurnType Turn
        {
            get { return turn; }
        }

        public int IPos
        {
            get { return Tile.IPos; }
        }

        public int JPos
        {
            get { return Tile.JPos; }
        }

        /// <summary>
        /// Convert.ToInt32 rounds half to even, so a Cost of 4.5 gives 4 AP and 5.5 gives 6.
        /// </summary>
        public int AP
        {
            get { return Convert.ToInt32(Cost); }
        }

        #endregion

        #region Overrrides AStartNode

        /// <summary>
        /// Two nodes count as the same search state whenever they share grid coordinates; turn,
        /// direction and door flags do not take part.
        /// </summary>
        public override bool IsSameState(AStarNode ANode)
        {
            if (ANode == null) return false;
            GamePathNode zNode = ANode as GamePathNode;
            return (zNode.IPos == IPos) && (zNode.JPos == JPos);
        }

        /// <summary>
        /// Without a goal node the heuristic is zero, which leaves the search to order nodes by
        /// accumulated cost alone.
        /// </summary>
        public override void Calculate()
        {
            if (GoalNode != null)
            {
                GamePathNode zNode = GoalNode as GamePathNode;
                GoalEstimate = GridModel.SquarePointDistance(Tile, zNode.Tile);
            }
            else
            {
                GoalEstimate = 0;
            }
        }

        /// <summary>
        /// The list passed in is cleared first; the four orthogonal neighbours are tried before the
        /// four diagonal ones, and each may be dropped by InternalAddSuccessor.
        /// </summary>
        public override void GetSuccessors(ArrayList ASuccessors)
        {
            ASuccessors.Clear();

            // Сосед с более низким j
            InternalAddSuccessor(ASuccessors, IPos, JPos - 1);

            // Сосед с более высоким j
            InternalAddSuccessor(ASuccessors, IPos, JPos + 1);

            // Сосед с более низким i
            InternalAddSuccessor(ASuccessors, IPos - 1, JPos);

            // Сосед с более высоким i
            InternalAddSuccessor(ASuccessors, IPos + 1, JPos);

            InternalAddSuccessor(ASuccessors, IPos - 1, JPos - 1);
            InternalAddSuccessor(ASuccessors, IPos + 1, JPos + 1);
            InternalAddSuccessor(ASuccessors, IPos - 1, JPos + 1);
            InternalAddSuccessor(ASuccessors, IPos + 1, JPos - 1);
        }

        private void InternalAddSuccessor(ArrayList ASuccessors, int i, int j)
        {
            // M bounds the i coordinate and N bounds j; neighbours outside the grid are dropped
            // before any tile lookup.
            if ((i < 0) || (i >= GameGrid.M) || (j < 0) || (j >= GameGrid.N)) return;
            
            JAFTileModel as_tile = GameGrid.GetTile(i, j) as JAFTileModel;
            double cost; float addCost; int moveCost;

            // The unit and stance come from the GamePathfinder singleton, so they must be set
            // before a search expands nodes.
            bool can_access = PathRules.EstimateMove(
                GamePathfinder.Instance.Unit,
                GamePathfinder.Instance.Stance,
                Tile, as_tile, out moveCost, out addCost);

            cost = moveCost;
            
            if (!can_access) return;

            // Successors always start with no turn, direction Back, no free turn and no door
            // opening, and keep the same goal node as their parent.
            GamePathNode newNode = new GamePathNode(as_tile, this, GoalNode, cost + this.Cost,
                moveCost, addCost, TurnType.None, UnitDirections.Back, false, false);

            ASuccessors.Add(newNode);
        }

        public enum OverwatchType
        {
            None,
            AfterTurn,
            AfterMove
        }
        #endregion

        #region ToString Implementation
        public override string ToString()
        {
            return string.Format("[GamePathNode: OpenDoor={0}, Direction={1}, Turn={2}, IPos={3}, JPos={4}, Tile={5}, AP={6} FreeTurn={7}] MovementCancelled={8}",
                OpenDoor, Direction, Turn, IPos, JPos, Tile.Id, AP, FreeTurn, MovementCancelled);
        }
        #endregion
    }

    /// <summary>
    /// Decides whether a single step between two tiles is allowed and what it costs.
    /// </summary>
    public static class PathRules
    {
        public static bool EstimateMove(JAFUnit unit, UnitStance stance, JAFTileModel thisTile, JAFTileModel destTile,
            out int moveCost, out float addCost)
        {
            // addCost is never raised here, so every successor gets a preference of zero.
            moveCost = 0; addCost = 0;
            // A step onto the same tile is refused.
            if (destTile.Id == thisTile.Id) return false;
            
            bool access = TestAccess(unit, stance, thisTile, destTile);
            if (!access)
            {
                return false;
            }

            moveCost = GetRelativeMoveCost(unit, stance, thisTile, destTile);
            return true;
        }
        /// <summary>
        /// A step costs 2, or 3 when DirectionHelper treats the pair as a corner, then is
        /// multiplied by 3 minus the stance's integer value. For a stance of value 1, a straight
        /// step costs 2 × 2 = 4 and a corner step 3 × 2 = 6.
        /// </summary>
        public static int GetRelativeMoveCost(JAFUnit unit, UnitStance stance, JAFTileModel thisTile, JAFTileModel destTile)
        {
            int moveCost = 2;
            if (DirectionHelper.IsCorner(thisTile, destTile))
            {
                moveCost = 3;
            }
            int st = (int)stance;
            moveCost *= 3 - st;
            return moveCost;
        }

        /// <summary>
        /// Tests the access.
        /// </summary>
        /// <param name="unit">Unit. Can be null (if it is a trace, for example)</param>
        /// <param name="stance">Stance. Must be supplied</param>
        /// <param name="thisTile">This tile.</param>
        /// <param name="destTile">Dest tile.</param>
        /// <returns>TRUE if unit can move from thisTile to destTile with that stance</returns>
        public static bool TestAccess(JAFUnit unit, UnitStance stance, JAFTileModel thisTile, JAFTileModel destTile)
        {
            if (unit == null) // Это считалка пути для призрачного юнита. Ему пересеченность - дело десятое
            {
                // With no unit, only the tiles' own connection is tested, with a fixed value of 2
                // in place of the stance and no extra checks.
                return thisTile.IsAccessible(destTile, 2, TileAccessFlags.None);
            }
            // For a real unit the passed stance is used, and units, objects and flame all count
            // against access.
            bool access = thisTile.IsAccessible(destTile, (int) stance,
                                                TileAccessFlags.TestUnits | TileAccessFlags.TestObjects |
                                                TileAccessFlags.TestFlame);
            if (!access)
            {
                return false;
            }

            // Even when the tiles connect, the destination can still be refused for this
            // particular unit.
            if (destTile.IsBlockedForMovement(unit)) return false;

            return true;
        }
    }

    /// <summary>
    /// Plain mutable record for a wave-style search; nothing in this class links or updates the
    /// nodes itself.
    /// </summary>
    public class WavePathNode
    {
        private int cost;
        private WavePathNode parent;
        /// <summary>
        /// Wave starts at -1 and only changes when a caller assigns it.
        /// </summary>
        private int wave = -1;
        
        public WavePathNode(JAFTileModel tile)
        {
            Tile = tile;
        }

        public JAFTileModel Tile { get; private set; }

        public int Cost
        {
            get
            {
                return cost;
            }
            set
            {
                cost = value;
            }
        }

        public int Wave
        {
            get
            {
                return wave;
            }
            set
            {
                wave = value;
            }
        }

        public WavePathNode Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }
    }
}
