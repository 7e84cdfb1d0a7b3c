using System.Collections;
using System.Collections.Generic;
using System;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using UnityEngine;
using EvteLio.Tx.LOS;
using EvteLio.Tx.GameLogic;
using EvteLio.Tx.Helpers;

namespace EvteLio.Tx.Entities.Grid
{
	/// <summary>
	/// Represents a JA2 tile (tile model part). 
	/// </summary>
	public class JAFTileModel : SquareTileModel
	{
		// We need delegates to return a reference to an array in order to be able to modify it
		// (because structures are copied)
		public delegate TileLevel[] LevelSourceDelegate(JAFTileModel tile);
		/// <summary>
		/// The block source picks which property flag counts as a block, so the same wall and
		/// center tests serve movement, line of sight and cover.
		/// </summary>
		public delegate bool BlockSourceDelegate(View.PropertyData property);

		///
		///<summary>
		///	Number of different levels (order matters, since levels have a height, so the "higher" levels are called with a higher index)
		///	0 - ground, 1 - height 1, 2 - height 2, etc...
		///</summary>
		///
		public readonly int LevelsCount = 8;
		
		///
		///<summary>
		///	Whether this tile is an exit zone.
		///</summary>
		///
		private bool isExitZone;
		public bool IsExitZone
		{
			get { return isExitZone; }
			set { isExitZone = value; }
		}
		
		///
		///<summary>
		///	Since tiles themselves hold only logical data, this is the reference to the tile part in the view engine.
		///</summary>
		///
		public Tx.View.Entities.GridTile View
		{
			// The view tile is looked up by Id on every access and is not cached.
			get { return Tx.TXC.Grid.GetTile(this.Id); }
		}
		
		///
		///<summary>
		///	Blocks (Tile walls) and level data for a particular tile.
		///</summary>
		///
		protected TileLevel[] levels;
		public TileLevel[] Levels
		{
			get { return levels; }
		}
		
		protected TileLevel[] stanceLevels;
		public TileLevel[] StanceLevels
		{
			get { return stanceLevels; }
		}

		///
		///<summary>
		///	List of the triggers, that should be executed once a unit enters this tile.
		///</summary>
		///
		private List<EventTrigger> onEnterTriggers = new List<EventTrigger>();
		public List<EventTrigger> OnEnterTriggers
		{
			get { return onEnterTriggers; }
		}

		private Dictionary<int, bool> movementBlocks = new Dictionary<int, bool>();
		
		public JAFTileModel() : base()
		{
			// Levels are indexed by height 0..LevelsCount-1. LoadBlockData ignores blocks outside
			// that range.
			levels = new TileLevel[LevelsCount];
			for (int i = 0; i < LevelsCount; ++i)
			{
				levels[i] = new TileLevel(i);
			}

			// Three stance levels, filled by CalculateStanceLevels. A unit's stance cast to int
			// indexes them, so it must be 0, 1 or 2.
			stanceLevels = new TileLevel[3];
			for (int i = 0; i < 3; ++i)
			{
				stanceLevels[i] = new TileLevel(i);
			}
		}

		public JAFTileData TileData
		{
			get { return tileData as JAFTileData; }
		}
		
		///
		///<summary>
		///	Unit, that is currently on this tile.
		///</summary>
		///
		public new JAFUnit Unit
		{
			// Null when the unit on this tile is not a JAFUnit.
			get { return base.Unit as JAFUnit; }
		}
		
