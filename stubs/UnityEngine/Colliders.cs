// Stand-in for the Unity engine: colliders (box, terrain as its height field or a ground plane), RaycastHit and Rigidbody (a holder).
using System;

namespace UnityEngine
{
	/// <summary>A shape rays can hit. Subclasses answer a ray in world space.</summary>
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		internal Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null)
						return body;
				}
				return null;
			}
		}

		/// <summary>The world-space box around the shape.</summary>
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		/// <summary>Ray against the shape (a shape of its own: none); hit filled in world space.</summary>
		internal virtual bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			return false;
		}

		/// <summary>Ray against a box given in the collider's local space.</summary>
		internal bool IntersectLocalBox(Ray ray, float maxDistance, Vector3 center, Vector3 size, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Transform t = transform;
			Vector3 localOrigin = t.InverseTransformPoint(ray.origin);
			Vector3 localDir = Quaternion.Inverse(t.rotation) * ray.direction;
			Vector3 scale = t.lossyScale;
			localDir = new Vector3(Div(localDir.x, scale.x), Div(localDir.y, scale.y), Div(localDir.z, scale.z));
			Vector3 half = size * 0.5f;
			float localDistance;
			Vector3 normal;
			if (!Bounds.Slab(localOrigin, localDir, center - half, center + half, out localDistance, out normal))
				return false;
			Vector3 worldPoint = t.TransformPoint(localOrigin + localDir * localDistance);
			float distance = Vector3.Distance(ray.origin, worldPoint);
			if (distance > maxDistance)
				return false;
			hit.Fill(this, worldPoint, t.TransformDirection(normal).normalized, distance);
			return true;
		}

		private static float Div(float a, float b)
		{
			return b == 0f ? a : a / b;
		}
	}

	/// <summary>A box collider.</summary>
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get { return WorldBox(transform, center, size); }
		}

		internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
		{
			Bounds b = new Bounds(t.TransformPoint(center), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
				b.Encapsulate(t.TransformPoint(corner));
			}
			return b;
		}

		internal override bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
		{
			return IntersectLocalBox(ray, maxDistance, center, size, out hit);
		}
	}

	/// <summary>
	/// The terrain's collider: its height field (terrainData) over the terrain's area, or without data the flat
	/// ground plane at the height of its transform.
	/// </summary>
	public class TerrainCollider : Collider
	{
		public TerrainData terrainData;

		public override Bounds bounds
		{
			get
			{
				if (terrainData == null)
					return new Bounds(transform.position, new Vector3(100000f, 0f, 100000f));
				Vector3 size = terrainData.size;
				return new Bounds(transform.position + size * 0.5f, size);
			}
		}

		private float GroundHeight(Vector3 point)
		{
			if (terrainData == null)
				return transform.position.y;
			Vector3 local = point - transform.position;
			Vector3 size = terrainData.size;
			return transform.position.y + terrainData.GetInterpolatedHeight(size.x == 0f ? 0f : local.x / size.x, size.z == 0f ? 0f : local.z / size.z);
		}

		internal override bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			float enter;
			float height = transform.position.y;
			Vector3 point = ray.origin;
			// Meets the plane at the ground height found at the last point; a few rounds settle on the surface.
			for (int i = 0; i < 6; i++)
			{
				if (!new Plane(Vector3.up, new Vector3(0f, height, 0f)).Raycast(ray, out enter))
					return false;
				point = ray.GetPoint(enter);
				height = GroundHeight(point);
			}
			enter = Vector3.Distance(ray.origin, point);
			if (enter > maxDistance)
				return false;
			if (terrainData != null)
			{
				Vector3 local = point - transform.position;
				if (local.x < 0f || local.z < 0f || local.x > terrainData.size.x || local.z > terrainData.size.z)
					return false;
			}
			hit.Fill(this, point, Vector3.up, enter);
			return true;
		}
	}

	/// <summary>What a ray hit.</summary>
	public struct RaycastHit
	{
		private Collider colliderValue;
		private Vector3 pointValue;
		private Vector3 normalValue;
		private float distanceValue;

		internal void Fill(Collider collider, Vector3 point, Vector3 normal, float distance)
		{
			colliderValue = collider;
			pointValue = point;
			normalValue = normal;
			distanceValue = distance;
		}

		public Collider collider { get { return colliderValue; } }
		public Vector3 point { get { return pointValue; } set { pointValue = value; } }
		public Vector3 normal { get { return normalValue; } set { normalValue = value; } }
		public float distance { get { return distanceValue; } set { distanceValue = value; } }
		public Transform transform { get { return colliderValue == null ? null : colliderValue.transform; } }
		public Rigidbody rigidbody { get { return colliderValue == null ? null : colliderValue.attachedRigidbody; } }
	}

	/// <summary>Physics body: a holder of its values; moving it moves the transform.</summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public bool useGravity = true;
		public bool isKinematic;
		public RigidbodyConstraints constraints;

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void AddForce(Vector3 force)
		{
			velocity += force / mass * Time.fixedDeltaTime;
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (mode == ForceMode.Impulse)
				velocity += force / mass;
			else
				AddForce(force);
		}

		public void AddTorque(float x, float y, float z)
		{
			angularVelocity += new Vector3(x, y, z) / mass * Time.fixedDeltaTime;
		}
	}

	/// <summary>How a force is applied: over a physics step, or at once.</summary>
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1
	}

	/// <summary>Axes a body may not move or turn on.</summary>
	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezePosition = 14,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezeRotation = 112,
		FreezeAll = 126
	}
}
