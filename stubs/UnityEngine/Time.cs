// Stand-in for the Unity engine: Time (advanced by PlayerLoop.RunFrame).
using System.Diagnostics;

namespace UnityEngine
{
	/// <summary>
	/// Frame clock. Game time advances by deltaTime * timeScale on each PlayerLoop.RunFrame.
	/// </summary>
	public static class Time
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static float unscaledDelta;
		internal static float levelLoadTime;
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;

		public static float time { get; private set; }

		/// <summary>Seconds of frame time since start, which timeScale neither slows nor stops.</summary>
		public static float unscaledTime { get; private set; }

		public static int frameCount { get; private set; }

		public static float timeSinceLevelLoad
		{
			get { return time - levelLoadTime; }
		}

		public static float deltaTime
		{
			get { return unscaledDelta * timeScale; }
		}

		/// <summary>Real seconds since start (a wall clock, so busy-wait loops end).</summary>
		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}

		internal static void Advance(float dt)
		{
			unscaledDelta = dt;
			time += dt * timeScale;
			unscaledTime += dt;
			frameCount++;
		}
	}
}
