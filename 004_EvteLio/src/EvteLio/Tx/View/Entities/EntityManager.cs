/*
 * Scene component that keeps one view per entity, keyed by entity id. Views come from the entity
 * view factory, which either creates a view or links an existing one. `Init` builds views for all
 * entities, and `AddEntityView` handles one more. `Clear` tears views down and destroys only the
 * views that were created rather than linked.
 */
using UnityEngine;
using System.Collections.Generic;
using EvteLio.Tx.Entities;

namespace EvteLio.Tx.View.Entities
{
	public class EntityManager : MonoBehaviour
	{
		protected Dictionary<int, EntityView> entityViews = new Dictionary<int, EntityView>(); // Id to view

		private void Awake()
		{
			// Registers this instance globally on `Awake`, so `TXI.EntityManager` is available
			// before `Init` is called.
			TXI.EntityManager = this;
        }

		/// <summary>
		/// Entities the factory returns no view for are skipped. A second view for the same id
		/// replaces the first in the dictionary.
		/// </summary>
		public void Init()
		{
			foreach (Entity entity in TXI.GetAllEntities())
			{
				EntityView keepView = TXI.EntityViewFactory.CreateOrLinkEntityView(entity);
				if (keepView == null)
					continue;

				entityViews[entity.Id] = keepView;
				keepView.Init(entity);
            }
        }

		public void AddEntityView(Entity entity)
		{
			EntityView keepView = TXI.EntityViewFactory.CreateOrLinkEntityView(entity);
			if (keepView == null)
				return;

			entityViews[entity.Id] = keepView;
			keepView.Init(entity);
		}

		public void GlobalUpdateView()
		{
			foreach (EntityView view in entityViews.Values)
				view.UpdateView();
		}

		public T GetView<T>(Entity entity) where T : EntityView
		{
			EntityView view;
			if (!entityViews.TryGetValue(entity.Id, out view))
				return null;
			return view as T;
        }

		/// <summary>
		/// Clears all EntityViews, destroys the unlinked ones and empties the dictionary
		/// </summary>
		public void Clear()
		{
			foreach (EntityView view in entityViews.Values)
			{
				view.Clear();
				// Linked views belong to objects that existed before the lookup, so only created
				// views have their GameObject destroyed.
				if (!view.TXAccess.Linked)
					Destroy(view.gameObject);
			}
			entityViews.Clear();
        }
	}
}
