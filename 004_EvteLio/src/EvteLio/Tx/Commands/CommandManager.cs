/*
 * Keeps at most one running command per entity, keyed by entity id, and queues further commands on
 * the entity when the running one accepts them. StartCommand records the command, binds it to the
 * entity through Init and broadcasts CommandStarted. FinishCommand, reached through
 * ITXCommandManager, checks that the command is the recorded one, clears it, broadcasts
 * CommandFinished and starts the entity's next queued command. StopCommand only signals the
 * command, and its entry stays until FinishCommand. Command messages go to the entity's
 * CurrentCommand, while client messages are stamped with their sender and delivered through the
 * entity.
 */
using System.Collections.Generic;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Messages;

namespace EvteLio.Tx.Commands
{
    /// <summary>
    /// Calls the manager makes on a command: Init on start, DoProcessMessage per command message,
    /// DoStopCommand on stop, and CheckCanQueueNextCommand when another command arrives for its
    /// entity.
    /// </summary>
    internal interface ITXCommand
    {
        void Init(Entity entity);
        void DoProcessMessage(CommandMessage message);
        void DoStopCommand();
        bool CheckCanQueueNextCommand(Command nextCommand);
    }

    /// <summary>
    /// Implemented explicitly below, so these are reachable only through an ITXCommandManager
    /// reference.
    /// </summary>
    internal interface ITXCommandManager
    {
        void SendClientMessage(Command command, ClientMessage message);
        void FinishCommand(Command command);
    }

    public class CommandManager : ITXCommandManager
    {
        /// <summary>
        /// Maps an entity id to its running command; an entry lives from StartCommand until a
        /// matching FinishCommand, and StopCommand does not remove it.
        /// </summary>
        private Dictionary<int, Command> runningCommands = new Dictionary<int, Command>();

        public CommandManager()
        {
        }

        void ITXCommandManager.SendClientMessage(Command command, ClientMessage message)
        {
            (message as ITXClientMessage).Init(command, command.Entity);
            message.Entity.TXInterface.SendEntityMessage(message);
        }

        void ITXCommandManager.FinishCommand(Command command)
        {
            Entity entity = command.Entity;
            if (entity == null)
            {
                Debug.LogError("Tried to call FinishCommand for the command that has no entity: " + command);
                return;
            }

            // Each guard below logs and returns without changing any state, so a repeated finish
            // for the same command only logs.
            Command runningCommand = null;
            if (!runningCommands.TryGetValue(entity.Id, out runningCommand))
            {
                Debug.LogError("Tried to call FinishCommand, but entity does not perform any command now: " + entity);
                return;
            }

            if (runningCommand != command)
            {
                Debug.LogError("Tried to call FinishCommand, but entity is performing another command: " + runningCommand + "; Entity: " + entity);
                return;
            }

            Debug.Log(9, "Finished executing command " + command + " on entity " + entity);
            // The entry must be removed before the dequeue below, or StartCommand would see a
            // running command and queue the next one again instead of starting it.
            this.runningCommands.Remove(entity.Id);

            entity.TXInterface.RemoveCommand(); 

            MessageBroker.Instance.Send(SystemQueues.SystemMessages, SystemMessages.CommandFinished, new Dictionary<string, object>() { { "command", command }});

            // Only one queued command starts here; the rest wait until that one finishes in turn.
            if (entity.CommandQueue.Count > 0)
            {
                Debug.Log(9, "Executing next command from the entity queue");
                StartCommand(entity.CommandQueue.Dequeue(), entity);
            }
        }

        public void StartCommand(Command command)
        {
            // Without an entity the command runs on TXI.GameModel and takes that entity's running
            // slot.
            StartCommand(command, TXI.GameModel);
        }

        public void StartCommand(Command command, Entity entity)
        {
            Debug.Log(9, "CommandManager: StartCommand: " + command + " on entity " + entity);
            Command runningCommand;
            // A busy entity never starts the new command now: the same instance only logs, and any
            // other is queued only if the running command accepts it.
            if (this.runningCommands.TryGetValue(entity.Id, out runningCommand))
            {
                if (runningCommand == command)
                {
                    Debug.LogError("This command is already running: " + runningCommand + "; on entity: " + entity);
                }
                else
                {
                    if (!runningCommand.TXInterface.CheckCanQueueNextCommand(command))
                    {
                        Debug.LogError("Entity already has registered command, and doesn't allow to enqueue this: " + command + "; Entity: " + entity + "; Running command: " + runningCommand);
                    }
                    else
                    {
                        entity.CommandQueue.Enqueue(command);
                    }
                }
                return;
            }

            // Recorded before Init, so a FinishCommand reached during Init finds the entry.
            runningCommands[entity.Id] = command;
            command.TXInterface.Init(entity);

            MessageBroker.Instance.Send(SystemQueues.SystemMessages, SystemMessages.CommandStarted, new Dictionary<string, object>() { { "command", command } });
        }

        public void SendCommandMessage(Entity entity, CommandMessage message)
        {
            Command command = entity.CurrentCommand;
            if (command == null)
            {
                Debug.LogError("No command is executing on entity at the moment");
                return;
            }

            (message as ITXCommandMessage).Init(command);
            command.TXInterface.DoProcessMessage(message);
        }

        public void SendEntityMessage(Entity entity, ClientMessage message)
        {
            (message as ITXClientMessage).InitDirect(entity);
            entity.TXInterface.SendEntityMessage(message);
        }

        public void StopCommand(Command command)
        {
            if (command.Entity == null)
            {
                Debug.LogError("Tried to call StopCommand for the command that has no entity: " + command);
                return;
            }

            Command runningCommand = null;
            if (!runningCommands.TryGetValue(command.Entity.Id, out runningCommand))
            {
                Debug.LogError("Tried to call StopCommand, but entity does not perform any command now: " + command.Entity);
                return;
            }

            if (runningCommand != command)
            {
                Debug.LogError("Tried to call StopCommand, but entity is performing another command: " + runningCommand + "; Entity: " + command.Entity);
                return;
            }

            Debug.Log(9, "Sending the stop signal to command: " + command + " on entity " + command.Entity);
            // Signal only; the entry is cleared only by FinishCommand.
            command.TXInterface.DoStopCommand();
        }

        public void ClearEntityQueues()
        {
            // Empties every entity's queue; running commands and runningCommands stay as they are.
            foreach (Entity entity in TXI.GetAllEntities())
            {
                entity.ClearCommandQueue();
            }
        }

        public List<T> GetRunningCommands<T>()
            where T: Command
        {
            List<T> result = new List<T>();
            // Filters by runtime type with as; each call returns a new list, empty when nothing
            // matches, in dictionary order.
            foreach (Command command in runningCommands.Values)
            {
                T castedCommand = command as T;
                if (castedCommand != null)
                {
                    result.Add(castedCommand);
                }
            }
            return result;
        }
    }
}
