using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using EvteLio.Tx;
using EvteLio.Tx.AI;
using EvteLio.Tx.Combat;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Core;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Messages;
using EvteLio.JAF.UI;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model.Phases;
using UnityEngine;
using Xunit;

/// <summary>On level C14, run in the Player's scenes: combat phases and turns, the AI turn, sector clear and game over, camera and minimap.</summary>
public class CombatFlowTests : IDisposable
{
	const string EndTurnButton = "_UIRoot/ToolsPanel/ToolsButtons/playerTurn";
	readonly string saves = Path.Combine(Path.GetTempPath(), "tac2b_" + Guid.NewGuid().ToString("N"));

	/// <summary>Starts a new run with no saves (the Player's first scene loads the sector C14) and runs it until the units stand.</summary>
	void StartSector()
	{
		MainScene.Start(saves);
		Frames(90);
	}

	/// <summary>Leaves the sector as the game does (the AI manager and the combat phase forget it), and drops the saves.</summary>
	public void Dispose()
	{
		MainScene.Quit();
		if (Directory.Exists(saves))
			Directory.Delete(saves, true);
	}

	static void Frames(int count)
	{
		MainScene.Frames(count);
	}

	/// <summary>The mouse over a ground point, clicked, one frame (the Player's "tile X Z").</summary>
	static void Tile(float x, float z)
	{
		PlayerLoop.SetMouse(Camera.main.WorldToScreenPoint(new Vector3(x, 0f, z)), 0);
		Frames(1);
	}

	static void Click(string path)
	{
		MainScene.Click(path);
	}

	static bool Shows(string path)
	{
		return MainScene.Find("_UIRoot/" + path).activeInHierarchy;
	}

	/// <summary>Selects the mercenary on tile (2, 2) and walks him to (9, 9), where the enemies come into sight.</summary>
	static void WalkIntoSight()
	{
		Tile(1.92f, 1.92f);
		Frames(5);
		Tile(8.64f, 8.64f);
		Frames(400);
	}

	static UnitFaction CurrentFaction
	{
		get { return TXC.TurnController.GetCurrentPlayer().Faction; }
	}

	/// <summary>Records the type of every command that finishes while it runs.</summary>
	static List<Type> RecordCommands(Action run)
	{
		List<Type> finished = new List<Type>();
		MessageDelegate handler = message => finished.Add(((Dictionary<string, object>)message.MessageData)["command"].GetType());
		MessageBroker.Instance.AddSubscriber(SystemQueues.SystemMessages, new List<object>() { SystemMessages.CommandFinished }, handler);
		try
		{
			run();
		}
		finally
		{
			MessageBroker.Instance.RemoveSubscriber(handler);
		}
		return finished;
	}

	[Fact]
	public void CombatStartsWhenEnemiesAreSeen_EndTurnPassesToTheEnemy()
	{
		StartSector();
		Assert.True(MissionModel.Instance.IsPhase<GamePhase>());
		Assert.False(Shows("ToolsPanel/ToolsButtons/playerTurn"));

		WalkIntoSight();
		Assert.True(MissionModel.Instance.IsPhase<CombatPhase>());
		Assert.True(Shows("ToolsPanel/ToolsButtons/playerTurn"));
		Assert.Equal(UnitFaction.Player, CurrentFaction);

		Click(EndTurnButton);
		Assert.Equal(UnitFaction.Enemy, CurrentFaction);
		Assert.True(MissionModel.Instance.IsPhase<CombatPhase>());
	}

	[Fact]
	public void EndTurnWaitsForTheWalkToFinish()
	{
		StartSector();
		WalkIntoSight();
		Tile(8.64f, 6.72f);
		Frames(2);
		Assert.IsType<MoveUnitCommand>(((JAFUnit)MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Player)[0]).CurrentCommand);

