/*
 * A hex tile that measures distance with the grid's hex helpers and finds up to six neighbours
 * using the offset-row rule that `GridModel.GetHexPoint` also uses.
 */
using System.Collections;

namespace EvteLio.Tx.Entities.Grid
{
    public class HexTileModel : TileModel, ITile
	{
		public HexTileModel() : base()
		{

		}

		public override int Distance(TileModel tile)
		{
			return GridModel.HexDistance(this, tile);
        }

		public override double PointDistance(TileModel tile)
		{
			return GridModel.HexPointDistance(this, tile);
		}

		/// <summary>
		/// Same-row neighbours are j-1 and j+1. For the rows above and below, odd rows use columns
		/// j and j+1, and even rows use j-1 and j. For example, (2, 3) gets (1, 2), (1, 3), (3, 2)
		/// and (3, 3) from the adjacent rows.
		/// </summary>
		public override ArrayList GetNeighbours()
		{
			ArrayList list = new ArrayList();

			AddNotNullTile(list, IPos, JPos - 1);
			AddNotNullTile(list, IPos, JPos + 1);
			int i = IPos % 2;
			AddNotNullTile(list, IPos - 1, JPos - 1 + i);
			AddNotNullTile(list, IPos - 1, JPos + i);
			AddNotNullTile(list, IPos + 1, JPos - 1 + i);
			AddNotNullTile(list, IPos + 1, JPos + i);

			return list;
		}

		private void AddNotNullTile(ArrayList res, int i, int j)
		{
			// Looks the tile up on the global `GameModel` grid, not on a grid passed in. Off-board
			// or non-hex tiles are skipped, so edge tiles return fewer than six neighbours.
			HexTileModel tile = GameModel.Instance.Grid.GetTile(i, j) as HexTileModel;
            if (tile != null)
                res.Add(tile);
		}
    }
}
