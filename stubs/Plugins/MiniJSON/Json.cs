// MiniJSON stand-in: Json.Deserialize reads JSON with System.Text.Json into MiniJSON's shapes (Dictionary<string,object>, List<object>, long, double, string, bool, null); Json.Serialize writes them back the way MiniJSON does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		private static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		// Text that is not JSON gives null, as MiniJSON's parser does.
		public static object Deserialize(string json)
		{
			if (json == null) {
				return null;
			}
			try {
				// JsonDocument accepts exactly one value, so text with anything after the first
				// value gives null here. MiniJSON instead returns that first value and ignores the
				// rest.
				using (JsonDocument document = JsonDocument.Parse(json, options)) {
					return ToObject(document.RootElement);
				}
			}
			catch (JsonException) {
				return null;
			}
		}

		private static object ToObject(JsonElement element)
		{
			switch (element.ValueKind) {
			case JsonValueKind.Object:
				var table = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject()) {
					table[property.Name] = ToObject(property.Value);
				}
				return table;
			case JsonValueKind.Array:
				var array = new List<object>();
				foreach (JsonElement item in element.EnumerateArray()) {
					array.Add(ToObject(item));
				}
				return array;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				// As in MiniJSON, a number written without a '.' is a long and any other is a double.
				long parsedInt;
				// A number with no '.' that does not fit a long, such as 1e5 or
				// 99999999999999999999, falls through to a double here. MiniJSON's long parse
				// gives 0 for it.
				if (element.GetRawText().IndexOf('.') == -1 && element.TryGetInt64(out parsedInt)) {
					return parsedInt;
				}
				return element.GetDouble();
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
			var builder = new StringBuilder();
			SerializeValue(obj, builder);
			return builder.ToString();
		}

		private static void SerializeValue(object value, StringBuilder builder)
		{
			if (value == null) {
				builder.Append("null");
			} else if (value is string) {
				SerializeString((string)value, builder);
			} else if (value is bool) {
				builder.Append((bool)value ? "true" : "false");
			} else if (value is IList) {
				builder.Append('[');
				bool first = true;
				foreach (object item in (IList)value) {
					if (!first) {
						builder.Append(',');
					}
					SerializeValue(item, builder);
					first = false;
				}
				builder.Append(']');
			} else if (value is IDictionary) {
				builder.Append('{');
				bool first = true;
				IDictionary dictionary = (IDictionary)value;
				foreach (object key in dictionary.Keys) {
					if (!first) {
						builder.Append(',');
					}
					SerializeString(key.ToString(), builder);
					builder.Append(':');
					SerializeValue(dictionary[key], builder);
					first = false;
				}
				builder.Append('}');
			} else if (value is char) {
				SerializeString(new string((char)value, 1), builder);
			} else if (value is float) {
				builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
			} else if (value is int || value is uint || value is long || value is sbyte || value is byte || value is short || value is ushort || value is ulong) {
				builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			} else if (value is double || value is decimal) {
				builder.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
			} else {
				// Enums and any other object go as their ToString().
				SerializeString(value.ToString(), builder);
			}
		}

		private static void SerializeString(string text, StringBuilder builder)
		{
			builder.Append('\"');
			foreach (char c in text) {
				switch (c) {
				case '"': builder.Append("\\\""); break;
				case '\\': builder.Append("\\\\"); break;
				case '\b': builder.Append("\\b"); break;
				case '\f': builder.Append("\\f"); break;
				case '\n': builder.Append("\\n"); break;
				case '\r': builder.Append("\\r"); break;
				case '\t': builder.Append("\\t"); break;
				default:
					if (c >= ' ' && c <= '~') {
						builder.Append(c);
					} else {
						builder.Append("\\u").Append(((int)c).ToString("x4"));
					}
					break;
				}
			}
			builder.Append('\"');
		}
	}
}
