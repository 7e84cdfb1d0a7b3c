// Stand-in for the Unity engine: Physics (ray queries against the scene's colliders, trigger enter messages).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Ray queries over the enabled colliders of active objects. Layer masks filter by GameObject.layer; the
	/// layer "Ignore Raycast" (2) is skipped by the default mask.
	/// </summary>
	public static class Physics
	{
		private const int DefaultRaycastLayers = ~4;
		private const int AllLayers = ~0;

		private static IEnumerable<Collider> Colliders(int layerMask)
		{
			foreach (GameObject go in PlayerLoop.AllGameObjects())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
					continue;
				foreach (Component c in go.components)
				{
					Collider col = c as Collider;
					if (col != null && !col.destroyed && col.enabled)
						yield return col;
				}
			}
		}

		private static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask))
			{
				RaycastHit hit;
				if (c.Intersect(ray, maxDistance, out hit))
					hits.Add(hit);
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = Cast(ray, maxDistance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray, maxDistance, layerMask).ToArray();
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
		}

		private static readonly HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

		/// <summary>
		/// OnTriggerEnter(other) to both objects when a collider of a body with a Rigidbody starts to overlap a
		/// trigger collider, or a trigger of such a body starts to overlap any collider (boxes around the shapes).
		/// </summary>
		internal static void TriggerStep()
		{
			List<Collider> all = Colliders(AllLayers).ToList();
			HashSet<KeyValuePair<Collider, Collider>> now = new HashSet<KeyValuePair<Collider, Collider>>();
			foreach (Collider mover in all)
			{
				if (mover.attachedRigidbody == null)
					continue;
				Bounds moverBounds = mover.bounds;
				foreach (Collider other in all)
				{
					if (ReferenceEquals(other, mover) || (!mover.isTrigger && !other.isTrigger) || other.gameObject == mover.gameObject)
						continue;
					if (!moverBounds.Intersects(other.bounds))
						continue;
					KeyValuePair<Collider, Collider> pair = other.GetInstanceID() < mover.GetInstanceID() && other.attachedRigidbody != null ? new KeyValuePair<Collider, Collider>(other, mover) : new KeyValuePair<Collider, Collider>(mover, other);
					now.Add(pair);
				}
			}
			foreach (KeyValuePair<Collider, Collider> pair in now)
			{
				if (touching.Contains(pair))
					continue;
				if (!pair.Key.destroyed && !pair.Value.destroyed)
					pair.Key.gameObject.SendMessage("OnTriggerEnter", pair.Value, SendMessageOptions.DontRequireReceiver);
				if (!pair.Key.destroyed && !pair.Value.destroyed)
					pair.Value.gameObject.SendMessage("OnTriggerEnter", pair.Key, SendMessageOptions.DontRequireReceiver);
			}
			touching.Clear();
			touching.UnionWith(now);
		}
	}
}
