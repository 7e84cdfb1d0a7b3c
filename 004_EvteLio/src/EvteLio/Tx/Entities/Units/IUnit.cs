/*
 * In UnitControllerType, User, Human and Network equal Player, and LOCAL, Rule and
 * Controller_Human equal Environment, so one switch can't list an alias beside its target.
 */
namespace EvteLio.Tx.Entities.Units
{
    public enum UnitControllerType
    {
        None,
        Player,
        AI,
        Environment,
        System,
        User = Player,
        Human = Player,
        Network = Player,
        LOCAL = Environment,
        Rule = Environment,
        Controller_Human = Environment
    }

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
