using System.Collections.Generic;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;
using UnityEngine;

/// <summary>
/// The loaded description of one unit (mercenary, enemy, NPC): names, portrait, prices, level,
/// stats, starting items and the look of its customizable body.
/// </summary>
public class PlayerUnit
{
    public UnitID UnitID;
    public UnitClassID ClassID;
    public string Name;
    public string Nick;
    public string Icon;
    public List<string> AnimatedIcons = new List<string>();
    public int Price;
    public int PriceWithGear;
    public int Level;
    public UnitStatsBase Stats = new UnitStatsBase();
    public Gender Gender;
    public string Prefab = string.Empty;
    public List<ItemID> Items = new List<ItemID>();
    public List<string> EnabledBodyParts = new List<string>();
    public Color HeadColor = Color.white;
    public Color HairColor = Color.white;
    public Color MoustacheColor = Color.white;
    public Color UpperBodyColor1 = Color.white;
    public Color UpperBodyColor2 = Color.white;
    public Color UpperBodyColor3 = Color.white;
    public Color LowerBodyColor1 = Color.white;
    public Color LowerBodyColor2 = Color.white;
    public Color LowerBodyColor3 = Color.white;

    public int GetBaseStatValue(string statName)
    {
        return Stats.GetIntValue(statName);
    }

    /// <summary>
    /// No modifier applies at this level, so it is the base value.
    /// </summary>
    public int GetModifiedStatValue(string statName)
    {
        return GetBaseStatValue(statName);
    }

    /// <summary>
    /// The ids of the items the unit starts with.
    /// </summary>
    public List<ItemID> GetItems()
    {
        return new List<ItemID>(Items);
    }
}
