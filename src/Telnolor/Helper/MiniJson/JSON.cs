using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Telnolor.Helper.MiniJson
{
	/// <summary>
	/// One JSON object: its fields by name, in the order they were read or first set.
	/// <para>
	/// Values are plain objects. When text is read, a nested object becomes a JSON, an array a
	/// List&lt;object&gt;, a string a string, true/false a bool and null a null. A number whose value
	/// is whole and fits a long is boxed as a long (so "7", "7.0" and "7e0" all give 7L); any other
	/// number is boxed as a double. Callers unbox array elements directly ((long)list[i]), so the
	/// boxed type is part of the contract.
	/// </para>
	/// <para>
	/// The indexer gives null for a missing key. The typed readers (ToInt, ToLong, ToFloat,
	/// ToBoolean, ToString, ToVector3) give their default for a missing key or a null value, and
	/// convert numbers, bools and numeric text between each other.
	/// </para>
	/// </summary>
	public class JSON
	{
		// The largest magnitude up to which every whole double is exact, so it can be held as a long.
		const double MaxExactWholeDouble = 9007199254740992.0;

		Dictionary<string, object> _fields = new Dictionary<string, object>();

		/// <summary>An empty object.</summary>
		public JSON()
		{
		}

		/// <summary>
		/// Reads an object from JSON text. Throws FormatException when the text is not one well
		/// formed JSON object, and ArgumentNullException for null.
		/// </summary>
		public JSON(string text)
		{
			serialized = text;
		}

		/// <summary>The fields by name; enumeration follows the order in which they were read.</summary>
		public Dictionary<string, object> fields
		{
			get { return _fields; }
		}

		/// <summary>
		/// The value of a field, or null when it is missing. Setting stores the value as it is;
		/// the writer turns it into JSON text when the object is serialized.
		/// </summary>
		public object this[string fieldName]
		{
			get
			{
				object value;
				if (fieldName != null && _fields.TryGetValue(fieldName, out value))
				{
					return value;
				}
				return null;
			}
			set
			{
				_fields[fieldName] = value;
			}
		}

		/// <summary>
		/// The object as compact JSON text. Setting it replaces every field with the ones read from
		/// the text (same rules as the string constructor).
		/// </summary>
		public string serialized
		{
			get
			{
				return Serialize(this);
			}
			set
			{
				JSON parsed = Parser.ParseValue(value) as JSON;
				if (parsed == null)
				{
					throw new FormatException("JSON text is not an object.");
				}
				_fields = parsed._fields;
			}
		}

		/// <summary>The object as compact JSON text.</summary>
		public override string ToString()
		{
			return serialized;
		}

		#region Typed readers

		/// <summary>
		/// A field as text: a string as it is, a number in invariant form, a bool as "true"/"false",
		/// an object or array as its JSON text. Empty when the field is missing or null.
		/// </summary>
		public string ToString(string fieldName)
		{
			return ToString(fieldName, string.Empty);
		}

		public string ToString(string fieldName, string defaultValue)
		{
			object value = this[fieldName];
			if (value == null)
			{
				return defaultValue;
			}
			string text = value as string;
			if (text != null)
			{
				return text;
			}
			if (value is bool)
			{
				return (bool)value ? "true" : "false";
			}
			if (value is JSON || value is IDictionary || (value is IEnumerable && !(value is string)))
			{
				return Serialize(value);
			}
			IFormattable formattable = value as IFormattable;
			if (formattable != null && !(value is Enum))
			{
				return Writer.FormatNumber(value) ?? formattable.ToString(null, CultureInfo.InvariantCulture);
			}
			return value.ToString();
		}

		/// <summary>
		/// A field as an int; 0 when it is missing, null or not a number. A fraction is cut toward
		/// zero, numeric text is read, true/false give 1/0, and a value outside int throws
		/// OverflowException.
		/// </summary>
		public int ToInt(string fieldName)
		{
			return ToInt(fieldName, 0);
		}

		public int ToInt(string fieldName, int defaultValue)
		{
			long result;
			if (TryGetLong(this[fieldName], out result))
			{
				return checked((int)result);
			}
			return defaultValue;
		}

		/// <summary>A field as a long; 0 when it is missing, null or not a number (same rules as ToInt).</summary>
		public long ToLong(string fieldName)
		{
			return ToLong(fieldName, 0L);
		}

		public long ToLong(string fieldName, long defaultValue)
		{
			long result;
			if (TryGetLong(this[fieldName], out result))
			{
				return result;
			}
			return defaultValue;
		}

		/// <summary>A field as a float; 0 when it is missing, null or not a number.</summary>
		public float ToFloat(string fieldName)
		{
			return ToFloat(fieldName, 0f);
		}

		public float ToFloat(string fieldName, float defaultValue)
		{
			double result;
			if (TryGetDouble(this[fieldName], out result))
			{
				return (float)result;
			}
			return defaultValue;
		}

		/// <summary>
		/// A field as a bool: a bool as it is, a number as non-zero, text "true"/"false" (any case) or
		/// a number in text. False when it is missing, null or anything else.
		/// </summary>
		public bool ToBoolean(string fieldName)
		{
			return ToBoolean(fieldName, false);
		}

		public bool ToBoolean(string fieldName, bool defaultValue)
		{
			object value = this[fieldName];
			if (value is bool)
			{
				return (bool)value;
			}
			string text = value as string;
			if (text != null)
			{
				bool parsed;
				if (bool.TryParse(text.Trim(), out parsed))
				{
					return parsed;
				}
			}
			double number;
			if (value != null && TryGetDouble(value, out number))
			{
				return number != 0.0;
			}
			return defaultValue;
		}

		/// <summary>
		/// A field as a Vector3: an object with "x", "y" and "z" (a missing one is 0), as the
		/// Vector3 and Vector2 conversions write it, or an array of up to three numbers. Vector3.zero
		/// when the field is missing or of another kind.
		/// </summary>
		public Vector3 ToVector3(string fieldName)
		{
			return ToVector3(fieldName, Vector3.zero);
		}

		public Vector3 ToVector3(string fieldName, Vector3 defaultValue)
		{
			object value = this[fieldName];
			JSON obj = value as JSON;
			if (obj != null)
			{
				return new Vector3(obj.ToFloat("x"), obj.ToFloat("y"), obj.ToFloat("z"));
			}
			IList list = value as IList;
			if (list != null)
			{
				Vector3 result = Vector3.zero;
				double number;
				if (list.Count > 0 && TryGetDouble(list[0], out number)) result.x = (float)number;
				if (list.Count > 1 && TryGetDouble(list[1], out number)) result.y = (float)number;
				if (list.Count > 2 && TryGetDouble(list[2], out number)) result.z = (float)number;
				return result;
			}
			return defaultValue;
		}

		#endregion

		#region Conversions

		/// <summary>An object {"x":…,"y":…} holding the components as floats.</summary>
		public static explicit operator JSON(Vector2 value)
		{
			JSON json = new JSON();
			json["x"] = value.x;
			json["y"] = value.y;
			return json;
		}

		/// <summary>An object {"x":…,"y":…,"z":…} holding the components as floats.</summary>
		public static explicit operator JSON(Vector3 value)
		{
			JSON json = new JSON();
			json["x"] = value.x;
			json["y"] = value.y;
			json["z"] = value.z;
			return json;
		}

		/// <summary>
		/// Reads "x" and "y" (a missing one is 0). A null JSON throws, as unboxing a null would.
		/// </summary>
		public static explicit operator Vector2(JSON value)
		{
			if (value == null)
			{
				throw new InvalidCastException("A null JSON has no Vector2 value.");
			}
			return new Vector2(value.ToFloat("x"), value.ToFloat("y"));
		}

		#endregion

		#region Static reading and writing

		/// <summary>
		/// Writes a value as compact JSON text: JSON objects and dictionaries as objects (keys as
		/// text), lists and other enumerables as arrays, strings escaped, numbers in invariant form
		/// (NaN and infinities as null), bools, enums as their number, Vector2/Vector3/Color as
		/// objects of their components, null as null, anything else as its ToString() text.
		/// </summary>
		public static string Serialize(object value)
		{
			StringBuilder builder = new StringBuilder();
			Writer.WriteValue(builder, value, 0);
			return builder.ToString();
		}

		/// <summary>
		/// Reads JSON text that holds one array. Throws FormatException when it is not a well formed
		/// array, and ArgumentNullException for null.
		/// </summary>
		public static List<object> ParseArray(string text)
		{
			List<object> list = Parser.ParseValue(text) as List<object>;
			if (list == null)
			{
				throw new FormatException("JSON text is not an array.");
			}
			return list;
		}

		#endregion

		#region Number helpers

		static bool TryGetLong(object value, out long result)
		{
			result = 0L;
			if (value == null)
			{
				return false;
			}
			if (value is long) { result = (long)value; return true; }
			if (value is int) { result = (int)value; return true; }
			if (value is short) { result = (short)value; return true; }
			if (value is byte) { result = (byte)value; return true; }
			if (value is sbyte) { result = (sbyte)value; return true; }
			if (value is ushort) { result = (ushort)value; return true; }
			if (value is uint) { result = (uint)value; return true; }
			if (value is ulong) { result = checked((long)(ulong)value); return true; }
			if (value is bool) { result = (bool)value ? 1L : 0L; return true; }
			if (value is double || value is float || value is decimal)
			{
				double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				if (double.IsNaN(number) || double.IsInfinity(number))
				{
					return false;
				}
				result = checked((long)number);
				return true;
			}
			if (value is Enum)
			{
				result = Convert.ToInt64(value, CultureInfo.InvariantCulture);
				return true;
			}
			string text = value as string;
			if (text != null)
			{
				text = text.Trim();
				if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				{
					return true;
				}
				double number;
				if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
					&& !double.IsNaN(number) && !double.IsInfinity(number))
				{
					result = checked((long)number);
					return true;
				}
				result = 0L;
			}
			return false;
		}

		static bool TryGetDouble(object value, out double result)
		{
			result = 0.0;
			if (value == null)
			{
				return false;
			}
			if (value is bool)
			{
				result = (bool)value ? 1.0 : 0.0;
				return true;
			}
			string text = value as string;
			if (text != null)
			{
				return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
			}
			if (value is IConvertible && (value.GetType().IsPrimitive || value is decimal || value is Enum))
			{
				result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				return true;
			}
			return false;
		}

		#endregion

		/// <summary>Reads JSON text (RFC 8259) into JSON, List&lt;object&gt;, string, long, double, bool and null.</summary>
		sealed class Parser
		{
			readonly string m_text;
			int m_pos;

			Parser(string text)
			{
				m_text = text;
			}

			/// <summary>Reads the one value that the whole text holds.</summary>
			public static object ParseValue(string text)
			{
				if (text == null)
				{
					throw new ArgumentNullException("text");
				}
				Parser parser = new Parser(text);
				// A leading byte order mark is not part of the text.
				if (parser.m_text.Length > 0 && parser.m_text[0] == '\uFEFF')
				{
					parser.m_pos = 1;
				}
				parser.SkipWhitespace();
				object value = parser.ReadValue(0);
				parser.SkipWhitespace();
				if (parser.m_pos < parser.m_text.Length)
				{
					throw parser.Error("unexpected text after the value");
				}
				return value;
			}

			FormatException Error(string what)
			{
				return new FormatException(string.Format("Invalid JSON at position {0}: {1}.", m_pos, what));
			}

			void SkipWhitespace()
			{
				while (m_pos < m_text.Length)
				{
					char c = m_text[m_pos];
					if (c == ' ' || c == '\t' || c == '\n' || c == '\r')
					{
						m_pos++;
					}
					else
					{
						break;
					}
				}
			}

			object ReadValue(int depth)
			{
				if (depth > 512)
				{
					throw Error("nested too deeply");
				}
				if (m_pos >= m_text.Length)
				{
					throw Error("unexpected end of text");
				}
				char c = m_text[m_pos];
				switch (c)
				{
					case '{':
						return ReadObject(depth);
					case '[':
						return ReadArray(depth);
					case '"':
						return ReadString();
					case 't':
						ReadWord("true");
						return true;
					case 'f':
						ReadWord("false");
						return false;
					case 'n':
						ReadWord("null");
						return null;
					default:
						if (c == '-' || (c >= '0' && c <= '9'))
						{
							return ReadNumber();
						}
						throw Error("unexpected character '" + c + "'");
				}
			}

			void ReadWord(string word)
			{
				if (string.CompareOrdinal(m_text, m_pos, word, 0, word.Length) != 0)
				{
					throw Error("expected " + word);
				}
				m_pos += word.Length;
			}

			JSON ReadObject(int depth)
			{
				JSON obj = new JSON();
				m_pos++; // {
				SkipWhitespace();
				if (m_pos < m_text.Length && m_text[m_pos] == '}')
				{
					m_pos++;
					return obj;
				}
				while (true)
				{
					SkipWhitespace();
					if (m_pos >= m_text.Length || m_text[m_pos] != '"')
					{
						throw Error("expected a field name");
					}
					string name = ReadString();
					SkipWhitespace();
					if (m_pos >= m_text.Length || m_text[m_pos] != ':')
					{
						throw Error("expected ':'");
					}
					m_pos++;
					SkipWhitespace();
					// A repeated name keeps its first position and takes the last value.
					obj._fields[name] = ReadValue(depth + 1);
					SkipWhitespace();
					if (m_pos >= m_text.Length)
					{
						throw Error("unexpected end of text in an object");
					}
					char c = m_text[m_pos++];
					if (c == '}')
					{
						return obj;
					}
					if (c != ',')
					{
						m_pos--;
						throw Error("expected ',' or '}'");
					}
				}
			}

			List<object> ReadArray(int depth)
			{
				List<object> list = new List<object>();
				m_pos++; // [
				SkipWhitespace();
				if (m_pos < m_text.Length && m_text[m_pos] == ']')
				{
					m_pos++;
					return list;
				}
				while (true)
				{
					SkipWhitespace();
					list.Add(ReadValue(depth + 1));
					SkipWhitespace();
					if (m_pos >= m_text.Length)
					{
						throw Error("unexpected end of text in an array");
					}
					char c = m_text[m_pos++];
					if (c == ']')
					{
						return list;
					}
					if (c != ',')
					{
						m_pos--;
						throw Error("expected ',' or ']'");
					}
				}
			}

			string ReadString()
			{
				m_pos++; // opening quote
				StringBuilder builder = null;
				int runStart = m_pos;
				while (true)
				{
					if (m_pos >= m_text.Length)
					{
						throw Error("unterminated string");
					}
					char c = m_text[m_pos];
					if (c == '"')
					{
						string result;
						if (builder == null)
						{
							result = m_text.Substring(runStart, m_pos - runStart);
						}
						else
						{
							builder.Append(m_text, runStart, m_pos - runStart);
							result = builder.ToString();
						}
						m_pos++;
						return result;
					}
					if (c < ' ')
					{
						throw Error("control character in a string");
					}
					if (c != '\\')
					{
						m_pos++;
						continue;
					}

					if (builder == null)
					{
						builder = new StringBuilder();
					}
					builder.Append(m_text, runStart, m_pos - runStart);
					m_pos++; // backslash
					if (m_pos >= m_text.Length)
					{
						throw Error("unterminated escape");
					}
					char escape = m_text[m_pos++];
					switch (escape)
					{
						case '"': builder.Append('"'); break;
						case '\\': builder.Append('\\'); break;
						case '/': builder.Append('/'); break;
						case 'b': builder.Append('\b'); break;
						case 'f': builder.Append('\f'); break;
						case 'n': builder.Append('\n'); break;
						case 'r': builder.Append('\r'); break;
						case 't': builder.Append('\t'); break;
						case 'u':
							// Surrogate pairs arrive as two escapes, one UTF-16 unit each, and are kept so.
							builder.Append(ReadHex4());
							break;
						default:
							m_pos--;
							throw Error("unknown escape '\\" + escape + "'");
					}
					runStart = m_pos;
				}
			}

			char ReadHex4()
			{
				if (m_pos + 4 > m_text.Length)
				{
					throw Error("short \\u escape");
				}
				int code = 0;
				for (int i = 0; i < 4; i++)
				{
					char h = m_text[m_pos++];
					int digit;
					if (h >= '0' && h <= '9') digit = h - '0';
					else if (h >= 'a' && h <= 'f') digit = h - 'a' + 10;
					else if (h >= 'A' && h <= 'F') digit = h - 'A' + 10;
					else
					{
						m_pos--;
						throw Error("bad hex digit in \\u escape");
					}
					code = (code << 4) | digit;
				}
				return (char)code;
			}

			object ReadNumber()
			{
				int start = m_pos;
				bool isWhole = true;
				if (m_text[m_pos] == '-')
				{
					m_pos++;
				}
				if (m_pos >= m_text.Length || !IsDigit(m_text[m_pos]))
				{
					throw Error("expected a digit");
				}
				if (m_text[m_pos] == '0')
				{
					m_pos++;
				}
				else
				{
					while (m_pos < m_text.Length && IsDigit(m_text[m_pos])) m_pos++;
				}
				if (m_pos < m_text.Length && m_text[m_pos] == '.')
				{
					isWhole = false;
					m_pos++;
					if (m_pos >= m_text.Length || !IsDigit(m_text[m_pos]))
					{
						throw Error("expected a digit after '.'");
					}
					while (m_pos < m_text.Length && IsDigit(m_text[m_pos])) m_pos++;
				}
				if (m_pos < m_text.Length && (m_text[m_pos] == 'e' || m_text[m_pos] == 'E'))
				{
					isWhole = false;
					m_pos++;
					if (m_pos < m_text.Length && (m_text[m_pos] == '+' || m_text[m_pos] == '-')) m_pos++;
					if (m_pos >= m_text.Length || !IsDigit(m_text[m_pos]))
					{
						throw Error("expected a digit in the exponent");
					}
					while (m_pos < m_text.Length && IsDigit(m_text[m_pos])) m_pos++;
				}

				string literal = m_text.Substring(start, m_pos - start);
				if (isWhole)
				{
					long whole;
					if (long.TryParse(literal, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
					{
						return whole;
					}
				}
				double number = double.Parse(literal, NumberStyles.Float, CultureInfo.InvariantCulture);
				// "3.0" or "1e3" still names a whole number; it is kept as a long like "3" when that is exact.
				if (!isWhole && Math.Floor(number) == number && Math.Abs(number) <= MaxExactWholeDouble)
				{
					return (long)number;
				}
				return number;
			}

			static bool IsDigit(char c)
			{
				return c >= '0' && c <= '9';
			}
		}

		/// <summary>Writes values as compact JSON text.</summary>
		static class Writer
		{
			public static void WriteValue(StringBuilder builder, object value, int depth)
			{
				if (depth > 512)
				{
					throw new InvalidOperationException("JSON value nested too deeply (or refers to itself).");
				}
				if (value == null)
				{
					builder.Append("null");
					return;
				}
				string text = value as string;
				if (text != null)
				{
					WriteString(builder, text);
					return;
				}
				if (value is bool)
				{
					builder.Append((bool)value ? "true" : "false");
					return;
				}
				JSON json = value as JSON;
				if (json != null)
				{
					WriteObject(builder, json._fields, depth);
					return;
				}
				if (value is char)
				{
					WriteString(builder, value.ToString());
					return;
				}
				if (value is Enum)
				{
					builder.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
					return;
				}
				string number = FormatNumber(value);
				if (number != null)
				{
					builder.Append(number);
					return;
				}
				if (value is Vector2)
				{
					WriteValue(builder, (JSON)(Vector2)value, depth);
					return;
				}
				if (value is Vector3)
				{
					WriteValue(builder, (JSON)(Vector3)value, depth);
					return;
				}
				if (value is Color)
				{
					Color color = (Color)value;
					JSON components = new JSON();
					components["r"] = color.r;
					components["g"] = color.g;
					components["b"] = color.b;
					components["a"] = color.a;
					WriteValue(builder, components, depth);
					return;
				}
				IDictionary dictionary = value as IDictionary;
				if (dictionary != null)
				{
					WriteDictionary(builder, dictionary, depth);
					return;
				}
				IEnumerable sequence = value as IEnumerable;
				if (sequence != null)
				{
					builder.Append('[');
					bool first = true;
					foreach (object item in sequence)
					{
						if (!first)
						{
							builder.Append(',');
						}
						first = false;
						WriteValue(builder, item, depth + 1);
					}
					builder.Append(']');
					return;
				}
				if (value is DateTime)
				{
					WriteString(builder, ((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
					return;
				}
				WriteString(builder, value.ToString());
			}

			/// <summary>The invariant JSON text of a boxed number, or null when the value is not a number.</summary>
			public static string FormatNumber(object value)
			{
				if (value is long) return ((long)value).ToString(CultureInfo.InvariantCulture);
				if (value is int) return ((int)value).ToString(CultureInfo.InvariantCulture);
				if (value is short) return ((short)value).ToString(CultureInfo.InvariantCulture);
				if (value is byte) return ((byte)value).ToString(CultureInfo.InvariantCulture);
				if (value is sbyte) return ((sbyte)value).ToString(CultureInfo.InvariantCulture);
				if (value is ushort) return ((ushort)value).ToString(CultureInfo.InvariantCulture);
				if (value is uint) return ((uint)value).ToString(CultureInfo.InvariantCulture);
				if (value is ulong) return ((ulong)value).ToString(CultureInfo.InvariantCulture);
				if (value is decimal) return ((decimal)value).ToString(CultureInfo.InvariantCulture);
				if (value is double)
				{
					double d = (double)value;
					if (double.IsNaN(d) || double.IsInfinity(d)) return "null";
					return d.ToString("R", CultureInfo.InvariantCulture);
				}
				if (value is float)
				{
					float f = (float)value;
					if (float.IsNaN(f) || float.IsInfinity(f)) return "null";
					return f.ToString("R", CultureInfo.InvariantCulture);
				}
				return null;
			}

			static void WriteObject(StringBuilder builder, Dictionary<string, object> fields, int depth)
			{
				builder.Append('{');
				bool first = true;
				foreach (KeyValuePair<string, object> field in fields)
				{
					if (!first)
					{
						builder.Append(',');
					}
					first = false;
					WriteString(builder, field.Key);
					builder.Append(':');
					WriteValue(builder, field.Value, depth + 1);
				}
				builder.Append('}');
			}

			static void WriteDictionary(StringBuilder builder, IDictionary dictionary, int depth)
			{
				builder.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in dictionary)
				{
					if (!first)
					{
						builder.Append(',');
					}
					first = false;
					string key = entry.Key as string;
					if (key == null)
					{
						IFormattable formattable = entry.Key as IFormattable;
						key = formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : entry.Key.ToString();
					}
					WriteString(builder, key);
					builder.Append(':');
					WriteValue(builder, entry.Value, depth + 1);
				}
				builder.Append('}');
			}

			static void WriteString(StringBuilder builder, string text)
			{
				builder.Append('"');
				int runStart = 0;
				for (int i = 0; i < text.Length; i++)
				{
					char c = text[i];
					string escape = null;
					switch (c)
					{
						case '"': escape = "\\\""; break;
						case '\\': escape = "\\\\"; break;
						case '\b': escape = "\\b"; break;
						case '\f': escape = "\\f"; break;
						case '\n': escape = "\\n"; break;
						case '\r': escape = "\\r"; break;
						case '\t': escape = "\\t"; break;
						default:
							// Other control characters, and the two line separators that break script
							// readers, go out as \u escapes.
							if (c < ' ' || c == '\u2028' || c == '\u2029')
							{
								escape = "\\u" + ((int)c).ToString("x4", CultureInfo.InvariantCulture);
							}
							break;
					}
					if (escape != null)
					{
						builder.Append(text, runStart, i - runStart);
						builder.Append(escape);
						runStart = i + 1;
					}
				}
				builder.Append(text, runStart, text.Length - runStart);
				builder.Append('"');
			}
		}
	}
}
