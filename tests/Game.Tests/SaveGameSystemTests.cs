/*
 * Tests SaveGameSystem against a controller that returns fixed XML for new games and the current
 * State for saves, and records what Load gets. Each test starts one or more systems over the same
 * folder, so a later system reads what an earlier one wrote. The folder is a unique temp path
 * reached through XDG_CONFIG_HOME. Dispose puts back that variable and the static encryption flag,
 * so they do not carry over into other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarroTix.Core;
using GarroTix.SaveGameSystem;
using Xunit;

/// <summary>Save slots kept by SaveGameSystem in one file, through a caller's controller.</summary>
public class SaveGameSystemTests : IDisposable
{
	/// <summary>The caller's side: the game state as an XML fragment.</summary>
	class Controller : ISaveGameController
	{
		/// <summary>
		/// Save wraps this in a State element. Tests change it before Save to see which data ends
		/// up in a slot.
		/// </summary>
		public string State = "start";
		/// <summary>
		/// Holds the last data that the system passed to Load, or null if Load was never called.
		/// </summary>
		public string Loaded;

		public void Init(int maxSlotNums) { }
		public string New() { return "<State>new</State>"; }
		public string Save() { return "<State>" + State + "</State>"; }
		public void Load(string gameData) { Loaded = gameData; }
		public void Delete(int slotNum) { }
	}

	readonly string home = Path.Combine(Path.GetTempPath(), "s24_saves_" + Guid.NewGuid().ToString("N"));
	readonly string oldHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

	public SaveGameSystemTests()
	{
		// Desktop saves go under the user's application data folder, which Mono takes from here.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
	}

	public void Dispose()
	{
		// USE_ENCRYPTED_SAVE is static, and the encryption test turns it on, so it is turned off
		// here for later tests.
		Configuration.USE_ENCRYPTED_SAVE = false;
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldHome);
		if (Directory.Exists(home))
			Directory.Delete(home, true);
	}

	static SaveGameSystem Start(Controller controller)
	{
		SaveGameSystem saves = new SaveGameSystem();
		saves.Init(controller, "TST");
		return saves;
	}

	[Fact]
	public void CreateSaveLoadDeleteAndClearASlot()
	{
		Controller game = new Controller();
		SaveGameSystem saves = Start(game);
		string file = saves.GetSaveDirectory().FullName + "/Slots.xml";
		// Init alone already creates the slots file, before any slot is written.
		Assert.True(File.Exists(file));
		Assert.True(saves.GetSlot(2).IsEmpty);

		saves.CreateNew(2);
		Assert.False(saves.GetSlot(2).IsEmpty);
		Assert.Contains("<State>new</State>", saves.GetSlot(2).GameData.Data);
		game.State = "sector B4";
		// Save writes into the selected slot, so the slot must be selected before the call.
		saves.SelectForLoad(2);
		saves.Save();

		Controller next = new Controller();
		// A second system over the same folder proves the slot was written to disk, not only kept
		// in memory.
		SaveGameSystem other = Start(next);
		other.Load(2);
		Assert.Contains("<State>sector B4</State>", next.Loaded);
		Assert.Contains("<State>sector B4</State>", other.GetSlot(2).GameData.Data);
		Assert.True(saves.GetSlot(1).IsEmpty);

		saves.Delete(2);
		Assert.True(Start(new Controller()).GetSlot(2).IsEmpty);
		saves.ClearSaveState();
		Assert.False(File.Exists(file));
	}

	[Fact]
	public void ACorruptSlotsFileIsLoggedAndLeavesNoSlots()
	{
		Controller game = new Controller();
		string file = Start(game).GetSaveDirectory().FullName + "/Slots.xml";
		// The XML is cut off part way, so the slots file cannot be parsed.
		File.WriteAllText(file, "<SaveSlots totalSlots=\"3\"><Slot>");

		SaveGameSystem saves = Start(game);
		// After a failed parse no slots are known, so asking for one throws instead of returning
		// an empty slot.
		Assert.Throws<KeyNotFoundException>(() => saves.GetSlot(1));
	}

	[Fact]
	public void DeletingTheSelectedSlotEmptiesItUntilItIsSavedAgain()
	{
		Controller game = new Controller();
		SaveGameSystem saves = Start(game);
		saves.CreateNew(1);
		saves.SelectForLoad(1);
		// Delete empties the slot but keeps it selected, so the Save below fills it again.
		saves.Delete(1);
		Assert.True(saves.GetSlot(1).IsEmpty);

		game.State = "after delete";
		saves.Save();
		Assert.False(saves.GetSlot(1).IsEmpty);
		Assert.Contains("after delete", saves.GetSlot(1).GameData.Data);
	}

	[Fact]
	public void EncryptedSlotsAreBackedUpAndACorruptFileIsSetAsideForTheBackup()
	{
		// The encrypted path reads the persistent data folder from this variable, so it is pointed
		// at the test folder.
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", home);
		Configuration.USE_ENCRYPTED_SAVE = true;
		Controller game = new Controller();
		SaveGameSystem saves = Start(game);
		string file = saves.GetSaveDirectory().FullName + "/Slots";
		saves.CreateNew(1);
		saves.SelectForLoad(1);
		game.State = "lost";
		saves.Save();
		Assert.False(File.Exists(file + ".xml"));
		Assert.DoesNotContain("lost", File.ReadAllText(file + ".ft"));

		File.WriteAllText(file + ".ft", "garbage");
		SaveGameSystem restored = Start(new Controller());
		Assert.True(File.Exists(file + ".err"));
		// The restored slot holds the CreateNew data, not the later "lost" save, so the backup
		// came from an earlier write.
		Assert.Contains("<State>new</State>", restored.GetSlot(1).GameData.Data);
	}
}
