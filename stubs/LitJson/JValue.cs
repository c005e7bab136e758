// Replacement for the LitJson value classes that the public LitJson package lacks (JValue,
// JObject, JArray and their helpers). Reading and writing hand on to the package's JsonReader
// and JsonWriter; bad input throws as the package does.
using System;
using System.Collections.Generic;
using System.IO;

namespace LitJson
{
	public abstract class JValue
	{
		/// <summary>
		/// Reads one value; JSON null and an empty input give null.
		/// </summary>
		public static JValue ReadJson(JsonReader reader)
		{
			if (!reader.Read())
				return null;
			return ReadValue(reader);
		}

		private static JValue ReadValue(JsonReader reader)
		{
			switch (reader.Token)
			{
				case JsonToken.ObjectStart:
					var obj = new JObject();
					while (reader.Read() && reader.Token != JsonToken.ObjectEnd)
					{
						var key = (string)reader.Value;
						reader.Read();
						obj[key] = ReadValue(reader);
					}
					return obj;
				case JsonToken.ArrayStart:
					var array = new JArray();
					while (reader.Read() && reader.Token != JsonToken.ArrayEnd)
						array.Add(ReadValue(reader));
					return array;
				case JsonToken.Null:
					return null;
				default:
					return new JScalar(reader.Value);
			}
		}

		public static void WriteJson(JValue value, JsonWriter writer)
		{
			if (value == null)
				writer.Write((string)null);
			else
				value.Write(writer);
		}

		protected abstract void Write(JsonWriter writer);

		public string ToJson()
		{
			var text = new StringWriter();
			WriteJson(this, new JsonWriter(text));
			return text.ToString();
		}

		public static implicit operator JValue(bool value)
		{
			return new JScalar(value);
		}

		public static implicit operator JValue(string value)
		{
			return value == null ? null : new JScalar(value);
		}

		public static implicit operator JValue(int value)
		{
			return new JScalar(value);
		}
	}

	/// <summary>
	/// A string, number or boolean.
	/// </summary>
	public class JScalar : JValue
	{
		public readonly object value;

		public JScalar(object value)
		{
			this.value = value;
		}

		protected override void Write(JsonWriter writer)
		{
			if (value is string)
				writer.Write((string)value);
			else if (value is bool)
				writer.Write((bool)value);
			else if (value is double)
				writer.Write((double)value);
			else
				writer.Write(Convert.ToInt64(value));
		}
	}

	public class JObject : JValue
	{
		private readonly Dictionary<string, JValue> values;

		public JObject()
		{
			values = new Dictionary<string, JValue>();
		}

		public JObject(int capacity)
		{
			values = new Dictionary<string, JValue>(capacity);
		}

		/// <summary>
		/// A missing key reads as null.
		/// </summary>
		public JValue this[string key]
		{
			get
			{
				JValue value;
				return values.TryGetValue(key, out value) ? value : null;
			}
			set { values[key] = value; }
		}

		public void Add(string key, JValue value)
		{
			values.Add(key, value);
		}

		protected override void Write(JsonWriter writer)
		{
			writer.WriteObjectStart();
			foreach (var pair in values)
			{
				writer.WritePropertyName(pair.Key);
				WriteJson(pair.Value, writer);
			}
			writer.WriteObjectEnd();
		}
	}

	public class JArray : JValue
	{
		private readonly List<JValue> values = new List<JValue>();

		public int Count
		{
			get { return values.Count; }
		}

		public JValue this[int index]
		{
			get { return values[index]; }
		}

		public void Add(JValue value)
		{
			values.Add(value);
		}

		protected override void Write(JsonWriter writer)
		{
			writer.WriteArrayStart();
			foreach (var value in values)
				WriteJson(value, writer);
			writer.WriteArrayEnd();
		}
	}

	/// <summary>
	/// Each accepts a null receiver and answers null, false or 0 for what is missing or of
	/// another kind.
	/// </summary>
	public static class JValueExtensions
	{
		public static JValue Value(this JValue value, string key)
		{
			var obj = value as JObject;
			return obj == null ? null : obj[key];
		}

		public static bool Bool(this JValue value, string key)
		{
			var scalar = value.Value(key) as JScalar;
			return scalar != null && scalar.value is bool && (bool)scalar.value;
		}

		public static int Int(this JValue value, string key)
		{
			var scalar = value.Value(key) as JScalar;
			return scalar != null && (scalar.value is int || scalar.value is long) ? Convert.ToInt32(scalar.value) : 0;
		}

		public static JObject Object(this JValue value)
		{
			return value as JObject;
		}

		public static string String(this JValue value)
		{
			var scalar = value as JScalar;
			return scalar == null ? null : scalar.value as string;
		}

		public static JObject EnsureObject(this JObject obj, string key)
		{
			var value = obj[key] as JObject;
			if (value == null)
				obj[key] = value = new JObject();
			return value;
		}

		public static JArray EnsureArray(this JObject obj, string key)
		{
			var value = obj[key] as JArray;
			if (value == null)
				obj[key] = value = new JArray();
			return value;
		}
	}
}
