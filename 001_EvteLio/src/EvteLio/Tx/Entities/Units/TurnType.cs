/*
 * How a unit turns: left, right, a half turn, or None.
 */
namespace EvteLio.Tx.Entities.Units
{
	public enum TurnType
	{
		Left,
		Right,
		Turn180,
		None
	}
}
