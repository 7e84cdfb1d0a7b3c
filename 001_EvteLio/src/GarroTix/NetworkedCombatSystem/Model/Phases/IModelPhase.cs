/*
 * A model phase exposes the Type of its default action view.
 */
using System;

namespace GarroTix.NetworkedCombatSystem.Model.Phases
{
	public interface IModelPhase
	{
		System.Type DefaultActionViewType
		{
			get;
		}
	}
}
