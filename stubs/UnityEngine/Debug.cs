// Stand-in for the Unity engine: UnityEngine.Debug (log lines to the console).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Writes log messages to standard output (warnings and errors too, so the run log keeps its order).
	/// </summary>
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}

		public static void LogException(Exception exception)
		{
			Console.WriteLine("Exception: " + exception);
		}
	}
}