		Click(EndTurnButton);
		Assert.Equal(UnitFaction.Player, CurrentFaction);
		for (int i = 0; i < 600 && CurrentFaction == UnitFaction.Player; i++)
			Frames(1);
		Assert.Equal(UnitFaction.Enemy, CurrentFaction);
	}

	[Fact]
	public void CombatStopsOnTheThirdPlayerTurnWithoutSeenEnemies_OrAtOnceWhenNoneAreAlive()
	{
		StartSector();
		CombatPhaseManager.Instance.TryStartCombatPhase();
		Assert.True(MissionModel.Instance.IsPhase<CombatPhase>());

		Assert.False(CombatPhaseManager.Instance.TryStopCombatPhase());
		Assert.False(CombatPhaseManager.Instance.TryStopCombatPhase());
		Assert.True(CombatPhaseManager.Instance.TryStopCombatPhase());
		Assert.True(MissionModel.Instance.IsPhase<GamePhase>());

		CombatPhaseManager.Instance.TryStartCombatPhase();
		ConsoleManager.Instance.Execute("killemall");
		Frames(60);
		Assert.True(CombatPhaseManager.Instance.TryStopCombatPhase());
		Assert.True(MissionModel.Instance.IsPhase<GamePhase>());
	}

	/// <summary>The enemy side's turn after the player ended his; returns the commands that finished in it, up to the turn's end.</summary>
	static List<Type> EnemyTurn(float frameTime, int maxFrames)
	{
		return RecordCommands(() =>
		{
			Click(EndTurnButton);
			for (int i = 0; i < maxFrames && CurrentFaction == UnitFaction.Enemy; i++)
				PlayerLoop.RunFrame(frameTime);
		});
	}

	static List<Type> CommandTypes(Decision decision)
	{
		return decision.Commands.ConvertAll(c => c.Command.GetType());
	}

	[Fact]
	public void PlanAttacksATargetInSight_ElseMovesTowardTheMercenaries()
	{
		StartSector();
		JAFPlan plan = GameAIManager.Instance.AIHandler.Plan;
		plan.ResetTurn();
		Assert.Equal(DecisionType.Empty, plan.MakeDecision().Type);
		List<Type> commands = CommandTypes(plan.MakeDecision());
		Assert.Contains(typeof(MoveUnitCommand), commands);
		Assert.DoesNotContain(typeof(AttackCommand), commands);

		WalkIntoSight();
		Tile(9.6f, 9.6f);
		Frames(300);
		plan.ResetTurn();
		plan.MakeDecision();
		Assert.Contains(typeof(AttackCommand), CommandTypes(plan.MakeDecision()));
	}

	[Fact]
	public void EnemyTurnMovesAndShootsThenEndsAndTheTurnComesBack()
	{
		StartSector();
		WalkIntoSight();
		// Tough enough that the enemies' shots cannot end the game before their turn ends.
		((JAFUnit)MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Player)[0]).Life = 1000;
		List<Type> commands = EnemyTurn(1f / 30f, 30000);

		Assert.Equal(UnitFaction.Player, CurrentFaction);
		Assert.Contains(typeof(AttackCommand), commands);
		Assert.Equal(typeof(EndTurnCommand), commands[commands.Count - 1]);
	}

	/// <summary>A plan whose decision never comes.</summary>
	class HangingPlan : JAFPlan
	{
		protected override void Prepare()
		{
			Thread.Sleep(Timeout.Infinite);
		}
	}

	/// <summary>A plan that never ends the turn: every decision selects the first enemy again.</summary>
	class EndlessPlan : JAFPlan
	{
		class SelectTask : UnitTask
		{
			public SelectTask(BasePlan plan, JAFUnit unit) : base(plan, unit)
			{
			}

			public override bool Process()
			{
				commands.Add(new DecisionCommand(new SelectUnitCommand(unit), MissionModel.Instance));
				return true;
			}
		}

		protected override void Prepare()
		{
		}

		protected override List<UnitTask> CreateTasks()
		{
			return new List<UnitTask>() { new SelectTask(this, (JAFUnit)MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Enemy)[0]) };
		}
	}

	/// <summary>Runs the enemy turn with the given decision handler in place of the game's, then puts a fresh game plan back.</summary>
	static List<Type> EnemyTurnWith(AIDecisionHandler ai, float frameTime, int maxFrames)
	{
		FieldInfo handler = typeof(GameAIManager).GetField("aiHandler", BindingFlags.NonPublic | BindingFlags.Instance);
		handler.SetValue(GameAIManager.Instance, ai);
		try
		{
			return EnemyTurn(frameTime, maxFrames);
		}
		finally
		{
			handler.SetValue(GameAIManager.Instance, new AIDecisionHandler(new JAFPlan()));
		}
	}

	[Fact]
	public void ADecisionRunningPast60SecondsIsAbortedAndTheTurnEnds()
	{
		StartSector();
		WalkIntoSight();
		AIDecisionHandler hanging = new AIDecisionHandler(new HangingPlan());
		List<Type> commands = EnemyTurnWith(hanging, 1f, 70);

		// The player's end turn, then the one the AI manager makes after aborting the decision.
		Assert.Equal(new[] { typeof(EndTurnCommand), typeof(EndTurnCommand) }, commands);
		Assert.Equal(UnitFaction.Player, CurrentFaction);
		Thread worker = (Thread)typeof(AIDecisionHandler).GetField("decisionThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hanging);
		Assert.True(worker.Join(5000));
		Assert.False(hanging.DecisionMakerCalled);
	}

	[Fact]
	public void TheTurnEndsAfter200Commands()
	{
		StartSector();
		WalkIntoSight();
		List<Type> commands = EnemyTurnWith(new AIDecisionHandler(new EndlessPlan()), 1f / 30f, 3000);

		Assert.Equal(UnitFaction.Player, CurrentFaction);
		Assert.InRange(commands.FindAll(t => t == typeof(SelectUnitCommand)).Count, 201, 210);
		Assert.Equal(typeof(EndTurnCommand), commands[commands.Count - 1]);
	}

	static bool ShowsText(string text)
	{
		foreach (UILabel label in GameObject.Find("_UIRoot").GetComponentsInChildren<UILabel>(true))
			if (label.gameObject.activeInHierarchy && label.text != null && label.text.Contains(text))
				return true;
		return false;
	}

	[Fact]
	public void AllEnemiesDead_SectorClearRunsItsTriggerAndFreesTheSector()
	{
		StartSector();
		// The strategic map's data has C14 free; the squad stands in it while its enemies are alive.
		TXC.WorldModel.Sectors["C14"].hasEnemies = true;
		Assert.False(MissionModel.Instance.SectorClear);

		ConsoleManager.Instance.Execute("killemall");
		Frames(30);

		Assert.True(MissionModel.Instance.SectorClear);
		Assert.False(TXC.WorldModel.Sectors["C14"].hasEnemies);
		Assert.True(Shows("ToolsPanel/ToolsButtons/levelDone"));
		Assert.False(Shows("ToolsPanel/ToolsButtons/levelNotDone"));
		Assert.True(ShowsText("SECTOR CLEAR."));
		Assert.False(Shows("AboveGui/YouDiedPanel/container"));
	}

	[Fact]
	public void AllMercenariesDead_GameOverPanel_RetryLoadsTheMainMenu()
	{
		StartSector();
		ConsoleManager.Instance.Execute("iddqd");
		Frames(30);

		Assert.Equal(CombatState.Finished, MissionModel.Instance.State);
		Assert.True(Shows("AboveGui/YouDiedPanel/container"));
		Assert.False(MissionModel.Instance.SectorClear);

		// The panel's retry button sends this.
		MainScene.Find("_UIRoot/AboveGui/YouDiedPanel").SendMessage("Retry", new ForwardEvent());
		Frames(5);
		Assert.NotNull(GameObject.Find("MenuController"));
		Assert.Null(GameObject.Find("GameManager"));
	}

	static void Key(KeyCode key)
	{
		PlayerLoop.PressKey(key);
		Frames(60);
	}

	[Fact]
	public void CameraKeysRotateAndPan_MinimapClickMovesTheCamera_MapEnlargesAndShrinks()
	{
		StartSector();
		Transform rig = GameObject.Find("CameraRig").transform;
		Transform camera = Camera.main.transform;
		float yaw = camera.eulerAngles.y;

		Key(KeyCode.Q);
		Assert.Equal(90f, Mathf.DeltaAngle(yaw, camera.eulerAngles.y), 1);
		Key(KeyCode.E);
		Assert.Equal(0f, Mathf.DeltaAngle(yaw, camera.eulerAngles.y), 1);

		// Right in the view, turned by the yaw: +x and -z at 45 degrees.
		Vector3 before = rig.position;
		Key(KeyCode.RightArrow);
		Assert.True(rig.position.x > before.x + 0.1f && rig.position.z < before.z - 0.1f);
		before = rig.position;
		Key(KeyCode.UpArrow);
		Assert.True(rig.position.x > before.x + 0.1f && rig.position.z > before.z + 0.1f);

		// The middle of the minimap is the middle of the playing area.
		UICamera.currentTouchID = -1;
		UICamera.currentTouch.pos = new Vector2(Screen.width / 2, Screen.height / 2);
		Click("_UIRoot/ToolsPanel/Minimap");
		Frames(90);
		Assert.Equal(8f, rig.position.x, 1);
		Assert.Equal(8f, rig.position.z, 1);

		Click("_UIRoot/ToolsPanel/ToolsButtons/expandMinimapButton");
		Frames(40);
		Assert.False(Shows("ToolsPanel/ToolsButtons"));
		Key(KeyCode.M);
		Assert.True(Shows("ToolsPanel/ToolsButtons"));
	}
}
