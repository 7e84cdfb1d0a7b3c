/*
 * Base view component that remembers only its entity's id and resolves the entity through `TXI`
 * whenever it is needed. Subclasses fill in the init, update, clear and client message hooks, and
 * the factory marks a view as linked through an explicit interface.
 */
using UnityEngine;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Commands.Messages;

namespace EvteLio.Tx.View.Entities
{
	public class EntityView : MonoBehaviour, ITXEntityView
	{
		/// <summary>
		/// Stays -1 until `Init`; `GetEntity` uses it for every lookup.
		/// </summary>
		protected int id = -1;
		private bool linked = false;

		/// <summary>
		/// Explicit implementation, so the linked flag is reached only through `TXAccess` or the
		/// interface.
		/// </summary>
		void ITXEntityView.SetLinked()
		{
			this.linked = true;
		}

		bool ITXEntityView.Linked
		{
			get { return linked; }
		}

		public void Init(Entity entity)
		{
			id = entity.Id;
			InitView();
		}

		internal ITXEntityView TXAccess { get { return (ITXEntityView) this; } }

		public T GetEntity<T>() where T : Entity
		{
			return TXI.GetEntity<T>(id);
        }

		protected virtual void InitView() {}
		public virtual void UpdateView() {}
		public virtual void Clear() {}

		/// <summary>
		/// Returns false by default; overrides return true for messages they handle.
		/// </summary>
		public virtual bool ProcessMessage(ClientMessage message)
		{
			return false;
		}
	}
}
