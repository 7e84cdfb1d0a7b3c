/*
 * What an attack struck: nothing, a unit or an object.
 */
namespace EvteLio.Tx.Commands
{
	public enum HitType
	{
		None,
		Unit,
		Object
	}
}
