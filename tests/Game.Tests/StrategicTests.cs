using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using EvteLio;
using EvteLio.JAF.UI;
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.View;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model.Phases;
using UnityEngine;
using Xunit;

/// <summary>The main UI scene as the Player starts it, with its saves in a folder of the test's own.</summary>
static class MainScene
{
	const float Frame = 1f / 30f;

	/// <summary>Starts the game as a new run would: the last run's objects and managers are gone.</summary>
	public static void Start(string saves, [CallerFilePath] string source = "")
	{
		typeof(Application).GetField("checkout", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "../..")));
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saves);
		Quit();
		typeof(TXC).GetField("globalInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		TXI.Reset();
		SceneBook.RegisterAll();
		Application.LoadLevel(SceneBook.First);
		Frames(60);
		// The sector's intro story pauses the game and its end opens the first quest; the tests start without it.
		if (TXC.StoryManager.GetCurrentPanel() != null)
			TXC.StoryManager.SetCurrent(string.Empty, -1);
	}

	/// <summary>Leaves the sector as GameManager.ExitGame does, then the scene's objects are gone.</summary>
	public static void Quit()
	{
		if (TXC.GameManager != null)
			TXC.GameManager.ClearGame();
		foreach (GameObject root in PlayerLoop.RootObjects)
			UnityEngine.Object.DestroyImmediate(root);
		Frames(1);
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			PlayerLoop.RunFrame(Frame);
	}

	public static void Key(KeyCode key)
	{
		PlayerLoop.PressKey(key);
		Frames(2);
	}

	/// <summary>The object at a path of names from a root; "name#n" is the n-th sibling of that name.</summary>
	public static GameObject Find(string path)
	{
		Transform found = null;
		foreach (string step in path.Split('/'))
		{
			string[] parts = step.Split('#');
			int index = parts.Length > 1 ? int.Parse(parts[1]) : 0;
			Transform next = null;
			int count = found == null ? PlayerLoop.RootObjects.Count : found.childCount;
			for (int i = 0; i < count && next == null; i++)
			{
				Transform t = found == null ? PlayerLoop.RootObjects[i].transform : found.GetChild(i);
				if (t.name == parts[0] && index-- == 0)
					next = t;
			}
			Assert.True(next != null, "no object at " + path);
			found = next;
		}
		return found.gameObject;
	}

	/// <summary>The NGUI click as the mouse makes it, then two frames.</summary>
	public static void Click(string path)
	{
		GameObject target = Find(path);
		target.SendMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		Frames(2);
	}

	/// <summary>A saved campaign at the start: the new campaign saved by the "save" cheat, then a new run.</summary>
	public static void Continue(string saves)
	{
		Start(saves);
		EvteLio.Tx.Core.ConsoleManager.Instance.Execute("save");
		Start(saves);
	}

	/// <summary>A new run in sector C14 (the first scene loads it), run until the units stand; returns the mercenary.</summary>
	public static JAFUnit StartSector(string savesPrefix)
	{
		Start(Path.Combine(Path.GetTempPath(), savesPrefix + Guid.NewGuid().ToString("N")));
		Frames(90);
		return (JAFUnit)MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Player)[0];
	}

	/// <summary>A new run in C14, the mercenary walked toward (10, 10) until he spots the enemies on (12, 12) and (13, 11): combat starts.</summary>
	public static JAFUnit StartCombat(string savesPrefix)
	{
		JAFUnit merc = StartSector(savesPrefix);
		Tile(10, 10);
		Frames(300);
		Assert.NotEqual(34, merc.SafeTile.Id);
		Assert.True(MissionModel.Instance.IsPhase<CombatPhase>());
		return merc;
	}

	/// <summary>The enemy standing on tile (x, z), found as the game finds units (by faction and tile): ids depend on what registered before.</summary>
	public static JAFUnit Enemy(int x, int z)
	{
		return MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Enemy).Cast<JAFUnit>().Single(u => u.SafeTile.IPos == x && u.SafeTile.JPos == z);
	}

	/// <summary>The mouse moved to a world point, with a button (-1 none, 0 left, 1 right) pressed for one frame.</summary>
	public static void Mouse(Vector3 world, int button)
	{
		PlayerLoop.SetMouse(Camera.main.WorldToScreenPoint(world), button);
		Frames(1);
	}

	/// <summary>The mouse over the centre of tile (x, z), clicked: the Player's "tile" line.</summary>
	public static void Tile(int x, int z)
	{
		Mouse(new Vector3(x * 0.96f, 0f, z * 0.96f), 0);
	}

	public const string Map = "StrategicLayer/StrategicMap/Container";
	public const string Tiles = Map + "/Anchor/Tile(Clone)";
	public const string Options = "StrategicLayer/TopBar/OptionsContainer/";
	public const string SquadBox = "StrategicLayer/SquadOverview/ScrollView/SquadGrid/SquadBox(Clone)";
}

