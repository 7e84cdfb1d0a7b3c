// Stand-in for Vectrosity (VectorLine, LineType, Joins): lines kept as screen points; nothing is drawn.
using UnityEngine;

namespace Vectrosity
{
	/// <summary>
	/// How a line's points connect.
	/// </summary>
	public enum LineType
	{
		Continuous, Discrete
	}

	/// <summary>
	/// How the segments of a line meet.
	/// </summary>
	public enum Joins
	{
		Fill, Weld, None
	}

	/// <summary>
	/// A line through 2D screen points, with the camera lines are drawn for.
	/// </summary>
	public class VectorLine
	{
		private static Camera lineCamera;
		public string name;
		public Vector2[] points2;
		public Material material;
		public float lineWidth;
		public LineType lineType;
		public Joins joins;
		public float textureScale;

		public VectorLine(string name, Vector2[] points, Material material, float width, LineType lineType, Joins joins)
		{
			this.name = name;
			points2 = points;
			this.material = material;
			lineWidth = width;
			this.lineType = lineType;
			this.joins = joins;
		}

		/// <summary>Makes the lines' own camera, "VectorCam", placed as the given one.</summary>
		public static Camera SetCamera(Camera camera)
		{
			GameObject vectorCam = new GameObject("VectorCam");
			vectorCam.transform.position = camera.transform.position;
			vectorCam.transform.rotation = camera.transform.rotation;
			lineCamera = vectorCam.AddComponent<Camera>();
			return lineCamera;
		}

		public static Camera GetCamera()
		{
			if (lineCamera == null)
				lineCamera = Camera.main;
			return lineCamera;
		}

		public void Draw()
		{
		}

		public static void Destroy(ref VectorLine line)
		{
			line = null;
		}
	}
}
