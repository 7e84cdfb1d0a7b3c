/*
 * A square tile that uses Manhattan distance for steps, raw (i, j) Euclidean distance for point
 * distance, and `DirectionHelper` to find the direction to another tile.
 */
using EvteLio.Tx.Entities.Units;

namespace EvteLio.Tx.Entities.Grid
{
    public class SquareTileModel : TileModel, ITile
	{
		public SquareTileModel() : base() {}

		public override int Distance(TileModel tile)
		{
			return GridModel.SquareDistance(this, tile);
        }

		public override double PointDistance(TileModel tile)
		{
			return GridModel.SquarePointDistance(this, tile);
		}

		public UnitDirections GetDirection(SquareTileModel tile)
        {
			return DirectionHelper.GetDirection(this, tile);
		}
    }
}
