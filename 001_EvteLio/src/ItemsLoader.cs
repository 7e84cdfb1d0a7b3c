/*
 * Loads item definitions from JSON resources into a shared registry of ItemKits keyed by id.
 * LoadJSON reads every JSON resource in the items folder, ParseJson walks each file's item array,
 * and ParseItemKitJson builds one kit per entry, filling absent fields with defaults. GetItemKit
 * returns null until LoadJSON has run, and for empty or unknown ids.
 */
using System.Collections.Generic;
using UnityEngine;
using EvteLio.Tx.JObjectSerialization;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;

public class ItemsLoader {
  private static ItemsLoader instance;
  public static ItemsLoader Instance {
    get {
      // The instance is created on first access; the public constructor still allows separate
      // loaders with their own registries.
      if (instance == null) {
        instance = new ItemsLoader();
      }
      return instance;
    }
  }

  public static readonly string WeaponType = "Weapon";
  public static readonly string KitType = "Kit";

  private readonly string folder = "Data/Items";


  private Dictionary<string, ItemKit> itemKits = new Dictionary<string, ItemKit>();
  public Dictionary<string, ItemKit> ItemKits {
    get {
      return itemKits;
    }
  }

  public ItemsLoader() { }

  public ItemKit GetItemKit(ItemID itemId) {
    // Matches only when a kit's JSON Id equals the enum's string form.
    return GetItemKit(itemId.ToString());
  }

  public ItemKit GetItemKit(string id) {
    if (id == null || id == string.Empty) {
      return null;
    }
    if (!itemKits.ContainsKey(id)) {
      return null;
    }
    return itemKits[id];
  }

  public void LoadJSON() {
    var files = Storage.LoadJsonResources(folder);
    foreach (var file in files) {
      ParseJson(file);
    }
  }

  private void ParseJson(JObject file) {
    var itemsObject = file.GetObject("Items");
    // A file's defaultActionClass applies only to items in that same file that have no ActionClass
    // of their own.
    string defaultActionClass = itemsObject.GetValue("defaultActionClass").AsString();
    var items = itemsObject.GetArray("ItemObjects");
    
    foreach (var itemObject in items.arrayValues) {        
      ItemKit itemKit = ParseItemKitJson(itemObject, defaultActionClass);
      if (itemKit != null) {
        // Assigning through the indexer lets a later entry with the same Id, even from another
        // file, replace the earlier one instead of throwing.
        itemKits[itemKit.Id] = itemKit;
      }
    }
  }

  private ItemKit ParseItemKitJson(JObject itemKitObject, string defaultActionClass) {
    string id = itemKitObject.GetValue("Id").AsString();
    string name = itemKitObject.GetValue("Name").AsString();
    string shortName = itemKitObject.ReadValue<string>("ShortName", string.Empty);
    ItemType type = itemKitObject.ReadValue<ItemType>("Type", ItemType.None);

    EquipmentClass equipClass = itemKitObject.ReadValue<EquipmentClass>("EquipmentClass", EquipmentClass.None);
    // Absent fields fall back to one slot, zero weight, an empty short name, and None for type and
    // equipment class.
    int slotsCount = itemKitObject.ReadValue<int>("SlotsCount", 1);
    int weight = itemKitObject.ReadValue<int>("Weight", 0);

    return new ItemKit() {
      Name = name,
      Id = id,
      ShortName = shortName,
      Type = type,
      EquipmentClass = equipClass,
      SlotsCount = slotsCount,
      Weight = weight,
      ActionClass = itemKitObject.ReadValue<string>("ActionClass", defaultActionClass),
      Icon = itemKitObject.ReadValue<string>("Icon", "DefaultTexture.png"),
      Stats = ItemKitStatsBase.FromJson(itemKitObject)
    };
  }
}
