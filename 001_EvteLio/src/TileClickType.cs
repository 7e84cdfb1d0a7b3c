/// <summary>
/// Kinds of pointer interaction with a tile: click, hold, over and down.
/// </summary>
public enum TileClickType
{
	Click,
	Hold,
	Over,
	Down
}
