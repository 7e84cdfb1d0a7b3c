// Stand-in for the Unity engine: Invoke / InvokeRepeating timers.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Calls a script's method by name after a delay (game time), once or repeatedly.
	/// </summary>
	internal static class Invokes
	{
		private class Entry
		{
			public MonoBehaviour target;
			public string method;
			public float time;
			public float rate;
			public bool cancelled;
		}

		private static readonly List<Entry> entries = new List<Entry>();

		internal static void Add(MonoBehaviour target, string method, float delay, float rate)
		{
			entries.Add(new Entry { target = target, method = method, time = Time.time + delay, rate = rate });
		}

		internal static void Cancel(MonoBehaviour target, string method)
		{
			foreach (Entry e in entries)
			{
				if (ReferenceEquals(e.target, target) && (method == null || e.method == method))
					e.cancelled = true;
			}
			entries.RemoveAll(e => e.cancelled);
		}

		internal static void Tick()
		{
			foreach (Entry e in entries.ToArray())
			{
				if (e.cancelled)
					continue;
				if (e.target.destroyed)
				{
					e.cancelled = true;
					continue;
				}
				if (Time.time < e.time)
					continue;
				if (e.rate > 0f)
					e.time += e.rate;
				else
					e.cancelled = true;
				if (!Messages.Call(e.target, e.method))
					Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
			}
			entries.RemoveAll(e => e.cancelled);
		}
	}
}
