/*
 * Whether a path is followed forward or backwards, or direction is Irrelevant.
 */
namespace EvteLio.Tx.Pathfinding
{
	public enum PathDirection
	{
		Forward,
		Backwards,
		Irrelevant
	}
}
