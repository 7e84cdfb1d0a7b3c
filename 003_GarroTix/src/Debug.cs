using System;
using System.Collections.Generic;
using GarroTix.Core;
using UnityEngine;

/// <summary>
/// Old message tags that some callers still pass instead of a category.
/// </summary>
public enum DebugLevel { Trivial, Information }

public enum DebugTag { Scene, Level }

public enum DebugType { GAME, ERROR }

/// <summary>
/// The game's logger. It hides UnityEngine.Debug: each message has a category (see DebugCategory)
/// and is written only when its level reaches the level set for that category (DebugLevelSetter).
/// Messages without a category are dropped while DiscardUncategorisedMessages is set; errors
/// are always written.
/// </summary>
public static class Debug
{
   public enum DebugSeverity { INFO, WARNING, ERROR }

   public enum FC_TX_LOG_LEVEL { DEBUG, INFO, WARN, ERROR }

   public static bool DiscardUncategorisedMessages = false;

   private static Dictionary<int, LogLevel> categoryLevels = new Dictionary<int, LogLevel>();

   public static void SetCategoryLogLevel(int category, LogLevel level)
   {
      categoryLevels[category] = level;
   }

   public static LogLevel GetCategoryLogLevel(int category)
   {
      LogLevel level;
      return categoryLevels.TryGetValue(category, out level) ? level : LogLevel.DEBUG;
   }

   private static void Write(int category, LogLevel level, object message)
   {
      if (level < GetCategoryLogLevel(category))
         return;
      Console.WriteLine("[" + level + "] " + message);
   }

   private static void WriteUncategorised(LogLevel level, object message)
   {
      if (DiscardUncategorisedMessages && level < LogLevel.ERROR)
         return;
      Write(DebugCategory.UNSPECIFIED, level, message);
   }

   public static void Log(object message) { WriteUncategorised(LogLevel.DEBUG, message); }

   public static void Log(int category, object message) { Write(category, LogLevel.DEBUG, message); }

   public static void Log(int category, object message, UnityEngine.Object context) { Write(category, LogLevel.DEBUG, message); }

   public static void Log(DebugLevel tag, object message) { WriteUncategorised(tag == DebugLevel.Trivial ? LogLevel.DEBUG : LogLevel.INFO, message); }

   public static void Log(DebugTag tag, object message) { WriteUncategorised(LogLevel.DEBUG, tag + ": " + message); }

   public static void Log(DebugType tag, object message) { WriteUncategorised(LogLevel.DEBUG, tag + ": " + message); }

   public static void Log(DebugSeverity severity, object message) { WriteUncategorised((LogLevel)((int)severity + 1), message); }

   public static void Log(FC_TX_LOG_LEVEL level, object message) { WriteUncategorised((LogLevel)(int)level, message); }

   /// <summary>Short form of Log for an uncategorised message.</summary>
   public static void L(object message) { WriteUncategorised(LogLevel.DEBUG, message); }

   /// <summary>Short form of LogWarning for an uncategorised message.</summary>
   public static void LW(object message) { WriteUncategorised(LogLevel.WARN, message); }

   public static void LogInfo(int category, object message) { Write(category, LogLevel.INFO, message); }

   public static void LogInfo(DebugTag tag, object message) { WriteUncategorised(LogLevel.INFO, tag + ": " + message); }

   public static void LogWarning(object message) { WriteUncategorised(LogLevel.WARN, message); }

   public static void LogWarning(int category, object message) { Write(category, LogLevel.WARN, message); }

   public static void LogWarning(DebugTag tag, object message, UnityEngine.Object context) { WriteUncategorised(LogLevel.WARN, tag + ": " + message); }

   public static void LogError(object message) { WriteUncategorised(LogLevel.ERROR, message); }

   public static void LogError(object message, UnityEngine.Object context) { WriteUncategorised(LogLevel.ERROR, message); }

   public static void LogError(int category, object message) { Write(category, LogLevel.ERROR, message); }

   public static void LogError(int category, object message, UnityEngine.Object context) { Write(category, LogLevel.ERROR, message); }

   public static void LogError(DebugType tag, object message) { WriteUncategorised(LogLevel.ERROR, tag + ": " + message); }

   /// <summary>Lines are drawn in the editor's scene view only; the Player has none.</summary>
   public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
}