		///
		///<summary>
		///  Checks if the desination tile is accessible from the current tile. 
		///  It takes access flags in account when performing check.
		///  If the destTile is a diagonal neighbour then the access is also checked for
		///  tiles on which the current tile borders from the sides.
		///  Example: 
		///    0
		///  1 T 2
		///    3
		/// </summary>
		///
		public bool IsAccessible(JAFTileModel destTile, int level, TileAccessFlags access)
		{
			// With TestUnits, an occupied destination is refused before any wall test. Without it,
			// units are ignored.
			bool testUnits = ((access & TileAccessFlags.TestUnits) == TileAccessFlags.TestUnits);
			if (testUnits && !destTile.IsEmpty())
			{
				return false; // We need to prohibit access for the non-empty tiles explicitly
			}

			// Movement uses stance levels, so level must be 0..2 here. The destination's center is
			// tested first, so even this tile counts as inaccessible when its center blocks
			// movement.
			if (destTile.IsBlockEnabled(level, StanceLevelSource, MoveBlockSource))
			{
				return false; // Тайл, в который ведем проверку доступа, тоже содержит блок
			}

			int adx = destTile.IPos - this.IPos;
			int ady = destTile.JPos - this.JPos;

			// Getting here means the tile's own center is open, so staying put is allowed.
			if (destTile == this)
				return true;

			// Only the eight surrounding tiles can be reached in one step.
			if (Math.Abs(adx) > 1 || Math.Abs(ady) > 1)
				return false;

			// A straight step needs the shared edge open from both sides: this tile's wall toward
			// dest and dest's wall toward this tile.
			if (adx == 0 || ady == 0)
				return !GetWallLocked(destTile, level, StanceLevelSource, MoveBlockSource) && !destTile.GetWallLocked(this, level, StanceLevelSource, MoveBlockSource);
			else
				return TestCornerTilesAccess(this, destTile, level, access, null);
		}

		/// все еще подводим доступ по диагонали, перепроверяя ряд стен у примыкающих тайлов
		private bool TestCornerTilesAccess(JAFTileModel tile1, JAFTileModel tile2, int level, TileAccessFlags flags, JAFUnit ignoreUnit)
		{
			// Each tile gives the two walls it has on the sides facing the other tile.
			int[] numbers1 = DirectionHelper.GetCornerWallNumbers(tile1, tile2);
			int[] numbers2 = DirectionHelper.GetCornerWallNumbers(tile2, tile1);

			bool locked = true;
			int lastLockedWall = -1;

			tile1.TestCornerWalls(numbers1, level, StanceLevelSource, MoveBlockSource, out locked, out lastLockedWall);
			if (locked)
				return false;

			bool locked2 = true;
			int lastLockedWall2 = -1;

			tile2.TestCornerWalls(numbers2, level, StanceLevelSource, MoveBlockSource, out locked2, out lastLockedWall2);
			if (locked2)
				return false;

			if (lastLockedWall != -1 && lastLockedWall2 != -1 && lastLockedWall2 == DirectionHelper.GetOppositeWallNumber(lastLockedWall))
				return false;

			// Even one enabled corner wall on either tile denies the diagonal, so a single wall
			// segment is enough to stop cutting the corner.
			if (lastLockedWall != -1 || lastLockedWall2 != -1)
				return false;

			// The side tiles the step passes are reached through tile1's corner walls. A blocked
			// center there also prevents the diagonal.
			foreach (int num in numbers1)
			{
				JAFTileModel neighbour1 = DirectionHelper.GetTileThroughWall(tile1, num) as JAFTileModel;

				if (neighbour1.IsBlockEnabled(level, StanceLevelSource, MoveBlockSource))
					return false;
			}

			return true;
		}

		///
		///<summary>
		///	Converting from blocks to the levels of the tile with walls and center
		///</summary>
		///
		public void LoadBlockData(View.AssetView assetView, View.BlockData blockData)
		{
			// The y position selects the height level. Blocks above or below the tile's levels are
			// dropped.
			int yPos = blockData.globalPositionInTileUnits.y;
			if (yPos < 0)
				return;
			if (yPos >= LevelsCount)
				return;

			// Properties are OR-ed, so several blocks on one level accumulate, and a flag once set
			// is never cleared here.
			levels[yPos].Center |= blockData.property;
			AddWallData(assetView, blockData, UnitDirections.East);
			AddWallData(assetView, blockData, UnitDirections.North);
			AddWallData(assetView, blockData, UnitDirections.South);
			AddWallData(assetView, blockData, UnitDirections.West);
			
			//workaround to determine if center blocks movement: checking if all walls are blocked
			
			if ( EveryWallBlocksMovement(yPos) ) 
			{
				Levels[yPos].Center.BlockMovement = true;
			}
			
		}

