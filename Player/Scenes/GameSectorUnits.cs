using UnityEditor.Animations;
using UnityEngine;

static partial class SceneBook
{
	/// <summary>
	/// The soldier's animator controller, as the editor's asset would give it: on the base layer an
	/// "idle" state per stance (tagged Standing, Crouching, Proning, switched by unitStance),
	/// "ready_idle" while weaponReady, "shoot" while weaponState is shoot (back to ready_idle when the
	/// shot has played and weaponState is idle again) and a "hit" state on the hit trigger.
	/// </summary>
	static AnimatorController SoldierAnimatorController()
	{
		string[] stances = { "Proning", "Crouching", "Standing" };
		AnimatorState[] idles = new AnimatorState[stances.Length];
		for (int i = 0; i < stances.Length; i++)
			idles[i] = new AnimatorState { name = "idle", tag = stances[i] };
		AnimatorState ready = new AnimatorState { name = "ready_idle" };
		AnimatorState shoot = new AnimatorState { name = "shoot", length = 0.3f };
		AnimatorState hit = new AnimatorState { name = "hit", tag = "hit", length = 0.5f };

		AnimatorStateTransition[] toIdle = new AnimatorStateTransition[stances.Length];
		for (int i = 0; i < stances.Length; i++)
		{
			var outgoing = new System.Collections.Generic.List<AnimatorStateTransition>();
			for (int j = 0; j < stances.Length; j++)
				if (j != i)
					outgoing.Add(SoldierTransition(idles[j], false, SoldierCondition(AnimatorConditionMode.Equals, "unitStance", j)));
			outgoing.Add(SoldierTransition(ready, false, SoldierCondition(AnimatorConditionMode.If, "weaponReady", 0)));
			idles[i].transitions = outgoing.ToArray();
			toIdle[i] = SoldierTransition(idles[i], false, SoldierCondition(AnimatorConditionMode.IfNot, "weaponReady", 0), SoldierCondition(AnimatorConditionMode.Equals, "unitStance", i));
		}
		var fromReady = new System.Collections.Generic.List<AnimatorStateTransition>(toIdle);
		fromReady.Add(SoldierTransition(shoot, false, SoldierCondition(AnimatorConditionMode.Equals, "weaponState", 1)));
		ready.transitions = fromReady.ToArray();
		shoot.transitions = new[] { SoldierTransition(ready, true, SoldierCondition(AnimatorConditionMode.Equals, "weaponState", 0)) };
		AnimatorStateTransition[] hitToIdle = new AnimatorStateTransition[stances.Length];
		for (int i = 0; i < stances.Length; i++)
			hitToIdle[i] = SoldierTransition(idles[i], true, SoldierCondition(AnimatorConditionMode.Equals, "unitStance", i));
		hit.transitions = hitToIdle;

		AnimatorController controller = new AnimatorController();
		AnimatorControllerLayer layer = new AnimatorControllerLayer();
		layer.stateMachine.states = new[] { idles[2], idles[1], idles[0], ready, shoot, hit };
		layer.stateMachine.defaultState = idles[2];
		layer.stateMachine.anyStateTransitions = new[] { SoldierTransition(hit, false, SoldierCondition(AnimatorConditionMode.If, "hit", 0)) };
		controller.layers = new[] { layer };
		controller.parameters = new[]
		{
			new AnimatorControllerParameter { name = "unitStance", type = AnimatorControllerParameterType.Int, defaultInt = 2 },
			new AnimatorControllerParameter { name = "weaponState", type = AnimatorControllerParameterType.Int },
			new AnimatorControllerParameter { name = "weaponReady", type = AnimatorControllerParameterType.Bool },
			new AnimatorControllerParameter { name = "hit", type = AnimatorControllerParameterType.Trigger }
		};
		return controller;
	}

	/// <summary>
	/// The pack a dead unit leaves (Resources "LevelObjects/inventoryBox"): a layer 19 collider, so a click on it
	/// reaches the dead unit and loots it.
	/// </summary>
	static void GameSectorInventoryBox(GameObject go)
	{
		go.layer = 19;
		go.AddComponent<BoxCollider>();
		go.AddComponent<EvteLio.Tx.View.Interaction.DeadInventoryPackInteractiveEntity>().objectRenderer = go.AddComponent<MeshRenderer>();
	}

	static AnimatorStateTransition SoldierTransition(AnimatorState to, bool exitTime, params AnimatorCondition[] conditions)
	{
		return new AnimatorStateTransition { destinationState = to, hasExitTime = exitTime, conditions = conditions };
	}

	static AnimatorCondition SoldierCondition(AnimatorConditionMode mode, string parameter, float threshold)
	{
		return new AnimatorCondition { mode = mode, parameter = parameter, threshold = threshold };
	}
}
