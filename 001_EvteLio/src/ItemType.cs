/// <summary>
/// Top-level item categories: weapon, armor or general item, plus None.
/// </summary>
public enum ItemType
{
	None,
	Weapon,
	Armor,
	Item
}
