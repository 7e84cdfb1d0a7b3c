using UnityEngine;

namespace EvteLio.Tx.Helpers
{
	/// <summary>
	/// Angle arithmetic in degrees (and the vector-to-angle conversion in radians) for facings,
	/// waypoints and tile sectors. Facing 0 is +z and 90 is +x, as Unity's yaw.
	/// </summary>
	public static class AngleHelper
	{
		public const float RadiansToDegrees = Mathf.Rad2Deg;

		/// <summary>
		/// Angle in radians of the vector measured from the first axis toward the second; called
		/// with (z, x) it gives the yaw of a ground vector.
		/// </summary>
		public static float AngleFromVector(float x, float y)
		{
			return Mathf.Atan2(y, x);
		}

		/// <summary>
		/// Brings degrees into [0, 360).
		/// </summary>
		public static float NormalizeDegrees(float degrees)
		{
			degrees %= 360f;
			return degrees < 0 ? degrees + 360f : degrees;
		}

		/// <summary>
		/// Brings degrees into (-180, 180], the short way round.
		/// </summary>
		public static float CenterDegrees(float degrees)
		{
			degrees = NormalizeDegrees(degrees);
			return degrees > 180f ? degrees - 360f : degrees;
		}

		public static double SumAngles(double first, double second)
		{
			return Normalize(first + second);
		}

		/// <summary>
		/// True when angle lies in the sector going from start up to end, which may wrap past 360.
		/// </summary>
		public static bool AngleInSector(double start, double end, double angle)
		{
			start = Normalize(start);
			end = Normalize(end);
			angle = Normalize(angle);
			if (start <= end)
			{
				return angle >= start && angle <= end;
			}
			return angle >= start || angle <= end;
		}

		private static double Normalize(double degrees)
		{
			degrees %= 360.0;
			return degrees < 0 ? degrees + 360.0 : degrees;
		}
	}
}
