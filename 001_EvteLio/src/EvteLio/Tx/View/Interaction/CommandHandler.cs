/*
 * Defines the abstract base for command handlers tied to a Representation. Subclasses give the AP
 * for a command type T, perform that command from loosely typed arguments, and react when a tile
 * or an entity is executed.
 */
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using UnityEngine;

namespace EvteLio.Tx.View.Interaction
{
    public abstract class CommandHandler
    {
        protected Representation representation;

        public abstract int GetCommandAP<T>(params object[] arguments);
        public abstract void PerformCommand<T>(params object[] arguments);

        public abstract void HandleTileExecution(JAFTileModel tile);
        public abstract void HandleEntityExecution(Entity entity);

        public CommandHandler(Representation representation)
        {
            this.representation = representation;
        }

        public Representation Representation
        {
            get { return representation; }
        }
    }
}
