// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUILayoutUtility, RectOffset),
// Event, Gizmos and Cursor. Nothing is drawn; a button is pressed only when the Player names its text (PlayerLoop.PressGui):
// the first enabled button of that text answers true once in the next frame's OnGUI pass, the others answer false.
// Text typed (PlayerLoop.Type) goes into the first text field of the next frame, a slider value (PlayerLoop.Slide) to the
// first slider; other fields hand back their value. The labels, buttons, fields and sliders of the Repaint pass are kept
// as lines (PlayerLoop.GuiDrawn).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// How text sits in its box; kept as a value.
	/// </summary>
	public enum TextAnchor
	{
		UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
	}

	/// <summary>
	/// Font style; kept as a value.
	/// </summary>
	public enum FontStyle
	{
		Normal, Bold, Italic, BoldAndItalic
	}

	/// <summary>
	/// How a cursor image is drawn; kept as a value.
	/// </summary>
	public enum CursorMode
	{
		Auto, ForceSoftware
	}

	/// <summary>
	/// Kinds of GUI event.
	/// </summary>
	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
		Repaint = 7, Layout = 8, Used = 12
	}

	/// <summary>
	/// The GUI event being handled. `current` is never null: outside a key or mouse event it is a Layout event
	/// with no modifiers held. The frame loop may set it around OnGUI calls.
	/// </summary>
	public class Event
	{
		private static Event currentEvent = new Event();
		public EventType type = EventType.Layout;
		public KeyCode keyCode;
		public bool alt;
		public bool control;
		public bool shift;

		public static Event current
		{
			get { return currentEvent; }
			set { currentEvent = value ?? new Event(); }
		}

		public void Use()
		{
			type = EventType.Used;
		}
	}

	/// <summary>
	/// Looks of one state (normal, hover…) of a GUI style.
	/// </summary>
	public class GUIStyleState
	{
		public Texture2D background;
	}

	/// <summary>
	/// Left, right, top and bottom offsets of a rectangle.
	/// </summary>
	public class RectOffset
	{
		public int left, right, top, bottom;

		public RectOffset()
		{
		}

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}
	}

	/// <summary>
	/// Looks of a GUI control, copied or named.
	/// </summary>
	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
		public RectOffset border = new RectOffset();
		public RectOffset padding = new RectOffset();
		public FontStyle fontStyle;
		public int fontSize;
		public TextAnchor alignment;

		public GUIStyle()
		{
		}

		public GUIStyle(string styleName)
		{
			name = styleName;
		}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = new GUIStyleState { background = other.normal.background };
			border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			fontStyle = other.fontStyle;
			fontSize = other.fontSize;
			alignment = other.alignment;
		}
	}

	/// <summary>
	/// The set of styles the GUI draws with.
	/// </summary>
	public class GUISkin : Object
	{
		public GUIStyle box = new GUIStyle("box");
		public GUIStyle button = new GUIStyle("button");
	}

	/// <summary>
	/// A width or height given to a GUILayout control.
	/// </summary>
	public class GUILayoutOption
	{
		internal readonly float value;

		internal GUILayoutOption(float value)
		{
			this.value = value;
		}
	}

	/// <summary>
	/// Immediate-mode controls at given rectangles.
	/// </summary>
	public static class GUI
	{
		public static GUISkin skin = new GUISkin();
		public static Color color = Color.white;
		public static bool enabled = true;
		// Text of the button the Player presses in the next OnGUI pass, and of the one pressed in this pass.
		internal static string pendingPress;
		internal static string pressing;
		// Text the Player types and the slider value it sets, for the next OnGUI pass and for this one; what the Repaint pass drew.
		internal static string pendingType, typing;
		internal static float? pendingSlide, sliding;
		internal static readonly List<string> drawn = new List<string>();

		/// <summary>True once, for the first enabled button whose text is being pressed.</summary>
		internal static bool Pressed(string text)
		{
			if (!enabled || pressing == null || text != pressing)
				return false;
			pressing = null;
			return true;
		}

		/// <summary>Keeps a control drawn in the Repaint pass as a line, e.g. button "Mods".</summary>
		internal static void Drawn(string kind, string text)
		{
			if (Event.current.type == EventType.Repaint)
				drawn.Add(kind + " \"" + text + "\"");
		}

		public static void Label(Rect position, string text) { Drawn("label", text); }
		public static bool Button(Rect position, string text) { Drawn("button", text); return Pressed(text); }

		public static string TextField(Rect position, string text)
		{
			if (enabled && typing != null)
			{
				text += typing;
				typing = null;
			}
			Drawn("field", text);
			return text;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			if (enabled && sliding.HasValue)
			{
				value = Mathf.Clamp(sliding.Value, leftValue, rightValue);
				sliding = null;
			}
			Drawn("slider", value.ToString(CultureInfo.InvariantCulture));
			return value;
		}
	}

	/// <summary>
	/// Immediate-mode controls laid out one after another.
	/// </summary>
	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(height); }
		public static void Label(string text, params GUILayoutOption[] options) { GUI.Drawn("label", text); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Drawn("label", text); }
		public static void Label(Texture image, params GUILayoutOption[] options) { }
		public static void Box(Texture image, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { GUI.Drawn("button", text); return GUI.Pressed(text); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Drawn("button", text); return GUI.Pressed(text); }
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}

	/// <summary>
	/// Layout queries; the last control's rectangle is empty.
	/// </summary>
	public static class GUILayoutUtility
	{
		public static Rect GetLastRect() { return new Rect(0f, 0f, 0f, 0f); }
	}

	/// <summary>
	/// Editor debug drawing; nothing is drawn.
	/// </summary>
	public static class Gizmos
	{
		public static Color color = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	/// <summary>
	/// The mouse cursor image; kept as data.
	/// </summary>
	public static class Cursor
	{
		internal static Texture2D texture;

		public static void SetCursor(Texture2D image, Vector2 hotspot, CursorMode cursorMode)
		{
			texture = image;
		}
	}
}
