/*
 * Base game entity that holds an id, a key, a queue of pending commands and the command currently
 * assigned to it. Registration, command assignment and client messages reach it only through the
 * explicit ITXEntity members. Those members forward to the overridable OnRegister and OnUnregister
 * hooks, and they offer each message to the entity's view before its own ProcessMessage. A nested
 * comparer orders entities by Priority.
 */
using System.Collections.Generic;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.View.Entities;

namespace EvteLio.Tx.Entities {
	public class Entity : ITXEntity {
		/// <summary>
		/// Stays -1 until the Id setter assigns a value, and ToString shows it as it stands.
		/// </summary>
		private int id = -1;
		private string key = "";

		private Queue<Command> commandQueue = new Queue<Command>();
		private Command currentCommand = null;

		public Entity() {
		}

		void ITXEntity.Register() {
			this.OnRegister();
		}

		void ITXEntity.Unregister() {
			this.OnUnregister();
		}

		void ITXEntity.AssignCommand(Command command) {
			this.currentCommand = command;
		}

		void ITXEntity.RemoveCommand() {
			this.currentCommand = null;
		}

		/// <summary>
		/// The view found through TXI.EntityManager gets the message first. The entity's own
		/// ProcessMessage runs only when there is no view or the view returns false, so at most one
		/// of the two handles any given message.
		/// </summary>
		void ITXEntity.SendEntityMessage(ClientMessage message) {
			bool processed = false;
			EntityView view = TXI.EntityManager.GetView<EntityView>(this);
			if (view != null) {
				processed = view.ProcessMessage(message);
			}
			if (!processed) {
				ProcessMessage(message);
			}
		}

        protected virtual void ProcessMessage(ClientMessage message) {
		}

		public int Id {
			get {
				return this.id;
			}
			set {
				this.id = value;
			}
		}

		public string Key {
			get {
				return this.key;
			}
			set {
				this.key = value;
			}
		}

		public virtual EntityPriority Priority {
			get {
				return EntityPriority.Normal;
			}
		}

		public Queue<Command> CommandQueue {
			get {
				return this.commandQueue;
			}
		}

		public Command CurrentCommand {
			get {
				return this.currentCommand;
			}
		}

		/// <summary>
		/// Returns this entity as ITXEntity, so code inside the assembly can reach the explicitly
		/// implemented members, which are not visible on Entity itself.
		/// </summary>
		internal ITXEntity TXInterface {
			get {
				return this;
			}
		}

		public void ClearCommandQueue() {
			this.commandQueue.Clear();
		}

		protected virtual void OnRegister() {
		}

		protected virtual void OnUnregister() {
		}

		public static IComparer<Entity> GetPriorityComparer() {
			return new PriorityComparer();
		}

		public override string ToString() {
			return string.Format("[Entity: Id={0}, Key={1}]", this.Id, this.Key);
		}

		private class PriorityComparer : IComparer<Entity> {
			public PriorityComparer() {
			}

			/// <summary>
			/// Subtracting the enum values gives a negative result when x has the lower Priority
			/// value, so sorting with this comparer puts lower values first. For example, values 1
			/// and 3 give -2.
			/// </summary>
			public int Compare(Entity x, Entity y) {
				return (int)x.Priority - (int)y.Priority;
			}
		}
	}
}
