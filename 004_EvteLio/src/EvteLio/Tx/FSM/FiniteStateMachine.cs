using System;
using System.Collections.Generic;

namespace EvteLio.Tx.FSM
{
	/// <summary>
	/// A state machine over enum values. States come from AddStates; a transition leads from one
	/// state to another, and ApplyTransition follows the one registered for the current state.
	/// The machine starts in state 0 (the first value of the state enum).
	/// </summary>
	public class FiniteStateMachine
	{
		public delegate void StateChangeDelegate(int from, int to, int transition);

		/// <summary>
		/// Raised after the state changed: old state, new state and the transition applied.
		/// </summary>
		public event StateChangeDelegate onStateChange;

		private readonly HashSet<int> states = new HashSet<int>();
		private readonly Dictionary<int, Dictionary<int, int>> transitions = new Dictionary<int, Dictionary<int, int>>();
		private int currentState = 0;

		public void AddStates(Type statesEnum)
		{
			foreach (object state in Enum.GetValues(statesEnum))
				states.Add(Convert.ToInt32(state));
		}

		public void AddStateTransition(object from, object to, object transition)
		{
			int fromState = Convert.ToInt32(from);
			Dictionary<int, int> fromTransitions;
			if (!transitions.TryGetValue(fromState, out fromTransitions))
			{
				fromTransitions = new Dictionary<int, int>();
				transitions[fromState] = fromTransitions;
			}
			fromTransitions[Convert.ToInt32(transition)] = Convert.ToInt32(to);
		}

		/// <summary>
		/// The same transition from each of the given states to one target state.
		/// </summary>
		public void AddGroupTransition(object transition, object to, params object[] fromStates)
		{
			foreach (object from in fromStates)
				AddStateTransition(from, to, transition);
		}

		/// <summary>
		/// Follows the transition from the current state. A transition the current state does not
		/// have is logged and changes nothing.
		/// </summary>
		public bool ApplyTransition(object transition)
		{
			int transitionId = Convert.ToInt32(transition);
			Dictionary<int, int> fromTransitions;
			int to;
			if (!transitions.TryGetValue(currentState, out fromTransitions) || !fromTransitions.TryGetValue(transitionId, out to))
			{
				Debug.LogError("FiniteStateMachine: no transition " + transition + " from state " + currentState);
				return false;
			}

			int from = currentState;
			currentState = to;
			if (onStateChange != null)
				onStateChange(from, to, transitionId);
			return true;
		}

		public int GetCurrentState()
		{
			return currentState;
		}

		public void SetCurrentState(object state)
		{
			int stateId = Convert.ToInt32(state);
			if (!states.Contains(stateId))
			{
				Debug.LogError("FiniteStateMachine: unknown state " + state);
				return;
			}
			currentState = stateId;
		}
	}
}
