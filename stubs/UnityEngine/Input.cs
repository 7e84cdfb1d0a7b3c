// Stand-in for the Unity engine: Input (keys, mouse and axes, fed by the Player through PlayerLoop).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Input state for the current frame. PlayerLoop.PressKey / SetMouse set what the next frame sees.
	/// </summary>
	public static class Input
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>();
		private static Vector3 mouse;
		internal static Vector3 pendingMouse;
		private static float scroll;
		internal static float pendingScroll;

		public static Vector3 mousePosition
		{
			get { return mouse; }
		}

		public static bool anyKey
		{
			get { return held.Count > 0; }
		}

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return up.Contains(key);
		}

		public static bool GetKeyUp(string name)
		{
			return GetKeyUp(KeyFromName(name));
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return GetKeyUp(KeyCode.Mouse0 + button);
		}

		public static bool GetButtonDown(string buttonName)
		{
			return false;
		}

		/// <summary>Axes from the keys held: Horizontal/Vertical (arrows, WASD); the wheel from PlayerLoop.Scroll; other axes stay 0.</summary>
		public static float GetAxis(string axisName)
		{
			return GetAxisRaw(axisName);
		}

		public static float GetAxisRaw(string axisName)
		{
			switch (axisName)
			{
				case "Horizontal":
					return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
				case "Vertical":
					return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
				case "Mouse ScrollWheel":
					return scroll;
				default:
					return 0f;
			}
		}

		private static KeyCode KeyFromName(string name)
		{
			if (name.Length == 1 && char.IsLetter(name[0]))
				return (KeyCode)char.ToLowerInvariant(name[0]);
			if (name.Length == 1 && char.IsDigit(name[0]))
				return KeyCode.Alpha0 + (name[0] - '0');
			switch (name)
			{
				case "space": return KeyCode.Space;
				case "escape": return KeyCode.Escape;
				case "return": case "enter": return KeyCode.Return;
				case "tab": return KeyCode.Tab;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "left shift": return KeyCode.LeftShift;
				case "right shift": return KeyCode.RightShift;
				case "left ctrl": return KeyCode.LeftControl;
				case "right ctrl": return KeyCode.RightControl;
				default: return KeyCode.None;
			}
		}

		/// <summary>Moves the pending input (from PlayerLoop) into the frame about to run; the previous frame's keys go up.</summary>
		internal static void BeginFrame()
		{
			up.Clear();
			up.UnionWith(held);
			up.ExceptWith(pendingDown);
			held.Clear();
			down.Clear();
			held.UnionWith(pendingDown);
			down.UnionWith(pendingDown);
			pendingDown.Clear();
			mouse = pendingMouse;
			scroll = pendingScroll;
			pendingScroll = 0f;
		}
	}
}
