// Stand-in for the Unity engine: MonoBehaviour (scripts: coroutines, Invoke).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Base of game scripts. The message methods (Awake, Start, Update, ...) are found by name and called by
	/// PlayerLoop; coroutines run after Update each frame.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				return null;
			return Coroutines.Start(this, routine, null);
		}

		/// <summary>Starts the script's coroutine method of that name (one StopCoroutine(name) can stop).</summary>
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo method = Messages.FindMethod(GetType(), methodName, 0);
			if (method == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Coroutines.Start(this, (IEnumerator)method.Invoke(this, new object[0]), methodName);
		}

		public void StopCoroutine(string methodName)
		{
			Coroutines.Stop(this, methodName);
		}

		public void StopAllCoroutines()
		{
			Coroutines.StopAll(this);
		}

		public void Invoke(string methodName, float time)
		{
			Invokes.Add(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Invokes.Add(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			Invokes.Cancel(this, null);
		}
	}
}
