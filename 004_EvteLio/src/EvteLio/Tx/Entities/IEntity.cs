/*
 * EntityPriority runs from System (0) to Lowest (4); ITXEntity lists internal hooks that
 * CommandManager calls through an entity's TXInterface, such as RemoveCommand.
 */
using EvteLio.Tx.Commands;
using EvteLio.Tx.Commands.Messages;

namespace EvteLio.Tx.Entities
{
    public enum EntityPriority
    {
        System = 0,
        High = 1,
        Normal = 2,
        Low = 3,
        Lowest = 4
    }

    internal interface ITXEntity
    {
        void Register();
        void Unregister();

        void AssignCommand(Command command);

        void RemoveCommand();

        void SendEntityMessage(ClientMessage message);
    }
}
