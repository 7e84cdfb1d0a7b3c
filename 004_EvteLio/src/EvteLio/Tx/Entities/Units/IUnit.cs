namespace EvteLio.Tx.Entities.Units
{
    public enum UnitControllerType
    {
        None,
        Player,
        AI
    }

    /// <summary>
    /// Unit placed on a tile by tile id.
    /// </summary>
    public interface IUnit
    {
        int Id { get; set; }
        int SafeTileId { get; }
        string Name { get; set; }
        int Life { get; set; }
        bool IsDead();

        void SetTileId(int id);
    }
}
