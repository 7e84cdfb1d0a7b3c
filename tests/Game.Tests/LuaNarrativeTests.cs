using System;
using System.IO;
using EvteLio.Lua;
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.GameLogic;
using EvteLio.Tx.JObjectSerialization;
using EvteLio.Tx.Quest;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>
/// Lua cheats, triggers, dialog, story, quests, notifications, names and game memory, run in the
/// Player's main scene with the first sector (C14) loaded, on the shipped data.
/// </summary>
public class LuaNarrativeTests : IDisposable
{
	readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;
	readonly string saves = Path.Combine(Path.GetTempPath(), "lua2_" + Guid.NewGuid().ToString("N"));
	readonly string oldSaves = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");

	public LuaNarrativeTests()
	{
		MainScene.Start(saves);
		Console.SetOut(output);
	}

	public void Dispose()
	{
		Console.SetOut(console);
		Time.timeScale = 1;
		MainScene.Quit();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", oldSaves);
		if (Directory.Exists(saves))
			Directory.Delete(saves, true);
	}

	static void Lua(string script)
	{
		LuaManager.Instance.RunScript(script);
		MainScene.Frames(2);
	}

	static string Label(string path)
	{
		return GameObject.Find("_UIRoot").transform.FindChild(path).GetComponent<UILabel>().text;
	}

	static JAFUnit Unit(UnitID id)
	{
		return MissionModel.Instance.GetUnitBySHID(id);
	}

