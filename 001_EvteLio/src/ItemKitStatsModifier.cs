using System.Collections.Generic;

/// <summary>
/// Additions to an item kit's stats for one user; a stat it holds no addition for keeps its
/// value.
/// </summary>
public class ItemKitStatsModifier
{
    private readonly Dictionary<string, int> additions = new Dictionary<string, int>();

    public object ApplyModifier(string statName, object value)
    {
        int addition;
        if (value is int && additions.TryGetValue(statName, out addition))
        {
            return (int)value + addition;
        }
        return value;
    }
}
