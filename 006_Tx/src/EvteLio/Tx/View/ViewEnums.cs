/*
 * Declares three option sets: day or night, position snapping and rotation snapping.
 */
namespace EvteLio.Tx.View
{
    public enum DayTime
    {
        DayTime,
        NightTime
    }

    public enum PositionSnaps
    {
        Free,
        Corner,
        Center
    }

    public enum RotationSnaps
    {
        Free,
        NinetyDegrees
    }
}
