using System.Collections.Generic;
using System.IO;
using EvteLio.Tx.JObjectSerialization;
using Newtonsoft.Json;
using UnityEngine;

namespace EvteLio.Tx
{
	/// <summary>
	/// Resolves the game's data paths (such as "/Data/Quests" or "Levels/x.json") through the mods:
	/// an active mod under StreamingAssets/Mods/&lt;mod&gt; that has the path wins, otherwise the
	/// game's own data under StreamingAssets is used. Each mod's data (its "active" flag) is kept
	/// in ModData.json in the persistent data folder.
	/// </summary>
	public static class FileManager
	{
		private static Dictionary<string, JObject> modData;

		private static string ModsPath { get { return Application.streamingAssetsPath + "/Mods"; } }

		private static string ModDataPath { get { return Application.persistentDataPath + "/ModData.json"; } }

		/// <summary>
		/// The file in the first active mod that has it, else in the game's data; string.Empty when
		/// neither has it.
		/// </summary>
		public static string GetModFile(string path)
		{
			foreach (string root in GetRoots())
			{
				string file = GetPlatformPath(root + "/" + path.TrimStart('/'));
				if (File.Exists(file))
					return file;
			}
			return string.Empty;
		}

		/// <summary>
		/// The folder in the first active mod that has it, else the game's own folder.
		/// </summary>
		public static string GetModDirectory(string path)
		{
			string directory = string.Empty;
			foreach (string root in GetRoots())
			{
				directory = GetPlatformPath(root + "/" + path.TrimStart('/'));
				if (Directory.Exists(directory))
					break;
			}
			return directory;
		}

		public static bool ModPathExists(string path)
		{
			return GetModFile(path) != string.Empty;
		}

		/// <summary>
		/// The path with the separators of the running platform.
		/// </summary>
		public static string GetPlatformPath(string path)
		{
			return path.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// The stored data of the mod in folder path; a mod seen for the first time is inactive.
		/// </summary>
		public static JObject GetPathData(string path)
		{
			LoadModData();
			JObject data;
			if (!modData.TryGetValue(path, out data))
			{
				data = new JObject();
				data.values["active"] = new JValue(false);
				modData[path] = data;
			}
			return data;
		}

		public static void SaveModData()
		{
			LoadModData();
			Dictionary<string, Dictionary<string, object>> json = new Dictionary<string, Dictionary<string, object>>();
			foreach (KeyValuePair<string, JObject> mod in modData)
			{
				Dictionary<string, object> values = new Dictionary<string, object>();
				foreach (KeyValuePair<string, JObject> value in mod.Value.values)
					values[value.Key] = ((JValue)value.Value).value;
				json[mod.Key] = values;
			}
			File.WriteAllText(GetPlatformPath(ModDataPath), JsonConvert.SerializeObject(json, Formatting.Indented));
		}

		private static void LoadModData()
		{
			if (modData != null)
				return;
			modData = new Dictionary<string, JObject>();
			string file = GetPlatformPath(ModDataPath);
			if (!File.Exists(file))
				return;
			using (StreamReader reader = File.OpenText(file))
			{
				foreach (KeyValuePair<string, JObject> mod in JObject.Deserialize(new JsonTextReader(reader)).values)
					modData[mod.Key] = mod.Value;
			}
		}

		/// <summary>
		/// The active mods' folders in name order, then the game's data folder.
		/// </summary>
		private static List<string> GetRoots()
		{
			List<string> roots = new List<string>();
			if (Directory.Exists(ModsPath))
			{
				string[] mods = Directory.GetDirectories(ModsPath);
				System.Array.Sort(mods);
				foreach (string mod in mods)
				{
					if (GetPathData(Path.GetFileName(mod)).GetValue("active").As<bool>())
						roots.Add(mod);
				}
			}
			roots.Add(Application.streamingAssetsPath);
			return roots;
		}
	}
}
