using System;
using System.Collections.Generic;
using System.IO;

namespace Telnolor.Engine.Configurations
{
	/// <summary>
	/// One settings file ("Engine", "Game", ...) in its ini text form:
	/// <code>
	/// ; comment (also # or //)
	/// [Telnolor.Engine.NxEngineConfigure]
	/// ContentPath=Contents/
	/// [Telnolor.HiddenHeart.HHTeamGame]
	/// EnemyColor=(R=1,G=0,B=0,A=1)
	/// +BackgroundMusics=BGM_Battle01     ; '+' adds an element to an array entry
	/// BackgroundMusics[1]=BGM_Battle02   ; [n] sets the element n
	/// </code>
	/// Sections are named after the full name of the class they configure, keys after its fields.
	/// Section and key names are matched case-insensitively; a later "Key=" replaces the entry.
	/// </summary>
	public class NxConfigureFile
	{
		readonly Dictionary<string, Dictionary<string, List<string>>> _Sections =
			new Dictionary<string, Dictionary<string, List<string>>>(StringComparer.OrdinalIgnoreCase);

		public NxConfigureFile(string name)
		{
			Name = name;
		}

		/// <summary>The file's name as the callers give it ("Engine", "Game").</summary>
		public string Name { get; private set; }

		public bool HasSection(string section)
		{
			return section != null && _Sections.ContainsKey(section);
		}

		/// <summary>
		/// The entries of a key: one for a plain value, one an element for an array. Null when the
		/// section or the key is absent.
		/// </summary>
		public List<string> GetValues(string section, string key)
		{
			Dictionary<string, List<string>> entries;
			List<string> values;
			if (section != null && key != null && _Sections.TryGetValue(section, out entries) && entries.TryGetValue(key, out values))
				return values;
			return null;
		}

		/// <summary>The keys of a section in no set order; empty when it is absent.</summary>
		public IEnumerable<string> GetKeys(string section)
		{
			Dictionary<string, List<string>> entries;
			if (section != null && _Sections.TryGetValue(section, out entries))
				return entries.Keys;
			return new string[0];
		}

		/// <summary>
		/// Adds the entries of an ini text to this file; entries read later replace earlier ones.
		/// </summary>
		public void Parse(string text)
		{
			if (string.IsNullOrEmpty(text))
				return;

			Dictionary<string, List<string>> current = null;
			using (StringReader reader = new StringReader(text))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0 || line[0] == ';' || line[0] == '#' || line.StartsWith("//", StringComparison.Ordinal))
						continue;

					if (line[0] == '[' && line[line.Length - 1] == ']')
					{
						string section = line.Substring(1, line.Length - 2).Trim();
						if (!_Sections.TryGetValue(section, out current))
						{
							current = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
							_Sections.Add(section, current);
						}
						continue;
					}

					int eq = line.IndexOf('=');
					if (current == null || eq <= 0)
						continue;

					string key = line.Substring(0, eq).Trim();
					string value = StripComment(line.Substring(eq + 1)).Trim();
					AddEntry(current, key, value);
				}
			}
		}

		static void AddEntry(Dictionary<string, List<string>> entries, string key, string value)
		{
			List<string> values;
			if (key.StartsWith("+", StringComparison.Ordinal))
			{
				key = key.Substring(1).Trim();
				if (!entries.TryGetValue(key, out values))
				{
					values = new List<string>();
					entries.Add(key, values);
				}
				values.Add(value);
				return;
			}

			if (key.StartsWith("-", StringComparison.Ordinal))
			{
				// "-Key=Value" removes that element again.
				key = key.Substring(1).Trim();
				if (entries.TryGetValue(key, out values))
					values.Remove(value);
				return;
			}

			int open = key.IndexOf('[');
			int index;
			if (open > 0 && key.EndsWith("]", StringComparison.Ordinal)
				&& int.TryParse(key.Substring(open + 1, key.Length - open - 2), out index) && index >= 0)
			{
				key = key.Substring(0, open).Trim();
				if (!entries.TryGetValue(key, out values))
				{
					values = new List<string>();
					entries.Add(key, values);
				}
				while (values.Count <= index)
					values.Add(string.Empty);
				values[index] = value;
				return;
			}

			values = new List<string>();
			values.Add(value);
			entries[key] = values;
		}

		// A ';' after the value starts a comment, unless it is inside double quotes.
		static string StripComment(string value)
		{
			bool bQuoted = false;
			for (int i = 0; i < value.Length; ++i)
			{
				if (value[i] == '"')
					bQuoted = !bQuoted;
				else if (value[i] == ';' && !bQuoted)
					return value.Substring(0, i);
			}
			return value;
		}
	}
}
