// Stand-in for the Unity engine: AssetBundle (a bundle file stands as a folder of plain files).
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// A bundle of assets. CreateFromFile("X.unity3d") opens the folder "X.unity3d" or "X" beside it, whose plain
	/// files load as Resources does; a bundle file that is not a folder has no files of its own, and its loads
	/// go to Assets/Resources. Without either, there is no bundle (null).
	/// </summary>
	public class AssetBundle : Object
	{
		private string folder;

		public static AssetBundle CreateFromFile(string path)
		{
			AssetBundle bundle = new AssetBundle();
			string bare = Path.Combine(Path.GetDirectoryName(path) ?? "", Path.GetFileNameWithoutExtension(path));
			if (Directory.Exists(path))
				bundle.folder = path;
			else if (Directory.Exists(bare))
				bundle.folder = bare;
			else if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			bundle.name = Path.GetFileNameWithoutExtension(path);
			return bundle;
		}

		public Object Load(string name, Type type)
		{
			if (folder == null)
				return Resources.Load(name, type);
			return AssetFiles.Load(Path.Combine(folder, name), type);
		}
	}
}
