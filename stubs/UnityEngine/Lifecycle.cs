// Stand-in for the Unity engine: the component life cycle (Awake, OnEnable, OnDisable, OnDestroy, destruction).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Calls the life-cycle messages when components are added, enabled, activated, deactivated and destroyed.
	/// While a scene (or prefab) builder runs, added components wait and are woken together when it returns, as
	/// a scene load wakes its objects after all their data is set; placeholders whose field the builder set to
	/// something else are dropped first.
	/// </summary>
	internal static class Lifecycle
	{
		private static int holdDepth;
		private static readonly List<Component> held = new List<Component>();
		internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

		internal static bool Holding
		{
			get { return holdDepth > 0; }
		}

		internal static void Hold()
		{
			holdDepth++;
		}

		internal static void Release()
		{
			holdDepth--;
			if (holdDepth > 0)
				return;
			EditorData.DropReplaced();
			Component[] batch = held.ToArray();
			held.Clear();
			foreach (Component c in batch)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
					Wake(mb);
			}
		}

		/// <summary>A component was added by AddComponent: fill its scene data and wake it.</summary>
		internal static void Added(Component c)
		{
			EditorData.FillPlaceholders(c);
			if (holdDepth > 0)
			{
				held.Add(c);
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
				Wake(mb);
		}

		/// <summary>A copy made by Instantiate: its data is copied, so it is only woken.</summary>
		internal static void Cloned(Component c)
		{
			if (holdDepth > 0)
			{
				held.Add(c);
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
				Wake(mb);
		}

		private static void Wake(MonoBehaviour mb)
		{
			if (mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy)
				return;
			mb.awoken = true;
			behaviours.Add(mb);
			Messages.Call(mb, "Awake");
			if (mb.enabledValue && !mb.destroyed && mb.gameObject.activeInHierarchy)
				Messages.Call(mb, "OnEnable");
			pendingStart.Add(mb);
		}

		private static bool IsHeld(Component c)
		{
			return holdDepth > 0 && held.Contains(c);
		}

		private static void Collect(GameObject go, List<MonoBehaviour> into)
		{
			foreach (Component c in go.components)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed)
					into.Add(mb);
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (child.gameObject.activeSelfValue)
					Collect(child.gameObject, into);
			}
		}

		/// <summary>The object became active in the hierarchy: wake new scripts, OnEnable the others.</summary>
		internal static void AfterActivate(GameObject go)
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			Collect(go, list);
			foreach (MonoBehaviour mb in list)
			{
				if (mb.destroyed || IsHeld(mb) || !mb.gameObject.activeInHierarchy)
					continue;
				if (!mb.awoken)
					Wake(mb);
				else if (mb.enabledValue)
					Messages.Call(mb, "OnEnable");
			}
		}

		/// <summary>The object is about to become inactive: OnDisable its scripts and stop their coroutines.</summary>
		internal static void BeforeDeactivate(GameObject go, bool wasActive)
		{
			if (!wasActive)
				return;
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			Collect(go, list);
			foreach (MonoBehaviour mb in list)
			{
				if (!mb.awoken)
					continue;
				Coroutines.StopAll(mb);
				if (mb.enabledValue)
					Messages.Call(mb, "OnDisable");
			}
		}

		internal static void EnabledChanged(Behaviour b, bool wasActive)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.awoken)
				return;
			bool now = mb.isActiveAndEnabled;
			if (!wasActive && now)
			{
				Messages.Call(mb, "OnEnable");
				if (!mb.started && !pendingStart.Contains(mb))
					pendingStart.Add(mb);
			}
			else if (wasActive && !now)
			{
				Messages.Call(mb, "OnDisable");
			}
		}

		/// <summary>Destroys at once: OnDisable and OnDestroy, then the object counts as null.</summary>
		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
				return;
			}
			obj.destroyed = true;
		}

		private static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (mb.awoken && mb.isActiveAndEnabled)
					Messages.Call(mb, "OnDisable");
				Coroutines.StopAll(mb);
				Invokes.Cancel(mb, null);
				if (mb.awoken)
					Messages.Call(mb, "OnDestroy");
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		private static void DestroyGameObject(GameObject go)
		{
			BeforeDeactivate(go, go.activeInHierarchy);
			Transform parent = go.transform.parent;
			if (parent != null)
				parent.children.Remove(go.transform);
			else
				PlayerLoop.RemoveRoot(go);
			DestroyTree(go);
		}

		private static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is Transform || c.destroyed)
					continue;
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					Coroutines.StopAll(mb);
					Invokes.Cancel(mb, null);
					if (mb.awoken)
						Messages.Call(mb, "OnDestroy");
					behaviours.Remove(mb);
				}
				c.destroyed = true;
			}
			foreach (Transform child in go.transform.children.ToArray())
				DestroyTree(child.gameObject);
			go.transform.destroyed = true;
			go.destroyed = true;
			PlayerLoop.RemoveRoot(go);
		}
	}
}
