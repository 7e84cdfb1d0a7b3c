/*
 * Contract for one grid tile: its i and j position, id and type.
 */
namespace EvteLio.Tx.Entities.Grid
{
    public interface ITile
    {
        int IPos { get; set; }
        int JPos { get; set; }
        int Id { get; set; }
        int Type { get; set; }
    }
}
