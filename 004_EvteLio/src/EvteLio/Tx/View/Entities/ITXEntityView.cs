/*
 * Internal hook: SetLinked marks an entity view, and Linked reads that mark.
 */
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;

namespace EvteLio.Tx.View.Entities
{
    internal interface ITXEntityView
    {
        void SetLinked();
        bool Linked { get; }
    }
}