		private bool EveryWallBlocksMovement(int y)
		{
			foreach(TileWall wall in levels[y].Walls)
			{
				if( !wall.Property.BlockMovement)
					return false;
			}
			return true; //i.e. every wall blocks movement
		} 

		private void AddWallData(View.AssetView assetView, View.BlockData blockData, UnitDirections direction)
		{
			int yPos = blockData.globalPositionInTileUnits.y;
			View.PropertyData property = blockData.GetPropertyData((int) direction, assetView.transform);
			// The block's side is given in view directions and is converted to grid directions
			// before the wall index is picked.
			TileWall wall = levels[yPos].Walls[DirectionHelper.DirectionToWallIndex(ViewDirectionToGrid(direction))];
			wall.Property |= property;
		}

		public void CalculateStanceLevels()
		{
			// Stance i merges height levels 0..i, so a block at any height up to the stance counts
			// for it. Each |= builds a new TileLevel, so references to the old stance level
			// objects stop seeing updates. Calling this again changes nothing, since OR can be
			// repeated.
			stanceLevels[0] |= levels[0];
			stanceLevels[1] |= levels[0] | levels[1];
			stanceLevels[2] |= levels[0] | levels[1] | levels[2];
		}
		
		///
		///<summary>
		///	View and logical models have different directions handling.
		///</summary>
		///
		public static UnitDirections ViewDirectionToGrid(UnitDirections viewDirection)
		{
			if (viewDirection == UnitDirections.INVALID)
				return UnitDirections.INVALID;

			// Shifts by two, wrapping at 8: view 2 (north) maps to grid 0, view 0 to grid 6, view
			// 7 to grid 5.
			int result = ( (int) viewDirection - 2 ); //in this case north direction equals 2
			if (result < 0)
				result += 8;

			return (UnitDirections)result;
		}

		///
		///<summary>
		///	see above
		///</summary>
		///
		public static UnitDirections GridDirectionToView(UnitDirections viewDirection)
		{
			if (viewDirection == UnitDirections.INVALID)
				return UnitDirections.INVALID;

			// Inverse of ViewDirectionToGrid: grid 6 maps back to view 0, grid 0 to view 2.
			int result = ( (int) viewDirection + 2 );
			if (result > 7)
				result -= 8;

			return (UnitDirections)result;
		}
		
		///
		///<summary>
		///	Convert desirection from total view to x/z vector.
		///</summary>
		///
		public static Vector3 GetVectorInDirection(UnitDirections viewDirection)
		{
			// Only the four cardinal directions have a vector. North points along +x, east along
			// +z, and diagonals or INVALID give zero.
			if (viewDirection == UnitDirections.North)
				return new Vector3(1, 0, 0);
			if (viewDirection == UnitDirections.East)
				return new Vector3(0, 0, 1);
			if (viewDirection == UnitDirections.South)
				return new Vector3(-1, 0, 0);
			if (viewDirection == UnitDirections.West)
				return new Vector3(0, 0, -1);

			return Vector3.zero;
		}
		
		///
		///<summary>
		///	Used to prevent other characters from moving onto this particular tile (e.g. switching the desired tile for movement).
		///</summary>
		///
		///<param name="unit">
		///	Who locks the tile.
		///</param>
		///
		public void BlockForMovement(JAFUnit unit)
		{
			// Reservations are keyed by unit Id, so blocking twice for one unit keeps one entry
			// and one unblock clears it.
			movementBlocks[unit.Id] = true;
		}

		public void UnblockForMovement(JAFUnit unit)
		{
			// Removing a reservation that does not exist does nothing.
			movementBlocks.Remove(unit.Id);
		}
		
		///
		///<summary>
		///	Checking if the unit itself blocked the tile for movement is irrelevant.
		///</summary>
		///
		///<param name="unit">
		///	Unit, that wishes to be placed at this tile.
		///</param>
		///
		///<returns>
		///	Whether the unit can be placed at this tile.
		///</returns>
		///
		public bool IsBlockedForMovement(JAFUnit unit)
		{
			bool pseudo;
			// A unit's own reservation is ignored only when it is the only one. Its own
			// reservation plus one other still counts as blocked.
			if (movementBlocks.TryGetValue(unit.Id, out pseudo) && pseudo && movementBlocks.Count == 1)
			{
				return false;
			}
			else
			{
				return movementBlocks.Count > 0;
			}
		}
		
