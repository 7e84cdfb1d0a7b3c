/*
 * Shape of the grid's tiles: hexagonal or square.
 */
namespace EvteLio.Tx.View.Entities
{
	public enum GridTileType
	{
		Hex,
		Square,
	}
}
