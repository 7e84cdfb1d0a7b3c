using UnityEngine;

/// <summary>
/// Small helpers for unit views: layers of a whole object tree and the view angle of a model
/// angle.
/// </summary>
public static class ActionViewHelper
{
	public static void SetLayerRecursively(GameObject obj, int layer)
	{
		obj.layer = layer;
		foreach (Transform child in obj.transform)
		{
			SetLayerRecursively(child.gameObject, layer);
		}
	}

	/// <summary>
	/// The yaw a unit's body has for its model angle in degrees; both count the same way, so this
	/// only brings the angle into 0..360.
	/// </summary>
	public static float GetViewAngle(double angle)
	{
		return Mathf.Repeat((float)angle, 360f);
	}
}
