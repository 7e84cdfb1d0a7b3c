/// <summary>
/// Effect of an item kit on the stats of its user or of its target (ItemKit.UnitEffect and
/// TargetUnitEffect).
/// </summary>
public class UnitStatsModifier
{
}
