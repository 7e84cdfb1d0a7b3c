/*
 * Message for a running command; the command manager sets Command to the entity's current command
 * before passing it on, so it is null until then.
 */
namespace EvteLio.Tx.Commands.Messages
{
    internal interface ITXCommandMessage
    {
        void Init(Command command);
    }

    public class CommandMessage : ITXCommandMessage
    {
        private Command command;

        public CommandMessage()
        {
        }

        void ITXCommandMessage.Init(Command command)
        {
            this.command = command;
        }

        public Command Command
        {
            get
            {
                return command;
            }
        }
    }
}
