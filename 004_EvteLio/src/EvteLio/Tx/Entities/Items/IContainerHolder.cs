/*
 * Contract for an object that owns an ObjectContainer and has a Name.
 */
using EvteLio.Tx.Entities.Items;
using GarroTix.NetworkedCombatSystem;

namespace EvteLio.Tx.Entities.Items
{
    public interface IContainerHolder
    {
        ObjectContainer Container { get; }

        string Name { get; }
    }
}
