// Stands in for the MiniJSON helper (not on NuGet), handing on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Objects as Dictionary<string, object>, arrays as List<object>, whole numbers as long, other numbers as
		// double; null for invalid JSON.
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return read(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object read(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						dictionary[property.Name] = read(property.Value);
					}
					return dictionary;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(read(item));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					return element.TryGetInt64(out long whole) ? (object)whole : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object obj)
		{
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				write(writer, obj);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		static void write(Utf8JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
			}
			else if (value is string text)
			{
				writer.WriteStringValue(text);
			}
			else if (value is bool flag)
			{
				writer.WriteBooleanValue(flag);
			}
			else if (value is IDictionary dictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in dictionary)
				{
					writer.WritePropertyName(entry.Key.ToString());
					write(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IList list)
			{
				writer.WriteStartArray();
				foreach (object item in list)
				{
					write(writer, item);
				}
				writer.WriteEndArray();
			}
			else if (value is float single)
			{
				writer.WriteNumberValue(single);
			}
			else if (value is double || value is decimal)
			{
				writer.WriteNumberValue(Convert.ToDouble(value));
			}
			else if (value is IConvertible number && number.GetTypeCode() >= TypeCode.SByte && number.GetTypeCode() <= TypeCode.UInt64)
			{
				writer.WriteNumberValue(Convert.ToDecimal(value));
			}
			else
			{
				writer.WriteStringValue(value.ToString());
			}
		}
	}
}
