/*
 * Base class for commands that run against an entity and step through a small finite state
 * machine. `Init` must run first: it binds the entity, builds the base states plus any states a
 * subclass adds, registers which message types are accepted in which states, and moves the machine
 * from None to Active before the `StartCommand` hook. Each incoming message is checked against
 * that table before `ProcessMessage` sees it. A `FinishMessage` drives Active to Finished, then
 * Finalize back to None, and the command reports itself done to the command manager. Client
 * replies go out through the same manager.
 */
using System;
using System.Collections.Generic;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Entities;
using EvteLio.Tx.FSM;

namespace EvteLio.Tx.Commands
{
	public abstract class Command : ITXCommand
	{
		/// <summary>
		/// executing, Processing and Waiting have the same value as Active, so comparing `State` to
		/// any of them is the same test as comparing it to Active.
		/// </summary>
		public enum CommandStates
		{
			None,
			Active,
			Finished,
			Canceled,
			executing = Active,
			Processing = Active,
			Waiting = Active
		}

		/// <summary>
		/// Each alias shares the value of Finish or Cancel, so applying an alias applies that
		/// transition.
		/// </summary>
		public enum CommandTransitions
		{
			Start,
			Finish,
			Cancel,
			Finalize,
			ToFinished = Finish,
			exitedNormally = Finish,
			ToTerminatedWithError = Cancel,
			exitedWithError = Cancel,
			FAIL = Cancel
		}

		private Entity entity;
		private FiniteStateMachine state = new FiniteStateMachine();
		private bool stopSignalReceived = false;
		/// <summary>
		/// Maps a message's exact runtime type to the integer values of the states in which it may
		/// be handled. Lookup uses `GetType()`, so a subclass of a registered message type gets no
		/// entry of its own.
		/// </summary>
		private Dictionary<Type, List<int>> assertedMessages = new Dictionary<Type, List<int>>();

		protected Command() {}

		/// <summary>
		/// The order matters. States and message assertions must exist before Start is applied, and
		/// the machine is already Active when `BeforeCommand` and the `StartCommand` hook run.
		/// </summary>
		void ITXCommand.Init(Entity entity)
        {
			this.entity = entity;
            this.entity.TXInterface.AssignCommand(this);
			InitStatesBase();
			InitMessagesBase();
            state.ApplyTransition(CommandTransitions.Start);
            // This only logs on mismatch; `Init` carries on either way.
            AssertState(CommandStates.Active);
			GameModel.Instance.BeforeCommand(this, entity);
            StartCommand();
        }

		void ITXCommand.DoProcessMessage(CommandMessage message)
        {
			// A message not allowed in the current state is logged and dropped, and
			// `ProcessMessage` is not called.
			if (!AssertMessage(message))
				return;

            ProcessMessage(message);
        }

        void ITXCommand.DoStopCommand()
        {
            // The flag is set before the hook, so `StopCommand` overrides already see
            // `StopSignalReceived` as true.
            stopSignalReceived = true;
            StopCommand();
        }

		bool ITXCommand.CheckCanQueueNextCommand(Command nextCommand)
		{
			return CanQueueNextCommand(nextCommand);
		}

        #region Messages
		public class FinishMessage : CommandMessage {}
        #endregion

		#region States
		private void InitStatesBase()
		{
			state.AddStates(typeof(CommandStates));
			state.AddStateTransition(CommandStates.None, CommandStates.Active, CommandTransitions.Start);
			state.AddStateTransition(CommandStates.Active, CommandStates.Canceled, CommandTransitions.Cancel);
			state.AddStateTransition(CommandStates.Active, CommandStates.Finished, CommandTransitions.Finish);
			// Finalize is the transition `FinishCommand` uses to return the machine to None, which
			// it then asserts.
			state.AddGroupTransition(CommandTransitions.Finalize, CommandStates.None, CommandStates.Canceled, CommandStates.Finished);

			// Subclass states and transitions are added after the base ones, so they can build on
			// None, Active, Finished and Canceled.
			InitStates();
		}

