/*
 * Identifies each unit template in blank-line groups, with None last.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EvteLio.Tx.Entities.Units
{
	/// <summary>
	/// StringEnumConverter makes Json.NET write members by name, so renaming one changes stored
	/// data but reordering does not.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum UnitID
	{
		Green_Soldier,
		Red_Soldier,
		Weak_Enemy,

		Robert_Sullivan,
		Rudy_Roberts,
		Len_Anderson,
		Clifford_Highball,
		Ice_Williams,
		Frank_Hennessy,
		CIA_Agent,
		Victoria_Waters,
		Louisa_Garneau,

		Npc_Random,
		Npc_Spice,
		Npc_Miranda,
		Npc_Marion,
		Npc_BadillaTownsperson,
		Npc_Ferryman,
		Npc_FarmerMiguel,
		Npc_HeadlessZombie,

		Enemy_Pablo,
		Enemy_Heavy,

		None

	}
}
