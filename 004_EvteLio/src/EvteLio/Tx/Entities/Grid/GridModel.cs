/*
 * Holds a rectangular board of tiles stored as a flat row-major list, and answers position, id and
 * distance queries over it. `Init` fills the list with one tile type and gives each tile an id
 * equal to its list index, so `GetTile(id)` and `GetTile(i, j)` reach the same tile. Static
 * helpers compute grid-step and point-to-point distances for square and offset-row hex layouts,
 * and tile subclasses call them. The tile list is serialized under its own key, next to the fields
 * handled by `SerializationHelper`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvteLio.Tx.Serialization;

namespace EvteLio.Tx.Entities.Grid
{
    [Serializable]
    public class GridModel : Entity, IGridModel, ISerializable
    {

		/// <summary>
		/// Row-major: the tile at (i, j) sits at index n*i + j. This layout holds only while the
		/// list is built by `Init` or added in the same order.
		/// </summary>
		[CustomSerialized]
		protected List<TileModel> tiles = new List<TileModel>();
		/// <summary>
		/// m bounds the i coordinate (IPos) and n bounds the j coordinate (JPos).
		/// </summary>
		protected int m = 0;
		protected int n = 0;

		/// <summary>
		/// Reads the plain fields through the helper, then the tile list under the "tiles" key that
		/// `GetObjectData` writes; both key names must stay in step.
		/// </summary>
		protected GridModel(SerializationInfo info, StreamingContext context)
			: base()
        {
			SerializationHelper.Deserialize(this, info, context);
			tiles = SerializationHelper.DeserializeList<TileModel>(info, "tiles");
        }

        public GridModel() : base()
		{}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Serialize(this, info, context);
			SerializationHelper.SerializeList(info, "tiles", tiles);
        }

        public int M
        {
            get { return m; }
            set { m = value; }
        }

        public int N
        {
            get { return n; }
            set { n = value; }
        }

        /// <summary>
        /// This is m*n, not `tiles.Count`; the two agree only after `Init` or an equivalent fill.
        /// </summary>
        public int Count
        {
            get { return m * n; }
        }

        public List<TileModel> Tiles
        {
            get { return tiles; }
            set { tiles = value; }
        }

		/// <summary>
		/// Drops each tile's cached `TileData` reference, so the next access fetches it again from
		/// `GameModel`.
		/// </summary>
		public void ClearTileData()
		{
			foreach (TileModel tile in tiles)
				tile.ClearTileData();
        }

		public ITile[] GetAllITiles()
		{
			ITile[] array = new ITile[tiles.Count];
			int i = 0;
			foreach (TileModel tile in tiles)
				array[i++] = tile;
			return array;
		}

		public void AddTile(TileModel tile)
		{
            tiles.Add(tile);
        }

		/// <summary>
		/// Returns null outside the m by n bounds. For example, with m=3 and n=4, tile (2, 1) is at
		/// index 4*2+1 = 9.
		/// </summary>
		public TileModel GetTile(int i, int j)
		{
			if (i >= 0 && i < m && j >= 0 && j < n)
				return tiles[n*i + j] as TileModel;
			return null;
        }

		public TileModel GetLeft(TileModel tile)
		{
			return GetTile(tile.IPos, tile.JPos - 1);
		}

		public TileModel GetRight(TileModel tile)
		{
			return GetTile(tile.IPos, tile.JPos + 1);
		}

		public TileModel GetTop(TileModel tile)
		{
			return GetTile(tile.IPos - 1, tile.JPos);
		}

		public TileModel GetBottom(TileModel tile)
		{
			return GetTile(tile.IPos + 1, tile.JPos);
		}

		public ITile GetITile(int i, int j)
        {
            return GetTile(i, j);
        }

        /// <summary>
        /// Checks against the actual list length, not m*n, and logs and returns null for an id out
        /// of range.
        /// </summary>
        public TileModel GetTile(int id)
        {
			if (id < 0 || id >= tiles.Count)
			{
				Debug.LogError("Trying to get tile with wrong id: " + id);
				return null;
			}
			return tiles[id] as TileModel;
        }

		public ITile GetITile(int id)
        {
			return GetTile(id);
		}

		public void InitHex(int m, int n)
		{
			this.Init(m, n, typeof(HexTileModel));
        }

		public void InitSquare(int m, int n)
		{
			this.Init(m, n, typeof(SquareTileModel));
		}

		/// <summary>
		/// Clears the list before rebuilding. `tileType` must be a `TileModel` subclass with a
		/// parameterless constructor, or the activation or the cast throws.
		/// </summary>
		public void Init(int m, int n, Type tileType)
		{
            tiles.Clear();
            this.m = m;
            this.n = n;

            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                {
			        TileModel gridTile = (TileModel) Activator.CreateInstance(tileType);
					gridTile.IPos = i;
                    gridTile.JPos = j;
					// The id equals the list index, which `GetTile(id)` relies on.
					gridTile.Id = i * n + j;
                    tiles.Add(gridTile);
                }
            }
        }

		/// <summary>
		/// Manhattan distance. For example, (1, 2) to (4, 0) gives 3 + 2 = 5.
		/// </summary>
		public static int SquareDistance(TileModel t1, TileModel t2)
        {
            if (t1 == t2) return 0;

            int x1 = t1.IPos;
            int y1 = t1.JPos;
            int x2 = t2.IPos;
            int y2 = t2.JPos;

            int distance = System.Math.Abs(x1 - x2) + System.Math.Abs(y1 - y2);

            return distance;
        }

        /// <summary>
        /// Step count between hex tiles with odd rows offset. Columns in odd rows are shifted up by
        /// one, then the columns reachable within the row difference form the range k1..k2, and any
        /// column outside that range adds extra steps. For example, (1, 0) to (0, 0): y1 becomes 1,
        /// deltaj = 1, deltai rises from 0 to 1 because the start row is odd and the end row is
        /// even, so k1 = 0 and k2 = 1. y2 = 0 lies inside that range, so the distance is 1.
        /// </summary>
        public static int HexDistance(TileModel t1, TileModel t2)
        {
            if (t1 == t2) return 0;

            int x1 = t1.IPos;
            int y1 = t1.JPos;

            if (x1 % 2 != 0)
                y1++;

            int x2 = t2.IPos;
            int y2 = t2.JPos;
            if (x2 % 2 != 0)
                y2++;


            int deltaj = System.Math.Abs(x1 - x2);
            int deltai = deltaj / 2;
            if ((x1 % 2 == 1) && (x2 % 2 == 0))
                deltai = deltai + 1;

            int k1 = y1 - deltai;
            int k2 = k1 + deltaj;
            int deltak = 0;
            if (y2 < k1)
                deltak = k1 - y2;
            if (y2 > k2)
                deltak = y2 - k2;

            int distance = deltaj + deltak;

            return distance;
        }

        /// <summary>
        /// Euclidean distance between tile centres laid out by `GetHexPoint`.
        /// </summary>
        public static double HexPointDistance(TileModel t1, TileModel t2)
        {
            if (t1 == t2) return 0;

            double x1, y1;
            GetHexPoint(t1, out x1, out y1);

            double x2, y2;
            GetHexPoint(t2, out x2, out y2); 

            double distance = System.Math.Sqrt(System.Math.Pow(x1 - x2, 2) + System.Math.Pow(y1 - y2, 2));
            return distance;
        }

        public static double SquarePointDistance(TileModel t1, TileModel t2)
        {
            if (t1 == t2) return 0;

            double x1, y1;
            GetSquarePoint(t1, out x1, out y1);

            double x2, y2;
            GetSquarePoint(t2, out x2, out y2); 

            double distance = System.Math.Sqrt(System.Math.Pow(x1 - x2, 2) + System.Math.Pow(y1 - y2, 2));
            return distance;
        }

        /// <summary>
        /// Rows are 1.5 apart, and odd rows shift by half the column spacing. For example, (1, 2)
        /// maps to x = 1.5 and y = 2*1.732 + 0.866 = 4.33.
        /// </summary>
        private static void GetHexPoint(TileModel t, out double x, out double y)
        {
            int i = t.IPos;
            int j = t.JPos;
            double js = (i % 2 != 0) ? 0.866 : 0;

            x = i * 1.5;
            y = j * 1.732 + js;
        }

        private static void GetSquarePoint(TileModel t, out double x, out double y)
        {
            int i = t.IPos;
            int j = t.JPos;
            x = i;
            y = j;
        }

		/// <summary>
		/// Find tile by range
		/// </summary>
		public TileModel[] FindTilesInRange(TileModel gridTile, int range)
		{
            // Scans every (i, j) and uses the tile's own `Distance`, so hex or square rules follow
            // the tile type. The centre tile has distance 0 and is left out, so a range of 0
            // yields an empty array.
            ArrayList list = new ArrayList();

            for (int i = 0; i < m; i++)
			{
                for (int j = 0; j < n; j++)
				{
                    int diff = GetTile(i, j).Distance(gridTile);
					if (diff > 0 && diff <= range)
                    {
                        list.Add(GetTile(i, j));
                    }
                }
            }

			return (TileModel[]) list.ToArray(typeof(TileModel));
		}

        public override EntityPriority Priority { get { return EntityPriority.High; } }
    }
}
