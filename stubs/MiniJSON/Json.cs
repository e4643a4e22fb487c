// Replacement for MiniJSON (namespace MiniJSON), on System.Text.Json: objects are read as
// Dictionary<string, object>, arrays as List<object>, integers as long and other numbers as double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON {
	public static class Json {
		/// <summary>
		/// Null for null or invalid text.
		/// </summary>
		public static object Deserialize(string json) {
			if (json == null) {
				return null;
			}
			try {
				using (JsonDocument document = JsonDocument.Parse(json)) {
					return read(document.RootElement);
				}
			} catch (JsonException) {
				return null;
			}
		}

		private static object read(JsonElement element) {
			switch (element.ValueKind) {
				case JsonValueKind.Object:
					Dictionary<string, object> map = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject()) {
						map[property.Name] = read(property.Value);
					}
					return map;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray()) {
						list.Add(read(item));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					return element.TryGetInt64(out long integer) ? (object)integer : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object obj) {
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
				write(writer, obj);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		/// <summary>
		/// Dictionaries, lists and arrays, strings, numbers, bools and null; anything else as its text.
		/// </summary>
		private static void write(Utf8JsonWriter writer, object value) {
			switch (value) {
				case null:
					writer.WriteNullValue();
					break;
				case string text:
					writer.WriteStringValue(text);
					break;
				case bool flag:
					writer.WriteBooleanValue(flag);
					break;
				case IDictionary map:
					writer.WriteStartObject();
					foreach (DictionaryEntry entry in map) {
						writer.WritePropertyName(entry.Key.ToString());
						write(writer, entry.Value);
					}
					writer.WriteEndObject();
					break;
				// Any enumerable becomes an array here; MiniJSON makes arrays only of IList values
				// and writes other objects as their quoted text.
				case IEnumerable list:
					writer.WriteStartArray();
					foreach (object item in list) {
						write(writer, item);
					}
					writer.WriteEndArray();
					break;
				case float or double:
					writer.WriteNumberValue(Convert.ToDouble(value));
					break;
				case sbyte or byte or short or ushort or int or uint or long or ulong or decimal:
					writer.WriteNumberValue(Convert.ToDecimal(value));
					break;
				default:
					writer.WriteStringValue(value.ToString());
					break;
			}
		}
	}
}
