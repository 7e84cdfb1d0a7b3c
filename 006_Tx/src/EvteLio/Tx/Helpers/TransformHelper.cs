using UnityEngine;

namespace EvteLio.Tx.Helpers
{
	/// <summary>
	/// Component-wise vector helpers for turning world positions into tile positions.
	/// </summary>
	public static class TransformHelper
	{
		public static Vector3 Divide(Vector3 value, Vector3 divisor)
		{
			return new Vector3(value.x / divisor.x, value.y / divisor.y, value.z / divisor.z);
		}

		public static Vector3 Round(Vector3 value)
		{
			return new Vector3(Mathf.Round(value.x), Mathf.Round(value.y), Mathf.Round(value.z));
		}
	}
}
