using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// The start of the program: does the engine's part and no more. Opens the first scene, runs the
/// frame loop and reads input lines from standard input (or the file given as argument):
/// frames N, key K, click PATH, dclick PATH, drag FROM TO, tile X Z [right], scroll D, type TEXT, slide V, gui,
/// show PATH, quit. Application.Quit ends the program.
/// </summary>
static class Program
{
	const float FrameTime = 1f / 30f;
	// The NGUI text field that has the focus: the last one clicked.
	static UIInput focus;

	static int Main(string[] args)
	{
		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		SceneBook.RegisterAll();
		Application.LoadLevel(SceneBook.First);
		PlayerLoop.RunFrame(FrameTime);

		string line;
		while ((line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			Console.WriteLine("> " + line);
			string[] parts = line.Split(new[] { ' ' }, 2);
			string arg = parts.Length > 1 ? parts[1].Trim() : "";
			switch (parts[0])
			{
				case "frames":
					int count = int.Parse(arg);
					for (int i = 0; i < count && !PlayerLoop.QuitRequested; i++)
						PlayerLoop.RunFrame(FrameTime);
					break;
				case "key":
					PlayerLoop.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
					break;
				case "click":
					// PATH, or PATH DX DY: that many pixels right and up from the object's middle.
					Vector2 offset = Vector2.zero;
					GameObject target = FindPath(arg);
					string[] words = arg.Split(' ');
					if (target == null && words.Length > 2 && float.TryParse(words[words.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out offset.x)
						&& float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out offset.y))
						target = FindPath(string.Join(" ", words, 0, words.Length - 2));
					if (target == null)
					{
						// No object there: the immediate-mode GUI button of that text, pressed in the next frame.
						Console.WriteLine("gui: " + arg);
						PlayerLoop.PressGui(arg);
					}
					else
						Click(target, offset);
					break;
				case "dclick":
					// NGUI sends OnDoubleClick after the second click's OnClick.
					GameObject twice = FindPath(arg);
					Click(twice, Vector2.zero);
					Click(twice, Vector2.zero);
					twice.SendMessage("OnDoubleClick", SendMessageOptions.DontRequireReceiver);
					break;
				case "drag":
					// FROM and TO part at the first space after which both name an object (a name may hold spaces).
					GameObject from = null, to = null;
					for (int space = arg.IndexOf(' '); space > 0 && to == null; space = arg.IndexOf(' ', space + 1))
					{
						from = FindPath(arg.Substring(0, space));
						to = from == null ? null : FindPath(arg.Substring(space + 1));
					}
					if (to == null)
						Console.WriteLine("no objects at " + arg);
					else
						Drag(from, to);
					break;
				case "tile":
					// The mouse over that ground point, the left (or with "right", the right) button clicked.
					string[] xz = arg.Split(' ');
					Vector3 ground = new Vector3(float.Parse(xz[0], CultureInfo.InvariantCulture), 0f, float.Parse(xz[1], CultureInfo.InvariantCulture));
					Vector3 screen = Camera.main.WorldToScreenPoint(ground);
					PlayerLoop.SetMouse(screen, xz.Length > 2 && xz[2] == "right" ? 1 : 0);
					UICamera.currentTouch.pos = screen;
					Physics.Raycast(Camera.main.ScreenPointToRay(screen), out UICamera.lastHit);
					PlayerLoop.RunFrame(FrameTime);
					break;
				case "scroll":
					PlayerLoop.Scroll(float.Parse(arg, CultureInfo.InvariantCulture));
					break;
				case "type":
					// Into the NGUI field last clicked, else into the immediate-mode text field of the next frame.
					if (focus != null)
						focus.value += arg;
					else
						PlayerLoop.Type(arg);
					break;
				case "slide":
					PlayerLoop.Slide(float.Parse(arg, CultureInfo.InvariantCulture));
					break;
				case "gui":
					foreach (string drawn in PlayerLoop.GuiDrawn)
						Console.WriteLine(drawn);
					break;
				case "show":
					Show(arg);
					break;
				case "quit":
					Application.Quit();
					return 0;
				default:
					Console.WriteLine("unknown command: " + parts[0]);
					break;
			}
			if (PlayerLoop.QuitRequested)
				return 0;
		}
		return 0;
	}

	/// <summary>
	/// The NGUI click as the mouse makes it: the pointer on the object (offset in pixels from its middle), hover,
	/// press, release, click. A clicked UIInput takes the focus; anything else clicked takes it away.
	/// </summary>
	static void Click(GameObject target, Vector2 offset)
	{
		Point(target, offset);
		target.SendMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		focus = target.GetComponent<UIInput>();
		UICamera.inputHasFocus = focus != null;
	}

	/// <summary>
	/// The NGUI drag and drop as the mouse makes it: press on the item, drag start, drag by the distance to the
	/// target, and on release over the target (the hovered object) drag end, then drop on the target.
	/// </summary>
	static void Drag(GameObject item, GameObject target)
	{
		Vector2 start = Point(item, Vector2.zero);
		item.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		item.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
		item.SendMessage("OnDrag", Point(target, Vector2.zero) - start, SendMessageOptions.DontRequireReceiver);
		UICamera.hoveredObject = target;
		item.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
		item.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnDrop", item, SendMessageOptions.DontRequireReceiver);
		UICamera.hoveredObject = null;
	}

	/// <summary>
	/// The NGUI pointer at an object: UICamera.currentTouch.pos at its point on screen (its place under its
	/// UIRoot, in pixels from the screen's middle) plus the offset, and UICamera.lastHit on its collider.
	/// </summary>
	static Vector2 Point(GameObject target, Vector2 offset)
	{
		Transform root = target.transform;
		while (root.parent != null && root.GetComponent<UIRoot>() == null)
			root = root.parent;
		Vector3 local = root.InverseTransformPoint(target.transform.position);
		UICamera.currentTouch.pos = new Vector2(local.x + Screen.width / 2 + offset.x, local.y + Screen.height / 2 + offset.y);
		UICamera.lastHit = PlayerLoop.Hit(target.GetComponent<Collider>(), target.transform.position);
		return UICamera.currentTouch.pos;
	}

	/// <summary>
	/// The object at a path of names from a scene root, e.g. "UI Root/Camera/Panel". A name may end in #n to take
	/// the n-th (from 0) of the objects of that name beside each other, e.g. "Anchor/Tile(Clone)#3".
	/// </summary>
	static GameObject FindPath(string path)
	{
		Transform found = null;
		foreach (string step in path.Split('/'))
		{
			string name = step;
			int index = 0;
			int hash = step.LastIndexOf('#');
			if (hash > 0 && int.TryParse(step.Substring(hash + 1), out index))
				name = step.Substring(0, hash);
			Transform next = null;
			if (found == null)
			{
				foreach (GameObject root in PlayerLoop.RootObjects)
					if (root != null && root.name == name && index-- == 0)
					{
						next = root.transform;
						break;
					}
			}
			else
			{
				for (int i = 0; i < found.childCount; i++)
					if (found.GetChild(i).name == name && index-- == 0)
					{
						next = found.GetChild(i);
						break;
					}
			}
			if (next == null)
				return null;
			found = next;
		}
		return found == null ? null : found.gameObject;
	}

	/// <summary>Prints that part of the hierarchy, with active states and label texts: the screen.</summary>
	static void Show(string path)
	{
		if (path.Length == 0)
		{
			foreach (GameObject root in PlayerLoop.RootObjects)
				if (root != null)
					Show(root.transform, 0);
			return;
		}
		GameObject target = FindPath(path);
		if (target == null)
			Console.WriteLine("no object at " + path);
		else
			Show(target.transform, 0);
	}

	static void Show(Transform node, int depth)
	{
		StringBuilder text = new StringBuilder();
		text.Append(' ', depth * 2).Append(node.name);
		if (!node.gameObject.activeSelf)
			text.Append(" (inactive)");
		UILabel label = node.GetComponent<UILabel>();
		if (label != null && !string.IsNullOrEmpty(label.text))
			text.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
		UITexture picture = node.GetComponent<UITexture>();
		if (picture != null && picture.mainTexture != null)
			text.Append(" <").Append(picture.mainTexture.name).Append('>');
		AudioSource source = node.GetComponent<AudioSource>();
		if (source != null && source.clip != null)
			text.Append(" [").Append(source.clip.name).Append(source.isPlaying ? " playing" : "").Append(", volume ").Append(source.volume.ToString(CultureInfo.InvariantCulture)).Append(']');
		if (node.GetComponent<Camera>() != null)
			text.Append(" at ").Append(node.position.ToString());
		Console.WriteLine(text.ToString());
		for (int i = 0; i < node.childCount; i++)
			Show(node.GetChild(i), depth + 1);
	}
}
