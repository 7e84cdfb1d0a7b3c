using UnityEngine;

namespace EvteLio.Tx.View
{
	/// <summary>
	/// Extension methods for scene objects.
	/// </summary>
	public static class GameObjectExtensions
	{
		/// <summary>
		/// The first T on the object or on any of its parents up to the root, or null.
		/// </summary>
		public static T GetComponentInParents<T>(this GameObject obj) where T : Component
		{
			Transform current = obj.transform;
			while (current != null)
			{
				T component = current.GetComponent<T>();
				if (component != null)
				{
					return component;
				}
				current = current.parent;
			}
			return null;
		}
	}
}
