/*
 * Eight compass directions in clockwise order starting at North, then Center.
 */
namespace EvteLio.Tx.AnimationSystem
{
	public enum Direction
	{
		North,
		NorthEast,
		East,
		SouthEast,
		South,
		SouthWest,
		West,
		NorthWest,
		Center
	}
}