		public bool IsBlockedForMovementByAnybody()
		{
			return movementBlocks.Count > 0;
		}

		public bool CanPlaceUnit(JAFUnit unit, bool checkUnitBlocks = true)
		{
			// With checkUnitBlocks false, both reservations and the current occupant are ignored,
			// and only the stance-level center is tested.
			return (!checkUnitBlocks || !IsBlockedForMovement(unit)) &&
				   !IsBlockEnabled((int) unit.Stance, StanceLevelSource, MoveBlockSource) &&
				   (!checkUnitBlocks || IsEmpty());
		}

		///
		///<summary>
		///	Getting a list of tiles in specific sector (including curve) (used for any sort of AOE).
		///</summary>
		///
		public ArrayList GetTilesInSector(MissionModel model, double startAngle, double endAngle, int range, double turnAngle)
		{
			// Scans every grid tile. It skips this tile and anything farther than range in box
			// distance, then keeps the tiles whose angle falls in the sector shifted by turnAngle.
			ArrayList result = new ArrayList();

			foreach (JAFTileModel tile in model.Grid.Tiles)
			{
				if (tile == this) continue;
				if (tile.GetBoxDistance(this) > range) continue;

				double curAngle = DirectionHelper.GetAngle(this, tile);

				double newStart = AngleHelper.SumAngles(turnAngle, startAngle);
				double newEnd = AngleHelper.SumAngles(turnAngle, endAngle);

				if (AngleHelper.AngleInSector(newStart, newEnd, curAngle))
				{
					result.Add(tile);
				}
			}

			return result;
		}
		
		///
		///<summary>
		/// 	Same as above, just considering fire direction and standard sector size (-45d, +45d from fire direction).
		///</summary>
		///
		public ArrayList GetTilesInSector(int range, UnitDirections dir)
		{
			// Gives a 90-degree sector centred on dir. For example, range 3 keeps tiles up to 3
			// steps away within 45 degrees either side.
			double dirAngle = DirectionHelper.GetDirectionAngle(dir);
			return GetTilesInSector(MissionModel.Instance, -45, +45, range, dirAngle);
		}
		
		///
		///<summary>
		///	Is the 'tile' in specific sector from this tile?
		///</summary>
		///
		///<param name="startAngle">
		///	Start of the checking sector.
		///</param>
		///
		///<param name="endAngle">
		///	End of the checking sector.
		///</param>
		///
		///<param name="turnAngle">
		///	'Turn' angle to move the sector.
		///</param>
		///
		///<returns>
		///	Is the tile in the sector or not.
		///</returns>
		///
		public bool IsTileInSector(JAFTileModel tile, double startAngle, double endAngle, double turnAngle)
		{
			// Unlike GetTilesInSector, the tile itself counts as inside any sector, and no range
			// limit applies.
			if (tile == this) return true;

			double curAngle = DirectionHelper.GetAngle(this, tile);

			double newStart = AngleHelper.SumAngles(turnAngle, startAngle);
			double newEnd = AngleHelper.SumAngles(turnAngle, endAngle);

			return AngleHelper.AngleInSector(newStart, newEnd, curAngle);
		}

		public override int GetBoxDistance(TileModel t)
		{
			// Chebyshev distance: from (0,0) to (3,1) is 3, so a diagonal step counts as one. The
			// argument must be a JAFTileModel.
			JAFTileModel tile = t as JAFTileModel;
			int dx = Math.Abs(tile.IPos - this.IPos);
			int dy = Math.Abs(tile.JPos - this.JPos);
			return Math.Max(dx, dy);
		}

		public override System.Collections.ArrayList GetNeighbours()
		{
			ArrayList arr = new ArrayList();

			for (int i = -1; i <= 1; i++)
				for (int j = -1; j <= 1; j++)
				{
					if (i == 0 && j == 0)
						continue;

					// Up to eight tiles. Tiles off the grid come back null and are skipped, so
					// edge tiles have fewer.
					JAFTileModel tile = MissionModel.Instance.GetTile(IPos + i, JPos + j);
					if (tile != null)
						arr.Add(tile);
				}
			
			return arr;
		}
		
