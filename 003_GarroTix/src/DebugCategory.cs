/// <summary>
/// Integer category ids passed to Debug.SetCategoryLogLevel to choose which group of messages a log
/// level applies to, numbered 0 to 10.
/// </summary>
public static class DebugCategory
{
   public const int UNSPECIFIED = 0;
   public const int TRIGGERS = 1;
   public const int GUI = 2;
   public const int TXEditor = 3;
   public const int DanOnly = 4;
   public const int AndreyOnly = 5;
   public const int MissionLoading = 6;
   public const int GameCore = 7;
   public const int ChrisOnly = 8;
   public const int TX = 9;
   public const int Animation = 10;
}
