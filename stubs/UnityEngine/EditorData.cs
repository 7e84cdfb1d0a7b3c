// Stand-in for the Unity engine: the scene data an editor would have set on a new component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Fills the serialized fields (public, or [SerializeField]) a script left null, as a scene would have them:
	/// a GameObject or Component field gets a blank placeholder (a child GameObject named after the field,
	/// carrying that component); strings, arrays, lists and [Serializable] classes get empty values, as the
	/// engine's serializer gives them. A placeholder's component gets placeholders too, but those get none
	/// (MaxDepth levels); the stand-ins' own scripts (this assembly) get none. Placeholders made while a
	/// builder runs are dropped when it returns if it set their field to something else.
	/// </summary>
	internal static class EditorData
	{
		private const int MaxDepth = 2;
		private static int depth;
		private static readonly List<Placeholder> made = new List<Placeholder>();

		/// <summary>A placeholder made for a field while a builder runs.</summary>
		private class Placeholder
		{
			public Component owner;
			public FieldInfo field;
			public object value;
			public GameObject blank;
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
				return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (IsSerialized(f))
						yield return f;
				}
			}
		}

		internal static void FillPlaceholders(Component c)
		{
			if (!(c is MonoBehaviour) || c.GetType().Assembly == typeof(Object).Assembly)
				return;
			depth++;
			try
			{
				foreach (FieldInfo f in SerializedFields(c.GetType()))
				{
					// The editor sets no [HideInInspector] field: the script fills those itself.
					if (f.GetValue(c) != null || f.IsDefined(typeof(HideInInspector), true))
						continue;
					object value = Blank(f.FieldType, c, f.Name, 0);
					if (value == null)
						continue;
					f.SetValue(c, value);
					GameObject blank = Cloner.TransformOf(value as Object) != null ? Cloner.TransformOf((Object)value).gameObject : null;
					if (blank != null && Lifecycle.Holding)
						made.Add(new Placeholder { owner = c, field = f, value = value, blank = blank });
				}
			}
			finally
			{
				depth--;
			}
		}

		/// <summary>Destroys the placeholders whose field now holds something else (and that still hang under their owner).</summary>
		internal static void DropReplaced()
		{
			foreach (Placeholder p in made)
			{
				if (p.owner.destroyed || p.blank.destroyed || p.blank.transform.parent != p.owner.transform)
					continue;
				if (!ReferenceEquals(p.field.GetValue(p.owner), p.value))
					Lifecycle.DestroyNow(p.blank);
			}
			made.Clear();
		}

		private static object Blank(Type type, Component owner, string fieldName, int level)
		{
			if (type == typeof(string))
				return "";
			if (type.IsArray && type.GetArrayRank() == 1)
				return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return Activator.CreateInstance(type);
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				if (depth > MaxDepth || owner == null || type.IsAbstract)
					return null;
				GameObject child = new GameObject(fieldName);
				child.transform.SetParent(owner.transform, false);
				if (type == typeof(GameObject))
					return child;
				if (type == typeof(Transform))
					return child.transform;
				return child.AddComponent(type);
			}
			if (typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsValueType || typeof(Delegate).IsAssignableFrom(type))
				return null;
			if (level < 3 && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object inner = Activator.CreateInstance(type, true);
				foreach (FieldInfo f in SerializedFields(type))
				{
					if (f.GetValue(inner) != null || f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType))
						continue;
					object value = Blank(f.FieldType, null, f.Name, level + 1);
					if (value != null)
						f.SetValue(inner, value);
				}
				return inner;
			}
			return null;
		}
	}
}
