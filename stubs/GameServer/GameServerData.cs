// Stands in for the game server's master data: the same table files the client ships (Resources/GameData), read from a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace HiddenHeartServer
{
	/// <summary>
	/// The game tables as the server knows them: every {TableName}.json of the folder (a JSON array
	/// of rows), sent as they are in ConstData and read by the APIs (stages, characters, crests,
	/// shop, items, levels, fixed values). The Korean text table is LocalizedText_Korean.json of the
	/// LocalizedData folder beside it, when there is one.
	/// </summary>
	public class GameServerData
	{
		readonly Dictionary<string, JArray> m_tables = new Dictionary<string, JArray>(StringComparer.Ordinal);

		public string Folder { get; private set; }

		public GameServerData(string gameDataFolder)
		{
			Folder = gameDataFolder;
			if (string.IsNullOrEmpty(gameDataFolder) || !Directory.Exists(gameDataFolder))
			{
				return;
			}
			foreach (string file in Directory.GetFiles(gameDataFolder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
			{
				JArray rows = ReadArray(file);
				if (rows != null)
				{
					m_tables[Path.GetFileNameWithoutExtension(file)] = rows;
				}
			}
			string korean = Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(gameDataFolder).TrimEnd(Path.DirectorySeparatorChar)), "LocalizedData"), "LocalizedText_Korean.json");
			if (File.Exists(korean))
			{
				JArray rows = ReadArray(korean);
				if (rows != null)
				{
					m_tables["LocalizedText_KO"] = rows;
				}
			}
		}

		static JArray ReadArray(string file)
		{
			try
			{
				return JToken.Parse(File.ReadAllText(file)) as JArray;
			}
			catch (Exception e) when (e is IOException || e is Newtonsoft.Json.JsonException)
			{
				Console.Error.WriteLine("[GameServer] table {0} is not readable: {1}", file, e.Message);
				return null;
			}
		}

		/// <summary>The names of the tables read.</summary>
		public IEnumerable<string> TableNames { get { return m_tables.Keys; } }

		/// <summary>The rows of a table (empty when the table is missing).</summary>
		public List<JObject> Rows(string table)
		{
			JArray rows;
			if (m_tables.TryGetValue(table, out rows))
			{
				return rows.OfType<JObject>().ToList();
			}
			return new List<JObject>();
		}

		/// <summary>The whole table as sent in ConstData (a copy).</summary>
		public JArray Table(string table)
		{
			JArray rows;
			return m_tables.TryGetValue(table, out rows) ? (JArray)rows.DeepClone() : null;
		}

		public JObject Find(string table, string field, JToken value)
		{
			return Rows(table).FirstOrDefault(r => JToken.DeepEquals(r[field], value) || (r[field] != null && value != null && r[field].ToString() == value.ToString()));
		}

		public JObject Stage(int idx) { return Find("StageInfo", "Idx", idx); }

		/// <summary>A stage by Idx, or else by its type, sequence and difficulty.</summary>
		public JObject Stage(int idx, int stageType, int stageSeq, int difficulty)
		{
			JObject stage = idx != 0 ? Stage(idx) : null;
			if (stage == null)
			{
				stage = Rows("StageInfo").FirstOrDefault(r => Int(r, "StageType") == stageType && Int(r, "StageSeq") == stageSeq
					&& (difficulty == 0 || Int(r, "GameDifficulty") == difficulty));
			}
			return stage;
		}

		public JObject Character(int cid) { return Find("CharacterInfo", "CID", cid); }
		public JObject Crest(string itemCode) { return Find("CrestItemInfo", "ItemCode", itemCode); }
		public JObject ShopItem(int itemIdx) { return Find("ShopItemInfo", "ItemIdx", itemIdx); }
		public JObject PersistentItem(string itemCode) { return Find("PlayPersistentItemInfo", "ItemCode", itemCode); }
		public JObject ConsumableItem(string itemCode) { return Find("PlayConsumableItemInfo", "ItemCode", itemCode); }

		/// <summary>The CrestEnchantMiscInfo row of a crest's grade (1 when the crest has none) and enchant level.</summary>
		public JObject CrestEnchantMisc(string itemCode, int enchantLv)
		{
			int grade = Int(Crest(itemCode), "ItemGrade", 1);
			return Rows("CrestEnchantMiscInfo").FirstOrDefault(r => Int(r, "ItemGrade") == grade && Int(r, "EnchantLv") == enchantLv);
		}

		/// <summary>IntValue of a GameFixedData key, or fallback.</summary>
		public int Fixed(string key, int fallback)
		{
			JObject row = Find("GameFixedData", "FixedDataKey", key);
			return row != null ? Int(row, "IntValue", fallback) : fallback;
		}

		public string FixedString(string key, string fallback)
		{
			JObject row = Find("GameFixedData", "FixedDataKey", key);
			string value = row != null ? (string)row["StringValue"] : null;
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		/// <summary>
		/// Experience to pass a level (PlayerExp or CharacterExp of GamePlayLevelExp): the row of the
		/// highest Level not above level; -1 (or no row) means the level cannot be passed.
		/// </summary>
		public int ExpToNextLevel(int level, string column)
		{
			JObject best = null;
			foreach (JObject row in Rows("GamePlayLevelExp"))
			{
				int rowLevel = Int(row, "Level");
				if (rowLevel <= level && (best == null || rowLevel > Int(best, "Level")))
				{
					best = row;
				}
			}
			return best != null ? Int(best, column, -1) : -1;
		}

		/// <summary>The most scenario play tickets that charge by time at a player level.</summary>
		public int MaxScenarioTickets(int playerLevel)
		{
			foreach (JObject row in Rows("ChargePlayTicketConstraint"))
			{
				if (Int(row, "MinUserLevel") <= playerLevel && playerLevel <= Int(row, "MaxUserLevel"))
				{
					return Int(row, "MaxTicket");
				}
			}
			return Fixed("Max_ScenarioPlayTicket", 30);
		}

		public static int Int(JObject row, string field, int fallback = 0)
		{
			JToken token = row != null ? row[field] : null;
			if (token == null || token.Type == JTokenType.Null)
			{
				return fallback;
			}
			try
			{
				return (int)Math.Round((double)token);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
			{
				return fallback;
			}
		}

		public static float Float(JObject row, string field, float fallback = 0f)
		{
			JToken token = row != null ? row[field] : null;
			if (token == null || token.Type == JTokenType.Null)
			{
				return fallback;
			}
			try
			{
				return (float)token;
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
			{
				return fallback;
			}
		}

		public static string Str(JObject row, string field)
		{
			JToken token = row != null ? row[field] : null;
			return token == null || token.Type == JTokenType.Null ? string.Empty : token.ToString();
		}
	}
}
