// Stand-in for the Unity engine: UnityEngine.Random.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Random numbers: Range with an exclusive int maximum and an inclusive float maximum, as the engine's.
	/// </summary>
	public static class Random
	{
		private static System.Random generator = new System.Random();

		public static float value
		{
			get { return (float)generator.NextDouble(); }
		}

		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			return generator.Next(min, max);
		}

		public static float Range(float min, float max)
		{
			return min + (float)generator.NextDouble() * (max - min);
		}
	}
}