/// <summary>The campaign's start, the strategic map, squads, deploying, hiring, the menus.</summary>
public class StrategicTests : IDisposable
{
	readonly string saves = Path.Combine(Path.GetTempPath(), "strat2_" + Guid.NewGuid().ToString("N"));
	readonly string oldSaves = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");

	public void Dispose()
	{
		MainScene.Quit();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", oldSaves);
		if (Directory.Exists(saves))
			Directory.Delete(saves, true);
	}

	static WorldModel World { get { return TXC.WorldModel; } }

	static Squad FirstSquad { get { return new System.Collections.Generic.List<Squad>(World.Squads.Values)[0]; } }

	[Fact]
	public void NewCampaignLoadsTheGameSectorAndTheFirstSector()
	{
		MainScene.Start(saves);

		Assert.False(TXC.isSaveGame);
		Assert.Equal("C14", LevelSetup.instance.levelName);
		Assert.NotNull(MissionModel.Instance);
		Assert.False(LoadingScreen.Instance.loading);
		Assert.Equal("C14", FirstSquad.TileLocation);
		Assert.Equal(new[] { UnitID.CIA_Agent }, FirstSquad.Mercenaries.ToArray());
		Assert.True(World.SectorLocks["C13"]);
		Assert.True(World.Sectors["B14"].hasEnemies);
	}

	[Fact]
	public void MapOpensWithNAndOnlyPlayAndPauseRunWhileEnemiesHold()
	{
		MainScene.Start(saves);
		Assert.False(MainScene.Find(MainScene.Map).activeSelf);

		MainScene.Key(KeyCode.N);
		Assert.True(MainScene.Find(MainScene.Map).activeSelf);
		DateTime before = World.GameTime;
		MainScene.Click(MainScene.Options + "AdvanceButton");
		MainScene.Frames(30);
		Assert.Equal(before, World.GameTime);
		MainScene.Click(MainScene.Options + "PlayButton");
		MainScene.Frames(30);
		Assert.InRange((World.GameTime - before).TotalSeconds, 0.9, 1.2);
		MainScene.Click(MainScene.Options + "PauseButton");
		before = World.GameTime;
		MainScene.Frames(30);
		Assert.Equal(before, World.GameTime);
		Assert.Equal("TIME: DAY 23 / " + before.ToShortTimeString().ToUpper(), MainScene.Find("StrategicLayer/TimeLabel").GetComponent<UILabel>().text);

		MainScene.Key(KeyCode.N);
		Assert.False(MainScene.Find(MainScene.Map).activeSelf);
	}

	[Fact]
	public void SquadMovesToAHostileNeighbourThenFleesBack()
	{
		MainScene.Continue(saves);

		MainScene.Click(MainScene.Tiles + "#3");
		MainScene.Frames(120);
		Assert.Equal("B14", FirstSquad.TileLocation);
		UILabel popup = MainScene.Find("_UIRoot/AboveGui/HostileSectorPopupView/label").GetComponent<UILabel>();
		Assert.True(popup.transform.parent.Find("container").gameObject.activeSelf);
		Assert.Equal("YOU HAVE ENCOUNTERED ENEMIES IN SECTOR B14", popup.text);

		MainScene.Click("_UIRoot/AboveGui/HostileSectorPopupView/container/FleeButton");
		MainScene.Frames(120);
		Assert.Equal("C14", FirstSquad.TileLocation);
		Assert.False(popup.transform.parent.Find("container").gameObject.activeSelf);
		Assert.Contains("\"TileLocation\": \"C14\"", File.ReadAllText(Path.Combine(saves, "World.json")));
	}

