using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Experience of one unit: mercenary XP from rewards, and XP per skill. Each use of a skill gives
/// SkillXPPerUse; when a skill's XP reaches the cost to level it up (its current level), the
/// skill stat goes up by one and the rest of the XP carries over.
/// </summary>
[Serializable]
public class UnitStatsExperience
{
    public const int SkillXPPerUse = 10;

    [JsonProperty]
    private int mercXP;

    [JsonProperty]
    private Dictionary<string, int> statsXP = new Dictionary<string, int>();

    [JsonIgnore]
    public UnitStatsBase Stats { get; set; }

    public int MercXP
    {
        get { return mercXP; }
    }

    public void AddMercXP(int xp)
    {
        mercXP += xp;
    }

    /// <summary>
    /// Adds one use's XP to the skill, levels the skill up in stats as far as the XP allows and
    /// returns the XP given.
    /// </summary>
    public int AddSkillXP(string skill, UnitStatsBase stats)
    {
        int xp = CurrentStatsXP(skill) + SkillXPPerUse;
        int cost = Math.Max(1, stats.GetIntValue(skill));
        while (xp >= cost)
        {
            xp -= cost;
            stats.SetIntValue(skill, stats.GetIntValue(skill) + 1);
            cost = Math.Max(1, stats.GetIntValue(skill));
        }
        statsXP[skill] = xp;
        return SkillXPPerUse;
    }

    public int CurrentStatsLevel(string stat)
    {
        return Stats.GetIntValue(stat);
    }

    public int CurrentStatsXP(string stat)
    {
        int xp;
        statsXP.TryGetValue(stat, out xp);
        return xp;
    }

    public int CostToLevelUpStat(string stat)
    {
        return Math.Max(1, CurrentStatsLevel(stat));
    }
}
