/*
 * Drives the achievement system through the message broker: two trackers defined here count
 * EnemyKilled and SectorCleared events sent on the AchievementEvents queue, and an achievement's
 * level rises as its count meets each threshold. The constructor points XDG_CONFIG_HOME at a fresh
 * temporary folder, where tracker counts are saved, and records the code of each
 * AchievementReached message in results. Dispose removes that handler and each built achievement's
 * OnMessage from the broker, restores the variable and deletes the folder. The tests cover
 * achievements loaded from the data file, thresholds, and a saved count read back by a new data
 * source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using EvteLio.Tx.Messages;
using GarroTix.Achievements;
using Xunit;

namespace GarroTix.Achievements
{
	/// <summary>Test-only events on the AchievementEvents queue (the game sends none).</summary>
	public enum TestAchievementEvents { EnemyKilled, SectorCleared }

	/// <summary>Counts kills; named by Assets/Resources/Data/Achievements.xml.</summary>
	public class EnemiesKilledTracker : AchievementTracker
	{
		public EnemiesKilledTracker(Dictionary<AchievementLevel, int> requirements, ITrackerData data) : base(requirements, data) { }
		public override List<object> GetProcessableMessageTypes() { return new List<object> { TestAchievementEvents.EnemyKilled }; }
		public override string GetCurrentScore() { return currentValue.ToString(); }
		public override AchievementLevel ProcessMessage(Message msg)
		{
			// Every message counts one, whatever its data, and the count is saved before the level
			// is worked out; that save is what a later AchievementsDataSource reads back.
			currentValue++;
			PersistTrackerData();
			return CalculateCurrentLevel();
		}
	}

	/// <summary>Counts cleared sectors; named by Assets/Resources/Data/Achievements.xml.</summary>
	public class SectorClearedTracker : AchievementTracker
	{
		public SectorClearedTracker(Dictionary<AchievementLevel, int> requirements, ITrackerData data) : base(requirements, data) { }
		public override List<object> GetProcessableMessageTypes() { return new List<object> { TestAchievementEvents.SectorCleared }; }
		public override string GetCurrentScore() { return currentValue.ToString(); }
		public override AchievementLevel ProcessMessage(Message msg)
		{
			currentValue++;
			PersistTrackerData();
			return CalculateCurrentLevel();
		}
	}
}

/// <summary>Achievements read from the data file, levelled by messages, progress saved and read back.</summary>
public class AchievementTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance of this class for each test, so each test gets its own folder
	/// and starts with no saved counts.
	/// </summary>
	readonly string home = Path.Combine(Path.GetTempPath(), "s24_ach_" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// Kept so Dispose can put the variable back as it was; a null here removes it again.
	/// </summary>
	readonly string oldHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
	readonly List<string> results = new List<string>();
	readonly List<Achievement> made = new List<Achievement>();

	public AchievementTests()
	{
		// Built outside the checkout, the engine stand-in finds the Assets folder (Achievements.xml) from this source file.
		if (!Directory.Exists(UnityEngine.Application.dataPath))
			typeof(UnityEngine.Application).GetField("checkout", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Checkout());
		// The tracker values are saved beside the save slots, under the user's application data folder.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
		MessageBroker.Instance.Init(typeof(SystemQueues));
		// Only AchievementReached messages on AchievementResults are recorded, in the order they
		// arrive, so the tests can check which level changes were announced.
		MessageBroker.Instance.AddSubscriber(SystemQueues.AchievementResults, new List<object> { AchievementResults.AchievementReached }, OnResult);
	}

	static string Checkout([CallerFilePath] string file = "")
	{
		// From tests/Game.Tests, two folders up is the checkout root that holds Assets.
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
	}

	void OnResult(Message msg)
	{
		results.Add((string)msg.MessageData["code"]);
	}

	public void Dispose()
	{
		// The broker is a singleton, so a handler left on it would keep receiving events in later
		// tests.
		MessageBroker.Instance.RemoveSubscriber(OnResult);
		foreach (Achievement a in made)
			MessageBroker.Instance.RemoveSubscriber(a.OnMessage);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldHome);
		if (Directory.Exists(home))
			Directory.Delete(home, true);
	}

	static void Send(TestAchievementEvents id, int times)
	{
		for (int i = 0; i < times; i++)
			MessageBroker.Instance.Send(SystemQueues.AchievementEvents, id, new Dictionary<string, object>());
	}

	/// <summary>An achievement with its tracker, built as the repository builds it from the data file.</summary>
	Achievement Make(AchievementType type, Dictionary<AchievementLevel, int> requirements)
	{
		// Every achievement made here counts with EnemiesKilledTracker, so two made in one test
		// share the same saved count.
		Achievement a = new Achievement("KILLS", AchievementGroup.KillEnemyType, 1, "Kills", "", type, "");
		a.Tracker = new EnemiesKilledTracker(requirements, new AchievementsDataSource());
		made.Add(a);
		return a;
	}

	static Dictionary<AchievementLevel, int> Levels(int bronze, int silver, int gold)
	{
		return new Dictionary<AchievementLevel, int> { { AchievementLevel.Bronze, bronze }, { AchievementLevel.Silver, silver }, { AchievementLevel.Gold, gold } };
	}

	[Fact]
	public void RepositoryLoadsTheDataFileAndMessagesRaiseLevels()
	{
		// Handing in this test assembly lets the repository find the two tracker classes above,
		// which the data file names.
		AchievementRepository.Instance.Init(typeof(AchievementTests).Assembly);
		Achievement kills = AchievementRepository.Instance.GetAchievement("ENEMIES_KILLED");
		Achievement sector = AchievementRepository.Instance.GetAchievement("FIRST_SECTOR_CLEARED");
		made.Add(kills);
		made.Add(sector);

		Send(TestAchievementEvents.EnemyKilled, 10);
		Send(TestAchievementEvents.SectorCleared, 1);

		Assert.Equal(AchievementLevel.Bronze, kills.LevelReached);
		Assert.Equal(AchievementLevel.Reached, sector.LevelReached);
		Assert.Equal(new[] { "ENEMIES_KILLED", "FIRST_SECTOR_CLEARED" }, results);
		// The count is saved under the tracker's class name; the default -1 would mean nothing was
		// saved.
		Assert.Equal(10, new AchievementsDataSource().GetInt("EnemiesKilledTracker", -1));
	}

	[Fact]
	public void LevelsFollowTheThresholdsAndOnlyChangesAreSent()
	{
		Achievement multi = Make(AchievementType.MultiLevel, Levels(2, 4, 6));
		// Thresholds 2, 4 and 6: after 1 kill nothing is reached, at 2 Bronze, 2 + 3 = 5 is
		// Silver, 5 + 5 = 10 is Gold.
		Send(TestAchievementEvents.EnemyKilled, 1);
		Assert.Equal(AchievementLevel.NotReached, multi.LevelReached);
		Send(TestAchievementEvents.EnemyKilled, 1);
		Assert.Equal(AchievementLevel.Bronze, multi.LevelReached);
		Send(TestAchievementEvents.EnemyKilled, 3);
		Assert.Equal(AchievementLevel.Silver, multi.LevelReached);
		Send(TestAchievementEvents.EnemyKilled, 5);
		Assert.Equal(AchievementLevel.Gold, multi.LevelReached);
		// Ten messages were sent, but only three changed the level, so only three results arrived.
		Assert.Equal(3, results.Count);
		Assert.Equal(-6, multi.GetNextLevel());
	}

	[Fact]
	public void ProgressIsReadBackByTheNextDataSource()
	{
		Achievement first = Make(AchievementType.MultiLevel, Levels(2, 4, 6));
		Send(TestAchievementEvents.EnemyKilled, 4);
		MessageBroker.Instance.RemoveSubscriber(first.OnMessage);

		Achievement again = Make(AchievementType.MultiLevel, Levels(2, 4, 6));
		// No event reached the second achievement, so Silver and the score 4 come from the count
		// of 4 the first tracker saved.
		Assert.Equal(AchievementLevel.Silver, again.LevelReached);
		Assert.Equal("4", again.GetCurrentScore());
	}
}
