/*
 * Unit stances ordered from lowest to highest: prone, crouching, standing.
 */
namespace EvteLio.Tx.Entities.Units
{
	public enum UnitStance
	{
		Proning,
		Crouching,
		Standing
	}
}
