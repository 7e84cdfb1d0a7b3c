/*
 * Holds one height level of a tile: a center PropertyData and four walls, indexed 0 to 3. The |
 * operator merges two levels into a new object. It combines the centers and each pair of
 * same-index walls with PropertyData's |. Because the operator returns a fresh level, "a |= b"
 * rebinds a to a new object rather than changing the one a pointed to.
 */
using System;
using System.Linq;
using EvteLio.Tx.View;
using EvteLio.Tx.Entities.Units;

namespace EvteLio.Tx.Entities.Grid
{
	///
	///<summary>
	///	Wrapper around structure to have a chance of modifying it and a handy |= sugar.
	///</summary>
	///
	public class TileLevel
	{
		/// <summary>
		///	Is it the ground level or one of the upper levels?
		/// </summary>
		private int ypos;
		public int YPos
		{
			get { return ypos; }
		}

		private TileWall[] walls;
		public TileWall[] Walls
		{
			get { return walls; }
		}

		private PropertyData center;
		public PropertyData Center
		{
			get { return center; }
			set { center = value; }
		}

		public TileLevel(int y)
		{
			ypos = y;
				
			// There are always four walls. Each index is mapped to a direction by
			// DirectionHelper.WallIndexToDirection in TileWall's constructor.
			walls = new TileWall[4];
			center = new PropertyData();
			
			for (int i = 0; i < 4; ++i)
			{
				walls[i] = new TileWall(i);
			}
		}

		public TileLevel Clone()
		{
			// Merges a blank level of the same height with this one, giving a new level with new
			// TileWall objects.
			TileLevel result = new TileLevel(ypos) | this;
			return result;
		}

		public static TileLevel operator |(TileLevel level1, TileLevel level2)
		{
			// The result takes the higher height, so merging levels 0 and 2 gives YPos 2.
			TileLevel result = new TileLevel(Math.Max(level1.ypos, level2.ypos));

			result.center = level1.center | level2.center;

			for (int i = 0; i < 4; ++i)
			{
				result.walls[i].Property = level1.walls[i].Property | level2.walls[i].Property;
			}

			return result;
		}
	}

	///
	///<summary>
	///	Wall for a tile.
	///</summary>
	///
	public class TileWall
	{
		private int wallIndex = -1;
		public int WallIndex
		{
			get { return wallIndex; }
		}
		
		private UnitDirections wallDirection = UnitDirections.INVALID;
		public UnitDirections WallDirection
		{
			get { return wallDirection; }
		}
		
		private PropertyData property;
		public PropertyData Property
		{
			get { return property; }
			set { property = value; }
		}

		public TileWall(int wallIndex)
		{
			this.wallIndex = wallIndex;
			this.wallDirection = DirectionHelper.WallIndexToDirection(this.wallIndex);
			this.property = new PropertyData();
		}
	}
}
