// Stand-in for the Unity engine: prefab assets (GameObjects outside the scene that Instantiate copies).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Prefabs that Resources.Load returns, built by the Player's registered builders (PlayerLoop.RegisterPrefab).
	/// Each is built once. A prefab is a GameObject outside the scene: it is not found, not updated, and its scripts are not woken;
	/// its copies made by Instantiate are.
	/// </summary>
	internal static class Prefabs
	{
		internal static readonly Dictionary<string, Action<GameObject>> builders = new Dictionary<string, Action<GameObject>>();
		private static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();

		internal static Object Load(string path, Type type)
		{
			Action<GameObject> build;
			if (!builders.TryGetValue(path, out build) || !type.IsAssignableFrom(typeof(GameObject)))
				return null;
			GameObject prefab;
			if (built.TryGetValue(path, out prefab) && !prefab.destroyed)
				return prefab;
			prefab = Blank(path.Substring(path.LastIndexOf('/') + 1));
			built[path] = prefab;
			Lifecycle.Hold();
			try
			{
				build(prefab);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				Lifecycle.Release();
			}
			return prefab;
		}

		/// <summary>An empty GameObject outside the scene.</summary>
		internal static GameObject Blank(string name)
		{
			GameObject prefab = new GameObject(name);
			PlayerLoop.RemoveRoot(prefab);
			prefab.isAsset = true;
			return prefab;
		}
	}
}
