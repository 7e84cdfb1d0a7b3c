/*
 * Tests the engine core under the jobs: the message broker, the input and command state machines,
 * the command queue, level JSON, mod files, terrain images, gaussian draws, the grid and its
 * directions, turns, game over, and unit containers. The constructor swaps MessageBroker's private
 * static instance for a new broker, and Dispose puts the previous one back. NewGame builds a TXI
 * world and registers the two queue types on the broker; tests then drive commands through
 * TXI.CommandManager and watch the broker. AddUnit is internal so EngineCoreJobsTests can share
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EvteLio.Tx;
using EvteLio.Tx.Combat;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.JObjectSerialization;
using EvteLio.Tx.Messages;
using EvteLio.Tx.View.InputSystem;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using TerrainHelper = EvteLio.Tx.Helpers.SerializationHelper;

/// <summary>
/// The engine core the jobs rest on: messages, state machines, commands, level JSON, mod files,
/// terrain images, the grid and its directions, turns, game over and unit containers.
/// </summary>
public class EngineCoreTests : IDisposable
{
	/// <summary>
	/// The broker is a singleton behind a private static field, reached here by reflection to swap
	/// it.
	/// </summary>
	static readonly FieldInfo brokerInstance = typeof(MessageBroker).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
	InputManager input;
	/// <summary>
	/// Field initializers run before the constructor body, so this reads the broker in place before
	/// the swap below.
	/// </summary>
	readonly object otherBroker = brokerInstance.GetValue(null);
	readonly InputManager otherInput = TXI.InputManager;

	/// <summary>
	/// Each test gets a broker of its own, so handlers other tests left subscribed neither run nor
	/// hide a missing delivery; the others' broker and input manager come back afterwards.
	/// </summary>
	public EngineCoreTests()
	{
		brokerInstance.SetValue(null, new MessageBroker());
	}

	public void Dispose()
	{
		brokerInstance.SetValue(null, otherBroker);
		// With no input manager before, the test's own stays: TXI.Reset, in a later start, resets it.
		if (otherInput == null)
			return;
		// The shared input manager comes back, and the one this test made is destroyed.
		TXI.InputManager = otherInput;
		if (input != null)
			UnityEngine.Object.DestroyImmediate(input.gameObject);
	}

	/// <summary>A command as the game's commands are: finished by its FinishMessage, failed by Cancel.</summary>
	class ProbeCommand : Command
	{
		/// <summary>
		/// The default is false, which makes the command manager drop a second StartCommand while
		/// this one runs. True lets the second one wait in the queue.
		/// </summary>
		public bool AllowQueue;

		protected override bool CanQueueNextCommand(Command nextCommand) { return AllowQueue; }

		/// <summary>
		/// Moves the command to its error-terminated state, then finishes it the normal way. The
		/// refused-command test shows that this still announces CommandFinished and clears the
		/// current command.
		/// </summary>
		public void Fail()
		{
			ApplyTransition(CommandTransitions.ToTerminatedWithError);
			FinishCommand();
		}
	}

	class Probe
	{
		public readonly List<Message> Got = new List<Message>();
		public void On(Message message) { Got.Add(message); }
		/// <summary>
		/// Removes itself with a new delegate over the same method while a delivery is under way.
		/// The removal test relies on removal matching on method and target.
		/// </summary>
		public void OnceThenLeave(Message message) { Got.Add(message); MessageBroker.Instance.RemoveSubscriber(OnceThenLeave); }
	}

	class RecordingInput : InputManager
	{
		public readonly List<Tuple<BaseStates, BaseStates>> Changes = new List<Tuple<BaseStates, BaseStates>>();
		/// <summary>
		/// Records each main-state change as a (from, to) pair. Refused transitions leave no entry.
		/// </summary>
		protected override void OnMainStateChange(BaseStates from, BaseStates to) { Changes.Add(Tuple.Create(from, to)); }
	}

	/// <summary>
	/// A fresh TXI world, as GameManager.StartGame makes it, with the queues TXC.InitMessages registers.
	/// </summary>
	GameModel NewGame(TurnController turnController = null)
	{
		input = new GameObject("core2_input").AddComponent<InputManager>();
		TXI.Reset();
		// A new TurnController is made only when the caller passes none, as the turns test does.
		TXI.Init(new GameModel(), turnController ?? new TurnController(), null);
		input.Init();
		// Registers both queue types, so sends to SystemMessages, CombatMessages and
		// CommonMessages below reach subscribers.
		MessageBroker.Instance.Init(typeof(SystemQueues), typeof(CombatViewQueues));
		return TXI.GameModel;
	}

	/// <summary>A unit of the given side added to the model under its key.</summary>
	internal static GameUnit AddUnit(GameModel model, string key, int owner, UnitFaction faction, UnitControllerType controller)
	{
		GameUnit unit = new GameUnit("soldier");
		unit.OwnerId = owner;
		unit.Faction = faction;
		unit.Controller = controller;
		model.AddUnit(key, unit);
		return unit;
	}

	#region Messages

	[Fact]
	public void BrokerDeliversByQueueAndIdAndData()
	{
		NewGame();
		Probe probe = new Probe();
		MessageBroker.Instance.AddSubscriber(SystemQueues.SystemMessages, new List<object>() { SystemMessages.CommandStarted }, probe.On);
		// Same id number (0) on other queues, and another id on the same queue, stay away.
		MessageBroker.Instance.Send(SystemQueues.CombatMessages, CombatMessages.ModelUpdated, null);
		MessageBroker.Instance.Send(CombatViewQueues.CommonMessages, SystemMessages.CommandStarted, null);
		MessageBroker.Instance.Send(SystemQueues.SystemMessages, SystemMessages.CommandFinished, null);
		// This is the only send matching both the queue and the id, and it carries data and a
		// sender.
		MessageBroker.Instance.Send(SystemQueues.SystemMessages, SystemMessages.CommandStarted, new Dictionary<string, object>() { { "command", "c" } }, this);

		// Assert.Single proves none of the three earlier sends was delivered.
		Message message = Assert.Single(probe.Got);
		Assert.True(message.Is(SystemMessages.CommandStarted));
		Assert.False(message.Is(SystemMessages.CommandFinished));
		Assert.Same(this, message.Sender);
		Assert.Equal("c", message.MessageData.Read("command", (string)null));
		// The stored value is a string, so reading it with an int default gives back the default,
		// 5. A missing key gives its default, 7.
		Assert.Equal(5, message.MessageData.Read("command", 5));
		Assert.Equal(7, message.MessageData.Read("mb", 7));
	}

	[Fact]
	public void RemovingASubscriberWorksWithANewDelegateAndDuringDelivery()
	{
		NewGame();
		Probe leaving = new Probe(), staying = new Probe();
		List<object> ids = new List<object>() { SystemMessages.CommandFinished };
		// leaving is subscribed on two queues, each time through a new delegate.
		MessageBroker.Instance.AddSubscriber(SystemQueues.SystemMessages, ids, new MessageDelegate(leaving.On));
		MessageBroker.Instance.AddSubscriber(CombatViewQueues.CommonMessages, new List<object>() { CommonMessages.GameOver }, new MessageDelegate(leaving.On));
		MessageBroker.Instance.AddSubscriber(SystemQueues.SystemMessages, ids, staying.OnceThenLeave);
		MessageBroker.Instance.AddSubscriber(SystemQueues.SystemMessages, ids, staying.On);

		// CombatPhaseManager.Reset removes with a new delegate over the same method.
		MessageBroker.Instance.RemoveSubscriber(new MessageDelegate(leaving.On));
		MessageBroker.Instance.Send(SystemQueues.SystemMessages, SystemMessages.CommandFinished, null);
		MessageBroker.Instance.Send(CombatViewQueues.CommonMessages, CommonMessages.GameOver, null);
		MessageBroker.Instance.Send(SystemQueues.SystemMessages, SystemMessages.CommandFinished, null);

		Assert.Empty(leaving.Got);
		// OnceThenLeave got the first message and left; the handler after it still got both.
		Assert.Equal(3, staying.Got.Count);
	}

	[Fact]
	public void GameModelUpdateReachesGameManager()
	{
		GameModel model = NewGame();
		// GameManager's Awake loads the whole game; its subscription alone is what is joined here.
		GameManager manager = (GameManager)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(GameManager));
		typeof(GameManager).GetMethod("SubscribeMessages", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, null);
		global::Debug.SetCategoryLogLevel(7, LogLevel.DEBUG);
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		// Console output is captured around SendUpdate, so the assert below can find the line
		// UpdateView logs.
		Console.SetOut(output);
		try
		{
			// UpdateView goes on to build the view, which this bare world has not got.
			Record.Exception(() => model.SendUpdate());
		}
		finally
		{
			// Restored in finally, so a throw inside the try block cannot leave the console
			// redirected.
			Console.SetOut(console);
		}
		Assert.Contains("GameManager : UpdateView", output.ToString());
	}

	[Fact]
	public void FinishedCommandReleasesTheEndTurnCombatPhaseManagerWaitsFor()
	{
		GameModel model = NewGame();
		// Sets up the manager's subscriptions on this test's broker.
		CombatPhaseManager.Instance.Init();
		ProbeCommand running = new ProbeCommand();
		TXI.CommandManager.StartCommand(running);
		bool ended = false;
		// A command is still running, so the callback is held back and input drops to camera-only.
		CombatPhaseManager.Instance.TryEndTurn(() => ended = true);
		Assert.False(ended);
		Assert.Equal(InputManager.BaseStates.CameraInput, TXI.InputManager.State);

		// Finishing the running command is what releases the held end turn, and the callback runs
		// within this call.
		TXI.CommandManager.SendCommandMessage(model, new Command.FinishMessage());
		Assert.True(ended);
	}

	#endregion

	#region State machines and commands

	[Fact]
	public void InputStateMachineFollowsOnlyItsTransitions()
	{
		RecordingInput recording = new GameObject("core2_recording_input").AddComponent<RecordingInput>();
		input = recording;
		recording.StopUserInput();                  // refused: None has no StopUserInput
		Assert.Equal(InputManager.BaseStates.None, recording.State);
		recording.Init();
		recording.StopUserInput();
		recording.StartUserInput();
		recording.StopAllInput();
		recording.StartUserInput();                 // refused: NoInput has no StartUserInput
		Assert.Equal(InputManager.BaseStates.NoInput, recording.State);
		recording.StartCameraInput();
		recording.Reset();                          // group transition, from any state
		Assert.Equal(InputManager.BaseStates.None, recording.State);
		InputManager.BaseStates none = InputManager.BaseStates.None, full = InputManager.BaseStates.FullInput,
			camera = InputManager.BaseStates.CameraInput, noInput = InputManager.BaseStates.NoInput;
		// Trace of the six accepted calls: Init goes None to Full, StopUserInput Full to Camera,
		// StartUserInput Camera to Full, StopAllInput Full to NoInput, StartCameraInput NoInput to
		// Camera, and Reset Camera to None.
		Assert.Equal(new[] { Tuple.Create(none, full), Tuple.Create(full, camera), Tuple.Create(camera, full),
			Tuple.Create(full, noInput), Tuple.Create(noInput, camera), Tuple.Create(camera, none) }, recording.Changes);
	}

	[Fact]
	public void QueuedCommandStartsWhenTheRunningOneFinishesAndBothAreAnnounced()
	{
		GameModel model = NewGame();
		Probe probe = new Probe();
		MessageBroker.Instance.AddSubscriber(SystemQueues.SystemMessages, new List<object>() { SystemMessages.CommandStarted, SystemMessages.CommandFinished }, probe.On);
		ProbeCommand first = new ProbeCommand() { AllowQueue = true }, second = new ProbeCommand();
		TXI.CommandManager.StartCommand(first);
		// first allows queuing, so second waits in the queue and stays in state None.
		TXI.CommandManager.StartCommand(second);
		Assert.Equal(Command.CommandStates.Active, first.State);
		Assert.Equal(Command.CommandStates.None, second.State);

		// The finish message goes to the running command. Finishing it starts the queued one and
		// makes it the model's current command.
		TXI.CommandManager.SendCommandMessage(model, new Command.FinishMessage());
		Assert.Equal(Command.CommandStates.None, first.State);
		Assert.Equal(Command.CommandStates.Active, second.State);
		Assert.Same(second, model.CurrentCommand);
		// The queued command is announced only after the first one's finish.
		Assert.Equal(new[] { "CommandStarted first", "CommandFinished first", "CommandStarted second" },
			probe.Got.Select(m => (SystemMessages)m.Id + " " + (m.MessageData["command"] == first ? "first" : "second")).ToArray());
	}

	[Fact]
	public void RefusedCommandIsDroppedAndAFailedCommandEnds()
	{
		GameModel model = NewGame();
		Probe probe = new Probe();
		MessageBroker.Instance.AddSubscriber(SystemQueues.SystemMessages, new List<object>() { SystemMessages.CommandFinished }, probe.On);
		ProbeCommand running = new ProbeCommand(), refused = new ProbeCommand();
		TXI.CommandManager.StartCommand(running);
		TXI.CommandManager.StartCommand(refused);
		// running does not allow queuing, so the second command is neither started nor kept.
		Assert.Empty(model.CommandQueue);

		running.Fail();
		Assert.Equal(Command.CommandStates.None, running.State);
		Assert.Null(model.CurrentCommand);
		Assert.Empty(TXI.CommandManager.GetRunningCommands<Command>());
		// CommandFinished carries the failed command under the "command" key, the same as a normal
		// finish.
		Assert.Same(running, Assert.Single(probe.Got).MessageData["command"]);
	}

	#endregion

	#region Data: level JSON, mod files, terrain images, random

	[Fact]
	public void LevelJsonReadsAsLevelLoaderAndSpawnAssetReadIt()
	{
		// fogColor has three numbers where ambientLight has four. The first asset gives its
		// faction by name and the second by number.
		const string json = @"{ ""settings"": { ""playingAreaWidth"": 16, ""levelName"": ""C14"",
			""ambientLight"": [0.6, 0.6, 0.6, 1], ""fogColor"": [1, 0.5, 0] },
			""terrain"": { ""size"": [15.36, 10, 15.36], ""splatProtos"": [ { ""offset"": [0, 0.5], ""texture"": ""Terrain/Ground"" } ] },
			""assets"": [ { ""_prefabId"": ""Logic/SpawnPoint"", ""faction"": ""Enemy"", ""randomDirection"": true }, { ""faction"": 3 } ] }";
		JsonReader reader = new JsonTextReader(new StringReader(json));
		reader.Read();
		JObject level = JObject.Deserialize(reader);

		JObject settings = level.GetObject("settings");
		Assert.Equal(16, settings.GetValue("playingAreaWidth").AsInt());
		Assert.Equal("C14", settings.GetValue("levelName").AsString());
		Assert.Equal(new Color(0.6f, 0.6f, 0.6f, 1f), settings.GetArray("ambientLight").AsColor());
		// Three components read as a color with alpha 1.
		Assert.Equal(new Color(1f, 0.5f, 0f, 1f), settings.GetArray("fogColor").AsColor());
		JObject terrain = level.GetObject("terrain");
		Assert.Equal(new Vector3(15.36f, 10f, 15.36f), terrain.GetArray("size").AsVector3());
		JObject proto = terrain.GetArray("splatProtos").AsArray<JObject>()[0];
		Assert.Equal(new Vector2(0f, 0.5f), proto.GetArray("offset").AsVector2());
		// values holds only the keys present in the text, so an absent key is simply missing.
		Assert.False(proto.values.ContainsKey("normal"));

		JObject[] assets = level.GetArray("assets").AsArray<JObject>();
		// The enum is read from either a name or a number, as this assert and the one for the
		// second asset show.
		Assert.Equal(UnitFaction.Faction2, assets[0].ReadValue("faction", UnitFaction.None));
		Assert.True(assets[0].ReadValue("randomDirection", false));
		// A missing key gives the supplied default.
		Assert.Equal("fallback", assets[0].ReadValue("npcName", "fallback"));
		Assert.Equal(UnitFaction.NI, assets[1].ReadValue("faction", UnitFaction.None));
	}

	[Fact]
	public void ModFileOfAnActiveModWinsOverTheGameData()
	{
		string root = Path.Combine(Path.GetTempPath(), "core2_mods_" + Guid.NewGuid().ToString("N"));
		// This mirrors Assets/StreamingAssets under a temporary root, so the lookups read only
		// files this test writes.
		string data = Path.Combine(root, "Assets", "StreamingAssets");
		Action<string, string> write = (path, text) =>
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(data, path)));
			File.WriteAllText(Path.Combine(data, path), text);
		};
		write("Data/Quests/q.json", "base");
		write("Data/GameSettings.json", "base settings");
		// Two mods have the same quest file, but only the second is switched on below.
		write("Mods/core2_a_off/Data/Quests/q.json", "inactive mod");
		write("Mods/core2_b_on/Data/Quests/q.json", "active mod");
		FieldInfo checkout = typeof(Application).GetField("checkout", BindingFlags.Static | BindingFlags.NonPublic);
		object oldCheckout = checkout.GetValue(null);
		// Points Application's private checkout root at the temporary tree. The old value goes
		// back in finally.
		checkout.SetValue(null, root);
		// The mod's "active" flag, fetched once so the test can switch the mod on and off
		// directly.
		JValue active = FileManager.GetPathData("core2_b_on").GetValue("active");
		try
		{
			active.value = true;                            // as ModModel.Active sets it
			// The leading slash is accepted, just as the path without one is on the next line.
			Assert.Equal("active mod", File.ReadAllText(FileManager.GetModFile("/Data/Quests/q.json")));
			// No mod has this file, so the game data's copy is returned.
			Assert.Equal("base settings", File.ReadAllText(FileManager.GetModFile("Data/GameSettings.json")));
			// A file found neither in a mod nor in the game data gives an empty string.
			Assert.Equal(string.Empty, FileManager.GetModFile("Data/Missing.json"));
			// The directory lookup also resolves to the active mod, returned in platform path
			// form.
			Assert.Equal(FileManager.GetPlatformPath(data + "/Mods/core2_b_on/Data/Quests"), FileManager.GetModDirectory("/Data/Quests"));

			active.value = false;
			Assert.Equal("base", File.ReadAllText(FileManager.GetModFile("Data/Quests/q.json")));
			// Both separators, backslash and slash, become the platform's.
			Assert.Equal("Data" + Path.DirectorySeparatorChar + "Levels" + Path.DirectorySeparatorChar + "x.json", FileManager.GetPlatformPath("Data\\Levels/x.json"));
		}
		finally
		{
			active.value = false;
			checkout.SetValue(null, oldCheckout);
			Directory.Delete(root, true);
		}
	}

	[Fact]
	public void TerrainHeightsComeFromTheRedChannelAtTheirOwnCorner()
	{
		TerrainData terrain = new TerrainData();
		// A 2x2 image fills a 3x3 heightmap, so each pixel lands on its own corner: pixel 1 of 2
		// maps to sample 2 of 3.
		terrain.heightmapResolution = 3;
		terrain.size = new Vector3(1f, 1f, 1f);
		Texture2D image = new Texture2D(2, 2);
		image.SetPixel(0, 0, new Color(0.1f, 0.9f, 0.9f));
		image.SetPixel(1, 0, new Color(0.2f, 0f, 0f));
		image.SetPixel(0, 1, new Color(0.3f, 0f, 0f));
		image.SetPixel(1, 1, new Color(0.4f, 0f, 0f));

		TerrainHelper.TerrainTextureToHeightmap(terrain, image);

		// The first pixel's green and blue are 0.9, yet the height is 0.1, so only red counts.
		Assert.Equal(0.1f, terrain.GetHeight(0, 0), 4);
		Assert.Equal(0.2f, terrain.GetHeight(2, 0), 4);
		Assert.Equal(0.3f, terrain.GetHeight(0, 2), 4);
		Assert.Equal(0.4f, terrain.GetHeight(2, 2), 4);
	}

	[Fact]
	public void SplatLayersComeThreeToAnImageFromRedGreenBlue()
	{
		TerrainData terrain = new TerrainData();
		terrain.alphamapResolution = 2;
		// Four layers from two images. The first image's red, green and blue fill layers 0 to 2,
		// and the second's red fills layer 3, leaving its green and blue unused.
		terrain.splatPrototypes = new SplatPrototype[4];
		Texture2D first = new Texture2D(2, 2), second = new Texture2D(2, 2);
		first.SetPixel(1, 0, new Color(0.1f, 0.2f, 0.3f));
		second.SetPixel(1, 0, new Color(0.7f, 0.8f, 0.9f));

		TerrainHelper.TexturesToTerrainSplatmaps(terrain, new[] { first, second });

		// TerrainData has no getter for its alphamaps; they are [y, x, layer].
		float[,,] maps = (float[,,])typeof(TerrainData).GetField("alphamaps", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(terrain);
		// Pixel (1,0) sits at [0, 1] because the array is indexed y first.
		Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.7f }, Enumerable.Range(0, 4).Select(layer => maps[0, 1, layer]).ToArray());
		Assert.Equal(0f, maps[1, 0, 0]);
	}

	[Fact]
	public void GaussianDrawsHaveMeanZeroAndDeviationOne()
	{
		// JAFUnit.GetAppliedDamage spreads damage both ways around the base by these draws.
		System.Random random = new System.Random(7);
		double[] draws = Enumerable.Range(0, 20000).Select(i => random.NextGaussian()).ToArray();
		double mean = draws.Average();
		double variance = draws.Select(d => (d - mean) * (d - mean)).Average();
		// With 20000 draws the mean's standard error is about 1/sqrt(20000), roughly 0.007, so the
		// ±0.03 bound is about four of those.
		Assert.InRange(mean, -0.03, 0.03);
		Assert.InRange(variance, 0.95, 1.05);
	}

	#endregion

	#region Grid, directions, turns, containers

	[Fact]
	public void GridTilesAreRowMajorAndRangeLeavesOutTheCentre()
	{
		GridModel grid = new GridModel();
		grid.InitSquare(3, 4);
		// Three rows of four columns, with id = i * 4 + j: (1,2) gives 6, and (2,3) gives 11.
		Assert.Equal(6, grid.GetTile(1, 2).Id);
		Assert.Same(grid.GetTile(2, 3), grid.GetTile(11));
		// Row 3 and column 4 lie just outside the grid and give null.
		Assert.Null(grid.GetTile(3, 0));
		Assert.Null(grid.GetTile(0, 4));
		// Around (1,1), id 5, the four straight neighbours are 1, 4, 6 and 9. The centre and the
		// diagonals 0, 2, 8 and 10 are left out.
		Assert.Equal(new[] { 1, 4, 6, 9 }, grid.FindTilesInRange(grid.GetTile(1, 1), 1).Select(t => t.Id).OrderBy(id => id).ToArray());
	}

	[Fact]
	public void DirectionsStepsAndAnglesAgree()
	{
		GameModel model = NewGame();
		model.Grid = new GridModel();
		model.Grid.InitSquare(5, 5);
		SquareTileModel centre = (SquareTileModel)model.GetTile(2, 2);
		// Walks every direction value from Up to TopRight. Stepping, reading the direction back,
		// the reverse direction and GetTileInDirection at distance 1 must all agree.
		for (int value = (int)UnitDirections.Up; value <= (int)UnitDirections.TopRight; value++)
		{
			UnitDirections dir = (UnitDirections)value;
			int i = 2, j = 2;
			DirectionHelper.StepInDirection(dir, ref i, ref j);
			SquareTileModel next = (SquareTileModel)model.GetTile(i, j);
			Assert.Equal(dir, DirectionHelper.GetDirection(centre, next));
			Assert.Equal(DirectionHelper.GetOppositeDirection(dir), DirectionHelper.GetDirection(next, centre));
			Assert.Same(next, DirectionHelper.GetTileInDirection(centre, dir, 1));
		}
		// Angles turn the way the direction values do: Up 0, Left 90, Down 180, Right 270.
		foreach (int[] delta in new[] { new[] { 0, 1 }, new[] { -1, 1 }, new[] { -1, 0 }, new[] { -1, -1 }, new[] { 0, -1 },
			new[] { 1, -1 }, new[] { 1, 0 }, new[] { 1, 1 }, new[] { -1, 2 }, new[] { -2, -1 }, new[] { 1, -2 }, new[] { 2, 1 } })
		{
			SquareTileModel other = (SquareTileModel)model.GetTile(2 + delta[0], 2 + delta[1]);
			// The expected angle is atan2(-di, dj) in degrees, moved into 0 to 360. For example,
			// delta (1,0) gives -90 and so 270, and (2,1) gives about -63.43 and so about 296.57.
			double expected = (Math.Atan2(-delta[0], delta[1]) * 180 / Math.PI + 360) % 360;
			Assert.Equal(expected, DirectionHelper.GetAngle(centre, other), 6);
		}
	}

	[Fact]
	public void WallNumbersDirectionsAndNeighboursAgree()
	{
		GameModel model = NewGame();
		model.Grid = new GridModel();
		model.Grid.InitSquare(5, 5);
		SquareTileModel centre = (SquareTileModel)model.GetTile(2, 2);
		// For each wall number, the direction round trip, the tile through the wall and the wall
		// index seen from both tiles must agree.
		for (int wall = 0; wall < 4; wall++)
		{
			UnitDirections dir = DirectionHelper.WallIndexToDirection(wall);
			Assert.Equal(wall, DirectionHelper.DirectionToWallIndex(dir));
			int i = 2, j = 2;
			DirectionHelper.StepInDirection(dir, ref i, ref j);
			SquareTileModel through = DirectionHelper.GetTileThroughWall(centre, wall);
			Assert.Same(model.GetTile(i, j), through);
			Assert.Equal(wall, DirectionHelper.GetWallIndex(centre, through));
			Assert.Equal(DirectionHelper.GetOppositeWallNumber(wall), DirectionHelper.GetWallIndex(through, centre));
		}
		// WeaponHelper tests TileWallPlace.Left when j grows and Top when i grows.
		Assert.Equal(TileWallPlace.Left, DirectionHelper.GetWallIndex(centre, (SquareTileModel)model.GetTile(2, 3)));
		Assert.Equal(TileWallPlace.Right, DirectionHelper.GetWallIndex(centre, (SquareTileModel)model.GetTile(2, 1)));
		Assert.Equal(TileWallPlace.Top, DirectionHelper.GetWallIndex(centre, (SquareTileModel)model.GetTile(3, 2)));
		Assert.Equal(TileWallPlace.Bottom, DirectionHelper.GetWallIndex(centre, (SquareTileModel)model.GetTile(1, 2)));
		// A diagonal step crosses the walls of its two straight steps.
		Assert.Equal(new[] { TileWallPlace.Left, TileWallPlace.Top }.OrderBy(w => w),
			DirectionHelper.GetCornerWallNumbers(centre, (SquareTileModel)model.GetTile(3, 3)).OrderBy(w => w));
		Assert.Equal(new[] { TileWallPlace.Right, TileWallPlace.Bottom }.OrderBy(w => w),
			DirectionHelper.GetCornerWallNumbers(centre, (SquareTileModel)model.GetTile(1, 1)).OrderBy(w => w));
	}

	[Fact]
	public void TileKeepsItsUnitInTheModelsTileData()
	{
		GameModel model = NewGame();
		model.Grid = new GridModel();
		model.Grid.InitSquare(3, 3);
		GameUnit unit = AddUnit(model, "u0", 0, UnitFaction.BLUE, UnitControllerType.Network);
		TileModel tile = model.GetTile(1, 1);

		tile.PoseUnit(unit);
		model.Grid.ClearTileData();                                 // the next read fetches from the model
		Assert.Same(unit, tile.Unit);
		// The unit keeps a reference back to the tile it stands on.
		Assert.Same(tile, unit.SafeTile);

		unit.KillUnit();
		// The dead unit is taken off the tile, which then holds only default data in the model.
		tile.RemoveUnit(unit);
		model.Grid.ClearTileData();
		Assert.True(tile.IsEmpty());
		Assert.True(model.GetTileData(tile).IsDefault());
		Assert.Same(tile, unit.SafeTile);                           // a dead unit still lies where it fell

		TXI.PlayerManager.SetPlayers(new List<Player>() { new Player(0, "Soldiers", UnitFaction.BLUE, UnitControllerType.Network, "soldier", string.Empty) });
		GameUnit next = AddUnit(model, "u1", 0, UnitFaction.BLUE, UnitControllerType.Network);
		tile.PoseUnit(next);
		TXI.TurnController.Start(null);
		unit.ProcessDeath(false);                                   // the fallen unit's death handled again
		model.Grid.ClearTileData();
		// Handling the old unit's death again leaves the new unit on the tile.
		Assert.Same(next, tile.Unit);
	}

	[Fact]
	public void TurnsPassOverDeadUnitsThenToTheNextPlayerUnlessItHasAnExtraTurn()
	{
		TurnController turns = new TurnController();
		GameModel model = NewGame(turns);
		Player soldiers = new Player(0, "Soldiers", UnitFaction.BLUE, UnitControllerType.Network, "soldier", string.Empty);
		Player enemies = new Player(1, "Enemies", UnitFaction.RED, UnitControllerType.AI, "enemy", string.Empty);
		TXI.PlayerManager.SetPlayers(new List<Player>() { soldiers, enemies });
		GameUnit first = AddUnit(model, "u0", 0, UnitFaction.BLUE, UnitControllerType.Network);
		AddUnit(model, "u1", 0, UnitFaction.BLUE, UnitControllerType.Network).KillUnit();
		GameUnit third = AddUnit(model, "u2", 0, UnitFaction.BLUE, UnitControllerType.Network);
		AddUnit(model, "e0", 1, UnitFaction.RED, UnitControllerType.AI).KillUnit();
		GameUnit enemy = AddUnit(model, "e1", 1, UnitFaction.RED, UnitControllerType.AI);

		// The turn starts with the first soldier. The enemy has 0 action points, since its turn
		// has not come.
		turns.Start(null);
		Assert.Same(first, turns.GetCurrentUnit());
		Assert.True(first.CanGo());
		Assert.Equal(0, enemy.IAP);

		turns.FinishUnitTurnQueued();
		// Queued turn changes take effect only when ProcessQueues runs. The dead u1 is passed
		// over, so third comes next.
		turns.ProcessQueues();
		Assert.Same(third, turns.GetCurrentUnit());
		turns.EndTurn();
		turns.ProcessQueues();
		Assert.Same(enemies, turns.GetCurrentPlayer());
		Assert.Same(soldiers, turns.PreviousPlayer);
		Assert.Same(third, turns.PreviousUnit);
		Assert.Same(enemy, turns.GetCurrentUnit());               // past the dead unit first in the list
		Assert.Equal(1, turns.TurnsCount);
		// TurnsCount is 1, and the enemy's action points are refilled to its total when its side's
		// turn begins.
		Assert.Equal(enemy.TotalIAP, enemy.IAP);

		// One extra turn keeps the turn with the enemies when they end it, and no new player turn
		// begins.
		enemies.ExtraTurns = 1;
		turns.EndTurn();
		turns.ProcessQueues();
		Assert.Same(enemies, turns.GetCurrentPlayer());
		Assert.False(turns.IsNewPlayerTurn());
	}

	[Fact]
	public void GameIsOverOnlyWhenASideHasNoLivingUnits()
	{
		GameModel model = NewGame();
		// The teams MissionModel.LoadTeams makes; this sector has no neutral NPCs.
		TXI.PlayerManager.SetPlayers(new List<Player>() {
			new Player(0, "Soldiers", UnitFaction.BLUE, UnitControllerType.Network, "soldier", string.Empty),
			new Player(1, "Enemies", UnitFaction.RED, UnitControllerType.AI, "enemy", string.Empty),
			new Player(2, "NPC", UnitFaction.NI, UnitControllerType.LOCAL, "npc", string.Empty) });
		GameUnit merc = AddUnit(model, "unit_BLUE_1", 0, UnitFaction.BLUE, UnitControllerType.Network);
		AddUnit(model, "unit_RED_2", 1, UnitFaction.RED, UnitControllerType.AI);
		model.State = CombatState.Game;

		TXI.TurnController.CheckGameOverByPlayersDeadState();
		// Each fighting side still has a living unit. The NPC player has none at all, and the game
		// still goes on.
		Assert.Equal(CombatState.Game, model.State);

		merc.KillUnit();
		TXI.TurnController.CheckGameOverByPlayersDeadState();
		Assert.Equal(CombatState.Finished, model.State);
		Assert.Equal("Soldiers", TXI.PlayerManager.GetLoser().Name);
		// The side without living units is named loser, and the other fighting side winner.
		Assert.Equal("Enemies", TXI.PlayerManager.GetWinner().Name);
	}

	[Fact]
	public void ContainerFindsItemsByIdAndHandsThemToAnotherUnit()
	{
		GameUnit giver = new GameUnit("soldier"), taker = new GameUnit("soldier");
		giver.LoadContainer(new ObjectContainer());                 // as JAFUnit.InitContainer
		taker.LoadContainer(new ObjectContainer());
		UnitItem ammo1 = new UnitItem() { Id = "ammo" }, ammo2 = new UnitItem() { Id = "ammo" }, knife = new UnitItem() { Id = "knife" };
		giver.Container.Add(ammo1);
		giver.Container.Add(ammo2);
		giver.Container.Add(knife);
		// Items are grouped by Id: two ammo and one knife make 2 groups.
		Assert.Equal(2, giver.Container.GetGroupedObjectsCount());
		Assert.Same(giver, knife.GetUnit());

		// InventoryCommand's give: out of one container, into the other.
		giver.Container.Remove(knife);
		taker.Container.Add(knife);
		Assert.Null(giver.Container.GetObject("knife"));
		Assert.Same(knife, taker.Container.GetObject("knife"));
		Assert.Same(taker, knife.GetUnit());

		// Removing by id takes the first one added. ammo1 goes and loses its unit, ammo2 stays,
		// and with the knife gone one group remains.
		giver.Container.Remove("ammo");
		Assert.Same(ammo2, giver.Container.GetObject("ammo"));
		Assert.Null(ammo1.GetUnit());
		Assert.Equal(1, giver.Container.GetGroupedObjectsCount());
	}

	[Fact]
	public void ObjectCopierCopiesAUnitWithItsItems()
	{
		GameUnit unit = new GameUnit("soldier");
		unit.Name = "Rudy";
		unit.Faction = UnitFaction.RED;
		unit.Direction = UnitDirections.Left;
		unit.Container.Add(new UnitItem() { Id = "ammo", Name = "9mm" });

		// The copy is deep: the item is copied, not shared.
		GameUnit copy = ObjectCopier.Clone(unit);

		Assert.Equal("Rudy", copy.Name);
		// RED reads back as Faction2, the same faction under another name.
		Assert.Equal(UnitFaction.Faction2, copy.Faction);
		// Left gives 90 degrees, matching the angle order in the direction test.
		Assert.Equal(90.0, copy.Angle);
		Assert.Equal("9mm", copy.Container.GetObject("ammo").Name);
		Assert.NotSame(unit.Container.GetObject("ammo"), copy.Container.GetObject("ammo"));
	}

	#endregion
}
