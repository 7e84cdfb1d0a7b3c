// Stand-in for the Unity engine: Animator, AnimatorStateInfo and RuntimeAnimatorController, plus the editor's controller
// data (UnityEditor.Animations: AnimatorController, layers, states, transitions, conditions) that a scene builder fills in.
// The Animator runs that data: transitions fire at once (no blending) when their conditions hold, exit times by the clock;
// each frame before LateUpdate (and on Update) it sends its states' animation events whose time has passed.
using System;
using System.Collections.Generic;
using UnityEditor.Animations;

namespace UnityEngine
{
	/// <summary>
	/// A controller asset the Animator runs.
	/// </summary>
	public class RuntimeAnimatorController : Object
	{
	}

	/// <summary>
	/// Kinds of animator parameter.
	/// </summary>
	public enum AnimatorControllerParameterType
	{
		Float = 1, Int = 3, Bool = 4, Trigger = 9
	}

	/// <summary>
	/// A parameter a controller declares, with the value an Animator starts with.
	/// </summary>
	public class AnimatorControllerParameter
	{
		public string name;
		public AnimatorControllerParameterType type;
		public float defaultFloat;
		public int defaultInt;
		public bool defaultBool;
	}

	/// <summary>
	/// The state a layer is in: hashes of its name (and layer-qualified name) and tag.
	/// </summary>
	public struct AnimatorStateInfo
	{
		internal int name;
		internal int tag;
		internal int path;
		public bool IsName(string stateName)
		{
			int h = Animator.StringToHash(stateName);
			return h == name || h == path;
		}

		public bool IsTag(string stateTag)
		{
			return Animator.StringToHash(stateTag) == tag;
		}
	}

	/// <summary>
	/// An event the editor puts on an animation clip: at that time (seconds into the state) the animator sends
	/// functionName to its GameObject with the string argument, or else the int one.
	/// </summary>
	public class AnimationEvent
	{
		public float time;
		public string functionName;
		public int intParameter;
		public string stringParameter;
	}

	/// <summary>
	/// Holds the animation parameters and runs its controller's states; root motion and IK are not simulated.
	/// Without a controller every layer reports an empty state.
	/// </summary>
	public class Animator : Behaviour
	{
		static Animator()
		{
			PlayerLoop.FrameCallbacks.Add(UpdateAll);
		}

		private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		private readonly Dictionary<int, int> ints = new Dictionary<int, int>();
		private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		private readonly HashSet<int> triggers = new HashSet<int>();
		private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
		private AnimatorState[] current = new AnimatorState[0];
		private float[] enteredAt = new float[0];
		private float[] sentUpTo = new float[0];
		private RuntimeAnimatorController controller;
		private readonly bool[] defaultsSet = new bool[1];

