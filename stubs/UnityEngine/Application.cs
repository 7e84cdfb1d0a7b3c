// Stand-in for the Unity engine: Application (data paths, level loading through PlayerLoop's scene table, Quit).
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Paths and level loading. dataPath is the checkout's Assets folder, found upwards from the working
	/// directory or the program's folder; persistentDataPath is &lt;checkout&gt;/persistent (git-ignored), or the
	/// folder named by the UNITY_PERSISTENT_DATA_PATH environment variable.
	/// </summary>
	public static class Application
	{
		private static string checkout;
		public static bool runInBackground;

		private static string Checkout
		{
			get
			{
				if (checkout == null)
					checkout = FindCheckout(Environment.CurrentDirectory) ?? FindCheckout(AppDomain.CurrentDomain.BaseDirectory) ?? Environment.CurrentDirectory;
				return checkout;
			}
		}

		private static string FindCheckout(string start)
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				if (Directory.Exists(Path.Combine(dir.FullName, "Assets")) || File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
					return dir.FullName;
			}
			return null;
		}

		public static string dataPath
		{
			get { return Path.Combine(Checkout, "Assets"); }
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(dataPath, "StreamingAssets"); }
		}

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Checkout, "persistent");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static RuntimePlatform platform
		{
			get
			{
				switch (Environment.OSVersion.Platform)
				{
					case PlatformID.Unix: return RuntimePlatform.LinuxPlayer;
					case PlatformID.MacOSX: return RuntimePlatform.OSXPlayer;
					default: return RuntimePlatform.WindowsPlayer;
				}
			}
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			PlayerLoop.QuitRequested = true;
		}

		public static void LoadLevel(string name)
		{
			PlayerLoop.LoadLevel(name, false);
		}

		public static void LoadLevelAdditive(string name)
		{
			PlayerLoop.LoadLevel(name, true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			return PlayerLoop.LoadLevelAsync(name, true);
		}
	}

	/// <summary>
	/// The platform the program runs on.
	/// </summary>
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		LinuxPlayer = 13
	}
}