	static JAFUnit Merc()
	{
		return (JAFUnit)MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Faction1)[0];
	}

	// The console's cheats are reached from Lua; killemall sends a CheatCommand that kills every enemy.
	[Fact]
	public void KillEmAllCheatFromLuaKillsEveryEnemy()
	{
		Assert.NotEmpty(MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Opposition));
		TXC.TurnController.SelectUnitDirect(Merc());

		Lua("tactical.RunCheat('killemall')");
		MainScene.Frames(30);

		Assert.Empty(MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Opposition));
	}

	// The level's zone trigger runs when a merc is posed on its tile, and not for a unit of another faction.
	[Fact]
	public void ZoneTriggerRunsForAMercAndNotForAnotherFaction()
	{
		JAFTileModel tile = MissionModel.Instance.GetTile(9, 3);

		GameLuaHandler.Instance.ExecuteTileEnter(Unit(UnitID.Npc_Ferryman), tile);
		MainScene.Frames(2);
		Assert.False(tile.OnEnterTriggers[0].hasRun);

		GameLuaHandler.Instance.ExecuteTileEnter(Merc(), tile);
		MainScene.Frames(2);
		Assert.Equal("CROSSROADS", Label("OnScreenText/NotificationView/titleLabel"));
		Assert.True(tile.OnEnterTriggers[0].hasRun);
	}

	// Event triggers run on their own event only, and only when their condition holds; the run state is
	// saved and given back to the trigger when the level registers it again.
	[Fact]
	public void EventTriggersFollowEventConditionAndSavedRunState()
	{
		Trigger("OnSectorLoad", "true", "memory.Set('loaded', 'yes')", "t_load");
		EventTrigger never = Trigger("OnSectorLoad", "1 > 2", "memory.Set('never', 'yes')", "t_never");
		Trigger("OnSectorClear", "", "memory.Set('cleared', 'yes')", "t_clear");

		TXC.GameLogicManager.ExecuteTriggers(EvteLio.Tx.GameLogic.EventType.OnSectorLoad);
		Assert.Equal("yes", TXC.GameMemoryManager.Get("loaded"));
		Assert.False(TXC.GameMemoryManager.Contains("never"));
		Assert.False(TXC.GameMemoryManager.Contains("cleared"));
		Assert.False(never.hasRun);

		TXC.GameLogicManager.SaveData();
		TXC.GameLogicManager.LoadData();
		Assert.True(Trigger("OnSectorLoad", "", "", "t_load").hasRun);
		Assert.False(Trigger("OnSectorClear", "", "", "t_clear").hasRun);
	}

	static EventTrigger Trigger(string eventType, string condition, string effect, string id)
	{
		string json = JsonConvert.SerializeObject(new { runOnlyOnce = true, conditionScript = condition, effectScript = effect, enabled = true, uniqueID = id, eventType = eventType });
		JsonReader reader = new JsonTextReader(new StringReader(json));
		reader.Read();
		EventTrigger trigger = new EventTrigger();
		trigger.Deserialize(JObject.Deserialize(reader));
		return trigger;
	}

	// A failing script, or a library function failing inside it, is reported and the game goes on.
	[Fact]
	public void FailingLuaIsReportedAndTheNextScriptStillRuns()
	{
		Lua("error('broken trigger')");
		Lua("quest.UpdateGoal('ClearTheLanding', 'ReachLanding', 'Nonsense')");
		Lua("memory.Set('after', 'ok')");

		string log = output.ToString();
		Assert.Contains("broken trigger", log);
		Assert.Contains("Nonsense", log);
		Assert.Equal("ok", TXC.GameMemoryManager.Get("after"));
	}

	// Clicking the ferryman runs his click trigger, which opens the Ferryman dialog; the first meeting
	// is remembered and activates the quest, so the next talk takes the other branch.
	[Fact]
	public void NpcClickOpensTheDialogAndASecondTalkTakesTheOtherBranch()
	{
		JAFUnit ferryman = Unit(UnitID.Npc_Ferryman);

		GameLuaHandler.Instance.ExecuteNpcClicked(Merc(), ferryman);
		MainScene.Frames(2);
		Assert.Equal("NEED A RIDE ACROSS THE RIVER? THE FIRST CROSSING IS FREE.", Label("AboveGui/DialogView/speakerDialog"));
		Assert.Equal(QuestState.Active, TXC.QuestManager.GetQuestState("CrossTheRiver"));

		TXC.DialogManager.EndConversation();
		GameLuaHandler.Instance.ExecuteNpcClicked(Merc(), ferryman);
		MainScene.Frames(2);
		Assert.Equal("BACK AGAIN? THE BOAT IS READY.", Label("AboveGui/DialogView/speakerDialog"));
	}

	// Clicking the answer "Take us across" completes the goal, whose script activates the next one.
	[Fact]
	public void ChosenDialogLineCompletesAQuestGoal()
	{
		Lua("dialog.Start('Ferryman', 'Npc_Ferryman')");
		Transform answer = GameObject.Find("_UIRoot").transform.FindChild("AboveGui/DialogView/linksContainer").GetChild(0);
		Assert.Equal("'TAKE US ACROSS.'", answer.GetComponentInChildren<UILabel>().text);

		MainScene.Click("_UIRoot/AboveGui/DialogView/linksContainer/" + answer.name);
		Assert.Equal("HOP IN, AND KEEP YOUR HANDS OUT OF THE WATER.", Label("AboveGui/DialogView/speakerDialog"));
		Assert.Equal(QuestState.Completed, TXC.QuestManager.GetGoalState("CrossTheRiver", "TalkToFerryman"));
		Assert.Equal(QuestState.Active, TXC.QuestManager.GetGoalState("CrossTheRiver", "ReachFarSide"));
	}

	// An unknown conversation is reported and leaves no current dialog.
	[Fact]
	public void UnknownConversationIsReported()
	{
		Lua("dialog.Start('NoSuchTalk', 'Npc_Ferryman')");

		Assert.Contains("unknown or empty conversation NoSuchTalk", output.ToString());
		Assert.Null(TXC.DialogManager.GetCurrentDialog());
	}

	// A story pauses the game, pages with the view's button, and on close resumes and runs its completion
	// script, which activates the landing quest and its first goal.
	[Fact]
	public void StoryPagesToTheEndAndActivatesItsQuest()
	{
		Lua("story.Start('Intro')");
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("ARRIVAL", Label("AboveGui/StoryView/heading"));

		MainScene.Click("_UIRoot/AboveGui/StoryView/button");
		Assert.Equal("ORDERS", Label("AboveGui/StoryView/heading"));
		Assert.Equal("CLOSE", Label("AboveGui/StoryView/buttonText"));

		MainScene.Click("_UIRoot/AboveGui/StoryView/button");
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(QuestState.Active, TXC.QuestManager.GetQuestState("ClearTheLanding"));
		Assert.Equal(QuestState.Active, TXC.QuestManager.GetGoalState("ClearTheLanding", "ReachLanding"));
	}

	// An unknown story shows nothing and leaves the game running.
	[Fact]
	public void UnknownStoryLeavesTheGameRunning()
	{
		Lua("story.Start('NoSuchStory')");

		Assert.Equal(1f, Time.timeScale);
		Assert.Null(TXC.StoryManager.GetCurrentPanel());
	}

	// Goals of an inactive quest do not move; completing the last goal completes the quest, which pays its
	// reward, and a completed quest cannot be made active again or abandoned.
	[Fact]
	public void CompletingTheGoalsCompletesTheQuestForGood()
	{
		Lua("quest.UpdateGoal('ClearTheLanding', 'ReachLanding', 'Completed')");
		Assert.Equal(QuestState.New, TXC.QuestManager.GetGoalState("ClearTheLanding", "ReachLanding"));

		int money = TXC.WorldModel.Money;
		Lua("quest.UpdateQuest('ClearTheLanding', 'Active')");
		Lua("quest.UpdateGoal('ClearTheLanding', 'ReachLanding', 'Completed')");
		Lua("quest.UpdateGoal('ClearTheLanding', 'DefeatGuards', 'Completed')");
		Assert.Equal(QuestState.Completed, TXC.QuestManager.GetQuestState("ClearTheLanding"));
		Assert.Equal(money + 1200, TXC.WorldModel.Money);

		Lua("quest.UpdateQuest('ClearTheLanding', 'Active')");
		Assert.Equal(QuestState.Completed, TXC.QuestManager.GetQuestState("ClearTheLanding"));

		// Abandoning a completed optional quest leaves it completed.
		Lua("quest.UpdateQuest('CrossTheRiver', 'Active')");
		Lua("quest.UpdateQuest('CrossTheRiver', 'Completed')");
		Lua("quest.Abandon('CrossTheRiver')");
		Assert.Equal(QuestState.Completed, TXC.QuestManager.GetQuestState("CrossTheRiver"));
	}

	// Quest and goal states are saved and read back.
	[Fact]
	public void QuestStatesAreSavedAndReadBack()
	{
		Lua("quest.UpdateQuest('CrossTheRiver', 'Active')");
		TXC.QuestManager.SaveData();
		TXC.QuestManager.LoadDefault();

		Assert.Equal(QuestState.Active, TXC.QuestManager.GetQuestState("CrossTheRiver"));
		Assert.Equal(QuestState.Active, TXC.QuestManager.GetGoalState("CrossTheRiver", "TalkToFerryman"));
		Assert.Equal(QuestState.New, TXC.QuestManager.GetQuestState("ClearTheLanding"));
	}

	// A notification from Lua shows on the HUD's notification view.
	[Fact]
	public void NotificationFromLuaShowsOnTheHud()
	{
		Lua("notification.Display('Radio', 'Boat at the landing')");

		Assert.Equal("RADIO", Label("OnScreenText/NotificationView/titleLabel"));
		Assert.Equal("BOAT AT THE LANDING", Label("OnScreenText/NotificationView/subtitleLabel"));
	}

	// Each random NPC name is handed out once; when all are taken there is none left.
	[Fact]
	public void RandomNpcNamesAreHandedOutOnce()
	{
		TXC.RandomNameResponseManager.Init();
		var names = new System.Collections.Generic.HashSet<string>();
		RandomNameResponse npc;
		while ((npc = TXC.RandomNameResponseManager.GetRandomNPC()) != null)
		{
			Assert.True(names.Add(npc.Name));
			Assert.NotEmpty(npc.Response);
		}
		Assert.NotEmpty(names);
	}

	// Memory set from Lua ignores the key's case and is saved and read back with the game's data.
	[Fact]
	public void MemoryIsSavedAndReadBack()
	{
		Lua("memory.Set('Ferry_Paid', '20')");
		Assert.Equal("20", TXC.GameMemoryManager.Get("FERRY_PAID"));

		TXC.GameMemoryManager.SaveMemory();
		TXC.GameMemoryManager.LoadStoredMemory();
		Lua("if memory.Get('ferry_paid') == '20' and not memory.Contains('other') then memory.Set('checked', '1') end");
		Assert.Equal("1", TXC.GameMemoryManager.Get("checked"));
	}
}