		/// <summary>
		/// The controller run; setting one restarts its layers and sets the parameters to its defaults.
		/// </summary>
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return controller; }
			set
			{
				controller = value;
				AnimatorController c = value as AnimatorController;
				current = new AnimatorState[c == null ? 0 : c.layers.Length];
				enteredAt = new float[current.Length];
				sentUpTo = new float[current.Length];
				floats.Clear();
				ints.Clear();
				bools.Clear();
				triggers.Clear();
				defaultsSet[0] = false;
			}
		}

		/// <summary>
		/// Gives the parameters the controller's default values once (a copied Animator starts with none set).
		/// </summary>
		private void EnsureDefaults()
		{
			AnimatorController c = controller as AnimatorController;
			if (defaultsSet[0] || c == null)
				return;
			defaultsSet[0] = true;
			foreach (AnimatorControllerParameter p in c.parameters)
			{
				int id = StringToHash(p.name);
				if (p.type == AnimatorControllerParameterType.Float)
					floats[id] = p.defaultFloat;
				else if (p.type == AnimatorControllerParameterType.Int)
					ints[id] = p.defaultInt;
				else if (p.type == AnimatorControllerParameterType.Bool)
					bools[id] = p.defaultBool;
			}
		}

		public static int StringToHash(string name)
		{
			unchecked
			{
				int hash = (int)2166136261;
				foreach (char c in name)
					hash = (hash ^ c) * 16777619;
				return hash;
			}
		}

		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { EnsureDefaults(); floats[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { EnsureDefaults(); float v; return floats.TryGetValue(id, out v) ? v : 0f; }
		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetInteger(int id, int value) { EnsureDefaults(); ints[id] = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { EnsureDefaults(); int v; return ints.TryGetValue(id, out v) ? v : 0; }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { EnsureDefaults(); bools[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { EnsureDefaults(); bool v; return bools.TryGetValue(id, out v) && v; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { EnsureDefaults(); triggers.Add(id); }

		public void SetLayerWeight(int layerIndex, float weight) { layerWeights[layerIndex] = weight; }
		public void SetLookAtPosition(Vector3 lookAtPosition) { }
		public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight) { }

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorState state = Step(layerIndex);
			AnimatorStateInfo info = new AnimatorStateInfo();
			if (state == null)
				return info;
			AnimatorControllerLayer layer = Layers[layerIndex];
			info.name = StringToHash(state.name);
			info.path = StringToHash(layer.name + "." + state.name);
			info.tag = StringToHash(state.tag ?? "");
			return info;
		}

		public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime)
		{
			if (Step(layer) == null)
				return;
			foreach (AnimatorState s in Layers[layer].stateMachine.states)
			{
				if (s.name == stateName || Layers[layer].name + "." + s.name == stateName)
					Enter(layer, s, normalizedTime);
			}
		}

		private AnimatorControllerLayer[] Layers
		{
			get
			{
				AnimatorController c = controller as AnimatorController;
				return c == null ? new AnimatorControllerLayer[0] : c.layers;
			}
		}

		private void Enter(int layer, AnimatorState state, float normalizedTime)
		{
			current[layer] = state;
			enteredAt[layer] = Time.time - normalizedTime * state.length;
			sentUpTo[layer] = normalizedTime * state.length - 0.001f;
		}

		/// <summary>
		/// The engine's animation pass for every active, enabled animator.
		/// </summary>
		private static void UpdateAll()
		{
			foreach (Animator animator in FindObjectsOfType<Animator>())
			{
				if (animator.enabled)
					animator.Update(Time.deltaTime);
			}
		}

		/// <summary>
		/// Brings each layer up to the clock (deltaTime is not used: state times run on Time.time) and sends the
		/// events of its state whose time has passed since the last send; a looping state sends them each round.
		/// </summary>
		public void Update(float deltaTime)
		{
			for (int layer = 0; layer < Layers.Length; layer++)
			{
				AnimatorState state = Step(layer);
				if (state == null)
					continue;
				float from = sentUpTo[layer], now = Time.time - enteredAt[layer];
				sentUpTo[layer] = now;
				foreach (AnimationEvent e in state.events)
				{
					float at = e.time + (state.loop ? Mathf.Floor(Math.Max(from - e.time, 0f) / state.length) * state.length : 0f);
					for (; at <= now; at += state.length)
					{
						if (at > from)
							gameObject.SendMessage(e.functionName, e.stringParameter ?? (object)e.intParameter, SendMessageOptions.RequireReceiver);
						if (!state.loop)
							break;
					}
				}
			}
		}

		/// <summary>
		/// Brings a layer up to date: starts it in its default state, then follows transitions whose conditions hold.
		/// </summary>
		private AnimatorState Step(int layer)
		{
			EnsureDefaults();
			AnimatorControllerLayer[] layers = Layers;
			if (layer < 0 || layer >= layers.Length || layers[layer].stateMachine.states.Length == 0)
				return null;
			if (current.Length != layers.Length)
			{
				Array.Resize(ref current, layers.Length);
				Array.Resize(ref enteredAt, layers.Length);
				Array.Resize(ref sentUpTo, layers.Length);
			}
			AnimatorStateMachine machine = layers[layer].stateMachine;
			if (current[layer] == null)
				Enter(layer, machine.defaultState ?? machine.states[0], 0f);
			if (!enabled)
				return current[layer];
			for (int hop = 0; hop < 8; hop++)
			{
				AnimatorStateTransition taken = Find(machine.anyStateTransitions, layer) ?? Find(current[layer].transitions, layer);
				if (taken == null)
					break;
				foreach (AnimatorCondition c in taken.conditions)
				{
					if (c.mode == AnimatorConditionMode.If)
						triggers.Remove(StringToHash(c.parameter));
				}
				Enter(layer, taken.destinationState, 0f);
			}
			return current[layer];
		}

		private AnimatorStateTransition Find(AnimatorStateTransition[] transitions, int layer)
		{
			foreach (AnimatorStateTransition t in transitions)
			{
				if (t.destinationState != current[layer] && Holds(t, layer))
					return t;
			}
			return null;
		}

		private bool Holds(AnimatorStateTransition t, int layer)
		{
			if (t.hasExitTime && Time.time - enteredAt[layer] < t.exitTime * current[layer].length)
				return false;
			foreach (AnimatorCondition c in t.conditions)
			{
				int id = StringToHash(c.parameter);
				float value = floats.ContainsKey(id) ? floats[id] : ints.ContainsKey(id) ? ints[id] : (GetBool(id) || triggers.Contains(id)) ? 1f : 0f;
				switch (c.mode)
				{
					case AnimatorConditionMode.If: if (value == 0f) return false; break;
					case AnimatorConditionMode.IfNot: if (value != 0f) return false; break;
					case AnimatorConditionMode.Greater: if (!(value > c.threshold)) return false; break;
					case AnimatorConditionMode.Less: if (!(value < c.threshold)) return false; break;
					case AnimatorConditionMode.Equals: if (value != c.threshold) return false; break;
					case AnimatorConditionMode.NotEqual: if (value == c.threshold) return false; break;
				}
			}
			return true;
		}
	}
}

namespace UnityEditor.Animations
{
	using UnityEngine;

	/// <summary>
	/// A controller asset as the editor saves it: its layers and parameters.
	/// </summary>
	public class AnimatorController : RuntimeAnimatorController
	{
		public AnimatorControllerLayer[] layers = new AnimatorControllerLayer[0];
		public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
	}

	/// <summary>
	/// A layer of a controller ("Base Layer" first) and its state machine.
	/// </summary>
	public class AnimatorControllerLayer
	{
		public string name = "Base Layer";
		public AnimatorStateMachine stateMachine = new AnimatorStateMachine();
	}

	/// <summary>
	/// States and the any-state transitions; the default state (else the first) is where a layer starts.
	/// </summary>
	public class AnimatorStateMachine
	{
		public AnimatorState[] states = new AnimatorState[0];
		public AnimatorState defaultState;
		public AnimatorStateTransition[] anyStateTransitions = new AnimatorStateTransition[0];
	}

	/// <summary>
	/// A state: name, tag, the length in seconds of its motion, whether the motion loops, the events on it and
	/// its outgoing transitions.
	/// </summary>
	public class AnimatorState
	{
		public string name;
		public string tag = "";
		public float length = 1f;
		public bool loop;
		public AnimationEvent[] events = new AnimationEvent[0];
		public AnimatorStateTransition[] transitions = new AnimatorStateTransition[0];
	}

	/// <summary>
	/// A move to another state once all conditions hold and, with an exit time, once that fraction of the
	/// source state has played. Any-state transitions are tried first, then the current state's, in order;
	/// a transition into the current state is skipped.
	/// </summary>
	public class AnimatorStateTransition
	{
		public AnimatorState destinationState;
		public AnimatorCondition[] conditions = new AnimatorCondition[0];
		public bool hasExitTime;
		public float exitTime = 1f;
	}

	/// <summary>
	/// A test on a parameter (If/IfNot for bools and triggers; Greater/Less/Equals/NotEqual against the threshold).
	/// </summary>
	public class AnimatorCondition
	{
		public AnimatorConditionMode mode;
		public string parameter;
		public float threshold;
	}

	/// <summary>
	/// How a condition compares its parameter.
	/// </summary>
	public enum AnimatorConditionMode
	{
		If = 1,
		IfNot = 2,
		Greater = 3,
		Less = 4,
		Equals = 6,
		NotEqual = 7
	}
}
