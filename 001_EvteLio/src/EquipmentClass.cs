/// <summary>
/// Equipment slots an item can occupy, from Torso to Pocket, or None.
/// </summary>
public enum EquipmentClass
{
	None,
	Torso,
	Legs,
	Hands,
	Head,
	Face,
	Pocket
}
