/*
 * Keeps the strategic-layer campaign state: squads, hired mercenaries (MercsInPlay) versus those
 * still for hire (MercsOnMarket), money, sector locks and sectors, and the game clock. LoadData
 * fills the collections from World.json. If that file is missing, it falls back to LoadDefault,
 * which builds a fresh campaign from the mod's strategic map definition. With a save present,
 * LoadData adds into Squads, MercsInPlay and MercsOnMarket without creating them, so Init must run
 * first. SaveData first copies live unit state from TXC.GameModel into MercsInPlay and then writes
 * the same top-level keys that LoadData reads back. The clock advances only when SlowTime or
 * FastTime is called, each scaled by the frame's Time.deltaTime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.JObjectSerialization;
using Newtonsoft.Json;
using GarroTix.NetworkedCombatSystem;
using UnityEngine;

namespace EvteLio.Tx.Entities
{
  public class WorldModel
  {
    /// <summary>
    /// Highest squad ID handed out so far. AddSquad uses lastSquadId + 1, so from the initial 0 the
    /// first squad gets ID 1. It is saved as LastSquadID so squads created after a load do not
    /// collide with restored IDs.
    /// </summary>
    private int lastSquadId;
    private string activeSector;
    /// <summary>
    /// Public delegate field raised by the Money setter with the already clamped balance.
    /// </summary>
    public EventHandler<IntChangedEventArgs> OnMoneyChanged;
    /// <summary>
    /// Starting value of the in-game clock, moved forward only by SlowTime and FastTime.
    /// </summary>
    private DateTime gameTime = new DateTime(1988, 7, 23, 10, 5, 32);
    /// <summary>
    /// Game seconds that pass per real second in FastTime; SpeedFactor reports twice this value
    /// while fast time is active.
    /// </summary>
    private float fastSpeed = 3600f;
    private int squadCount = 3;
    private int _money;
    private float speedFactor = 1f;

    /// <summary>
    /// Replaces the squad and mercenary collections with empty ones, discarding whatever they held;
    /// LoadData's save branch relies on these existing.
    /// </summary>
    public void Init()
    {
      MercsInPlay = new Dictionary<UnitID, MercData>();
      MercsOnMarket = new Dictionary<UnitID, PlayerUnit>();
      Squads = new Dictionary<int, Squad>();
    }

    /// <summary>
    /// Builds a new campaign. SectorLocks must be filled before the sector loop, because that loop
    /// indexes SectorLocks[sectorID] and throws KeyNotFoundException for any ID not created in
    /// AddDefaultSectorLocks.
    /// </summary>
    private void LoadDefault()
    {
      Debug.LW("Called load default on world model");
      Init();
      foreach (var playerUnit in UnitsLoader.Instance.GetMercenaries())
        MercsOnMarket.Add(playerUnit.UnitID, playerUnit);

      SectorLocks = new Dictionary<string, bool>();
      AddDefaultSectorLocks();

      // AddSquad runs first as the argument, creating a squad at tile C14 (ID 1 when lastSquadId
      // is still 0), and the starting mercenary is hired into it. AddMercenary charges the price,
      // but the Money clamp keeps the balance from going below zero.
      AddMercenary(UnitID.CIA_Agent, AddSquad("C14"), true);

      JObject jobject;
      using (var streamReader = File.OpenText(FileManager.GetModFile("/StrategicMap/StrategicMap_Def.json")))
      {
        JsonReader reader = new JsonTextReader((TextReader) streamReader);
        // Advances the reader onto the first token of the file before the whole document is handed
        // to JObject.Deserialize.
        reader.Read();
        jobject = JObject.Deserialize(reader);
      }
      Sectors = new Dictionary<string, Sector>();
      foreach (JObject jobject1 in jobject.GetArray("sectors").arrayValues)
      {
        int num = jobject1.GetValue("posx").AsInt();
        // The sector ID is the upper-cased posy letter followed by posx, for example posy "c" and
        // posx 14 give "C14", matching the SectorLocks keys.
        var sectorID = jobject1.GetValue("posy").AsString().ToUpperInvariant() + num;
        // The definition stores hasEnemies as an integer; only 1 counts as true.
        bool val = jobject1.GetValue("hasEnemies").AsInt() == 1;
        int alignment = jobject1.GetValue("alignment").AsInt();
        // New sectors take their lock flag from SectorLocks and start with no active quest; a
        // duplicate sector ID makes Add throw.
        Sectors.Add(sectorID, new Sector(sectorID, val, alignment, SectorLocks[sectorID], false));
      }
    }

    public DateTime GameTime
    {
      get
      {
        return gameTime;
      }
    }

    /// <summary>
    /// Checks run in order: Night, then Dawn, then Dusk, otherwise Day. With example settings of
    /// dawn 5, day 7, dusk 18 and night 20: hour 4 is Night, hour 6 is Dawn, hour 18 is Day (Dusk
    /// needs an hour strictly above dusk), and hour 20 is Dusk. The second and third checks read
    /// TXC.WorldModel's clock rather than this instance's, so they agree only when this is that
    /// instance.
    /// </summary>
    public DayCycle TimeOfDay
    {
      get
      {
        if (GameTime.Hour < TXC.GameRulesSettings.DayNight.StartHourDawn || GameTime.Hour > TXC.GameRulesSettings.DayNight.StartHourNight)
          return DayCycle.Night;
        if (TXC.WorldModel.GameTime.Hour >= TXC.GameRulesSettings.DayNight.StartHourDawn && TXC.WorldModel.GameTime.Hour < TXC.GameRulesSettings.DayNight.StartHourDay)
          return DayCycle.Dawn;
        if (TXC.WorldModel.GameTime.Hour > TXC.GameRulesSettings.DayNight.StartHourDusk && TXC.WorldModel.GameTime.Hour <= TXC.GameRulesSettings.DayNight.StartHourNight)
          return DayCycle.Dusk;
        return DayCycle.Day;
      }
    }

    public int SquadCount
    {
      get
      {
        return squadCount;
      }
    }

    public string ActiveSector
    {
      get
      {
        return activeSector;
      }

      set
      {
        activeSector = value;
      }
    }

    public float SpeedFactor
    {
      get
      {
        return speedFactor;
      }
    }

    /// <summary>
    /// A negative value is stored as 0, for example setting -50 stores 0. The event fires on every
    /// assignment, even when the balance does not change.
    /// </summary>
    public int Money
    {
      get { return _money; }
      set
      {
        _money = Mathf.Min(int.MaxValue, Mathf.Max(0, value));
        if (OnMoneyChanged != null) OnMoneyChanged(this, new IntChangedEventArgs(_money));
      }
    }

    public int SelectedSquadID { get; set; }

    public Dictionary<string, bool> SectorLocks { get; set; }

    public Dictionary<string, Sector> Sectors { get; set; }

    public Dictionary<int, Squad> Squads { get; set; }

    public Dictionary<UnitID, MercData> MercsInPlay { get; set; }

    public Dictionary<UnitID, PlayerUnit> MercsOnMarket { get; set; }

    /// <summary>
    /// Copies HP, alive state and items from each mission unit into its MercData. Nothing happens
    /// without a GameModel, and mercenaries with no matching unit keep their old data. The item
    /// list is rebuilt from scratch, equipped items first, then the unit's container contents.
    /// </summary>
    private void UpdateDataFromMissionModel()
    {
      if (TXC.GameModel == null) return;
      foreach (KeyValuePair<UnitID, MercData> pair in this.MercsInPlay)
      {
        MercData mercData = pair.Value;
        JAFUnit unitBySHid = TXC.GameModel.GetUnitBySHID(pair.Key);
        if (unitBySHid == null)
        {
          continue;
        }
        mercData.Hp = unitBySHid.Life;
        mercData.IsAlive = !unitBySHid.IsDead();
        mercData.Items = new List<ItemID>();
        foreach (var item in unitBySHid.GetEquipedItems())
          mercData.Items.Add(item.Kit.ItemId);

        foreach (Evtelio.JAF.Items.JAFUnitItem item in unitBySHid.Container.Objects)
          mercData.Items.Add(item.Kit.ItemId);
      }
    }

    /// <summary>
    /// Normal speed: one game second per real second, scaled by the frame's deltaTime, so it is
    /// meant to be called each frame.
    /// </summary>
    public void SlowTime()
    {
      speedFactor = 1f;
      gameTime = gameTime.AddSeconds(1 * (double) Time.deltaTime);
    }

    /// <summary>
    /// With fastSpeed at 3600, one real second advances one game hour; a 0.02 s frame adds 72 game
    /// seconds.
    /// </summary>
    public void FastTime()
    {
      speedFactor = this.fastSpeed * 2f;
      gameTime = gameTime.AddSeconds(fastSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Only changes the reported factor. gameTime is left untouched, since the clock moves solely
    /// through SlowTime or FastTime.
    /// </summary>
    public void PauseTime()
    {
      speedFactor = 0.0f;
    }

    /// <summary>
    /// Throws KeyNotFoundException if either squad ID is unknown; nothing is added to the new squad
    /// in that case when the old ID is the missing one.
    /// </summary>
    public void MoveMercToSquad(UnitID merc, int oldSquadId, int newSquadId)
    {
      Squads[oldSquadId].Mercenaries.Remove(merc);
      Squads[newSquadId].Mercenaries.Add(merc);
    }

    /// <summary>
    /// Only adds to the target squad and removes the mercenary from no other squad, so the caller
    /// must make sure it is not already listed elsewhere.
    /// </summary>
    public void MoveMercToSquad(UnitID merc, int newSquadId)
    {
      Squads[newSquadId].Mercenaries.Add(merc);
    }

    /// <summary>
    /// IDs only increase, because lastSquadId never decreases, so an ID freed by RemoveSquad is not
    /// handed out again.
    /// </summary>
    public int AddSquad(string tileLocation)
    {
      Squad squad = new Squad(this.lastSquadId + 1, tileLocation);
      ++this.lastSquadId;
      Squads.Add(squad.SquadID, squad);
      return squad.SquadID;
    }

    /// <summary>
    /// Every mercenary in the squad goes back to the market and out of MercsInPlay before the squad
    /// itself is dropped. MercsOnMarket.Add throws if a mercenary is already on the market.
    /// </summary>
    public void RemoveSquad(int squadId)
    {
      Squad squad = Squads[squadId];
      foreach (UnitID merc in squad.Mercenaries)
      {
        MercsOnMarket.Add(merc, UnitsLoader.Instance.PlayerUnits[merc]);
        MercsInPlay.Remove(merc);
      }
      Squads.Remove(squadId);
    }

    /// <summary>
    /// The cost is PriceWithGear when withGear is true, otherwise Price. MercData starts from the
    /// unit's template HP stat, level and item list, and is marked alive. MercsInPlay.Add throws if
    /// the mercenary is already hired.
    /// </summary>
    public void AddMercenary(UnitID merc, int squadId, bool withGear = true)
    {
      MercsOnMarket.Remove(merc);
      Squads[squadId].Mercenaries.Add(merc);
      PlayerUnit playerUnit = UnitsLoader.Instance.PlayerUnits[merc];
      Money -= withGear ? playerUnit.PriceWithGear : playerUnit.Price;
      MercData mercData = new MercData(merc, squadId, playerUnit.Stats.GetIntValue("HP"), playerUnit.Level, playerUnit.GetItems(), true);
      MercsInPlay.Add(merc, mercData);
    }

    /// <summary>
    /// Reverses AddMercenary without refunding money; the unit returns to the market from the
    /// UnitsLoader template rather than its MercData.
    /// </summary>
    public void RemoveMercenary(UnitID merc, int squadId)
    {
      MercsOnMarket.Add(merc, UnitsLoader.Instance.PlayerUnits[merc]);
      Squads[squadId].Mercenaries.Remove(merc);
      MercsInPlay.Remove(merc);
    }

    public void SaveData()
    {
      Debug.L("Saving data to World Model");
      // Runs before the dictionary is built so that the saved MercsInPlay reflects HP, death and
      // items from the current mission.
      UpdateDataFromMissionModel();
      var jsonObject = new Dictionary<string, object>
      {
        {
          "Squads",
          Squads
        },
        {
          "MercenariesInPlay", MercsInPlay
        },
        {
          "Money", Money
        },
        {
          "LastSquadID", lastSquadId
        },
        {
          "SelectedSquadID", SelectedSquadID
        },
        {
          "SectorLocks", SectorLocks
        },
        {
          "Sectors", Sectors
        }
      };

      // Overwrites World.json in the platform's persistent data folder, the same path LoadData
      // checks.
      File.WriteAllText(FileManager.GetPlatformPath(Application.persistentDataPath + "/World.json"), JsonConvert.SerializeObject(jsonObject, Formatting.Indented));
    }

    /// <summary>
    /// Returns false after falling back to LoadDefault when no save exists, and true after
    /// restoring a save. Calling it again without Init re-adds existing keys and throws.
    /// </summary>
    public bool LoadData()
    {
      var filePath = FileManager.GetPlatformPath(Application.persistentDataPath + "/World.json");
      if (!File.Exists(filePath))
      {
        LoadDefault();
        Debug.Log(Debug.DebugSeverity.WARNING, "Trying to load file, but none was found");
        return false;
      }

      JObject jobject;
      using (var streamReader = File.OpenText(filePath))
      {
        JsonReader reader = new JsonTextReader((TextReader) streamReader);
        reader.Read();
        jobject = JObject.Deserialize(reader);
      }

      JObject squadsJson = jobject.GetObject("Squads");
      // Each squad is rebuilt from its own SquadID field; the dictionary key it was saved under is
      // not used.
      foreach (var keyValuePair in squadsJson.values)
      {
        int squadID = keyValuePair.Value.GetValue("SquadID").AsInt();
        string tileLocation = keyValuePair.Value.GetValue("TileLocation").AsString();
        List<UnitID> mercenaries = new List<UnitID>();
        JArray mercenariesJson = keyValuePair.Value.GetArray("Mercenaries");
        for (int index = 0; index < mercenariesJson.arrayValues.Count; ++index)
          mercenaries.Add(mercenariesJson.GetValue(index).As<UnitID>());
        Squad squad = new Squad(squadID, mercenaries, tileLocation);
        Squads.Add(squadID, squad);
      }

      // Each hired mercenary's unit, squad, HP, level, alive flag and item IDs are read from its
      // saved entry.
      JObject mercsJson = jobject.GetObject("MercenariesInPlay");
      foreach (var keyValuePair in mercsJson.values)
      {
        UnitID key = keyValuePair.Value.GetValue("UnitId").As<UnitID>();
        int squadId = keyValuePair.Value.GetValue("SquadID").AsInt();
        int hp = keyValuePair.Value.GetValue("Hp").AsInt();
        int level = keyValuePair.Value.GetValue("Level").AsInt();
        bool alive = keyValuePair.Value.GetValue("IsAlive").As<bool>();
        JArray arrayJobject = keyValuePair.Value.GetArray("Items");
        List<ItemID> itemIds = new List<ItemID>();
        // Every element of the Items array is treated as a JValue and converted to an ItemID.
        foreach (JObject jobject1 in arrayJobject.arrayValues)
        {
          var jObject = jobject1 as JValue;
          itemIds.Add(jObject.As<ItemID>());
        }
        MercData mercData = new MercData(key, squadId, hp, level, itemIds, alive);
        MercsInPlay.Add(key, mercData);
      }
      // Goes through the Money setter, so a restored balance is clamped and OnMoneyChanged fires.
      Money = jobject.GetValue("Money").AsInt();
      lastSquadId = jobject.GetValue("LastSquadID").AsInt();
      SelectedSquadID = jobject.GetValue("SelectedSquadID").AsInt();
      var sectorJson = jobject.GetObject("SectorLocks");
      SectorLocks = new Dictionary<string, bool>();
      foreach (var keyValuePair in sectorJson.values)
      {
        var value = keyValuePair.Value as JValue;
        SectorLocks.Add(keyValuePair.Key,value.As<bool>());
      }
      // Restored sectors use their own saved locked and activeQuest flags, not the separately
      // restored SectorLocks dictionary.
      Sectors = new Dictionary<string, Sector>();
      foreach (var keyValuePair in jobject.GetObject("Sectors").values)
      {
        var sectorID = keyValuePair.Value.GetValue("sectorID").AsString();
        var hasEnemies = keyValuePair.Value.GetValue("hasEnemies").As<bool>();
        var alignment = keyValuePair.Value.GetValue("alignment").AsInt();
        var locked = keyValuePair.Value.GetValue("locked").As<bool>();
        var activeQuest = keyValuePair.Value.GetValue("activeQuest").As<bool>();
        Sectors.Add(sectorID, new Sector(sectorID, hasEnemies, alignment, locked, activeQuest));
      }
      // The market is rebuilt as every known mercenary not already in MercsInPlay, so no unit can
      // be both hired and for hire after a load.
      foreach (PlayerUnit playerUnit in UnitsLoader.Instance.GetMercenaries())
      {
        if (!MercsInPlay.ContainsKey(playerUnit.UnitID))
          MercsOnMarket.Add(playerUnit.UnitID, playerUnit);
      }
      return true;
    }

    /// <summary>
    /// Multiplies the range by the factor for the current time of day and truncates toward zero.
    /// For example, a base of 10 with a factor of 0.75 gives 7.5, which becomes 7.
    /// </summary>
    public int AdjustLOSRangeBasedOnTime(int baseRange)
    {
      if (this.TimeOfDay == DayCycle.Night)
        return (int) (baseRange * TXC.GameRulesSettings.DayNight.LOSNerfNight);
      if (this.TimeOfDay == DayCycle.Dawn)
        return (int) (baseRange * TXC.GameRulesSettings.DayNight.LOSNerfDawn);
      if (this.TimeOfDay == DayCycle.Dusk)
        return (int) (baseRange * TXC.GameRulesSettings.DayNight.LOSNerfDusk);
      return (int) (baseRange * TXC.GameRulesSettings.DayNight.LOSNerfDay);
    }

    /// <summary>
    /// Default lock flags for a grid of rows A to L and columns 1 to 16; these keys must cover
    /// every sector ID built in LoadDefault. A true entry becomes the sector's lock flag.
    /// </summary>
    private void AddDefaultSectorLocks()
    {
      SectorLocks.Add("A1", false);
      SectorLocks.Add("A2", false);
      SectorLocks.Add("A3", false);
      SectorLocks.Add("A4", false);
      SectorLocks.Add("A5", false);
      SectorLocks.Add("A6",false);
      SectorLocks.Add("A7", false);
      SectorLocks.Add("A8", false);
      SectorLocks.Add("A9", false);
      SectorLocks.Add("A10", false);
      SectorLocks.Add("A11", false);
      SectorLocks.Add("A12", false);
      SectorLocks.Add("A13", false);
      SectorLocks.Add("A14", false);
      SectorLocks.Add("A15", false);
      SectorLocks.Add("A16", false);
      SectorLocks.Add("B1", false);
      SectorLocks.Add("B2", false);
      SectorLocks.Add("B3", false);
      SectorLocks.Add("B4", false);
      SectorLocks.Add("B5", false);
      SectorLocks.Add("B6", false);
      SectorLocks.Add("B7", false);
      SectorLocks.Add("B8", false);
      SectorLocks.Add("B9", false);
      SectorLocks.Add("B10", false);
      SectorLocks.Add("B11", false);
      SectorLocks.Add("B12", false);
      SectorLocks.Add("B13", true);
      SectorLocks.Add("B14", false);
      SectorLocks.Add("B15", false);
      SectorLocks.Add("B16", false);
      SectorLocks.Add("C1", false);
      SectorLocks.Add("C2", false);
      SectorLocks.Add("C3", false);
      SectorLocks.Add("C4", false);
      SectorLocks.Add("C5", false);
      SectorLocks.Add("C6", false);
      SectorLocks.Add("C7", false);
      SectorLocks.Add("C8", false);
      SectorLocks.Add("C9", true);
      SectorLocks.Add("C10", true);
      SectorLocks.Add("C11", false);
      SectorLocks.Add("C12", false);
      SectorLocks.Add("C13", true);
      SectorLocks.Add("C14", false);
      SectorLocks.Add("C15", true);
      SectorLocks.Add("C16", false);
      SectorLocks.Add("D1", false);
      SectorLocks.Add("D2", false);
      SectorLocks.Add("D3", false);
      SectorLocks.Add("D4", false);
      SectorLocks.Add("D5", false);
      SectorLocks.Add("D6", true);
      SectorLocks.Add("D7", true);
      SectorLocks.Add("D8", true);
      SectorLocks.Add("D9", true);
      SectorLocks.Add("D10", true);
      SectorLocks.Add("D11", false);
      SectorLocks.Add("D12", false);
      SectorLocks.Add("D13", true);
      SectorLocks.Add("D14", true);
      SectorLocks.Add("D15", false);
      SectorLocks.Add("D16", false);
      SectorLocks.Add("E1", false);
      SectorLocks.Add("E2", false);
      SectorLocks.Add("E3", false);
      SectorLocks.Add("E4", false);
      SectorLocks.Add("E5", false);
      SectorLocks.Add("E6", false);
      SectorLocks.Add("E7", true);
      SectorLocks.Add("E8", true);
      SectorLocks.Add("E9", true);
      SectorLocks.Add("E10", true);
      SectorLocks.Add("E11", true);
      SectorLocks.Add("E12", false);
      SectorLocks.Add("E13", false);
      SectorLocks.Add("E14", false);
      SectorLocks.Add("E15", false);
      SectorLocks.Add("E16", false);
      SectorLocks.Add("F1", false);
      SectorLocks.Add("F2", false);
      SectorLocks.Add("F3", true);
      SectorLocks.Add("F4", false);
      SectorLocks.Add("F5", false);
      SectorLocks.Add("F6", false);
      SectorLocks.Add("F7", true);
      SectorLocks.Add("F8", true);
      SectorLocks.Add("F9", true);
      SectorLocks.Add("F10", true);
      SectorLocks.Add("F11", true);
      SectorLocks.Add("F12", false);
      SectorLocks.Add("F13", false);
      SectorLocks.Add("F14", false);
      SectorLocks.Add("F15", false);
      SectorLocks.Add("F16", false);
      SectorLocks.Add("G1", false);
      SectorLocks.Add("G2", false);
      SectorLocks.Add("G3", true);
      SectorLocks.Add("G4", true);
      SectorLocks.Add("G5", false);
      SectorLocks.Add("G6", false);
      SectorLocks.Add("G7", true);
      SectorLocks.Add("G8", true);
      SectorLocks.Add("G9", true);
      SectorLocks.Add("G10", true);
      SectorLocks.Add("G11", true);
      SectorLocks.Add("G12", false);
      SectorLocks.Add("G13", false);
      SectorLocks.Add("G14", false);
      SectorLocks.Add("G15", false);
      SectorLocks.Add("G16", false);
      SectorLocks.Add("H1", false);
      SectorLocks.Add("H2", false);
      SectorLocks.Add("H3", true);
      SectorLocks.Add("H4", false);
      SectorLocks.Add("H5", false);
      SectorLocks.Add("H6", false);
      SectorLocks.Add("H7", true);
      SectorLocks.Add("H8", true);
      SectorLocks.Add("H9", true);
      SectorLocks.Add("H10", true);
      SectorLocks.Add("H11", true);
      SectorLocks.Add("H12", false);
      SectorLocks.Add("H13", false);
      SectorLocks.Add("H14", false);
      SectorLocks.Add("H15", false);
      SectorLocks.Add("H16", false);
      SectorLocks.Add("I1", false);
      SectorLocks.Add("I2", false);
      SectorLocks.Add("I3", false);
      SectorLocks.Add("I4", false);
      SectorLocks.Add("I5", false);
      SectorLocks.Add("I6", false);
      SectorLocks.Add("I7", false);
      SectorLocks.Add("I8", false);
      SectorLocks.Add("I9", true);
      SectorLocks.Add("I10", true);
      SectorLocks.Add("I11", true);
      SectorLocks.Add("I12", true);
      SectorLocks.Add("I13", false);
      SectorLocks.Add("I14", false);
      SectorLocks.Add("I15", false);
      SectorLocks.Add("I16", false);
      SectorLocks.Add("J1", false);
      SectorLocks.Add("J2", false);
      SectorLocks.Add("J3", false);
      SectorLocks.Add("J4", false);
      SectorLocks.Add("J5", false);
      SectorLocks.Add("J6", false);
      SectorLocks.Add("J7", true);
      SectorLocks.Add("J8", true);
      SectorLocks.Add("J9", true);
      SectorLocks.Add("J10", true);
      SectorLocks.Add("J11", true);
      SectorLocks.Add("J12", false);
      SectorLocks.Add("J13", false);
      SectorLocks.Add("J14", false);
      SectorLocks.Add("J15", false);
      SectorLocks.Add("J16", false);
      SectorLocks.Add("K1", false);
      SectorLocks.Add("K2", false);
      SectorLocks.Add("K3", false);
      SectorLocks.Add("K4", false);
      SectorLocks.Add("K5", false);
      SectorLocks.Add("K6", false);
      SectorLocks.Add("K7", false);
      SectorLocks.Add("K8", true);
      SectorLocks.Add("K9", true);
      SectorLocks.Add("K10", true);
      SectorLocks.Add("K11", true);
      SectorLocks.Add("K12", true);
      SectorLocks.Add("K13", false);
      SectorLocks.Add("K14", false);
      SectorLocks.Add("K15", false);
      SectorLocks.Add("K16", false);
      SectorLocks.Add("L1", false);
      SectorLocks.Add("L2", false);
      SectorLocks.Add("L3", false);
      SectorLocks.Add("L4", false);
      SectorLocks.Add("L5", false);
      SectorLocks.Add("L6", false);
      SectorLocks.Add("L7", false);
      SectorLocks.Add("L8", false);
      SectorLocks.Add("L9", false);
      SectorLocks.Add("L10", false);
      SectorLocks.Add("L11", false);
      SectorLocks.Add("L12", false);
      SectorLocks.Add("L13", false);
      SectorLocks.Add("L14", false);
      SectorLocks.Add("L15", false);
      SectorLocks.Add("L16", false);
    }

    /// <summary>
    /// Values returned by TimeOfDay and used to choose the LOS factor in AdjustLOSRangeBasedOnTime.
    /// </summary>
    public enum DayCycle
    {
      Day,
      Night,
      Dusk,
      Dawn,
    }
  }
}
