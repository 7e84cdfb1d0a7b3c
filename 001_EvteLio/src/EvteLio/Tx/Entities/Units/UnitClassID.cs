/*
 * Broad unit categories: Object, NPC, Mercenary or Enemy.
 */
namespace EvteLio.Tx.Entities.Units
{
	public enum UnitClassID
	{
		Object,
		NPC,
		Mercenary,
		Enemy
	}
}
