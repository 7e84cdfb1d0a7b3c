// Stand-in for NGUI: the interactive controls (UIButton, UIToggle, UIInput, UIPopupList, UIGrid, UIScrollView,
// UISpriteAnimation, UIDragDropItem). They act on the NGUI messages (OnClick, OnDragStart, OnDrag, OnDragEnd) sent to their object.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A clickable button: runs its onClick delegates on the "OnClick" message.
/// </summary>
public class UIButton : MonoBehaviour
{
	public static UIButton current;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	protected virtual void OnClick()
	{
		if (current != null || !enabled)
			return;
		current = this;
		EventDelegate.Execute(onClick);
		current = null;
	}
}

/// <summary>
/// A checkbox: setting value runs onChange (with UIToggle.current set); a click flips it.
/// </summary>
public class UIToggle : MonoBehaviour
{
	public static UIToggle current;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] private bool mValue;

	public bool value
	{
		get { return mValue; }
		set
		{
			if (mValue == value)
				return;
			mValue = value;
			UIToggle previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}

	protected virtual void OnClick()
	{
		if (enabled)
			value = !value;
	}
}

/// <summary>
/// A text field: setting value runs onChange; Submit runs onSubmit (with UIInput.current set).
/// </summary>
public class UIInput : MonoBehaviour
{
	public static UIInput current;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	[SerializeField] private string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			value = value ?? "";
			if (mValue == value)
				return;
			mValue = value;
			Run(onChange);
		}
	}

	public void Submit()
	{
		Run(onSubmit);
	}

	private void Run(List<EventDelegate> list)
	{
		UIInput previous = current;
		current = this;
		EventDelegate.Execute(list);
		current = previous;
	}
}

/// <summary>
/// A drop-down list: its items and chosen value; setting value runs onChange (with UIPopupList.current set).
/// </summary>
public class UIPopupList : MonoBehaviour
{
	public static UIPopupList current;
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] private string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value)
				return;
			mSelectedItem = value;
			UIPopupList previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}
}

/// <summary>
/// Lays its active children out in rows of maxPerLine (0 = one line), cellWidth by cellHeight apart, sorted by name if asked.
/// </summary>
public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal, Vertical
	}

	public Arrangement arrangement;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted;
	public bool hideInactive = true;
	public bool repositionNow;

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void Update()
	{
		if (repositionNow)
			Reposition();
	}

	public void Reposition()
	{
		repositionNow = false;
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf)
				children.Add(t);
		}
		if (sorted)
			children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		int x = 0, y = 0;
		foreach (Transform t in children)
		{
			float depth = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, depth)
				: new Vector3(cellWidth * y, -cellHeight * x, depth);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

/// <summary>
/// A scrolled area; scrollbars are not simulated.
/// </summary>
public class UIScrollView : MonoBehaviour
{
	public void UpdateScrollbars(bool recalculateBounds)
	{
	}
}

/// <summary>
/// Cycles a sprite's frames; kept as a component that can be switched on and off.
/// </summary>
public class UISpriteAnimation : MonoBehaviour
{
}

/// <summary>
/// An item that can be dragged: OnDragStart starts it (OnDragDropStart), OnDrag moves it by the delta (OnDragDropMove),
/// OnDragEnd drops it on UICamera.hoveredObject (OnDragDropRelease). Subclasses override the hooks.
/// </summary>
public class UIDragDropItem : MonoBehaviour
{
	protected bool mDragging;

	public void StartDragging()
	{
		if (!mDragging)
			OnDragDropStart();
	}

	protected virtual void OnDragStart()
	{
		StartDragging();
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (mDragging)
			OnDragDropMove(delta);
	}

	protected virtual void OnDragEnd()
	{
		if (mDragging)
			OnDragDropRelease(UICamera.hoveredObject);
	}

	protected virtual void OnDragDropStart()
	{
		mDragging = true;
	}

	protected virtual void OnDragDropMove(Vector3 delta)
	{
		transform.localPosition += delta;
	}

	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mDragging = false;
	}
}
