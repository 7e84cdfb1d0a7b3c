/*
 * Message delivered through an entity, stamped by the command manager with either a sending
 * command and its entity or, through InitDirect, the entity alone. IsDirect is true whenever no
 * command is set, which also holds before either init runs.
 */
using EvteLio.Tx.Entities;

namespace EvteLio.Tx.Commands.Messages
{
    internal interface ITXClientMessage
    {
        void Init(Command command, Entity entity);
        void InitDirect(Entity entity);
    }

    public class ClientMessage : ITXClientMessage
    {
        private Command command;
        private Entity entity;

        public ClientMessage()
        {
        }

        void ITXClientMessage.Init(Command command, Entity entity)
        {
            this.command = command;
            this.entity = entity;
        }

        void ITXClientMessage.InitDirect(Entity entity)
        {
            this.entity = entity;
            // Clearing the command is what makes IsDirect true for a message stamped earlier by
            // Init.
            this.command = null;
        }

        public Command Command
        {
            get
            {
                return command;
            }
        }

        public Entity Entity
        {
            get
            {
                return entity;
            }
        }

        public bool IsDirect
        {
            get
            {
                return command == null;
            }
        }
    }
}
