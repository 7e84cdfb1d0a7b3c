/*
 * Tests engine jobs on a bare TXI world: unit names and icons from the generator's config, lines
 * of fire across walls, triggers read from level JSON, and the model's faction, range and player
 * queries. Each test that builds a world calls NewGame, which keeps the created input manager in a
 * field so Dispose can reset and destroy it. The constructor-time fields capture the shared TXI
 * input manager and TXC logic manager, so tests may replace them freely. Shot checks both
 * directions on every call, and Registered reads the logic manager's private trigger list by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.GameLogic;
using EvteLio.Tx.JObjectSerialization;
using EvteLio.Tx.View;
using EvteLio.Tx.View.InputSystem;
using GarroTix.NetworkedCombatSystem;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>
/// The engine core jobs EngineCoreTests leaves out: units and names from the generator's XML config, shots
/// across walls, triggers read from level JSON, the model's faction and range queries, players' relations.
/// </summary>
public class EngineCoreJobsTests : IDisposable
{
	/// <summary>
	/// Stays null in tests that never call NewGame. In that case Dispose neither resets TXI nor
	/// destroys anything.
	/// </summary>
	InputManager input;
	/// <summary>
	/// Field initializers run when the test class is built, before any test replaces these globals.
	/// </summary>
	readonly InputManager otherInput = TXI.InputManager;
	readonly GameLogicManager otherLogic = TXC.GameLogicManager;

	public void Dispose()
	{
		// The test's game goes while its input manager is still the one TXI resets.
		if (input != null)
			TXI.Reset();
		// Restored in both cases, since trigger tests swap TXC.GameLogicManager without building a
		// world.
		TXI.InputManager = otherInput;
		TXC.GameLogicManager = otherLogic;
		if (input != null)
			UnityEngine.Object.DestroyImmediate(input.gameObject);
	}

	/// <summary>A game model in a mission, as MissionModel.Init makes it for a single-player game.</summary>
	class MissionGame : GameModel
	{
		/// <summary>
		/// Mission is the combat type under which the relations test expects the player's side to
		/// be Me and every other side an Enemy.
		/// </summary>
		public MissionGame() { combatType = CombatTypes.Mission; }
	}

	/// <summary>A square tile with walls on the sides the level gave it, answered through TestWall.</summary>
	class WalledTile : SquareTileModel
	{
		/// <summary>
		/// Indexed by the wall number DirectionHelper.GetWallIndex returns, 0 to 3. All entries
		/// start false, so a new grid has no walls.
		/// </summary>
		public readonly bool[] Walls = new bool[4];
		public override bool TestWall(int wallNum) { return Walls[wallNum]; }
	}

	/// <summary>
	/// Returns the model it was given, so a subclass such as MissionGame can be passed in. TXI is
	/// reset and initialised with that model and a new TurnController before the input manager's
	/// own Init runs.
	/// </summary>
	GameModel NewGame(GameModel model)
	{
		input = new GameObject("core3_input").AddComponent<InputManager>();
		TXI.Reset();
		TXI.Init(model, new TurnController(), null);
		input.Init();
		return model;
	}

	GameModel NewWalledGrid()
	{
		GameModel model = NewGame(new GameModel());
		model.Grid = new GridModel();
		// The tile type passed here makes every tile a WalledTile, so the casts in Wall succeed.
		model.Grid.Init(5, 5, typeof(WalledTile));
		return model;
	}

	/// <summary>A wall between two neighbouring tiles, on the side of each that faces the other.</summary>
	static void Wall(GameModel model, int i1, int j1, int i2, int j2)
	{
		WalledTile a = (WalledTile)model.GetTile(i1, j1), b = (WalledTile)model.GetTile(i2, j2);
		// Each tile answers TestWall only for its own sides, so the wall is marked on both tiles,
		// each on the side facing the other.
		a.Walls[DirectionHelper.GetWallIndex(a, b)] = true;
		b.Walls[DirectionHelper.GetWallIndex(b, a)] = true;
	}

	/// <summary>Whether a shot goes from one tile to the other; a line of sight is the same both ways.</summary>
	static bool Shot(GameModel model, int i1, int j1, int i2, int j2)
	{
		bool there = WeaponHelper.IsShotPossible(model.GetTile(i1, j1), model.GetTile(i2, j2));
		// A shot that is possible one way but not the other fails the test here, whatever the
		// caller asserts.
		Assert.Equal(there, WeaponHelper.IsShotPossible(model.GetTile(i2, j2), model.GetTile(i1, j1)));
		return there;
	}

	static JObject Entry(string json)
	{
		JsonReader reader = new JsonTextReader(new StringReader(json));
		// Moves the reader onto the opening token of the object before JObject.Deserialize reads
		// it.
		reader.Read();
		return JObject.Deserialize(reader);
	}

	static List<Trigger> Registered()
	{
		return (List<Trigger>)typeof(GameLogicManager).GetField("triggers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(TXC.GameLogicManager);
	}

	#region Unit generator

	static string Checkout([CallerFilePath] string file = "")
	{
		// CallerFilePath is filled at compile time with this source file's path. Going up two
		// directories from tests/Game.Tests gives the checkout root.
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
	}

	[Fact]
	public void UnitGeneratorNamesUnitsAndFindsIconsFromItsConfig()
	{
		// Built outside the checkout, the engine stand-in finds the Assets folder from this source file.
		if (!Directory.Exists(Application.dataPath))
			typeof(Application).GetField("checkout", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Checkout());
		UnitGenerator generator = new UnitGenerator();
		string[] men = { "John", "Mike", "Frank" }, women = { "Mary", "Linda", "Susan" }, surnames = { "Miller", "Walker", "Turner" };
		// Thirty draws of each gender. Every first name must come from that gender's list, and
		// every surname from the shared list.
		for (int draw = 0; draw < 30; draw++)
		{
			string[] man = generator.GenerateUnit("US", Gender.Male, new List<string>()).Split(' ');
			string[] woman = generator.GenerateUnit("US", Gender.Female, new List<string>()).Split(' ');
			Assert.Contains(man[0], men);
			Assert.Contains(woman[0], women);
			Assert.Contains(man[1], surnames);
			Assert.Contains(woman[1], surnames);
		}
		// Names already given are drawn again until a free one comes up.
		List<string> used = men.SelectMany(m => surnames.Select(s => m + " " + s)).Where(n => n != "Mike Turner").ToList();
		Assert.Equal("Mike Turner", generator.GenerateUnit("US", Gender.Male, used));

		Assert.Equal("US_Female_01", generator.GetRandomUnitIcon("US", Gender.Female).name);
		Assert.NotNull(generator.GetUnitIcon("US", Gender.Male, "US_Male_01"));
		// A female icon asked for under Male gives null, and so does a random icon for a
		// nationality the config lacks.
		Assert.Null(generator.GetUnitIcon("US", Gender.Male, "US_Female_01"));
		Assert.Null(generator.GetRandomUnitIcon("XX", Gender.Male));
	}

	#endregion

	#region Shots across walls

	[Fact]
	public void ShotThroughAWallIsRefusedAndAnOpenLineAllowed()
	{
		GameModel model = NewWalledGrid();
		// Uses the shared helper from EngineCoreTests, which adds a GameUnit under the given key,
		// owner, faction and controller.
		GameUnit shooter = EngineCoreTests.AddUnit(model, "u0", 0, UnitFaction.BLUE, UnitControllerType.Network);
		model.GetTile(2, 0).PoseUnit(shooter);
		// The wall separates (2,1) from (2,2). It lies on the straight line from (2,0) to (2,4),
		// but not on the line to (0,4), and it comes after (2,1).
		Wall(model, 2, 1, 2, 2);

		Assert.False(WeaponHelper.IsShotPossible(shooter, model.GetTile(2, 4)));
		Assert.True(WeaponHelper.IsShotPossible(shooter, model.GetTile(0, 4)));
		Assert.True(WeaponHelper.IsShotPossible(shooter, model.GetTile(2, 1)));
	}

	[Fact]
	public void WallsAcrossRowsBlockLinesGoingEitherWay()
	{
		GameModel model = NewWalledGrid();
		// This is a wall between rows 1 and 2, in column 2 only.
		Wall(model, 1, 2, 2, 2);
		Assert.False(Shot(model, 0, 2, 4, 2));
		Assert.False(Shot(model, 0, 1, 4, 3));          // crosses row 1|2 in column 2
		Assert.False(Shot(model, 4, 1, 0, 3));
		// Row 3 throughout, so the line never reaches the walled column.
		Assert.True(Shot(model, 0, 3, 4, 3));
		// The line only moves from column 0 to column 1, far from column 2.
		Assert.True(Shot(model, 0, 0, 4, 1));
	}

	[Fact]
	public void ALineThroughAGridPointPassesOneWallOrAnOpenCornerButNotAStraightOrClosingPair()
	{
		// (0,0)-(2,2) runs through the point between tiles (0,0), (0,1), (1,0), (1,1); (2,0)-(0,2) through
		// the point between (1,0), (1,1), (2,0), (2,1).
		Func<int[][], int, int, int, int, bool> shot = (walls, i1, j1, i2, j2) =>
		{
			// A fresh grid on each call, so walls from one case never carry into the next.
			GameModel model = NewWalledGrid();
			foreach (int[] w in walls)
				Wall(model, w[0], w[1], w[2], w[3]);
			return Shot(model, i1, j1, i2, j2);
		};
		// Each array is a tile pair for Wall. a and b are the walls between columns 0 and 1 in
		// rows 0 and 1, so together they make a straight wall through the point. c and d are the
		// walls between rows 0 and 1 in columns 1 and 0, making the straight wall the other way.
		int[] a = { 0, 0, 0, 1 }, b = { 1, 0, 1, 1 }, c = { 0, 1, 1, 1 }, d = { 0, 0, 1, 0 };
		Assert.True(shot(new[] { a }, 0, 0, 2, 2));
		Assert.True(shot(new[] { a, c }, 0, 0, 2, 2));      // closes off (0,1), beside the line
		Assert.False(shot(new[] { a, b }, 0, 0, 2, 2));     // one straight wall through the point
		Assert.False(shot(new[] { c, d }, 0, 0, 2, 2));     // a straight wall the other way
		Assert.False(shot(new[] { b, c }, 0, 0, 2, 2));     // closes off (1,1), on the line

		// Here e and f separate columns 0 and 1 in rows 1 and 2, and g and h separate rows 1 and 2
		// in columns 1 and 0, around the point the second line passes through.
		int[] e = { 1, 0, 1, 1 }, f = { 2, 0, 2, 1 }, g = { 1, 1, 2, 1 }, h = { 1, 0, 2, 0 };
		Assert.True(shot(new[] { e, h }, 2, 0, 0, 2));      // closes off (1,0), beside the line
		Assert.True(shot(new[] { f, g }, 2, 0, 0, 2));      // closes off (2,1), beside the line
		Assert.False(shot(new[] { e, g }, 2, 0, 0, 2));     // closes off (1,1), on the line
		Assert.False(shot(new[] { f, h }, 2, 0, 0, 2));     // closes off (2,0), where the line starts
	}

	#endregion

	#region Triggers from level JSON

	[Fact]
	public void ZoneTriggerLoadsFromItsLevelEntryWithItsTilesAndRegisters()
	{
		// A new logic manager, so Registered sees only this test's triggers. Dispose puts the
		// shared one back.
		TXC.GameLogicManager = new GameLogicManager();
		TriggerView view = new GameObject("core3_trigger").AddComponent<TriggerView>();
		try
		{
			view.Deserialize(Entry(@"{ ""_prefabId"": ""Logic/Trigger"", ""position"": [9.12, 0, 3.36], ""rotation"": [0, 0, 0],
				""runOnlyOnce"": true, ""conditionScript"": """", ""effectScript"": ""notification.Display('A', 'B')"", ""enabled"": true,
				""uniqueID"": ""C14_crossroads_zone"", ""eventType"": ""OnZoneEnter"", ""tiles"": [[9, 3], [10, 3], [9, 4]] }"));

			EventTrigger trigger = view.trigger;
			Assert.Equal(EvteLio.Tx.GameLogic.EventType.OnZoneEnter, trigger.eventType);
			Assert.True(trigger.runOnlyOnce);
			Assert.True(trigger.enabled);
			Assert.Equal("notification.Display('A', 'B')", trigger.effectScript);
			Assert.Equal("C14_crossroads_zone", trigger.uniqueID);
			// Each tile pair in the JSON is read as x then z, and the pairs keep their order.
			Assert.Equal(new[] { "9,3", "10,3", "9,4" }, view.tilePositions.Select(t => t.x + "," + t.z).ToArray());
			// Assert.Single also proves that exactly one trigger was registered, and that it is
			// the same object as the view's trigger.
			Assert.Same(trigger, Assert.Single(Registered()));
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(view.gameObject);
		}
	}

	[Fact]
	public void OnlyTriggersWithAnIdRegisterAndOnlyZoneTriggersReadTiles()
	{
		TXC.GameLogicManager = new GameLogicManager();
		TriggerView view = new GameObject("core3_load_trigger").AddComponent<TriggerView>();
		SpawnAsset npc = new GameObject("core3_npc").AddComponent<SpawnAsset>();
		try
		{
			// An event trigger without tiles, and an NPC's click triggers, one exported without an id.
			view.Deserialize(Entry(@"{ ""runOnlyOnce"": false, ""conditionScript"": ""x > 1"", ""effectScript"": ""e()"",
				""enabled"": false, ""uniqueID"": ""C14_sector_load"", ""eventType"": ""OnSectorLoad"" }"));
			// The NPC has two click triggers, and only the first has a uniqueID.
			npc.Deserialize(Entry(@"{ ""faction"": ""NI"", ""npcName"": ""Ferryman"", ""onClickTriggers"": [
				{ ""runOnlyOnce"": false, ""conditionScript"": """", ""effectScript"": ""talk()"", ""enabled"": true, ""uniqueID"": ""C14_click"" },
				{ ""runOnlyOnce"": true, ""conditionScript"": """", ""effectScript"": ""old()"", ""enabled"": true } ] }"));

			Assert.Equal(EvteLio.Tx.GameLogic.EventType.OnSectorLoad, view.trigger.eventType);
			Assert.False(view.trigger.enabled);
			Assert.Equal("x > 1", view.trigger.conditionScript);
			Assert.Empty(view.tilePositions);
			Assert.Equal(2, npc.onClickTriggers.Length);
			Assert.Equal("old()", npc.onClickTriggers[1].effectScript);
			// The registration order follows loading: the view's trigger, then the NPC's first.
			// The trigger without an id stays on the NPC but is not registered.
			Assert.Equal(new Trigger[] { view.trigger, npc.onClickTriggers[0] }, Registered().ToArray());
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(view.gameObject);
			UnityEngine.Object.DestroyImmediate(npc.gameObject);
		}
	}

	#endregion

	#region Faction and range queries, players and relations

	[Fact]
	public void FactionQueriesCountOnlyLivingUnitsThatAreNotSystemControlled()
	{
		// As these asserts show, Player and BLUE name the same faction, and so do Enemy and RED.
		GameModel model = NewGame(new GameModel());
		Player soldiers = new Player(0, "Soldiers", UnitFaction.BLUE, UnitControllerType.Network, "soldier", string.Empty);
		TXI.PlayerManager.SetPlayers(new List<Player>() { soldiers });
		GameUnit merc = EngineCoreTests.AddUnit(model, "u0", 0, UnitFaction.Player, UnitControllerType.Network);
		// A dead unit is left out of every living-unit query below.
		EngineCoreTests.AddUnit(model, "u1", 0, UnitFaction.BLUE, UnitControllerType.Network).KillUnit();
		GameUnit crate = EngineCoreTests.AddUnit(model, "u2", 0, UnitFaction.Faction1, UnitControllerType.System);
		GameUnit guard = EngineCoreTests.AddUnit(model, "e0", 1, UnitFaction.RED, UnitControllerType.AI);

		Assert.Equal(new[] { merc }, model.GetAliveUnitsForFaction(UnitFaction.BLUE).Cast<GameUnit>());
		Assert.Equal(new[] { guard }, model.GetAliveUnitsForFaction(UnitFaction.Enemy).Cast<GameUnit>());
		Assert.Empty(model.GetAliveUnitsForFaction(UnitFaction.NI));
		// Units come back in the order they were added. The system-controlled crate and the dead
		// unit are missing.
		Assert.Equal(new[] { merc, guard }, model.GetAliveUnits().Cast<GameUnit>());
		// By player the system-controlled unit counts, unless a controller is asked for.
		Assert.Equal(new[] { merc, crate }, model.GetAliveUnitsByPlayer(soldiers).Cast<GameUnit>());
		Assert.Equal(new[] { crate }, model.GetAliveUnitsByPlayer(soldiers, UnitControllerType.System).Cast<GameUnit>());
	}

	[Fact]
	public void RangeQueriesFindEnemiesAndFriendsWithinStepsButNotTheUnitItself()
	{
		GameModel model = NewGame(new GameModel());
		model.Grid = new GridModel();
		model.Grid.InitSquare(5, 5);
		GameUnit merc = EngineCoreTests.AddUnit(model, "u0", 0, UnitFaction.BLUE, UnitControllerType.Network);
		GameUnit buddy = EngineCoreTests.AddUnit(model, "u1", 0, UnitFaction.BLUE, UnitControllerType.Network);
		GameUnit near = EngineCoreTests.AddUnit(model, "e0", 1, UnitFaction.RED, UnitControllerType.AI);
		GameUnit far = EngineCoreTests.AddUnit(model, "e1", 1, UnitFaction.RED, UnitControllerType.AI);
		// merc sits at (2,2), buddy two columns away at (2,4), near one diagonal step away at
		// (1,1), and far two diagonal steps away at (0,0).
		model.GetTile(2, 2).PoseUnit(merc);
		model.GetTile(2, 4).PoseUnit(buddy);
		model.GetTile(1, 1).PoseUnit(near);
		model.GetTile(0, 0).PoseUnit(far);

		// Range counts straight steps, with the i and j differences added. near is 1+1=2 away and
		// so inside range 2. far is 2+2=4 away and only found at range 4.
		Assert.Equal(new[] { near }, model.FindEnemiesInRange(merc, 2).Cast<GameUnit>());
		Assert.Equal(new[] { buddy }, model.FindFriendsInRange(merc, 2).Cast<GameUnit>());
		Assert.Equal(new[] { far, near }, model.FindEnemiesInRange(merc, 4).Cast<GameUnit>());
		// buddy is 0+2=2 steps away, so range 1 finds no friend, and merc never counts as its own
		// friend.
		Assert.Empty(model.FindFriendsInRange(merc, 1));
	}

	[Fact]
	public void InAMissionThePlayersSideIsMeAndEveryOtherSideAnEnemy()
	{
		// MissionGame is what makes the NPC side an enemy rather than neutral below.
		GameModel model = NewGame(new MissionGame());
		Player soldiers = new Player(0, "Soldiers", UnitFaction.BLUE, UnitControllerType.Network, "soldier", string.Empty);
		Player enemies = new Player(1, "Enemies", UnitFaction.RED, UnitControllerType.AI, "enemy", string.Empty);
		Player npcs = new Player(2, "NPC", UnitFaction.NI, UnitControllerType.LOCAL, "npc", string.Empty);
		TXI.PlayerManager.SetPlayers(new List<Player>() { soldiers, enemies, npcs });
		GameUnit guard = EngineCoreTests.AddUnit(model, "e0", 1, UnitFaction.RED, UnitControllerType.AI);

		Assert.Equal(PlayerRelation.Me, soldiers.GetRelation());
		Assert.Equal(PlayerRelation.Enemy, enemies.GetRelation());
		Assert.Equal(PlayerRelation.Enemy, npcs.GetRelation());
		Assert.Equal(PlayerRelation.Enemy, guard.GetUnitRelation());
		Assert.Same(soldiers, TXI.PlayerManager.GetMyPlayer());
		Assert.Same(enemies, TXI.PlayerManager.GetEnemyPlayer());
		// No side is friendly in a mission.
		Assert.Null(TXI.PlayerManager.GetFriendPlayer());
		// NPC and NI name the same faction, as the npcs player was made with NI.
		Assert.Same(npcs, TXI.PlayerManager.GetPlayerByFaction(UnitFaction.NPC));
		Assert.Same(enemies, model.GetOppositePlayer(soldiers));
	}

	#endregion
}
