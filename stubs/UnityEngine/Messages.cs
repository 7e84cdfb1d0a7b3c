// Stand-in for the Unity engine: message methods found by name (Update, OnClick, ...) and SendMessage delivery.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Finds message methods by name on a script (public or private, in the class or its bases) and calls them,
	/// logging exceptions the way the engine does instead of stopping the frame.
	/// </summary>
	internal static class Messages
	{
		private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// A method named name taking argCount parameters (a method without parameters also takes a message with a value);
		/// among overloads, the one whose parameter takes a value of argType.
		/// </summary>
		internal static MethodInfo FindMethod(Type type, string name, int argCount, Type argType = null)
		{
			Dictionary<string, MethodInfo> methods;
			if (!cache.TryGetValue(type, out methods))
			{
				methods = new Dictionary<string, MethodInfo>();
				cache[type] = methods;
			}
			string key = argCount == 0 ? name : name + "/1/" + argType;
			MethodInfo found;
			if (methods.TryGetValue(key, out found))
				return found;
			found = Search(type, name, argCount, argType);
			if (found == null && argType != null)
				found = Search(type, name, argCount);
			if (found == null && argCount == 1)
				found = Search(type, name, 0);
			methods[key] = found;
			return found;
		}

		private static MethodInfo Search(Type type, string name, int argCount, Type argType = null)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount && (argType == null || m.GetParameters()[0].ParameterType.IsAssignableFrom(argType)))
						return m;
				}
			}
			return null;
		}

		/// <summary>Calls the message method if the component has it; true if it did.</summary>
		internal static bool Call(Component target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name, 0);
			if (m == null)
				return false;
			Invoke(target, m, null);
			return true;
		}

		internal static void Invoke(Component target, MethodInfo m, object value)
		{
			object[] args = m.GetParameters().Length == 0 ? new object[0] : new[] { value };
			try
			{
				object result = m.Invoke(target, args);
				IEnumerator routine = result as IEnumerator;
				MonoBehaviour mb = target as MonoBehaviour;
				if (routine != null && mb != null)
					Coroutines.Start(mb, routine, m.Name);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogError("Failed to call function " + m.Name + " of class " + target.GetType().Name + ": " + e.Message);
			}
		}

		private static bool DeliverTo(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				if (c.destroyed || !(c is MonoBehaviour))
					continue;
				MethodInfo m = FindMethod(c.GetType(), name, value == null ? 0 : 1, value == null ? null : value.GetType());
				if (m == null)
					continue;
				received = true;
				Invoke(c, m, value);
			}
			return received;
		}

		private static void Missing(GameObject go, string name, SendMessageOptions options)
		{
			if (options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver! (" + go.name + ")");
		}

		internal static void Send(GameObject go, string name, object value, SendMessageOptions options)
		{
			if (!go.activeInHierarchy)
				return;
			if (!DeliverTo(go, name, value))
				Missing(go, name, options);
		}
	}
}