		public override double GetRealDistance(TileModel t)
		{
			throw new NotImplementedException("Real distance not implemented");
		}

		public List<JAFTileModel> GetSquareNeighbours()
		{
			List<JAFTileModel> arr = new List<JAFTileModel>();

			for (int i = -1; i <= 1; i++)
				for (int j = -1; j <= 1; j++)
				{
					if (i == 0 && j == 0)
						continue;
					// Diagonals are skipped, leaving at most the four tiles that share an edge.
					if (i != 0 && j != 0)
						continue;

					JAFTileModel tile = MissionModel.Instance.GetTile(IPos + i, JPos + j);
					if (tile != null) { arr.Add(tile); }
				}

			return arr;
		}

		///
		///<summary>
		///	Get the 'parallel' wall for the specific corner tile (like 0 -> 3 or 1 -> 2)
		///</summary>
		///
		///<param name="numbers">
		///	Numbers of the corner walls that are going to be tested.
		///</param>
		///
		///<param name="num">
		///	Number of the wall (out of 4, obviously).
		///</param>
		///
		///<returns>
		///	Index of the 'parallel' wall.
		///</returns>
		///
		public static int GetOtherCornerWallIndex(int[] numbers, int num)
		{
			// Returns the first entry that differs from num, or -1 when every entry equals num or
			// the array is empty.
			foreach (var number in numbers)
			{
				if (number != num)
					return number;
			}

			return -1;
		}
		
		#region TileAccessMethods

		///
		///<summary>
		///	Checks if the wall is locked from either side of the current tile.
		///</summary>
		///
		public bool IsWallEnabled(int num, int level, LevelSourceDelegate levelSource, BlockSourceDelegate blockSource)
		{
			// A wall counts as enabled if it is set on this tile or on the neighbour's facing
			// wall, since either tile may carry the shared edge.
			return GetWallLocked(num, level, levelSource, blockSource) || GetAdjoiningWallLocked(num, level, levelSource, blockSource);
		}

		///
		///<summary>
		///	Pretty much the same as above, just for the corner walls (that is why we return these 2 values).
		///</summary>
		///
		public void TestCornerWalls(int[] numbers, int level, LevelSourceDelegate levelSource, BlockSourceDelegate blockSource, out bool bothWallsEnabled, out int lastWallEnabled)
		{
			// An empty numbers array leaves bothWallsEnabled true. lastWallEnabled is the last
			// enabled wall in array order, or -1 if none.
			lastWallEnabled = -1;
			bothWallsEnabled = true;

			foreach (int num in numbers)
			{
				if (IsWallEnabled(num, level, levelSource, blockSource))
					lastWallEnabled = num;
				else
					bothWallsEnabled = false;
			}
		}
		
		///
		///<summary>
		///	Is the center locked on this level?
		///</summary>
		///
		public bool IsBlockEnabled(int level, LevelSourceDelegate levelSource, BlockSourceDelegate blockSource)
		{
			// level must be valid for the chosen source: 0..7 for LevelSource, 0..2 for
			// StanceLevelSource.
			return blockSource(levelSource(this)[level].Center);
		}
		
		public static LevelSourceDelegate LevelSource
		{
			get { return (tile) => tile.levels; }
		}

		public static LevelSourceDelegate StanceLevelSource
		{
			get { return (tile) => tile.stanceLevels; }
		}
		
		public static BlockSourceDelegate MoveBlockSource
		{
			get { return (property) => property.BlockMovement; }
		}
		
		public static BlockSourceDelegate LOSBlockSource
		{
			get { return (property) => property.BlockLoS; }
		}
		
		public static BlockSourceDelegate CoverBlockSource
		{
			get { return (property) => property.ProvidesCover; }
		}
		
