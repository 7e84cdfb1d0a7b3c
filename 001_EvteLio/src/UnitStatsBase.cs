using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

/// <summary>
/// A unit's stats by name (HP, AP, Vision, the attributes and the skills), as loaded with the
/// unit, and the Experience that raises the skills.
/// </summary>
[Serializable]
public class UnitStatsBase
{
    public const string HP = "HP";
    public const string AP = "AP";
    public const string Vision = "Vision";
    public const string Marksmanship = "Marksmanship";
    public const string Melee = "Melee";
    public const string Mechanical = "Mechanical";
    public const string Explosives = "Explosives";
    public const string Medicine = "Medicine";
    public const string Stealth = "Stealth";

    [JsonProperty("Values")]
    private Dictionary<string, int> values = new Dictionary<string, int>();

    [JsonProperty]
    private UnitStatsExperience experience = new UnitStatsExperience();

    public UnitStatsExperience Experience
    {
        get { return experience; }
    }

    /// <summary>
    /// A stat the unit was loaded without counts as 0.
    /// </summary>
    public int GetIntValue(string statName)
    {
        int value;
        values.TryGetValue(statName, out value);
        return value;
    }

    public void SetIntValue(string statName, int value)
    {
        values[statName] = value;
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        experience.Stats = this;
    }

    public UnitStatsBase()
    {
        experience.Stats = this;
    }
}
