using System.Collections.Generic;
using EvteLio.Tx.JObjectSerialization;

/// <summary>
/// An item kit's numeric stats, read from the item's JSON object under their own names. A stat
/// the item leaves out is 0 (for the fire mode flags: not supported).
/// </summary>
public class ItemKitStatsBase
{
    public const string AP = "AP";
    public const string EffectiveRange = "EffectiveRange";
    public const string BaseAccuracy = "BaseAccuracy";
    public const string Mobility = "Mobility";
    public const string MuzzleVelocity = "MuzzleVelocity";
    public const string Damage = "Damage";
    public const string DamageFalloff = "DamageFalloff";
    public const string BurstFire = "BurstFire";
    public const string AutoFire = "AutoFire";
    public const string Defence = "Defence";

    private static readonly string[] statNames = { AP, EffectiveRange, BaseAccuracy, Mobility, MuzzleVelocity, Damage, DamageFalloff, BurstFire, AutoFire, Defence };

    private readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public static ItemKitStatsBase FromJson(JObject itemKitObject)
    {
        var stats = new ItemKitStatsBase();
        foreach (string statName in statNames)
        {
            stats.values[statName] = itemKitObject.ReadValue<int>(statName, 0);
        }
        return stats;
    }

    public object GetValue(string statName)
    {
        return values[statName];
    }
}
