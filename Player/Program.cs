using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// The start of the program: does the engine's part and no more. Opens the first scene, runs the
/// frame loop and reads input lines from standard input (or the file given as argument):
/// frames N, key K, click PATH, tile X Z, show PATH, quit.
/// </summary>
static class Program
{
	const float FrameTime = 1f / 30f;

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
					for (int i = 0; i < count; i++)
						PlayerLoop.RunFrame(FrameTime);
					break;
				case "key":
					PlayerLoop.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
					break;
				case "click":
					GameObject target = FindPath(arg);
					if (target == null)
					{
						// No object there: the immediate-mode GUI button of that text, pressed in the next frame.
						Console.WriteLine("gui: " + arg);
						PlayerLoop.PressGui(arg);
					}
					else
						Click(target);
					break;
				case "tile":
					string[] xz = arg.Split(' ');
					Vector3 ground = new Vector3(float.Parse(xz[0], CultureInfo.InvariantCulture), 0f, float.Parse(xz[1], CultureInfo.InvariantCulture));
					PlayerLoop.SetMouse(Camera.main.WorldToScreenPoint(ground), 0);
					PlayerLoop.RunFrame(FrameTime);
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
		}
		return 0;
	}

	/// <summary>The NGUI click as the mouse makes it: hover, press, release, click.</summary>
	static void Click(GameObject target)
	{
		target.SendMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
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
		Console.WriteLine(text.ToString());
		for (int i = 0; i < node.childCount; i++)
			Show(node.GetChild(i), depth + 1);
	}
}
