/*
 * Writes and reads objects into a SerializationInfo, using name suffixes as markers: ':null'
 * records a null, ':keys' and ':vals' hold parallel arrays for dictionaries and Hashtables, and
 * ':enum' holds an enum's name. Serialize and Deserialize walk an object's own instance fields by
 * reflection and must stay in step, since Deserialize probes the markers in the order null,
 * ArrayList, Hashtable, enum, then plain value. The typed list and dictionary helpers are paired
 * the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace EvteLio.Tx.Serialization
{
	public static class SerializationHelper
	{
		/// <summary>
		/// A null list is written as a null entry under the plain name; otherwise a T[] copy is
		/// stored.
		/// </summary>
		public static void SerializeList<T>(SerializationInfo info, string name, List<T> list)
		{
			if (list == null)
			{
				info.AddValue (name, null);
				return;
			}
			info.AddValue (name, list.ToArray ());
		}

		/// <summary>
		/// Returns null both when the entry is missing and when it was stored as null.
		/// </summary>
		public static List<T> DeserializeList<T>(SerializationInfo info, string name)
		{
			T[] arr = null;
			if (TryGetValue (info, name, out arr)) 
			{
				if (arr == null) return null;
				return new List<T> (arr);
			}

			return null;
		}

		/// <summary>
		/// Keys and values are copied in one enumeration, so keys[n] and vals[n] always belong
		/// together; a null dictionary writes only the ':null' marker.
		/// </summary>
		public static void SerializeDictionary<TKey, TValue>(SerializationInfo info, string name, Dictionary<TKey, TValue> dic)
		{
			if (dic == null)
			{
				info.AddValue (name + ":null", null);
				return;
			}

			TKey[] keys = new TKey[dic.Keys.Count];
			TValue[] vals = new TValue[dic.Keys.Count];

			int N = 0;
			foreach (TKey key in dic.Keys)
			{
				TValue val = dic [key];
				keys [N] = key;
				vals [N] = val;
				N++;
			}
			info.AddValue (name + ":keys", keys);
			info.AddValue (name + ":vals", vals);
		}

		/// <summary>
		/// A ':null' entry that reads back as null, or a missing ':keys' entry, yields null;
		/// otherwise keys and values are paired by index.
		/// </summary>
		public static Dictionary<TKey, TValue> DeserializeDictionary<TKey, TValue>(SerializationInfo info, string name)
		{
			object is_null = null;
			if (TryGetValue (info, name + ":null", out is_null))
			{
				if (is_null == null)
					return null;
			}

			TKey[] keys = null;
			if (!TryGetValue (info, name + ":keys", out keys)) return null;
			TValue[] vals = null;
			TryGetValue (info, name + ":vals", out vals);

			Dictionary<TKey, TValue> dic = new Dictionary<TKey, TValue> ();
			for (int i = 0; i < keys.Length; i++)
			{
				TKey key = keys [i];
				TValue val = vals [i];
				// Indexer assignment means a repeated key keeps the last value instead of
				// throwing.
				dic [key] = val;
			}

			return dic;
		}

		/// <summary>
		/// Each list becomes its own array, so ':vals' is a jagged TValue[][] whose row n belongs
		/// to keys[n]; for example {a: [1,2], b: []} stores keys [a, b] and vals [[1,2], []].
		/// </summary>
		public static void SerializeDictionaryList<TKey, TValue>(SerializationInfo info, string name, Dictionary<TKey, List<TValue>> dic)
		{
			if (dic == null)
			{
				info.AddValue (name + ":null", null);
				return;
			}

			TKey[] keys = new TKey[dic.Keys.Count];
			List<TValue[]> vals = new List<TValue[]>();

			int N = 0;
			foreach (TKey key in dic.Keys)
			{
				List<TValue> val = dic [key];
				TValue[] val_arr = val.ToArray();

				keys [N] = key;
				vals.Add (val_arr);
				N++;
			}
			info.AddValue (name + ":keys", keys);
			info.AddValue (name + ":vals", vals.ToArray());
		}

		public static Dictionary<TKey, List<TValue>> DeserializeDictionaryList<TKey,TValue>(SerializationInfo info, string name)
		{
			object is_null = null;
			if (TryGetValue (info, name + ":null", out is_null))
			{
				if (is_null == null)
					return null;
			}

			TKey[] keys = null;
			if (!TryGetValue (info, name + ":keys", out keys)) return null;
			TValue[][] vals = null;
			object val_obj = null;
			TryGetValue (info, name + ":vals", typeof(TValue[][]), out val_obj);
			vals = (TValue[][]) val_obj;

			Dictionary<TKey, List<TValue>> dic = new Dictionary<TKey, List<TValue>> ();
			for (int i = 0; i < keys.Length; i++)
			{
				TKey key = keys [i];
				TValue[] vals_row = vals [i];
				dic [key] = new List<TValue> (vals_row);
			}

			return dic;
		}

		/// <summary>
		/// Only fields declared on the runtime type itself are visited, so base-class fields are
		/// untouched; NonSerialized and CustomSerialized fields are skipped exactly as in
		/// Serialize, which keeps both sides using the same names.
		/// </summary>
		public static void Deserialize(object obj, SerializationInfo info, StreamingContext context)
		{
			FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			foreach (FieldInfo field in fields)
			{
				if (field.GetCustomAttributes(typeof(NonSerializedAttribute), true).Length > 0) continue;
				if (field.GetCustomAttributes(typeof(CustomSerializedAttribute), true).Length > 0) continue;
				object is_null = null;
				if (TryGetValue (info, field.Name + ":null", out is_null))
				{
					if (is_null == null)
					{
						field.SetValue (obj, null);
						continue;
					}
				}

				if (field.FieldType == typeof(ArrayList))
				{
					Object[] arr = null;
					if (TryGetValue (info, field.Name, out arr)){
						field.SetValue (obj, new ArrayList (arr));
					}
					continue;
				}
				Object[] keys = null;
				// Also matches fields typed as anything a Hashtable can be assigned to, such as
				// object, but only when a ':keys' entry exists.
				if (field.FieldType.IsAssignableFrom(typeof(Hashtable)) && TryGetValue (info, field.Name + ":keys", out keys))
				{
					Object[] vals = null;
					TryGetValue (info, field.Name + ":vals", out vals);
					Hashtable table = new Hashtable ();
					for (int i = 0; i < keys.Length; i++)
					{
						Object key = keys [i];
						Object val = vals [i];
						table [key] = val;
					}
					field.SetValue (obj, table);
					continue;
				}

				string enum_val = null;
				// Enum fields were stored as their name, for example Red under 'Color:enum', and
				// Enum.Parse converts it back to the field's type.
				if (TryGetValue (info, field.Name + ":enum", out enum_val))
				{
					if (enum_val != null)
					{
						field.SetValue (obj, Enum.Parse (field.FieldType, enum_val));
						continue;
					}
				}

				object val2 = null;
				// A missing plain entry leaves the field at its current value.
				if (TryGetValue (info, field.Name, field.FieldType, out val2))
				{
					field.SetValue (obj, val2);
				}
			}
		}

		/// <summary>
		/// SerializationInfo.GetValue throws SerializationException for a name it does not hold;
		/// this turns that into false with a default value, which is how each optional marker is
		/// probed.
		/// </summary>
		private static bool TryGetValue<T>(SerializationInfo info, string name, out T val)
		{
			try{
				val = (T)info.GetValue(name, typeof(T));
				return true;
			}
			catch(SerializationException)
			{
				val = default(T);
				return false;
			}
		}

		private static bool TryGetValue(SerializationInfo info, string name, Type type, out object val)
		{
			try{
				val = info.GetValue (name, type);
				return true;
			}
			catch(SerializationException)
			{
				val = null;
				return false;
			}
		}

		public static void Serialize(object obj, SerializationInfo info, StreamingContext context)
		{
			FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			foreach (FieldInfo field in fields)
			{
				if (field.GetCustomAttributes(typeof(NonSerializedAttribute), true).Length > 0) continue;
				if (field.GetCustomAttributes(typeof(CustomSerializedAttribute), true).Length > 0) continue;
				object val = field.GetValue (obj);
				if (val == null)
				{
					info.AddValue (field.Name + ":null", null);
					continue;
				}

				ArrayList arr = val as ArrayList;
				if (arr != null)
				{
					// Stored as object[], which Deserialize wraps back into a new ArrayList.
					Object[] arr2 = arr.ToArray();
					info.AddValue (field.Name, arr2);
					continue;
				}

				Hashtable table = val as Hashtable;
				if (table != null)
				{
					Object[] keys = new Object[table.Keys.Count];
					Object[] vals = new Object[table.Keys.Count];
					int q = 0;
					foreach (Object key in table.Keys)
					{
						Object val2 = table [key];
						keys [q] = key;
						vals [q] = val2;
						q++;
					}
					info.AddValue (field.Name + ":keys", keys);
					info.AddValue (field.Name + ":vals", vals);
					continue;
				}

				// Enum.IsDefined throws ArgumentException (on Mono, InvalidOperationException for a float or
				// double) when the field type is not an enum, and such values fall through to a plain entry.
				// An enum value with no defined name, such as combined flags, is also stored as a plain value.
				try{
					if (Enum.IsDefined (field.FieldType, val))
					{
						info.AddValue(field.Name + ":enum", val.ToString());
						continue;
					}
				}
				catch(Exception e) when (e is ArgumentException || e is InvalidOperationException)
				{
				}

				info.AddValue (field.Name, val);
			}
		}
	}
}
