// Stand-in for the Unity engine: Camera (projection between the screen and the world) and Screen.
using System;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// A camera looking along its transform's forward, seeing the whole Screen, in perspective (fieldOfView) or
	/// orthographic (orthographicSize) projection, so a ray from a screen point reaches the colliders it sees.
	/// </summary>
	public class Camera : Behaviour
	{
		private const float NearClip = 0.3f;
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public RenderTexture targetTexture;
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;

		/// <summary>The enabled camera tagged MainCamera with the lowest depth.</summary>
		public static Camera main
		{
			get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled && c.tag == "MainCamera").OrderBy(c => c.depth).FirstOrDefault(); }
		}

		private static float Aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}

		private float HalfHeightAt(float distance)
		{
			return orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		/// <summary>Screen pixels (from the lower left) and, as z, the distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float half = HalfHeightAt(local.z);
			if (half == 0f)
				half = 1E-06f;
			return new Vector3((local.x / (half * Aspect) * 0.5f + 0.5f) * Screen.width, (local.y / half * 0.5f + 0.5f) * Screen.height, local.z);
		}

		private Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float half = HalfHeightAt(position.z);
			Vector3 local = new Vector3((position.x / Screen.width - 0.5f) * 2f * half * Aspect, (position.y / Screen.height - 0.5f) * 2f * half, position.z);
			return transform.position + transform.rotation * local;
		}

		/// <summary>The ray from the near plane through the screen point.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, NearClip));
			Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, NearClip + 1f));
			return new Ray(near, far - near);
		}
	}

	/// <summary>The rendering path of a camera.</summary>
	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		Forward = 1
	}

	/// <summary>
	/// The screen: a fixed 1280x720 window.
	/// </summary>
	public static class Screen
	{
		public static bool fullScreen;
		public static bool showCursor = true;

		public static int width
		{
			get { return 1280; }
		}

		public static int height
		{
			get { return 720; }
		}
	}
}
