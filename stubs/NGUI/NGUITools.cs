// Stand-in for NGUI: UICamera (the event state the game reads), EventDelegate, NGUITools and Localization.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The camera that sends NGUI events. Here it only holds the event state: the hovered object, the last hit,
/// the current touch (-1 = left mouse) and whether a text field has focus.
/// </summary>
public class UICamera : MonoBehaviour
{
	/// <summary>
	/// A pointer: its screen position.
	/// </summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
	}

	public static UICamera current;
	public static RaycastHit lastHit;
	public static int currentTouchID = -1;
	public static MouseOrTouch currentTouch = new MouseOrTouch();
	public static GameObject hoveredObject;
	public static bool inputHasFocus;
	public bool useTouch;
}

/// <summary>
/// A call to run later: a delegate, or a method name on a target behaviour (no arguments).
/// </summary>
[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	private Callback mCallback;
	[SerializeField] private MonoBehaviour mTarget;
	[SerializeField] private string mMethodName;

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	public bool Execute()
	{
		if (mCallback != null)
		{
			mCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName))
			return false;
		MethodInfo method = mTarget.GetType().GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
		if (method == null)
			return false;
		method.Invoke(mTarget, null);
		return true;
	}

	private bool Matches(Callback call)
	{
		return mCallback != null && mCallback.Equals(call);
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
			return;
		foreach (EventDelegate del in list.ToArray())
		{
			del.Execute();
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		foreach (EventDelegate del in list)
		{
			if (del.Matches(callback))
				return del;
		}
		EventDelegate added = new EventDelegate(callback);
		list.Add(added);
		return added;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		list.Add(ev);
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		return Add(list, callback);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		return list.RemoveAll(d => d.Matches(callback)) > 0;
	}
}

/// <summary>
/// NGUI's helpers for making and switching UI objects.
/// </summary>
public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
			go.SetActive(state);
	}

	/// <summary>
	/// A copy of the prefab under the parent, at the parent's origin and layer.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab);
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>
	/// A new child object carrying a widget of type T, drawn above the parent's other widgets.
	/// </summary>
	public static T AddWidget<T>(GameObject go) where T : UIWidget
	{
		int depth = 0;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
			depth = Math.Max(depth, w.depth + 1);
		GameObject child = new GameObject(typeof(T).Name);
		child.transform.parent = go.transform;
		child.transform.localPosition = Vector3.zero;
		child.transform.localRotation = Quaternion.identity;
		child.transform.localScale = Vector3.one;
		child.layer = go.layer;
		T widget = child.AddComponent<T>();
		widget.depth = depth;
		return widget;
	}
}

/// <summary>
/// NGUI's localization: the chosen language and texts by key. No dictionary ships, so no languages are known
/// and Get hands back the key.
/// </summary>
public static class Localization
{
	public static string[] knownLanguages;
	public static string language = "English";
	public static Dictionary<string, string> dictionary = new Dictionary<string, string>();

	public static string Get(string key)
	{
		string text;
		return key != null && dictionary.TryGetValue(key, out text) ? text : key;
	}
}
