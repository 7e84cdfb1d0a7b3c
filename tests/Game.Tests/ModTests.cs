using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using EvteLio.Tx;
using UnityEngine;
using Xunit;

/// <summary>J26: the mod manager of the main menu lists, publishes, updates and downloads mods through the workshop.</summary>
public class ModTests : IDisposable
{
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
	readonly string saves = Path.Combine(Path.GetTempPath(), "strat2_" + Guid.NewGuid().ToString("N"));
	readonly string oldSaves = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
	readonly string mods;
	readonly byte[] exampleInfo;
	ModManager manager;

	public ModTests()
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saves);
		mods = Path.Combine(Checkout(), "Assets/StreamingAssets/Mods");
		typeof(Application).GetField("checkout", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Checkout());
		exampleInfo = File.ReadAllBytes(Path.Combine(mods, "ExampleMod/info.json"));
		// A new run: the Steam interface of an earlier scene is gone.
		typeof(Steamworks).GetProperty("SteamInterface").SetValue(null, null);
		MainScene.Quit();
		SceneBook.RegisterAll();
		Application.LoadLevel("MainMenu");
		MainScene.Frames(30);
		manager = UnityEngine.Object.FindObjectOfType<ModManager>();
	}

	public void Dispose()
	{
		MainScene.Quit();
		File.WriteAllBytes(Path.Combine(mods, "ExampleMod/info.json"), exampleInfo);
		foreach (string folder in Directory.GetDirectories(mods, "subscribed_*"))
			Directory.Delete(folder, true);
		File.Delete(Path.Combine(mods, "../tmp.zip"));
		typeof(ModManager).GetField("initted", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", oldSaves);
		if (Directory.Exists(saves))
			Directory.Delete(saves, true);
	}

	static string Checkout([CallerFilePath] string source = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "../.."));
	}

	string State { get { return typeof(ModManager).GetField("state", Private).GetValue(manager).ToString(); } }

	List<ModModel> ModList { get { return (List<ModModel>)typeof(ModManager).GetField("modList", Private).GetValue(manager); } }

	/// <summary>Runs one of the manager's coroutines as its buttons do, until it reports done.</summary>
	void Run(IEnumerator routine, string doneState)
	{
		manager.StartCoroutine(routine);
		for (int i = 0; i < 300 && State != doneState; i++)
			MainScene.Frames(1);
		Assert.Equal(doneState, State);
	}

	IEnumerator Init()
	{
		typeof(ModManager).GetField("initted", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		return (IEnumerator)typeof(ModManager).GetMethod("Init", Private).Invoke(manager, null);
	}

	[Fact]
	public void ExampleModIsPublishedUpdatedAndDownloadedAsASubscribedMod()
	{
		Assert.True(manager.enabled);
		Run(Init(), "InitializingDone");
		ModModel example = ModList.Find(m => m.path == "ExampleMod");
		Assert.Equal("Example Mod", example.displayName);
		Assert.True(example.localMod);
		Assert.NotNull(example.Thumb);

		// Publish, as the info panel's button does.
		example.OnFinishPublishing += (Action<ModModel, bool>)Delegate.CreateDelegate(typeof(Action<ModModel, bool>), manager, "FinishPublishingHandler");
		typeof(ModManager).GetField("state", Private).SetValue(manager, Enum.Parse(typeof(ModManager).GetNestedType("ModManagerState", BindingFlags.NonPublic), "Publishing"));
		Run(example.Publish(manager), "PublishingFinished");
		Assert.Equal("Completed", manager.statusText);
		Assert.True(example.publishFileId > 0);
		Assert.False(File.Exists(Path.Combine(mods, "../tmp.zip")));
		Assert.Contains("\"publisherName\": \"Player\"", File.ReadAllText(Path.Combine(mods, "ExampleMod/info.json")));

		Run((IEnumerator)typeof(ModManager).GetMethod("UpdateRemoteMod", Private).Invoke(manager, new object[] { example }), "PublishingFinished");
		Assert.Equal("Publishing finished", manager.statusText);
		Assert.Equal(string.Empty, manager.statusErrorText);

		// Another player subscribed to it: their copy is downloaded into Mods/subscribed_<id>.
		ulong id = example.publishFileId;
		File.WriteAllBytes(Path.Combine(mods, "ExampleMod/info.json"), exampleInfo);
		Run(Init(), "InitializingDone");
		string subscribed = Path.Combine(mods, "subscribed_" + id);
		Assert.True(File.Exists(Path.Combine(subscribed, "Thumb.jpg")));
		ModModel downloaded = ModList.Find(m => m.path == "subscribed_" + id);
		Assert.False(downloaded.localMod);
		Assert.Equal("Example Mod", downloaded.displayName);
		Assert.True(downloaded.publishedUpdateTime > 0);

		// Up to date: the next start leaves the downloaded copy alone.
		File.Copy(Path.Combine(mods, "ExampleMod/Thumb.jpg"), Path.Combine(subscribed, "Kept.jpg"));
		Run(Init(), "InitializingDone");
		Assert.True(File.Exists(Path.Combine(subscribed, "Kept.jpg")));
	}
}
