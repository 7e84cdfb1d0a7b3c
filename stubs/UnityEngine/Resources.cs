// Stand-in for the Unity engine: Resources (assets from the files under Assets/Resources) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Loads assets from Assets/Resources by path without extension. A file becomes an asset by its extension or
	/// the type asked for: text files a TextAsset, images a Texture2D, sounds an AudioClip. GameObjects (prefabs)
	/// come from the builders the Player registers with PlayerLoop.RegisterPrefab; a .prefab file without one
	/// gives a blank GameObject. Each asset is loaded once and kept.
	/// </summary>
	public static class Resources
	{
		private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		private static string Root
		{
			get { return Path.Combine(Application.dataPath, "Resources"); }
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path.Replace('\\', '/').Trim('/');
			Object asset;
			if (!loaded.TryGetValue(key + "|" + systemTypeInstance.FullName, out asset))
			{
				asset = Prefabs.Load(key, systemTypeInstance) ?? AssetFiles.Load(Path.Combine(Root, key), systemTypeInstance);
				if (asset != null)
					loaded[key + "|" + systemTypeInstance.FullName] = asset;
			}
			return asset != null && !asset.destroyed ? asset : null;
		}

		/// <summary>Every asset of the type in the folder and its subfolders (an array of that type).</summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> found = new List<Object>();
			string folder = Path.Combine(Root, path.Replace('\\', '/').Trim('/'));
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
				{
					if (file.EndsWith(".meta"))
						continue;
					string relative = file.Substring(Root.Length + 1).Replace('\\', '/');
					relative = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length);
					Object asset = Load(relative, systemTypeInstance);
					if (asset != null && !found.Contains(asset))
						found.Add(asset);
				}
			}
			Array typed = Array.CreateInstance(systemTypeInstance, found.Count);
			for (int i = 0; i < found.Count; i++)
				typed.SetValue(found[i], i);
			return (Object[])typed;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return LoadAll(path, typeof(T)).Cast<T>().ToArray();
		}

		/// <summary>Every object of the type, also inactive ones and loaded assets (an array of that type).</summary>
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in PlayerLoop.AllGameObjects())
			{
				if (type.IsInstanceOfType(go))
					found.Add(go);
				found.AddRange(go.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).Cast<Object>());
			}
			found.AddRange(loaded.Values.Where(a => !a.destroyed && type.IsInstanceOfType(a) && !found.Contains(a)));
			Array typed = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
				typed.SetValue(found[i], i);
			return (Object[])typed;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (string key in loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
				loaded.Remove(key);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.done = true;
			return op;
		}
	}

	/// <summary>
	/// Turns a file into an asset by its extension or the type asked for (shared by Resources and AssetBundle).
	/// </summary>
	internal static class AssetFiles
	{
		private static readonly string[] textExtensions = { ".txt", ".json", ".xml", ".bytes", ".csv", ".htm", ".html", ".yaml", ".lua" };
		private static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd" };
		private static readonly string[] audioExtensions = { ".wav", ".ogg", ".mp3", ".aif", ".aiff" };

		/// <summary>The asset at path (with or without its extension), or null.</summary>
		internal static Object Load(string path, Type type)
		{
			foreach (string file in Candidates(path))
			{
				Object asset = FromFile(file, type);
				if (asset != null)
					return asset;
			}
			return null;
		}

		private static IEnumerable<string> Candidates(string path)
		{
			if (File.Exists(path))
				yield return path;
			string dir = Path.GetDirectoryName(path);
			string name = Path.GetFileName(path);
			if (!Directory.Exists(dir))
				yield break;
			foreach (string file in Directory.GetFiles(dir, name + ".*").OrderBy(f => f, StringComparer.Ordinal))
			{
				if (Path.GetFileNameWithoutExtension(file) == name && !file.EndsWith(".meta"))
					yield return file;
			}
		}

		private static Object FromFile(string file, Type type)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			string name = Path.GetFileNameWithoutExtension(file);
			Object asset = null;
			if (type == typeof(TextAsset) || (type == typeof(Object) && textExtensions.Contains(ext)))
			{
				asset = new TextAsset(File.ReadAllBytes(file));
			}
			else if (imageExtensions.Contains(ext) && type.IsAssignableFrom(typeof(Texture2D)))
			{
				Texture2D texture = new Texture2D(2, 2);
				texture.LoadImage(File.ReadAllBytes(file));
				asset = texture;
			}
			else if (audioExtensions.Contains(ext) && type.IsAssignableFrom(typeof(AudioClip)))
			{
				asset = AudioClip.FromBytes(name, File.ReadAllBytes(file));
			}
			else if (ext == ".prefab" && type.IsAssignableFrom(typeof(GameObject)))
			{
				asset = Prefabs.Blank(name);
			}
			if (asset != null)
				asset.name = name;
			return asset;
		}
	}

	/// <summary>
	/// Text or binary data from a file.
	/// </summary>
	public class TextAsset : Object
	{
		private readonly byte[] data;

		internal TextAsset(byte[] data)
		{
			this.data = data;
		}

		public string text
		{
			get
			{
				string s = System.Text.Encoding.UTF8.GetString(data);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		public override string ToString()
		{
			return text;
		}
	}
}