		private void InitMessagesBase()
		{
			// `FinishMessage` is accepted in every state except None.
			SetMessageAssertion(typeof(FinishMessage), CommandStates.Active, CommandStates.Canceled, CommandStates.Finished);
            InitMessages();
        }
		#endregion

		public CommandStates State { get { return (CommandStates) state.GetCurrentState(); } }
		public Entity Entity { get { return entity; } }

		internal ITXCommand TXInterface { get { return this; } }
		public bool StopSignalReceived { get { return stopSignalReceived; } }

		public T GetEntity<T>() where T : Entity
		{
			return entity as T;
		}

        /// <summary>
        /// Finalize returns the machine to None before the manager is told. The default
        /// `ProcessMessage` applies Finish first, so the path runs Active, then Finished, then
        /// None.
        /// </summary>
        protected void FinishCommand()
        {
            state.ApplyTransition(CommandTransitions.Finalize);
            AssertState(CommandStates.None);
			TXI.CommandManagerTX.FinishCommand(this);
		}

		protected void SendClientMessage(ClientMessage message)
        {
			TXI.CommandManagerTX.SendClientMessage(this, message);
        }

		#region Client Message
		public class ClientEmptyMessage : ClientMessage {}
		#endregion

		/// <summary>
		/// The default handling finishes the command on `FinishMessage` and answers any other
		/// accepted message with an empty client message. An override that does not call base loses
		/// both behaviours.
		/// </summary>
		protected virtual void ProcessMessage(CommandMessage message)
		{
			if (message is FinishMessage)
			{
				ApplyTransition(CommandTransitions.Finish);
				FinishCommand();
			}
			else
				TXI.CommandManagerTX.SendClientMessage(this, new ClientEmptyMessage());
		}

		protected virtual void StartCommand() {}
		protected virtual void StopCommand() {}
		/// <summary>
		/// By default no command may be queued behind this one.
		/// </summary>
		protected virtual bool CanQueueNextCommand(Command nextCommand) { return false; }
		protected virtual void InitStates() {}
		protected virtual void InitMessages() {}

		protected void ApplyTransition(CommandTransitions transition)
		{
			state.ApplyTransition(transition);
		}

		/// <summary>
		/// On mismatch this logs and returns false instead of throwing; callers decide whether to
		/// act on the result.
		/// </summary>
		protected bool AssertState(CommandStates state)
        {
            if (State != state)
            {
				Debug.LogError("State assertion failed for command " + this.ToString() +
			        "; Expected: " + state + "; Is: " + State);
                return false;
            }

            return true;
		}

		/// <summary>
		/// Records the states in which `messageType` is accepted, replacing any earlier entry for
		/// that type. For example, the `FinishMessage` call above stores [1, 3, 2] (Active,
		/// Canceled, Finished). A None in the list logs an error and stops, and the states added
		/// before it stay registered.
		/// </summary>
		protected void SetMessageAssertion(Type messageType, params CommandStates[] states)
		{
			if (!messageType.IsSubclassOf(typeof(CommandMessage)))
			{
				Debug.LogError("Command:AddMessageAssertion ==> the messageType is expected to be subclass of CommandMessage");
				return;
			}

			if (states.Length == 0)
			{
				Debug.LogError("Command:AddMessageAssertion ==> states list cannot be empty");
				return;
			}

			assertedMessages[messageType] = new List<int>();
			foreach (CommandStates state in states)
			{
				if (state == CommandStates.None)
				{
					Debug.LogError("Command:AddMessageAssertion ==> cannot assert any message for None state");
					return;
				}
				assertedMessages[messageType].Add((int) state);
			}
		}

		/// <summary>
		/// Fails when the message type was never registered or when the current state is not in its
		/// list.
		/// </summary>
		protected bool AssertMessage(CommandMessage message)
		{
			List<int> states;
			if (!assertedMessages.TryGetValue(message.GetType(), out states) || !states.Contains(state.GetCurrentState()))
			{
				Debug.LogError("Message assertion failed for message: " + message.ToString() +
				 ". The current state is inappropriate for handling this message: " + State);
				return false;
			}

			return true;
		}
    }
}
