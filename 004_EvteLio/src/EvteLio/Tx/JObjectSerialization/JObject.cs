using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

namespace EvteLio.Tx.JObjectSerialization
{
	/// <summary>
	/// A JSON object read from a JsonReader: its members by name in values. JArray and JValue
	/// are the array and the plain value nodes.
	/// </summary>
	public class JObject
	{
		public Dictionary<string, JObject> values = new Dictionary<string, JObject>();

		/// <summary>
		/// Reads the object the reader stands on (a reader that has read nothing yet is moved onto
		/// its first token) up to its end.
		/// </summary>
		public static JObject Deserialize(JsonReader reader)
		{
			if (reader.TokenType == JsonToken.None)
				reader.Read();
			return ReadNode(reader);
		}

		public static JArray DeserializeArray(JsonReader reader)
		{
			if (reader.TokenType == JsonToken.None)
				reader.Read();
			return (JArray)ReadNode(reader);
		}

		private static JObject ReadNode(JsonReader reader)
		{
			while (reader.TokenType == JsonToken.Comment)
				reader.Read();
			if (reader.TokenType == JsonToken.StartObject)
			{
				JObject obj = new JObject();
				while (reader.Read() && reader.TokenType != JsonToken.EndObject)
				{
					if (reader.TokenType == JsonToken.Comment)
						continue;
					string name = (string)reader.Value;
					reader.Read();
					obj.values[name] = ReadNode(reader);
				}
				return obj;
			}
			if (reader.TokenType == JsonToken.StartArray)
			{
				JArray array = new JArray();
				while (reader.Read() && reader.TokenType != JsonToken.EndArray)
				{
					if (reader.TokenType != JsonToken.Comment)
						array.arrayValues.Add(ReadNode(reader));
				}
				return array;
			}
			return new JValue(reader.Value);
		}

		public JValue GetValue(string key)
		{
			return values[key] as JValue;
		}

		public JArray GetArray(string key)
		{
			return values[key] as JArray;
		}

		public JObject GetObject(string key)
		{
			return values[key];
		}

		/// <summary>
		/// The member's value, or defaultValue when the object has no such member.
		/// </summary>
		public T ReadValue<T>(string key, T defaultValue)
		{
			JObject node;
			if (!values.TryGetValue(key, out node) || !(node is JValue))
				return defaultValue;
			return ((JValue)node).As<T>();
		}
	}

	/// <summary>
	/// A JSON array; its items are JObject, JArray or JValue nodes.
	/// </summary>
	public class JArray : JObject
	{
		public List<JObject> arrayValues = new List<JObject>();

		public JValue GetValue(int index)
		{
			return arrayValues[index] as JValue;
		}

		public JArray GetArray(int index)
		{
			return arrayValues[index] as JArray;
		}

		public T[] AsArray<T>() where T : JObject
		{
			T[] result = new T[arrayValues.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = (T)arrayValues[i];
			return result;
		}

		public string[] AsStringArray()
		{
			string[] result = new string[arrayValues.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = GetValue(i).AsString();
			return result;
		}

		public Vector2 AsVector2()
		{
			return new Vector2(GetValue(0).AsFloat(), GetValue(1).AsFloat());
		}

		public Vector3 AsVector3()
		{
			return new Vector3(GetValue(0).AsFloat(), GetValue(1).AsFloat(), GetValue(2).AsFloat());
		}

		/// <summary>
		/// [r, g, b] or [r, g, b, a]; alpha is 1 when missing.
		/// </summary>
		public Color AsColor()
		{
			float a = arrayValues.Count > 3 ? GetValue(3).AsFloat() : 1f;
			return new Color(GetValue(0).AsFloat(), GetValue(1).AsFloat(), GetValue(2).AsFloat(), a);
		}
	}

	/// <summary>
	/// A plain JSON value (string, number, bool, date or null) as the reader gave it.
	/// </summary>
	public class JValue : JObject
	{
		public object value;

		public JValue(object value)
		{
			this.value = value;
		}

		/// <summary>
		/// The value converted to T: enums from their name or number, other types through
		/// Convert with the invariant culture.
		/// </summary>
		public T As<T>()
		{
			if (value is T)
				return (T)value;
			Type type = typeof(T);
			if (type.IsEnum)
			{
				if (value is string)
					return (T)Enum.Parse(type, (string)value);
				return (T)Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		public int AsInt()
		{
			return As<int>();
		}

		public float AsFloat()
		{
			return As<float>();
		}

		public string AsString()
		{
			return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