	[Fact]
	public void SquadStaysOnLockedOrDistantTilesAndInASectorWithEnemies()
	{
		MainScene.Continue(saves);
		MainScene.Click(MainScene.Tiles + "#5");
		MainScene.Click(MainScene.Tiles + "#0");
		MainScene.Frames(120);
		Assert.Equal("C14", FirstSquad.TileLocation);

		// In the new campaign's mission C14 still holds enemies.
		MainScene.Start(saves + "_new");
		MainScene.Key(KeyCode.N);
		MainScene.Click(MainScene.Tiles + "#3");
		MainScene.Frames(120);
		Assert.Equal("C14", FirstSquad.TileLocation);
		Directory.Delete(saves + "_new", true);
	}

	/// <summary>A squad on the map's top row (A15, from a saved campaign) moves along it: the edge has no neighbour above.</summary>
	[Fact]
	public void SquadOnTheTopRowMovesAlongIt()
	{
		MainScene.Start(saves);
		EvteLio.Tx.Core.ConsoleManager.Instance.Execute("save");
		string world = Path.Combine(saves, "World.json");
		File.WriteAllText(world, File.ReadAllText(world).Replace("\"TileLocation\": \"C14\"", "\"TileLocation\": \"A15\""));
		MainScene.Start(saves);

		MainScene.Click(MainScene.Tiles + "#0");
		MainScene.Frames(120);
		Assert.Equal("A14", FirstSquad.TileLocation);
	}

	[Fact]
	public void DeployLoadsTheActiveSquadsSector()
	{
		MainScene.Continue(saves);
		Assert.Null(MissionModel.Instance);

		MainScene.Click(MainScene.Options + "DeployButton");
		MainScene.Frames(60);

		Assert.NotNull(MissionModel.Instance);
		Assert.Equal("C14", LevelSetup.instance.levelName);
		Assert.False(MainScene.Find(MainScene.Map).activeSelf);
	}

	[Fact]
	public void HireAndReleaseAMercenaryThroughTheRolodex()
	{
		MainScene.Continue(saves);
		World.Money = 2000;
		MainScene.Click(MainScene.SquadBox + "/SquadHireMercenary(Clone)");
		MainScene.Click("StrategicLayer/Rolodex/Grid/MercForHire(Clone)#1/Button");
		Assert.Equal("ROBERT SULLIVAN", MainScene.Find("StrategicLayer/Rolodex/MercDescription/Name").GetComponent<UILabel>().text);

		MainScene.Click("StrategicLayer/Rolodex/MercDescription/HireWithGearButton");
		Assert.Equal(200, World.Money);
		Assert.Equal("BALANCE: 200$", MainScene.Find("StrategicLayer/TopBar/MoneyContainer/Balance").GetComponent<UILabel>().text);
		Assert.Contains(UnitID.Robert_Sullivan, FirstSquad.Mercenaries);
		Assert.False(World.MercsOnMarket.ContainsKey(UnitID.Robert_Sullivan));

		MainScene.Click(MainScene.SquadBox + "/SquadMercenary(Clone)#1/ReleaseButton");
		Assert.DoesNotContain(UnitID.Robert_Sullivan, FirstSquad.Mercenaries);
		Assert.True(World.MercsOnMarket.ContainsKey(UnitID.Robert_Sullivan));
		Assert.False(World.MercsInPlay.ContainsKey(UnitID.Robert_Sullivan));
		// A quest script counts the mercenaries of the squad it names: one here, none in a new squad.
		int added = TXC.GUIManager.StrategicLayer.CreateSquad();
		Assert.True(EvteLio.Lua.LuaManager.Instance.RunCondition(string.Empty, "strategic.NumMercs(" + FirstSquad.SquadID + ") == 1 and strategic.NumMercs(" + added + ") == 0"));
	}

