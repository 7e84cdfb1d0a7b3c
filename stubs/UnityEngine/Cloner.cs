// Stand-in for the Unity engine: Instantiate's copying of objects and GameObject hierarchies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// Copies a GameObject with its children and components. A script's serialized fields are copied (deeply
	/// for arrays, lists and [Serializable] classes); the stand-ins' own components (this assembly) copy all
	/// their fields, arrays and lists as new ones. References to objects inside the copied hierarchy are
	/// pointed at their copies.
	/// </summary>
	internal static class Cloner
	{
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Transform TransformOf(Object o)
		{
			GameObject go = o as GameObject;
			if (go != null)
				return go.transform;
			Component c = o as Component;
			return c != null ? c.transform : null;
		}

		internal static Object Clone(Object original, Transform parent)
		{
			if (ReferenceEquals(original, null) || original.destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp == null)
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = go ?? comp.gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CopyStructure(source, map, pairs);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> pair in pairs)
				CopyFields(pair.Key, pair.Value, map);
			if (parent != null)
				clone.transform.SetParent(parent, false);
			else
				clone.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
			foreach (KeyValuePair<Component, Component> pair in pairs)
				Lifecycle.Cloned(pair.Value);
			return go != null ? clone : (Object)map[comp];
		}

		private static GameObject CopyStructure(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name);
			dst.activeSelfValue = src.activeSelfValue;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.transform.localPosition = src.transform.localPosition;
			dst.transform.localRotation = src.transform.localRotation;
			dst.transform.localScale = src.transform.localScale;
			map[src] = dst;
			map[src.transform] = dst.transform;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.AttachTo(dst);
				dst.components.Add(copy);
				Behaviour b = c as Behaviour;
				if (b != null)
					((Behaviour)copy).enabledValue = b.enabledValue;
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in src.transform.children)
			{
				GameObject childCopy = CopyStructure(child.gameObject, map, pairs);
				childCopy.transform.LinkParent(dst.transform);
			}
			return dst;
		}

		private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			bool engineType = src.GetType().Assembly == typeof(Object).Assembly;
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != null; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsLiteral || f.IsInitOnly)
						continue;
					if (engineType)
						f.SetValue(dst, Shallow(f.GetValue(src), map));
					else if (EditorData.IsSerialized(f))
						f.SetValue(dst, Deep(f.GetValue(src), f.FieldType, map, 0, f.GetValue(dst)));
				}
			}
		}

		private static object Shallow(object value, Dictionary<Object, Object> map)
		{
			Object o = value as Object;
			if (!ReferenceEquals(o, null))
				return Map(o, map);
			Array array = value as Array;
			if (array != null && array.Rank == 1)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
				{
					Object e = copy.GetValue(i) as Object;
					if (!ReferenceEquals(e, null))
						copy.SetValue(Map(e, map), i);
				}
				return copy;
			}
			if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value)
					list.Add(item is Object ? Map((Object)item, map) : item);
				return list;
			}
			return value;
		}

		private static Object Map(Object o, Dictionary<Object, Object> map)
		{
			Object mapped;
			return map.TryGetValue(o, out mapped) ? mapped : o;
		}

		private static object Deep(object value, Type declared, Dictionary<Object, Object> map, int level, object fallback)
		{
			// A null field stays null in the clone in this stub, while Unity's serializer has no
			// null for serialized arrays, lists and [Serializable] classes, so the clone gets an
			// empty array or list or a new instance.
			if (value == null)
				return null;
			Object o = value as Object;
			if (!ReferenceEquals(o, null))
				return Map(o, map);
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType)
				return value;
			Array array = value as Array;
			if (array != null && array.Rank == 1)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(Deep(array.GetValue(i), type.GetElementType(), map, level + 1, null), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				Type element = type.GetGenericArguments()[0];
				foreach (object item in (IList)value)
					list.Add(Deep(item, element, map, level + 1, null));
				return list;
			}
			if (level < 7 && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly)
			{
				object copy = FormatterServices.GetUninitializedObject(type);
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(Fields))
					{
						if (!f.IsStatic && !f.IsLiteral)
							f.SetValue(copy, EditorData.IsSerialized(f) ? Deep(f.GetValue(value), f.FieldType, map, level + 1, null) : f.GetValue(value));
					}
				}
				return copy;
			}
			return fallback;
		}
	}
}
