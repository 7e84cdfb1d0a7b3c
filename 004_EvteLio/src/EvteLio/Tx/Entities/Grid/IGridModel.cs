/*
 * Contract for a tile grid, looked up by i and j position, by id, or all at once.
 */
namespace EvteLio.Tx.Entities.Grid
{
    public interface IGridModel
    {
        int M { get; set; }
        int N { get; set; }
        int Count { get; }

        ITile GetITile(int i, int j);
        ITile GetITile(int id);
        ITile[] GetAllITiles();
    }
}
