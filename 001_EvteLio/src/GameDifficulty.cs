/// <summary>
/// Difficulty levels from Easy to Impossible, with None last.
/// </summary>
public enum GameDifficulty
{
	Easy,
	Normal,
	Hard,
	Impossible,
	None
}
