/*
 * Body parts an attack can target, plus None and Random.
 */
namespace EvteLio.Tx.Commands
{
	public enum UnitBodyPart
	{
		None,
		Torso,
		Head,
		Legs,
		Random
	}
}
