// Stand-in for the Unity engine: the coroutine scheduler (run by PlayerLoop after Update and at the end of the frame).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Runs coroutines: each runs to its first yield when started, then resumes when what it yielded is over
	/// (null or a number: the next frame; WaitForSeconds: game time; another Coroutine, AsyncOperation or WWW:
	/// when done; an IEnumerator: runs nested).
	/// </summary>
	internal static class Coroutines
	{
		private static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.owner = owner;
			c.methodName = methodName;
			c.stack.Push(routine);
			running.Add(c);
			Step(c);
			return c;
		}

		private static void Step(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					c.done = true;
					break;
				}
				if (c.done)
					break;
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
						c.done = true;
					continue;
				}
				object yielded = top.Current;
				IEnumerator nested = yielded as IEnumerator;
				if (nested != null)
				{
					c.stack.Push(nested);
					continue;
				}
				c.waitingFor = yielded;
				c.yieldedFrame = Time.frameCount;
				WaitForSeconds wait = yielded as WaitForSeconds;
				if (wait != null)
					c.resumeTime = Time.time + wait.seconds;
				return;
			}
			running.Remove(c);
		}

		private static bool Ready(Coroutine c, bool endOfFrame)
		{
			object w = c.waitingFor;
			if (w is WaitForEndOfFrame)
				return endOfFrame;
			if (endOfFrame)
				return false;
			if (w is WaitForSeconds)
				return Time.time >= c.resumeTime && Time.frameCount > c.yieldedFrame;
			Coroutine other = w as Coroutine;
			if (other != null)
				return other.done;
			AsyncOperation op = w as AsyncOperation;
			if (op != null)
				return op.isDone;
			return Time.frameCount > c.yieldedFrame;
		}

		/// <summary>Resumes each coroutine whose wait is over.</summary>
		internal static void Tick(bool endOfFrame)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done)
					continue;
				if (c.owner.destroyed)
				{
					c.done = true;
					running.Remove(c);
					continue;
				}
				if (Ready(c, endOfFrame))
					Step(c);
			}
			running.RemoveAll(c => c.done);
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in running)
			{
				if (c.owner == owner && c.methodName == methodName)
					c.done = true;
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in running)
			{
				if (ReferenceEquals(c.owner, owner))
					c.done = true;
			}
		}
	}
}
