/*
 * Converts text to a value of a runtime type by branching on that type: nullable, string or
 * object, array and List<T>, bool, enum, floating point, other primitives, Unity vectors and
 * colours, Type, and last any IConvertible. A collection is split into entries by SplitList and
 * passed to the list overload, which converts each entry with the single-text overload, so a
 * "(1,2,3)" entry reaches the vector parser whole. Vectors and colours share TryParseComponents
 * for their numbers, and enums combine flag names in TryParseEnum. Most failures return false with
 * the type's default, or null for reference types, and no state is kept between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Telnolor.Helper
{
	/// <summary>
	/// Turns the text of a settings entry or of a console argument into a value of the asked type.
	/// Numbers use the invariant culture ("0.5", a trailing 'f' is allowed). Booleans accept
	/// true/false, 1/0, yes/no and on/off. Enums take a member name (case-insensitive), a number, or
	/// flag names joined by '|'. Vectors and colours take "(X=1,Y=2,Z=3)", "(1,2,3)" or "1,2,3";
	/// colours also "(R=1,G=0,B=0,A=1)" and "#RRGGBB" / "#RRGGBBAA". Arrays and lists are built
	/// from a list of entries, one element an entry.
	/// </summary>
	public static class NxConfigValueConverter
	{
		/// <summary>
		/// Converts one text to the type. Returns false (and the type's default) when the text
		/// does not fit the type.
		/// </summary>
		public static bool TryConvert(string text, Type type, out object value)
		{
			value = null;
			if (type == null)
				return false;

			if (text == null)
			{
				// A null text gives a value type its default and fails (int gives 0 and false),
				// but gives a reference type null and succeeds.
				value = type.IsValueType ? Activator.CreateInstance(type) : null;
				return !type.IsValueType;
			}

			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				// A blank text succeeds for a nullable type and leaves value null, as set at the
				// start.
				if (text.Trim().Length == 0)
					return true;
				return TryConvert(text, underlying, out value);
			}

			if (type == typeof(string) || type == typeof(object))
			{
				// Strings keep their blanks, and only a quote pair at both very ends is removed,
				// so ' "a" ' with outer spaces stays as written.
				value = Unquote(text);
				return true;
			}

			// Trimming comes before unquoting, so '  "5"  ' becomes 5 for the checks below.
			string trimmed = Unquote(text.Trim());

			if (type.IsArray)
			{
				// SplitList cuts the text into entries, and the list overload converts them one by
				// one.
				List<string> parts = SplitList(trimmed);
				return TryConvert(parts, type, out value);
			}
			if (IsList(type))
			{
				List<string> parts = SplitList(trimmed);
				return TryConvert(parts, type, out value);
			}

			if (type == typeof(bool))
			{
				bool b;
				if (TryParseBool(trimmed, out b))
				{
					value = b;
					return true;
				}
				value = false;
				return false;
			}

			if (type.IsEnum)
				return TryParseEnum(trimmed, type, out value);

			if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
			{
				string number = trimmed;
				// One trailing 'f' or 'd' is dropped ("0.5f" becomes "0.5"); the number is parsed
				// as a double and then changed to the asked type.
				if (number.EndsWith("f", StringComparison.OrdinalIgnoreCase) || number.EndsWith("d", StringComparison.OrdinalIgnoreCase))
					number = number.Substring(0, number.Length - 1);
				double d;
				if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				{
					value = Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
					return true;
				}
				value = Activator.CreateInstance(type);
				return false;
			}

			if (type.IsPrimitive)
			{
				// Integers and char: a whole number in range, or a single character for char.
				if (type == typeof(char))
				{
					if (trimmed.Length == 1)
					{
						value = trimmed[0];
						return true;
					}
					value = '\0';
					return false;
				}
				try
				{
					decimal whole;
					// Integer style allows a sign and surrounding blanks but no decimal point, so
					// "3.0" fails. A number out of the type's range makes ChangeType throw
					// OverflowException, which is caught: "300" as byte gives 0 and false.
					if (decimal.TryParse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
					{
						value = Convert.ChangeType(whole, type, CultureInfo.InvariantCulture);
						return true;
					}
				}
				catch (OverflowException)
				{
				}
				value = Activator.CreateInstance(type);
				return false;
			}

			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4))
			{
				float[] v;
				int count = type == typeof(Vector2) ? 2 : (type == typeof(Vector3) ? 3 : 4);
				// Vector components that are not given are 0, W included, because the last default
				// passed is 0.
				if (TryParseComponents(trimmed, new string[] { "X", "Y", "Z", "W" }, count, 0f, out v))
				{
					if (type == typeof(Vector2))
						value = new Vector2(v[0], v[1]);
					else if (type == typeof(Vector3))
						value = new Vector3(v[0], v[1], v[2]);
					else
						value = new Vector4(v[0], v[1], v[2], v[3]);
					return true;
				}
				value = Activator.CreateInstance(type);
				return false;
			}

			if (type == typeof(Color) || type == typeof(Color32))
			{
				Color c;
				if (TryParseColor(trimmed, out c))
				{
					// Color32 comes from Unity's Color-to-Color32 conversion, which scales the 0-1
					// components to 0-255.
					value = type == typeof(Color) ? (object)c : (object)(Color32)c;
					return true;
				}
				value = Activator.CreateInstance(type);
				return false;
			}

			if (type == typeof(Type))
			{
				Type found = FindType(trimmed);
				value = found;
				// An empty name counts as success with a null Type, while a name that is not found
				// fails.
				return found != null || trimmed.Length == 0;
			}

			if (typeof(IConvertible).IsAssignableFrom(type))
			{
				try
				{
					// This is the last resort for other IConvertible types, parsed with the
					// invariant culture; any exception counts as failure.
					value = Convert.ChangeType(trimmed, type, CultureInfo.InvariantCulture);
					return true;
				}
				catch (Exception)
				{
				}
			}

			value = type.IsValueType ? Activator.CreateInstance(type) : null;
			return false;
		}

		/// <summary>
		/// Converts a list of entries: an array or List&lt;T&gt; gets one element an entry; any
		/// other type takes the last entry.
		/// </summary>
		public static bool TryConvert(IList<string> texts, Type type, out object value)
		{
			value = null;
			if (type == null)
				return false;

			// Only arrays and List<T> have an element type. Any other type converts the last
			// entry, so {"1","2"} as int gives 2, and an empty or null list converts null.
			Type elementType = type.IsArray ? type.GetElementType() : (IsList(type) ? type.GetGenericArguments()[0] : null);
			if (elementType == null)
			{
				string last = texts != null && texts.Count > 0 ? texts[texts.Count - 1] : null;
				return TryConvert(last, type, out value);
			}

			int count = texts != null ? texts.Count : 0;
			bool ok = true;
			IList list;
			if (type.IsArray)
				list = Array.CreateInstance(elementType, count);
			else
				list = (IList)Activator.CreateInstance(type);

			for (int i = 0; i < count; ++i)
			{
				object element;
				// An element that fails is still stored as its default and the loop goes on, so
				// value holds the whole collection while the result is false.
				if (!TryConvert(texts[i], elementType, out element))
					ok = false;
				if (type.IsArray)
					list[i] = element;
				else
					list.Add(element);
			}
			value = list;
			return ok;
		}

		// Finds a type by its full name (or its plain name when that is unique) in the loaded
		// assemblies.
		static Type FindType(string typeName)
		{
			if (string.IsNullOrEmpty(typeName))
				return null;

			// Type.GetType resolves assembly-qualified names and names from the calling assembly
			// or the core library; the loaded assemblies are searched next.
			Type found = Type.GetType(typeName, false);
			if (found != null)
				return found;

			System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			for (int i = 0; i < assemblies.Length; ++i)
			{
				found = assemblies[i].GetType(typeName, false);
				if (found != null)
					return found;
			}

			// A plain-name match must be unique: two types named the same in different namespaces
			// give null.
			Type byName = null;
			for (int i = 0; i < assemblies.Length; ++i)
			{
				Type[] types;
				try
				{
					types = assemblies[i].GetTypes();
				}
				catch (System.Reflection.ReflectionTypeLoadException e)
				{
					// When some types fail to load, e.Types holds null in their places, hence the
					// null check below.
					types = e.Types;
				}
				for (int j = 0; j < types.Length; ++j)
				{
					if (types[j] != null && types[j].Name == typeName)
					{
						if (byName != null && byName != types[j])
							return null;
						byName = types[j];
					}
				}
			}
			return byName;
		}

		static bool TryParseBool(string text, out bool value)
		{
			value = false;
			if (text == null)
				return false;

			string t = text.Trim();
			// Words are case-insensitive, but digits must be exactly "1" or "0", so "2" fails.
			if (string.Equals(t, "true", StringComparison.OrdinalIgnoreCase) || t == "1"
				|| string.Equals(t, "yes", StringComparison.OrdinalIgnoreCase) || string.Equals(t, "on", StringComparison.OrdinalIgnoreCase))
			{
				value = true;
				return true;
			}
			if (string.Equals(t, "false", StringComparison.OrdinalIgnoreCase) || t == "0"
				|| string.Equals(t, "no", StringComparison.OrdinalIgnoreCase) || string.Equals(t, "off", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			return false;
		}

		static bool TryParseEnum(string text, Type type, out object value)
		{
			// The enum's zero value is what a failure returns.
			value = Activator.CreateInstance(type);
			if (text.Length == 0)
				return false;

			long number;
			// A number is taken as it is, even one that names no member: "7" gives the value 7.
			if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				value = Enum.ToObject(type, number);
				return true;
			}

			// Flags are joined by '|' (or ','), each by name.
			string[] names = text.Split('|', ',');
			long bits = 0;
			for (int i = 0; i < names.Length; ++i)
			{
				string name = names[i].Trim();
				// "EnumType.Member" is accepted as well.
				int dot = name.LastIndexOf('.');
				// For "EnumType.Member", only the text after the last dot is compared.
				if (dot >= 0)
					name = name.Substring(dot + 1);

				bool found = false;
				string[] members = Enum.GetNames(type);
				for (int j = 0; j < members.Length; ++j)
				{
					if (string.Equals(members[j], name, StringComparison.OrdinalIgnoreCase))
					{
						bits |= Convert.ToInt64(Enum.Parse(type, members[j]), CultureInfo.InvariantCulture);
						found = true;
						break;
					}
				}
				// One unknown or empty name fails the whole text, so "A|" fails.
				if (!found)
					return false;
			}
			value = Enum.ToObject(type, bits);
			return true;
		}

		static bool TryParseColor(string text, out Color color)
		{
			color = Color.white;
			if (text.StartsWith("#", StringComparison.Ordinal))
			{
				// Digits come in pairs as RR GG BB, with an optional AA; six digits leave alpha at
				// 255. "#FF8000" gives (1, 0.502, 0, 1).
				string hex = text.Substring(1);
				if (hex.Length != 6 && hex.Length != 8)
					return false;
				byte[] bytes = new byte[4] { 255, 255, 255, 255 };
				for (int i = 0; i < hex.Length / 2; ++i)
				{
					if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
						return false;
				}
				color = new Color(bytes[0] / 255f, bytes[1] / 255f, bytes[2] / 255f, bytes[3] / 255f);
				return true;
			}

			float[] c;
			// A colour needs at least three components, and alpha defaults to 1.
			if (!TryParseComponents(text, new string[] { "R", "G", "B", "A" }, 4, 1f, out c))
				return false;
			// Components written as bytes (any above 1) are taken as 0-255.
			if (c[0] > 1f || c[1] > 1f || c[2] > 1f || c[3] > 1f)
			{
				for (int i = 0; i < 4; ++i)
					c[i] /= 255f;
			}
			color = new Color(c[0], c[1], c[2], c[3]);
			return true;
		}

		/// <summary>
		/// Reads "(X=1,Y=2)" (named, any order, missing ones 0 or missingValue for the last) or
		/// "(1,2)" / "1,2" (in order). At least count - 1 components must be given.
		/// </summary>
		static bool TryParseComponents(string text, string[] names, int count, float lastDefault, out float[] values)
		{
			values = new float[count];
			for (int i = 0; i < count; ++i)
				values[i] = 0f;
			if (count == 4)
				values[3] = lastDefault;

			string t = text.Trim();
			// Only one pair of outer parentheses is removed.
			if (t.StartsWith("(", StringComparison.Ordinal) && t.EndsWith(")", StringComparison.Ordinal))
				t = t.Substring(1, t.Length - 2);
			if (t.Trim().Length == 0)
				return false;

			string[] parts = t.Split(',');
			// More parts than components fails, so "1,2,3" is not a Vector2.
			if (parts.Length > count)
				return false;

			int given = 0;
			for (int i = 0; i < parts.Length; ++i)
			{
				string part = parts[i].Trim();
				int index = i;
				// A "Name=" part goes to the slot of that name; a part without '=' goes to its
				// position, so both forms can be mixed.
				int eq = part.IndexOf('=');
				if (eq >= 0)
				{
					string key = part.Substring(0, eq).Trim();
					part = part.Substring(eq + 1).Trim();
					index = -1;
					for (int n = 0; n < count; ++n)
					{
						if (string.Equals(names[n], key, StringComparison.OrdinalIgnoreCase))
						{
							index = n;
							break;
						}
					}
					if (index < 0)
						return false;
				}
				if (part.EndsWith("f", StringComparison.OrdinalIgnoreCase))
					part = part.Substring(0, part.Length - 1);
				float f;
				if (!float.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
					return false;
				values[index] = f;
				++given;
			}
			// At least count - 1 components are needed, with never fewer than 1: "1,2" is a valid
			// Vector3 with Z = 0.
			return given >= Math.Max(1, count - 1);
		}

		/// <summary>
		/// Splits "(a,b,c)" or "a,b,c" at the top-level commas, keeping "(1,2,3)" elements and
		/// quoted texts whole. An empty text is an empty list.
		/// </summary>
		static List<string> SplitList(string text)
		{
			List<string> parts = new List<string>();
			string t = text.Trim();
			if (t.Length == 0)
				return parts;
			// The outer parentheses are removed only when the first one closes at the very end, so
			// "(1,2),(3,4)" keeps both groups as ["(1,2)", "(3,4)"].
			if (t.StartsWith("(", StringComparison.Ordinal) && t.EndsWith(")", StringComparison.Ordinal) && MatchingParen(t, 0) == t.Length - 1)
				t = t.Substring(1, t.Length - 2);

			int depth = 0;
			bool quoted = false;
			int start = 0;
			// Commas split only at depth 0 outside quotes; each entry keeps its quotes until
			// Unquote removes one outer pair.
			for (int i = 0; i < t.Length; ++i)
			{
				char ch = t[i];
				if (ch == '"')
					quoted = !quoted;
				else if (!quoted && ch == '(')
					++depth;
				else if (!quoted && ch == ')')
					--depth;
				else if (!quoted && depth == 0 && ch == ',')
				{
					parts.Add(Unquote(t.Substring(start, i - start).Trim()));
					start = i + 1;
				}
			}
			// The last entry is always added, so "a," gives ["a", ""].
			parts.Add(Unquote(t.Substring(start).Trim()));
			return parts;
		}

		static int MatchingParen(string text, int open)
		{
			// Returns the index of the parenthesis that closes the one at open, or -1 if it is
			// never closed; quotes are not taken into account.
			int depth = 0;
			for (int i = open; i < text.Length; ++i)
			{
				if (text[i] == '(')
					++depth;
				else if (text[i] == ')')
				{
					--depth;
					if (depth == 0)
						return i;
				}
			}
			return -1;
		}

		static string Unquote(string text)
		{
			if (text != null && text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
				return text.Substring(1, text.Length - 2);
			return text;
		}

		static bool IsList(Type type)
		{
			// Only List<T> itself counts, not other IList types or classes derived from List<T>.
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
		}
	}
}
