/*
 * Drives the main menu's mod manager through its private members by reflection, with saves sent to
 * a temporary folder through UNITY_PERSISTENT_DATA_PATH. xUnit builds a new instance for each
 * test, so the constructor loads a new MainMenu scene each time, points Application's checkout at
 * the repository root, keeps a copy of ExampleMod's info.json and finds the ModManager. Dispose
 * puts that file back, deletes the subscribed_* folders, tmp.zip and both temporary folders, and
 * resets the static initted flag. Tests either start the manager's coroutines and poll its state
 * name (Run, WaitFor) or press window buttons by their text against the separate tree that
 * ModFolder builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using EvteLio.Tx;
using UnityEngine;
using Xunit;

/// <summary>The mod manager of the main menu lists, publishes, updates and downloads mods through the workshop.</summary>
public class ModTests : IDisposable
{
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
	/// <summary>
	/// A GUID in the name gives each test instance its own saves folder, so ModData.json from one
	/// test is never read by another.
	/// </summary>
	readonly string saves = Path.Combine(Path.GetTempPath(), "strat2_" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// Field initializers run before the constructor body changes the variable, so this holds the
	/// value Dispose must restore.
	/// </summary>
	readonly string oldSaves = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
	readonly string mods;
	/// <summary>
	/// The separate game tree used only by ModFolder; tests that never call it leave it absent,
	/// which is why Dispose checks that it exists.
	/// </summary>
	readonly string root = Path.Combine(Path.GetTempPath(), "mods3_" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// Publishing writes publisher data into this info.json, so these bytes are written back
	/// mid-test and in Dispose.
	/// </summary>
	readonly byte[] exampleInfo;
	ModManager manager;

	public ModTests()
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saves);
		mods = Path.Combine(Checkout(), "Assets/StreamingAssets/Mods");
		// Set before the scene loads so the manager lists this repository's Mods folder.
		typeof(Application).GetField("checkout", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Checkout());
		exampleInfo = File.ReadAllBytes(Path.Combine(mods, "ExampleMod/info.json"));
		// A new run: the Steam interface of an earlier scene is gone.
		typeof(Steamworks).GetProperty("SteamInterface").SetValue(null, null);
		MainScene.Quit();
		SceneBook.RegisterAll();
		Application.LoadLevel("MainMenu");
		// The loaded scene gets frames to create its objects before the manager is looked up.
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
		// initted is static and outlives the scene, so without this reset the next test's manager
		// would start already marked as initialized.
		typeof(ModManager).GetField("initted", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		typeof(Application).GetField("checkout", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Checkout());
		if (Directory.Exists(root))
			Directory.Delete(root, true);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", oldSaves);
		if (Directory.Exists(saves))
			Directory.Delete(saves, true);
	}

	static string Checkout([CallerFilePath] string source = "")
	{
		// Given /repo/tests/Game.Tests/ModTests.cs, the folder is /repo/tests/Game.Tests and two
		// levels up is /repo.
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "../.."));
	}

	/// <summary>
	/// The private enum value is turned into its name, so tests compare it with strings such as
	/// "InitializingDone".
	/// </summary>
	string State { get { return typeof(ModManager).GetField("state", Private).GetValue(manager).ToString(); } }

	List<ModModel> ModList { get { return (List<ModModel>)typeof(ModManager).GetField("modList", Private).GetValue(manager); } }

	/// <summary>Runs one of the manager's coroutines as its buttons do, until it reports done.</summary>
	void Run(IEnumerator routine, string doneState)
	{
		manager.StartCoroutine(routine);
		WaitFor(doneState);
	}

	void WaitFor(string doneState)
	{
		// Polls for up to 300 frames, which is ten seconds at MainScene's 1/30 s frame. The assert
		// then reports the expected and actual state on a timeout.
		for (int i = 0; i < 300 && State != doneState; i++)
			MainScene.Frames(1);
		Assert.Equal(doneState, State);
	}

	IEnumerator Init()
	{
		// The static flag is cleared before each call, so every Init starts as at a first start.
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
		// The panel's button subscribes the handler and sets Publishing before it starts Publish,
		// and the test does the same.
		typeof(ModManager).GetField("state", Private).SetValue(manager, Enum.Parse(typeof(ModManager).GetNestedType("ModManagerState", BindingFlags.NonPublic), "Publishing"));
		Run(example.Publish(manager), "PublishingFinished");
		Assert.Equal("Completed", manager.statusText);
		Assert.True(example.publishFileId > 0);
		// The archive is built beside the Mods folder and must be gone once publishing ends.
		Assert.False(File.Exists(Path.Combine(mods, "../tmp.zip")));
		Assert.Contains("\"publisherName\": \"Player\"", File.ReadAllText(Path.Combine(mods, "ExampleMod/info.json")));

		// An update of the published mod finishes in the same state, but with its own status text
		// and no error.
		Run((IEnumerator)typeof(ModManager).GetMethod("UpdateRemoteMod", Private).Invoke(manager, new object[] { example }), "PublishingFinished");
		Assert.Equal("Publishing finished", manager.statusText);
		Assert.Equal(string.Empty, manager.statusErrorText);

		// Another player subscribed to it: their copy is downloaded into Mods/subscribed_<id>.
		ulong id = example.publishFileId;
		// Writing back the original bytes undoes the publisher data before the manager initializes
		// again.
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

	/// <summary>Presses the window's button of that text in the next frame, as the Player's "click TEXT" does.</summary>
	static void Press(string text)
	{
		PlayerLoop.PressGui(text);
		MainScene.Frames(1);
	}

	/// <summary>A game of its own whose only mod, "mods3", has a thumbnail and no info.json yet; returns the mod's folder.</summary>
	string ModFolder()
	{
		string mod = Path.Combine(root, "Assets/StreamingAssets/Mods/mods3");
		Directory.CreateDirectory(mod);
		File.Copy(Path.Combine(mods, "ExampleMod/Thumb.jpg"), Path.Combine(mod, "Thumb.jpg"));
		// From here the game reads only the tree under root. Dispose points checkout back at the
		// repository.
		typeof(Application).GetField("checkout", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, root);
		return mod;
	}

	/// <summary>Opens the Mods window as the player does and selects the mod.</summary>
	void OpenOnMod()
	{
		Press("Mods");
		WaitFor("InitializingDone");
		Press("Close");
		Press("mods3 (local)");
	}

	[Fact]
	public void ActivatingAModInTheWindowMakesItsFilesWinUntilItIsDeactivated()
	{
		string mod = ModFolder();
		// The mod and the game get different texts in the same relative file, so the text read
		// shows which file GetModFile chose.
		foreach (string data in new[] { mod, Path.Combine(root, "Assets/StreamingAssets") })
		{
			Directory.CreateDirectory(Path.Combine(data, "Data"));
			File.WriteAllText(Path.Combine(data, "Data/GameSettings.json"), data == mod ? "mod" : "game");
		}
		OpenOnMod();

		Press("Activate");
		Assert.Equal("mod", File.ReadAllText(FileManager.GetModFile("Data/GameSettings.json")));
		Press("Deactivate");
		Assert.Equal("game", File.ReadAllText(FileManager.GetModFile("Data/GameSettings.json")));

		// Kept for the next start: Save and close writes the flag where the next run's FileManager reads it.
		Press("Activate");
		Press("Save and close");
		Assert.Equal("Disabled", State);
		Assert.True((bool)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(saves, "ModData.json")))["mods3"]["active"]);
	}

	[Fact]
	public void AModOf100MbOrMoreIsRefusedAndNothingIsPublished()
	{
		// Exactly 100 × 1024 × 1024 = 104,857,600 bytes. The fixed seed writes the same noise on
		// every run.
		byte[] noise = new byte[100 * 1024 * 1024];
		new System.Random(1).NextBytes(noise);
		File.WriteAllBytes(Path.Combine(ModFolder(), "big.bin"), noise);
		OpenOnMod();

		Press("Publish");
		WaitFor("PublishingFinished");
		Assert.Equal("The file exceeds the 100mb limit (100mb)!", manager.statusErrorText);
		// With checkout on root, the archive would sit in root's StreamingAssets.
		Assert.False(File.Exists(Path.Combine(root, "Assets/StreamingAssets/tmp.zip")));
		Assert.Equal(0UL, ModList.Find(m => m.path == "mods3").publishFileId);
	}
}
