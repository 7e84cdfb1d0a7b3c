/*
 * Item identifiers for weapons and gear, written to JSON by member name through
 * StringEnumConverter.
 */
namespace GarroTix.NetworkedCombatSystem
{
	[Newtonsoft.Json.JsonConverter(typeof (Newtonsoft.Json.Converters.StringEnumConverter))]
	public enum ItemID
	{
		None,
		M16,
		M1_Garand,
		SKS,
		AK47,
		SUG,
		SVD,
		Pistol,

		Kevlar_Vest,
		Helmet,
		Medkit
	}
}