	[Fact]
	public void HireButtonsNeedAndChargeTheirPriceAndDisbandingReturnsTheSquadToTheMarket()
	{
		MainScene.Continue(saves);
		World.Money = 1500;
		MainScene.Click(MainScene.SquadBox + "/SquadHireMercenary(Clone)");
		MainScene.Click("StrategicLayer/Rolodex/Grid/MercForHire(Clone)#1/Button");
		Assert.False(MainScene.Find("StrategicLayer/Rolodex/MercDescription/HireButton").GetComponent<EvteLio.JAF.UI.Button>().Inactive);
		Assert.True(MainScene.Find("StrategicLayer/Rolodex/MercDescription/HireWithGearButton").GetComponent<EvteLio.JAF.UI.Button>().Inactive);
		MainScene.Click("StrategicLayer/Rolodex/MercDescription/HireWithGearButton");
		Assert.Equal(1500, World.Money);
		MainScene.Click("StrategicLayer/Rolodex/MercDescription/HireButton");
		Assert.Equal(300, World.Money);
		Assert.Contains(UnitID.Robert_Sullivan, FirstSquad.Mercenaries);

		World.RemoveSquad(FirstSquad.SquadID);
		Assert.Empty(World.Squads);
		Assert.True(World.MercsOnMarket.ContainsKey(UnitID.CIA_Agent));
		Assert.Empty(World.MercsInPlay);
	}

	[Fact]
	public void EscapeMenuOpensItsScreensAndResumes()
	{
		MainScene.Start(saves);
		ESCMenu menu = TXC.GUIManager.ESCMenu;

		MainScene.Key(KeyCode.Escape);
		Assert.True(menu.IsActive);
		Assert.True(MainScene.Find("_UIRoot/ESCMenu/anchors").activeSelf);
		MainScene.Click("_UIRoot/ESCMenu/anchors/ControlsButton");
		Assert.True(MainScene.Find("_UIRoot/ESCMenu/controlsScreen").activeSelf);
		// Any key closes the screen; N does not open the map meanwhile.
		MainScene.Key(KeyCode.N);
		Assert.False(MainScene.Find("_UIRoot/ESCMenu/controlsScreen").activeSelf);
		Assert.False(MainScene.Find(MainScene.Map).activeSelf);

		MainScene.Click("_UIRoot/ESCMenu/anchors/ResumeButton");
		Assert.False(menu.IsActive);
		Assert.False(MainScene.Find("_UIRoot/ESCMenu/anchors").activeSelf);
	}

	[Fact]
	public void FeedbackIsPostedOnlyOnceAccepted()
	{
		MainScene.Start(saves);
		HttpListener listener = new HttpListener();
		int port = new System.Random().Next(20000, 40000);
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		string received = null;
		listener.BeginGetContext(result =>
		{
			HttpListenerContext context = listener.EndGetContext(result);
			received = new StreamReader(context.Request.InputStream).ReadToEnd();
			context.Response.Close();
		}, null);
		Feedback feedback = MainScene.Find("_UIRoot/Feedback").GetComponent<Feedback>();
		typeof(Feedback).GetField("formSubmitURL", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(feedback, "http://127.0.0.1:" + port + "/feedback");

		MainScene.Click("_UIRoot/Feedback/Tab");
		MainScene.Frames(60);
		Assert.InRange(MainScene.Find("_UIRoot/Feedback/Container").transform.localPosition.x, 450f, 460f);
		MainScene.Click("_UIRoot/Feedback/Container/SubmitButton");
		MainScene.Frames(10);
		Assert.Null(received);

		MainScene.Click("_UIRoot/Feedback/Container/IAccept");
		MainScene.Click("_UIRoot/Feedback/Container/SubmitButton");
		for (int i = 0; i < 500 && received == null; i++)
			Thread.Sleep(20);
		listener.Stop();

		string body = WebUtility.UrlDecode(received);
		Assert.StartsWith("body=Category: Bug", body);
		Assert.Contains("Scene: C14", body);
		Assert.True(MainScene.Find("_UIRoot/Feedback/Container/Thanks").activeSelf);
		MainScene.Frames(30);
		Assert.False(MainScene.Find("_UIRoot/Feedback/Container/Thanks").activeSelf);
	}
}