		///
		///<summary>
		///	Is the wall adjacent to the current tile locked?
		///</summary>
		///
		private bool GetWallLocked(int num, int level, LevelSourceDelegate levelSource, BlockSourceDelegate blockSource)
		{
			return blockSource(levelSource(this)[level].Walls[num].Property);
		}

		private bool GetWallLocked(JAFTileModel tile, int level, LevelSourceDelegate levelSource, BlockSourceDelegate blockSource)
		{
			return GetWallLocked(DirectionHelper.GetWallIndex(this, tile), level, levelSource, blockSource);
		}

		///
		///<summary>
		///	Tests not only this wall, but the opposite walls in the neighbouring tiles.
		///  Example:
		///
		///        T1   T2   T3
		///     ----- ---  ----
		///
		///        T4   T    T5
		///     ----- ---  ----
		///
		///        T6   T7   T8
		///     ----- ---  ----
		///
		///  So, for example, if we wish to test the northern (3) wall for T tile,
		///  we'll test it's opposite wall (1) for T1, if the northern wall for the tile is
		///  not open. The same goes for all combinations.
		///</summary>
		///
		private bool GetAdjoiningWallLocked(int num, int level, LevelSourceDelegate levelSource, BlockSourceDelegate blockSource)
		{
			JAFTileModel neighbour = DirectionHelper.GetTileThroughWall(this, num) as JAFTileModel;
			// A tile on the map edge has no neighbour there, so only its own wall counts.
			if (neighbour == null) return false;
			
			return neighbour.GetWallLocked(DirectionHelper.GetOppositeWallNumber(num), level, levelSource, blockSource);
		}

		#endregion
		
		///
		///<summary>
		///	Performs all actions that are necessary after the character is placed on top of the zone.
		///</summary>
		///
		protected override void OnUnitPosed(Units.IUnit u)
		{
			Units.JAFUnit unit = u as Units.JAFUnit;
			// Visibility is updated before the enter triggers run, so scripts see the new spot
			// states.
			RecheckVisibility(unit);
			Lua.GameLuaHandler.Instance.ExecuteTileEnter(unit, this);
		}

		///
		///<summary>
		///	Visibility for unit and all other enemies.
		///</summary>
		///
		public static void RecheckVisibility(JAFUnit unit)
		{
			// Each side uses its own adjusted vision range, and spotting is set in both directions
			// for every living enemy.
			int unitVision = Tx.TXC.WorldModel.AdjustLOSRangeBasedOnTime(unit.GetModifiedStatValue(UnitStatsBase.Vision));

			foreach (JAFUnit enemy in MissionModel.Instance.GetAliveUnitsForFaction(unit.GetEnemyFaction()))
			{
				int enemyVision = Tx.TXC.WorldModel.AdjustLOSRangeBasedOnTime(enemy.GetModifiedStatValue(UnitStatsBase.Vision));
				unit.SetEnemySpotState(enemy, UnitSpotsEnemyOrNPC(unit, unitVision, enemy));
				enemy.SetEnemySpotState(unit, UnitSpotsEnemyOrNPC(enemy, enemyVision, unit));
			}

			// NPCs are checked only when the moving unit is on the player's side, and only the
			// unit's view of them is updated.
			if (unit.Faction == UnitFaction.Player)
				foreach( JAFUnit npc in MissionModel.Instance.GetAllAliveNPCOnBoard() ) 
				{
					unit.SetEnemySpotState( npc, UnitSpotsEnemyOrNPC( unit, unitVision, npc ) );
				}
		}

		private static bool UnitSpotsEnemyOrNPC(JAFUnit unit, int unitVision, JAFUnit enemy)
		{
			if (enemy.IsFree() || unit.IsFree())
				return false;

			// Range and state tests come before the line-of-sight check. A distance equal to the
			// vision range still allows spotting.
			int distance = unit.SafeTile.Distance(enemy.SafeTile);

			if (distance > unitVision)
				return false;

			if (!LOSHelper.Instance.CheckLOS(unit, enemy))
				return false;

			return true;
		}
		
		public override string ToString()
		{
			return string.Format("[{0}; {1}] empty: {2}; id: {3}", IPos, JPos, IsEmpty(), id);
		}
	}
}
