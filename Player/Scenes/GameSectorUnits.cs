using System.Reflection;
using EvteLio.Tx.Entities.Units;
using UnityEditor.Animations;
using UnityEngine;

static partial class SceneBook
{
	/// <summary>
	/// The soldier's animator controller, as the editor's asset would give it: on the base layer an
	/// "idle" state per stance (tagged Standing, Crouching, Proning, switched by unitStance),
	/// "ready_idle" while weaponReady, "shoot" while weaponState is shoot (back to ready_idle when the
	/// shot has played and weaponState is idle again), a looping "walk" while forward is above 0.5 and a
	/// "hit" state on the hit trigger; "death" is reached only by name. The clips' events: walk steps the
	/// left then the right foot (PlayFoot 0, 1), hit and death send PlayCombatSFX "hit" and "death".
	/// </summary>
	static AnimatorController SoldierAnimatorController()
	{
		string[] stances = { "Proning", "Crouching", "Standing" };
		AnimatorState[] idles = new AnimatorState[stances.Length];
		for (int i = 0; i < stances.Length; i++)
			idles[i] = new AnimatorState { name = "idle", tag = stances[i] };
		AnimatorState ready = new AnimatorState { name = "ready_idle" };
		AnimatorState shoot = new AnimatorState { name = "shoot", length = 0.3f };
		AnimatorState hit = new AnimatorState { name = "hit", tag = "hit", length = 0.5f, events = new[] { SoldierEvent(0f, "PlayCombatSFX", 0, "hit") } };
		AnimatorState walk = new AnimatorState { name = "walk", length = 0.6f, loop = true, events = new[] { SoldierEvent(0.1f, "PlayFoot", 0, null), SoldierEvent(0.4f, "PlayFoot", 1, null) } };
		AnimatorState death = new AnimatorState { name = "death", events = new[] { SoldierEvent(0f, "PlayCombatSFX", 0, "death") } };

		AnimatorStateTransition[] toIdle = new AnimatorStateTransition[stances.Length];
		AnimatorStateTransition[] walkToIdle = new AnimatorStateTransition[stances.Length];
		for (int i = 0; i < stances.Length; i++)
		{
			var outgoing = new System.Collections.Generic.List<AnimatorStateTransition>();
			for (int j = 0; j < stances.Length; j++)
				if (j != i)
					outgoing.Add(SoldierTransition(idles[j], false, SoldierCondition(AnimatorConditionMode.Equals, "unitStance", j)));
			outgoing.Add(SoldierTransition(ready, false, SoldierCondition(AnimatorConditionMode.If, "weaponReady", 0)));
			outgoing.Add(SoldierTransition(walk, false, SoldierCondition(AnimatorConditionMode.Greater, "forward", 0.5f)));
			idles[i].transitions = outgoing.ToArray();
			walkToIdle[i] = SoldierTransition(idles[i], false, SoldierCondition(AnimatorConditionMode.Less, "forward", 0.5f), SoldierCondition(AnimatorConditionMode.Equals, "unitStance", i));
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
		walk.transitions = walkToIdle;

		AnimatorController controller = new AnimatorController();
		AnimatorControllerLayer layer = new AnimatorControllerLayer();
		layer.stateMachine.states = new[] { idles[2], idles[1], idles[0], ready, shoot, hit, walk, death };
		layer.stateMachine.defaultState = idles[2];
		layer.stateMachine.anyStateTransitions = new[] { SoldierTransition(hit, false, SoldierCondition(AnimatorConditionMode.If, "hit", 0)) };
		controller.layers = new[] { layer };
		controller.parameters = new[]
		{
			new AnimatorControllerParameter { name = "unitStance", type = AnimatorControllerParameterType.Int, defaultInt = 2 },
			new AnimatorControllerParameter { name = "weaponState", type = AnimatorControllerParameterType.Int },
			new AnimatorControllerParameter { name = "forward", type = AnimatorControllerParameterType.Float },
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

	/// <summary>
	/// The unit's look (CustomizedCharacter): each part a child of the model with a renderer, named as
	/// its field, and the colours the random looks pick from.
	/// </summary>
	static void GameSectorCustomizer(GameObject go, GameObject model, UnitFaction team)
	{
		CustomizedCharacter look = go.AddComponent<CustomizedCharacter>();
		look.team = team;
		foreach (FieldInfo field in typeof(CustomizedCharacter).GetFields())
		{
			if (field.FieldType == typeof(GameObject))
			{
				GameObject part = GameSectorChild(field.Name, model.transform);
				part.AddComponent<MeshRenderer>();
				field.SetValue(look, part);
			}
		}
		look.ColorR = new[] { new Color(0.25f, 0.3f, 0.2f), new Color(0.4f, 0.35f, 0.25f), new Color(0.3f, 0.3f, 0.35f) };
		look.ColorG = new[] { new Color(0.4f, 0.38f, 0.3f), new Color(0.2f, 0.2f, 0.2f) };
		look.ColorB = new[] { new Color(0.87f, 0.69f, 0.56f), new Color(0.6f, 0.45f, 0.35f), new Color(0.45f, 0.3f, 0.22f) };
		look.ColorHair = new[] { new Color(0.1f, 0.08f, 0.06f), new Color(0.55f, 0.35f, 0.15f), new Color(0.5f, 0.5f, 0.5f) };
	}

	static AnimatorStateTransition SoldierTransition(AnimatorState to, bool exitTime, params AnimatorCondition[] conditions)
	{
		return new AnimatorStateTransition { destinationState = to, hasExitTime = exitTime, conditions = conditions };
	}

	static AnimationEvent SoldierEvent(float time, string function, int intArgument, string stringArgument)
	{
		return new AnimationEvent { time = time, functionName = function, intParameter = intArgument, stringParameter = stringArgument };
	}

	static AnimatorCondition SoldierCondition(AnimatorConditionMode mode, string parameter, float threshold)
	{
		return new AnimatorCondition { mode = mode, parameter = parameter, threshold = threshold };
	}
}
