/*
 * Kinds of inventory action a command performs, from equipping to looting.
 */
namespace EvteLio.Tx.Commands
{
	public enum InventoryManipulation
	{
		None,
		Unequip,
		Equip,
		Give,
		Take,
		AutoLoot,
		Add

	}
}
