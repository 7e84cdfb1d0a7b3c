/*
 * Item definition holding ids, names, stats and effects, from which live items are built by
 * reflection. CreateItem resolves ActionClass to a type in the Evtelio.JAF.Items namespace and
 * calls its constructor with this kit as the only argument; on any failure it logs the error and
 * returns null. ItemId parses the string Id into the ItemID enum and caches the result.
 * GetModifiedValue reads a raw stat from Stats and passes it through a modifier built on each
 * call.
 */
using System;
using Newtonsoft.Json;
using GarroTix.NetworkedCombatSystem;
using Evtelio.JAF.Items;

public class ItemKit
{
    private static readonly string ItemsNamespace = "Evtelio.JAF.Items";

    public string Id { get; set; }

    public string Name { get; set; }

    public string ShortName { get; set; }

    public string ActionClass { get; set; }

    public ItemKitStatsBase Stats { get; set; }
    
    public UnitStatsModifier UnitEffect { get; set; }

    public UnitStatsModifier TargetUnitEffect { get; set; }

    public string Icon { get; set; }

    public ItemType Type { get; set; }
    
    public EquipmentClass EquipmentClass { get; set; }

    public int Weight { get; set; }
    
    public int SlotsCount { get; set; }
    
    private ItemID _itemId;

    public ItemID ItemId
    {
        get
        {
            // Zero means not parsed yet; an Id naming a member whose value is zero is parsed again
            // on every read. Enum.Parse throws for a null Id or an unknown name.
            if(_itemId == 0)
            {
                _itemId = (ItemID)Enum.Parse(typeof(ItemID), Id);
            }

            return _itemId;
        }
    }

    public JAFUnitItem CreateItem()
    {
        try
        {
            // Type.GetType with a name that has no assembly part searches only the calling
            // assembly and the core library; a null type makes CreateInstance throw, which the
            // catch below handles.
            JAFUnitItem item = Activator.CreateInstance(System.Type.GetType(ItemsNamespace + "." + ActionClass), this) as JAFUnitItem;

            if(item == null)
            {
                // Also reached when the created object is not a JAFUnitItem.
                throw new Exception("Item is null !");
            }

            return item;
        }
        catch(Exception exc)
        {
            Debug.LogError("Cannot create kit/weapon of class: " + ActionClass + "; Exception: " + exc.Message + " " + exc.StackTrace);
            // Callers receive null instead of an exception and have to check for it.
            return null;
        }
    }

    public override string ToString()
    {
        return "Item: " + Name + " : " + Id;
    }

    public object GetBaseValue(string statName)
    {
        return this.Stats.GetValue(statName);
    }

    public object GetModifiedValue(string statName, PlayerUnit unit)
    {
        var value = GetBaseValue(statName);
        var modifier = GetModifier(unit);
        // The raw value is converted by the modifier according to the stat name.
        return modifier.ApplyModifier(statName, value);
    }

    private ItemKitStatsModifier GetModifier(PlayerUnit unit)
    {
        ItemKitStatsModifier result = new ItemKitStatsModifier();

        return result;
    }
}
