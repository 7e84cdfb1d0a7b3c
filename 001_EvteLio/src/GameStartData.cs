/// <summary>
/// Static holder of the start settings: level name, game type and difficulty. SetSingleMode and
/// SetHotseatMode each set the type, reset difficulty to Normal and clear the level name, so
/// LevelName and GameDifficulty must be assigned after calling them to take effect.
/// </summary>
public static class GameStartData
{
    private static string levelName = string.Empty;

    /// <summary>
    /// Has no setter; only the two mode methods change it.
    /// </summary>
    private static GameType startGameType;

    private static GameDifficulty gameDifficulty = GameDifficulty.None;

    public static string LevelName
    {
        get
        {
            return levelName;
        }
        set
        {
            levelName = value;
        }
    }

    public static GameType StartGameType
    {
        get
        {
            return startGameType;
        }
    }

    public static GameDifficulty GameDifficulty
    {
        get
        {
            return gameDifficulty;
        }
        set
        {
            gameDifficulty = value;
        }
    }

    public static void SetSingleMode()
    {
        startGameType = GameType.Single;
        gameDifficulty = GameDifficulty.Normal;
        levelName = string.Empty;
    }

    public static void SetHotseatMode()
    {
        startGameType = GameType.P2P;
        gameDifficulty = GameDifficulty.Normal;
        levelName = string.Empty;
    }
}
