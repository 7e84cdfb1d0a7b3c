// Stand-in for the Unity engine: Ray, Bounds, Plane and LayerMask.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A half-line from origin along a normalised direction.</summary>
	public struct Ray
	{
		private Vector3 originValue;
		private Vector3 directionValue;

		public Ray(Vector3 origin, Vector3 direction)
		{
			originValue = origin;
			directionValue = direction.normalized;
		}

		public Vector3 origin
		{
			get { return originValue; }
			set { originValue = value; }
		}

		public Vector3 direction
		{
			get { return directionValue; }
			set { directionValue = value.normalized; }
		}

		public Vector3 GetPoint(float distance)
		{
			return originValue + directionValue * distance;
		}

		public override string ToString()
		{
			return "Origin: " + originValue + ", Dir: " + directionValue;
		}
	}

	/// <summary>An axis-aligned box.</summary>
	[Serializable]
	public struct Bounds
	{
		private Vector3 centerValue;
		private Vector3 extentsValue;

		public Bounds(Vector3 center, Vector3 size)
		{
			centerValue = center;
			extentsValue = size * 0.5f;
		}

		public Vector3 center { get { return centerValue; } set { centerValue = value; } }
		public Vector3 size { get { return extentsValue * 2f; } set { extentsValue = value * 0.5f; } }
		public Vector3 min { get { return centerValue - extentsValue; } }
		public Vector3 max { get { return centerValue + extentsValue; } }

		/// <summary>
		/// Encapsulate, Intersects and SetMinMax are internal here, so scripts cannot call them,
		/// whereas the engine's Bounds makes them public and also offers an extents property and
		/// Contains, which this stub lacks.
		/// </summary>
		internal void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		internal bool Intersects(Bounds bounds)
		{
			return min.x <= bounds.max.x && max.x >= bounds.min.x && min.y <= bounds.max.y && max.y >= bounds.min.y && min.z <= bounds.max.z && max.z >= bounds.min.z;
		}

		internal void SetMinMax(Vector3 min, Vector3 max)
		{
			extentsValue = (max - min) * 0.5f;
			centerValue = min + extentsValue;
		}

		/// <summary>Ray against an axis-aligned box: the entry distance (0 when starting inside) and the face normal.</summary>
		internal static bool Slab(Vector3 origin, Vector3 dir, Vector3 lo, Vector3 hi, out float distance, out Vector3 normal)
		{
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			normal = Vector3.zero;
			distance = 0f;
			for (int axis = 0; axis < 3; axis++)
			{
				if (Math.Abs(dir[axis]) < 1E-9f)
				{
					if (origin[axis] < lo[axis] || origin[axis] > hi[axis])
						return false;
					continue;
				}
				float t1 = (lo[axis] - origin[axis]) / dir[axis];
				float t2 = (hi[axis] - origin[axis]) / dir[axis];
				float sign = -1f;
				if (t1 > t2)
				{
					float t = t1;
					t1 = t2;
					t2 = t;
					sign = 1f;
				}
				if (t1 > tMin)
				{
					tMin = t1;
					normal = Vector3.zero;
					normal[axis] = sign;
				}
				tMax = Math.Min(tMax, t2);
				if (tMin > tMax)
					return false;
			}
			if (tMax < 0f)
				return false;
			distance = Math.Max(tMin, 0f);
			return true;
		}

		public override string ToString()
		{
			return "Center: " + centerValue + ", Extents: " + extentsValue;
		}
	}

	/// <summary>An infinite plane: a normal and its distance from the origin.</summary>
	public struct Plane
	{
		private Vector3 normalValue;
		private float distanceValue;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			normalValue = inNormal.normalized;
			distanceValue = -Vector3.Dot(normalValue, inPoint);
		}
		public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint)
		{
			this = new Plane(inNormal, inPoint);
		}

		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, normalValue);
			float ndot = -Vector3.Dot(ray.origin, normalValue) - distanceValue;
			if (Mathf.Approximately(vdot, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}
	}

	/// <summary>A set of layers (0..31) as bits.</summary>
	[Serializable]
	public struct LayerMask
	{
		/// <summary>
		/// The engine's LayerMask also offers GetMask, NameToLayer and LayerToName for named
		/// layers; this stub only holds the bits.
		/// </summary>
		private int mask;

		public int value
		{
			get { return mask; }
			set { mask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask m = new LayerMask();
			m.mask = intVal;
			return m;
		}
	}
}
