using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telnolor.Engine.Game;
using Telnolor.Helper;
using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// The level's world info, one per level: it makes the level's game info (the scene's own, or
	/// one of GameInfoClassName), holds the game's replication info (GRI), the world's random
	/// source, the damage types and the options of the next level (NextURL, kept across level
	/// loads), and loads levels. bStartup is true while a match runs.
	/// Reached as NxWorldInfo.instance (also NxSingleton&lt;NxWorldInfo&gt;.instance).
	/// </summary>
	public class NxWorldInfo : NxActor
	{
		/// <summary>The game's levels by build index (the arena's game is EScene.LoadAIScreen).</summary>
		public enum GameLevel
		{
			ELVL_BOOT = 0,
			ELVL_ENTRY = 1,
			ELVL_FRONTEND = 2,
			ELVL_HHRUMBLEGAME = 7,
		}

		static NxWorldInfo s_current;
		static string s_NextURL = string.Empty;
		static UnityRandom s_Random;

		/// <summary>The level's world info: the one of the loaded level, or one made for the game.</summary>
		public static NxWorldInfo instance
		{
			get
			{
				if (s_current != null)
					return s_current;
				return NxSingleton<NxWorldInfo>.instance;
			}
		}

		/// <summary>The world's random source (the game may give it a seed through its options).</summary>
		public static UnityRandom Random
		{
			get
			{
				if (s_Random == null)
					s_Random = new UnityRandom();
				return s_Random;
			}
			set { s_Random = value; }
		}

		/// <summary>Full name of the game info class the level plays, when the scene holds none.</summary>
		public string GameInfoClassName;

		NxGameInfo m_GameInfo;
		readonly Dictionary<string, NxDamageType> m_DamageTypes = new Dictionary<string, NxDamageType>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The level's game info (rules); found or made when first asked for.</summary>
		public NxGameInfo GameInfo
		{
			get
			{
				if (m_GameInfo == null)
					m_GameInfo = FindObjectOfType<NxGameInfo>();
				return m_GameInfo;
			}
			set { m_GameInfo = value; }
		}

		/// <summary>The game's replication info (the match's shared state: time, match begun/over).</summary>
		public NxGameReplicationInfo GRI;

		/// <summary>
		/// True while a match runs: set when it starts, cleared when the game ends. It is the game's,
		/// not one level's: a world info kept from an earlier level (the wave spawner's) tells it too.
		/// </summary>
		public bool bStartup
		{
			get { return s_bStartup; }
			set { s_bStartup = value; }
		}
		static bool s_bStartup;

		/// <summary>
		/// The options for the game of the next level ("?Key=Value?Key2=Value2", see
		/// NxGameInfo.ParseOption); they stay when levels load and the next game reads them.
		/// </summary>
		public string NextURL
		{
			get { return s_NextURL; }
			set { s_NextURL = value ?? string.Empty; }
		}

		protected override void OnAwake()
		{
			base.OnAwake();
			if (s_current != null && s_current != this)
			{
				// One world info a level: one still alive was made before the level had its own
				// (kept across loads), and gives way to the level's.
				Destroy(s_current.gameObject);
			}
			s_current = this;
			bStartup = false;
			// The game's code asks NxSingleton<NxWorldInfo> too: it is this one from now on, not the one giving way.
			NxSingleton<NxWorldInfo>.SetInstance(this);
			SpawnGameInfo();
		}

		public override void OnDestroy()
		{
			if (s_current == this)
				s_current = null;
			foreach (var damageType in m_DamageTypes.Values)
				if (damageType != null)
					Destroy(damageType);
			m_DamageTypes.Clear();
			base.OnDestroy();
		}

		// The scene's game info, or one of GameInfoClassName made on the world info's object.
		void SpawnGameInfo()
		{
			if (GameInfo != null || string.IsNullOrEmpty(GameInfoClassName))
				return;
			Type gameClass = GameInfoClassName.GetTypeClass();
			if (gameClass == null || !typeof(NxGameInfo).IsAssignableFrom(gameClass))
			{
				Debug.LogError(string.Format("NxWorldInfo: {0} is not a game info class.", GameInfoClassName));
				return;
			}
			m_GameInfo = NxHelper.SpawnLocal<NxGameInfo>(gameClass, Location, Quaternion.identity, this);
		}

		// --- levels ---

		/// <summary>Loads the level of that build index (asynchronously when bAsync).</summary>
		public void LoadLevel(int levelIndex, bool bAsync)
		{
			bStartup = false;
			if (bAsync)
				Application.LoadLevelAsync(levelIndex);
			else
				Application.LoadLevel(levelIndex);
		}

		public void LoadLevel(int levelIndex)
		{
			LoadLevel(levelIndex, false);
		}

		/// <summary>
		/// Loads the level that the enum value names: a GameLevel is a build index; another enum's
		/// value loads the GameLevel of the same name (FRONTEND loads ELVL_FRONTEND), else the level
		/// of its number.
		/// </summary>
		public void LoadLevel(Enum level, bool bAsync)
		{
			if (level == null)
				return;
			LoadLevel(GetLevelIndex(level), bAsync);
		}

		public void LoadLevel(Enum level)
		{
			LoadLevel(level, false);
		}

		public static int GetLevelIndex(Enum level)
		{
			if (level is GameLevel)
				return (int)(GameLevel)level;
			string name = level.ToString();
			foreach (GameLevel gameLevel in Enum.GetValues(typeof(GameLevel)))
			{
				string levelName = gameLevel.ToString();
				if (string.Equals(levelName, name, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(levelName, "ELVL_" + name, StringComparison.OrdinalIgnoreCase))
					return (int)gameLevel;
			}
			return Convert.ToInt32(level);
		}

		// --- components of the world (music player and such) ---

		/// <summary>The world info's component of type T, or null.</summary>
		public static T GetComponentHelper<T>() where T : Component
		{
			NxWorldInfo world = instance;
			return world != null ? world.GetComponent<T>() : null;
		}

		/// <summary>Adds a component of type T to the world info (null when there is no world).</summary>
		public static T AddComponentHelper<T>() where T : Component
		{
			NxWorldInfo world = instance;
			return world != null ? world.gameObject.AddComponent<T>() : null;
		}

		// --- damage types ---

		/// <summary>
		/// Reads the damage types from a JSON file: an object whose keys are the damage types'
		/// names and whose values hold the class ("Class": full name of an NxDamageType subclass,
		/// NxDamageType when absent) and the values of its fields. A missing file leaves the
		/// classes' defaults.
		/// </summary>
		public void CreatetDamageTypeManager(string damageTypeFilePath)
		{
			if (string.IsNullOrEmpty(damageTypeFilePath))
				return;
			string path = damageTypeFilePath.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? damageTypeFilePath.Substring(7) : damageTypeFilePath;
			if (!File.Exists(path))
			{
				Debug.LogWarning("NxWorldInfo: no damage type file at " + path);
				return;
			}
			try
			{
				LoadDamageTypes(File.ReadAllText(path));
			}
			catch (Exception e)
			{
				Debug.LogError("NxWorldInfo: damage types of " + path + " could not be read: " + e.Message);
			}
		}

		/// <summary>Adds the damage types that a JSON text describes (see CreatetDamageTypeManager).</summary>
		public void LoadDamageTypes(string json)
		{
			JObject root = JObject.Parse(json);
			foreach (var property in root.Properties())
			{
				var values = property.Value as JObject;
				if (values == null)
					continue;
				Type damageClass = typeof(NxDamageType);
				JToken classToken = values["Class"];
				if (classToken != null)
				{
					Type named = ((string)classToken).GetTypeClass();
					if (named != null && typeof(NxDamageType).IsAssignableFrom(named))
						damageClass = named;
				}
				var damageType = (NxDamageType)ScriptableObject.CreateInstance(damageClass);
				damageType.name = property.Name;
				values.Remove("Class");
				JsonConvert.PopulateObject(values.ToString(), damageType);
				m_DamageTypes[property.Name] = damageType;
			}
		}

		/// <summary>
		/// The damage type of that name: one read from the damage type file, else a default one of
		/// the class of that name (NxDamageType when there is no such class).
		/// </summary>
		public NxDamageType GetDamageType(string damageTypeName)
		{
			if (string.IsNullOrEmpty(damageTypeName))
				damageTypeName = typeof(NxDamageType).Name;
			NxDamageType damageType;
			if (m_DamageTypes.TryGetValue(damageTypeName, out damageType) && damageType != null)
				return damageType;

			Type damageClass = damageTypeName.GetTypeClass();
			if (damageClass == null || !typeof(NxDamageType).IsAssignableFrom(damageClass))
				damageClass = typeof(NxDamageType);
			damageType = (NxDamageType)ScriptableObject.CreateInstance(damageClass);
			damageType.name = damageTypeName;
			m_DamageTypes[damageTypeName] = damageType;
			return damageType;
		}

		/// <summary>The value of the damage type's field (or property) of that name, or defaultValue.</summary>
		public T GetDamageTypeValue<T>(string damageTypeName, string valueName, T defaultValue = default(T))
		{
			NxDamageType damageType = GetDamageType(damageTypeName);
			if (damageType == null || string.IsNullOrEmpty(valueName))
				return defaultValue;
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
			Type type = damageType.GetType();
			object value;
			FieldInfo field = type.GetField(valueName, flags);
			if (field != null)
				value = field.GetValue(damageType);
			else
			{
				PropertyInfo property = type.GetProperty(valueName, flags);
				if (property == null || !property.CanRead)
					return defaultValue;
				value = property.GetValue(damageType, null);
			}
			if (value is T)
				return (T)value;
			try
			{
				return (T)Convert.ChangeType(value, typeof(T));
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}
	}
}
