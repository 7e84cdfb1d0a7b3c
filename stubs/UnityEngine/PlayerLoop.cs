// Stand-in for the Unity engine: the frame loop and the scene table, driven by the Player.
//
// Player API:
//   PlayerLoop.RegisterScene(string name, Action build)  - a scene Application.LoadLevel(name) can load.
//   PlayerLoop.RunFrame(float deltaTime)                 - one frame: input, Time, async level loads, Start,
//                                                          FixedUpdate, OnTriggerEnter, OnMouseDown, Update,
//                                                          Invoke, coroutines, FrameCallbacks, LateUpdate, OnGUI
//                                                          (key events, Layout, Repaint), end-of-frame coroutines,
//                                                          destroys, pending level load.
//   PlayerLoop.PressKey(KeyCode key)                     - the key is down during the next frame only.
//   PlayerLoop.SetMouse(Vector3 screenPosition, int button) - mouse position (and button pressed, -1 = none)
//                                                          for the next frame.
//   PlayerLoop.Scroll(float delta)                       - the mouse wheel's axis ("Mouse ScrollWheel") for the
//                                                          next frame only.
//   PlayerLoop.PressGui(string text)                     - the immediate-mode GUI button of that text is pressed
//                                                          in the next frame's OnGUI pass.
//   PlayerLoop.Type(string text), Slide(float value)     - the text typed into the first GUI.TextField, the value
//                                                          the first GUI.HorizontalSlider is moved to, in the next
//                                                          frame's OnGUI pass.
//   PlayerLoop.GuiDrawn                                  - what the last frame's OnGUI Repaint pass drew, a line each.
//   PlayerLoop.Hit(Collider collider, Vector3 point)     - a raycast hit on that collider (for UICamera.lastHit).
//   PlayerLoop.RootObjects                               - the scene's root GameObjects, in order.
//   PlayerLoop.RegisterPrefab(string path, Action<GameObject> build) - the prefab Resources.Load(path) returns
//                                                          (path as in Assets/Resources, without extension).
//   PlayerLoop.QuitRequested                             - set by Application.Quit.
// Hook for the other stand-ins: PlayerLoop.FrameCallbacks, a list of Action run each frame after the
// coroutines and before LateUpdate (e.g. AudioSource advancing its playing time).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// The engine's main loop and scene list, run by the Player: builds scenes by name, runs frames, feeds input.
	/// </summary>
	public static class PlayerLoop
	{
		private static readonly List<GameObject> roots = new List<GameObject>();
		private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		private static readonly List<Object> pendingDestroy = new List<Object>();
		private static readonly List<KeyValuePair<float, Object>> timedDestroy = new List<KeyValuePair<float, Object>>();
		private static readonly List<AsyncLoad> asyncLoads = new List<AsyncLoad>();
		private static string pendingLevel;
		private static bool inFrame;

		/// <summary>Run each frame after the coroutines, before LateUpdate.</summary>
		public static readonly List<Action> FrameCallbacks = new List<Action>();

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		public static void RegisterScene(string name, Action build)
		{
			scenes[name] = build;
		}

		/// <summary>A prefab Resources.Load(path) returns: build fills the blank GameObject it is given.</summary>
		public static void RegisterPrefab(string path, Action<GameObject> build)
		{
			Prefabs.builders[path] = build;
		}

		public static IList<GameObject> RootObjects
		{
			get { return roots.Where(g => !g.destroyed).ToList().AsReadOnly(); }
		}

		public static void PressKey(KeyCode key)
		{
			Input.pendingDown.Add(key);
		}

		public static void SetMouse(Vector3 screenPosition, int button)
		{
			Input.pendingMouse = screenPosition;
			if (button >= 0)
				Input.pendingDown.Add(KeyCode.Mouse0 + button);
		}

		public static void PressGui(string text)
		{
			GUI.pendingPress = text;
		}

		public static void Type(string text)
		{
			GUI.pendingType = text;
		}

		public static void Slide(float value)
		{
			GUI.pendingSlide = value;
		}

		public static IList<string> GuiDrawn
		{
			get { return GUI.drawn.AsReadOnly(); }
		}

		public static RaycastHit Hit(Collider collider, Vector3 point)
		{
			RaycastHit hit = new RaycastHit();
			hit.Fill(collider, point, new Vector3(0f, 0f, -1f), 0f);
			return hit;
		}

		public static void Scroll(float delta)
		{
			Input.pendingScroll = delta;
		}

		public static void RunFrame(float deltaTime)
		{
			inFrame = true;
			try
			{
				Input.BeginFrame();
				Time.Advance(deltaTime);
				foreach (AsyncLoad load in asyncLoads.ToArray())
				{
					asyncLoads.Remove(load);
					LoadNow(load.name, load.additive);
					load.operation.done = true;
				}
				RunStarts();
				CallAll("FixedUpdate");
				Physics.TriggerStep();
				MouseDownStep();
				CallAll("Update");
				Invokes.Tick();
				Coroutines.Tick(false);
				foreach (Action callback in FrameCallbacks.ToArray())
				{
					try
					{
						callback();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
				CallAll("LateUpdate");
				GuiStep();
				Coroutines.Tick(true);
				RunDestroys();
			}
			finally
			{
				inFrame = false;
			}
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadNow(level, false);
			}
		}

		private static void RunStarts()
		{
			List<MonoBehaviour> waiting = Lifecycle.pendingStart;
			for (int i = 0; i < waiting.Count; i++)
			{
				MonoBehaviour mb = waiting[i];
				if (mb.destroyed || mb.started)
				{
					waiting.RemoveAt(i--);
					continue;
				}
				if (!mb.isActiveAndEnabled)
					continue;
				waiting.RemoveAt(i--);
				mb.started = true;
				Messages.Call(mb, "Start");
			}
		}

		private static void CallAll(string message)
		{
			foreach (MonoBehaviour mb in Lifecycle.behaviours.ToArray())
			{
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
					Messages.Call(mb, message);
			}
		}

		/// <summary>
		/// OnMouseDown to the collider under the mouse (through Camera.main) when button 0 went down; a collider of a
		/// body with a Rigidbody sends it to the Rigidbody's object.
		/// </summary>
		private static void MouseDownStep()
		{
			Camera cam = Camera.main;
			RaycastHit hit;
			if (Input.GetMouseButtonDown(0) && cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit))
				(hit.rigidbody != null ? hit.rigidbody.gameObject : hit.collider.gameObject).SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>OnGUI: a KeyDown event for each key gone down, a KeyUp event for each key released, then Layout and Repaint.</summary>
		private static void GuiStep()
		{
			GUI.pressing = GUI.pendingPress;
			GUI.typing = GUI.pendingType;
			GUI.sliding = GUI.pendingSlide;
			GUI.pendingPress = GUI.pendingType = null;
			GUI.pendingSlide = null;
			GUI.drawn.Clear();
			List<Event> events = new List<Event>();
			foreach (KeyCode key in Input.down)
			{
				if (key < KeyCode.Mouse0 || key > KeyCode.Mouse6)
					events.Add(KeyEvent(EventType.KeyDown, key));
			}
			foreach (KeyCode key in Input.up)
			{
				if (key < KeyCode.Mouse0 || key > KeyCode.Mouse6)
					events.Add(KeyEvent(EventType.KeyUp, key));
			}
			events.Add(new Event { type = EventType.Layout });
			events.Add(new Event { type = EventType.Repaint });
			foreach (Event e in events)
			{
				foreach (MonoBehaviour mb in Lifecycle.behaviours.ToArray())
				{
					if (!mb.started || mb.destroyed || !mb.isActiveAndEnabled)
						continue;
					Event.current = e;
					Messages.Call(mb, "OnGUI");
				}
			}
			Event.current = null;
			GUI.pressing = GUI.typing = null;
			GUI.sliding = null;
		}

		private static Event KeyEvent(EventType type, KeyCode key)
		{
			Event e = new Event();
			e.type = type;
			e.keyCode = key;
			e.shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
			e.control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
			e.alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
			return e;
		}

		private static void RunDestroys()
		{
			for (int i = 0; i < timedDestroy.Count; i++)
			{
				if (timedDestroy[i].Key <= Time.time)
				{
					pendingDestroy.Add(timedDestroy[i].Value);
					timedDestroy.RemoveAt(i--);
				}
			}
			while (pendingDestroy.Count > 0)
			{
				Object obj = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				Lifecycle.DestroyNow(obj);
			}
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (delay > 0f)
				timedDestroy.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
			else if (!pendingDestroy.Contains(obj))
				pendingDestroy.Add(obj);
		}

		internal static void LoadLevel(string name, bool additive)
		{
			if (inFrame && !additive)
				pendingLevel = name;
			else
				LoadNow(name, additive);
		}

		internal static AsyncOperation LoadLevelAsync(string name, bool additive)
		{
			AsyncLoad load = new AsyncLoad { name = name, additive = additive, operation = new AsyncOperation() };
			asyncLoads.Add(load);
			return load.operation;
		}

		private static void LoadNow(string name, bool additive)
		{
			Action build;
			if (name == null || !scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (!additive)
			{
				foreach (GameObject root in roots.ToArray())
				{
					if (!root.keptOnLoad)
						Lifecycle.DestroyNow(root);
				}
				Time.levelLoadTime = Time.time;
			}
			Lifecycle.Hold();
			try
			{
				build();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				Lifecycle.Release();
			}
		}

		/// <summary>A level load asked for with LoadLevel(Additive)Async: it runs at the start of the next frame.</summary>
		private class AsyncLoad
		{
			public string name;
			public bool additive;
			public AsyncOperation operation;
		}

		internal static void AddRoot(GameObject go)
		{
			if (!roots.Contains(go))
				roots.Add(go);
		}

		internal static void RemoveRoot(GameObject go)
		{
			roots.Remove(go);
		}

		/// <summary>Every live GameObject of the scene, in hierarchy order.</summary>
		internal static List<GameObject> AllGameObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject root in roots.ToArray())
				Walk(root, list);
			return list;
		}

		private static void Walk(GameObject go, List<GameObject> list)
		{
			if (go.destroyed)
				return;
			list.Add(go);
			foreach (Transform child in go.transform.children)
				Walk(child.gameObject, list);
		}

		/// <summary>GameObject.Find: an active object by name, or by a path of names ('/' first: from a root).</summary>
		internal static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			if (name.IndexOf('/') < 0)
				return AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
			bool fromRoot = name[0] == '/';
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			string rest = slash < 0 ? "" : path.Substring(slash + 1);
			IEnumerable<GameObject> starts = fromRoot ? roots.Where(g => !g.destroyed) : AllGameObjects();
			foreach (GameObject start in starts)
			{
				if (start.name != first)
					continue;
				Transform t = rest.Length == 0 ? start.transform : start.transform.Find(rest);
				if (t != null && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}
	}
}
