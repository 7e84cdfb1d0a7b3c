/*
 * Tests that a campaign state survives a save and a fresh run, and that clearing the saves starts
 * a new campaign. Each test drives MainScene, which points the game's persistent data folder at
 * this class's own temp folder and rebuilds the scene on every Start. The saved state is set up
 * through Lua scripts, console commands and key presses, and is then read back from the world,
 * quest and memory managers and the UI objects. Dispose quits the scene before deleting the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EvteLio;
using EvteLio.Lua;
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Quest;
using GarroTix.NetworkedCombatSystem;
using UnityEngine;
using Xunit;

/// <summary>The campaign saved in the persistent data folder, continued in a new run, and cleared.</summary>
public class SaveCampaignTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own empty saves folder.
	/// </summary>
	readonly string saves = Path.Combine(Path.GetTempPath(), "strat2_" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// MainScene.Start overwrites this variable, so the value from before the test is kept for
	/// Dispose to put back.
	/// </summary>
	readonly string oldSaves = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");

	public void Dispose()
	{
		// The scene's objects are destroyed first, so nothing in the game still uses the folder
		// when it is deleted.
		MainScene.Quit();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", oldSaves);
		if (Directory.Exists(saves))
			Directory.Delete(saves, true);
	}

	/// <summary>
	/// Takes the first squad in the order in which the Squads values enumerate.
	/// </summary>
	static Squad FirstSquad { get { return new List<Squad>(TXC.WorldModel.Squads.Values)[0]; } }

	[Fact]
	public void SavedCampaignContinuesWhereItWasUntilTheSavesAreCleared()
	{
		MainScene.Start(saves);
		// Each change made here must come back after the restart: money, a sector lock, a quest
		// state and a memory key.
		LuaManager.Instance.RunScript("strategic.AddMoney(2000); strategic.LockSector('A15'); quest.UpdateQuest('CrossTheRiver', 'Active'); memory.Set('ferry_met', '1')");
		TXC.WorldModel.AddMercenary(UnitID.Rudy_Roberts, FirstSquad.SquadID, false);
		LuaManager.Instance.RunScript("tactical.RunCheat('save')");
		foreach (string file in new[] { "World.json", "Quests.json", "Memory.json", "GameLogic.json" })
			Assert.True(File.Exists(Path.Combine(saves, file)), file);

		// Start resets the static init flag and the managers, so everything from here on comes
		// from the files on disk.
		MainScene.Start(saves);
		Assert.True(TXC.isSaveGame);
		Assert.Equal(500, TXC.WorldModel.Money);
		Assert.Equal(new[] { UnitID.CIA_Agent, UnitID.Rudy_Roberts }, FirstSquad.Mercenaries.ToArray());
		Assert.Equal(60, TXC.WorldModel.MercsInPlay[UnitID.CIA_Agent].Hp);
		Assert.NotEmpty(TXC.WorldModel.MercsInPlay[UnitID.CIA_Agent].Items);
		Assert.False(TXC.WorldModel.MercsOnMarket.ContainsKey(UnitID.Rudy_Roberts));
		Assert.True(TXC.WorldModel.SectorLocks["A15"]);
		// "#1" selects the second object named Tile(Clone). Its Greyout sprite is the map's view
		// of a sector lock.
		Assert.True(MainScene.Find(MainScene.Tiles + "#1/Greyout").GetComponent<UISprite>().enabled);
		Assert.Equal(QuestState.Active, TXC.QuestManager.GetQuestState("CrossTheRiver"));
		Assert.Equal("1", TXC.GameMemoryManager.Get("ferry_met"));
		Assert.Equal(2, MainScene.Find(MainScene.SquadBox).GetComponent<SquadBox>().NumMercenaries);

		// Delete is non-public, so it is called through reflection on a newly added component.
		typeof(ClearSavesTmp).GetMethod("Delete", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new GameObject("ClearSaves").AddComponent<ClearSavesTmp>(), null);
		Assert.Empty(Directory.GetFiles(saves, "*.json"));
		MainScene.Start(saves);
		Assert.False(TXC.isSaveGame);
		Assert.Equal(new[] { UnitID.CIA_Agent }, FirstSquad.Mercenaries.ToArray());
		Assert.Equal(QuestState.New, TXC.QuestManager.GetQuestState("CrossTheRiver"));
		Assert.False(TXC.GameMemoryManager.Contains("ferry_met"));
	}

	[Fact]
	public void LuaSaveGameIsRefusedWhileTheMissionsSectorHoldsEnemies()
	{
		MainScene.Start(saves);
		// This run is still in the new campaign's sector, which holds enemies, so no world file is
		// written.
		LuaManager.Instance.RunScript("strategic.SaveGame()");
		Assert.False(File.Exists(Path.Combine(saves, "World.json")));

		LuaManager.Instance.RunScript("tactical.SetSectorClearFromStart(); strategic.AddMoney(300); strategic.SaveGame()");
		// The text match needs a space after the colon, so it relies on the writer's indented
		// output.
		Assert.Contains("\"Money\": 300", File.ReadAllText(Path.Combine(saves, "World.json")));
	}

	[Fact]
	public void AContinuedCampaignsSectorClearsAgainOnceItsGuardsAreDead()
	{
		MainScene.Continue(saves);
		MainScene.Click(MainScene.Options + "DeployButton");
		MainScene.Frames(60);
		Assert.False(MissionModel.Instance.SectorClear);

		// The kill command is followed by 30 frames so the game can notice the dead guards and
		// mark the sector clear.
		EvteLio.Tx.Core.ConsoleManager.Instance.Execute("killemall");
		MainScene.Frames(30);
		Assert.True(MissionModel.Instance.SectorClear);
	}

	[Fact]
	public void OpeningTheMapSavesOnlyOnceTheSectorIsClear()
	{
		MainScene.Start(saves);
		MainScene.Key(KeyCode.N);
		// The first N opens the map and the second closes it. Neither one saves while the sector
		// still holds enemies.
		MainScene.Key(KeyCode.N);
		Assert.False(File.Exists(Path.Combine(saves, "World.json")));

		// The sector is marked clear without the usual clear events, so the next press of N is
		// what writes the save.
		MissionModel.Instance.SetSectorClearSilently();
		MainScene.Key(KeyCode.N);
		Assert.True(File.Exists(Path.Combine(saves, "World.json")));
		Assert.False(TXC.WorldModel.Sectors["C14"].hasEnemies);
	}
}
