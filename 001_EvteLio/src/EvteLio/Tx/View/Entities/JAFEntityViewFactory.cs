using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.View.Handlers;
using UnityEngine;

namespace EvteLio.Tx.View.Entities
{
	/// <summary>
	/// Views of the mission: every unit gets a new UnitEntityView built from its prefab, and the
	/// grid is linked to the GridView already in the scene. Other entities have no view.
	/// </summary>
	public class JAFEntityViewFactory : EntityViewFactory
	{
		public JAFEntityViewFactory() : base()
		{
		}

		protected override EntityView CreateEntityView(Entity entity)
		{
			JAFUnit unit = entity as JAFUnit;
			if (unit == null)
			{
				return null;
			}

			GameObject prefab = UnitPrefabs.Instance.GetPrefab(unit);
			if (prefab == null)
			{
				return null;
			}

			GameObject go = Object.Instantiate(prefab) as GameObject;
			go.name = unit.Key;
			// A prefab carrying only the model gets the view parts the unit needs.
			UnitEntityView view = go.GetComponent<UnitEntityView>();
			if (view == null)
			{
				view = go.AddComponent<UnitEntityView>();
			}
			if (go.GetComponent<UnitMovementHandler>() == null)
			{
				go.AddComponent<UnitMovementHandler>();
			}
			return view;
		}

		protected override EntityView LinkEntityView(Entity entity)
		{
			if (entity is GridModel)
			{
				return Object.FindObjectOfType<GridView>();
			}
			return null;
		}
	}
}
