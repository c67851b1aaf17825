using UnityEngine;
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.HiddenHeart.GameHUD.Frontend;

namespace Telnolor.HiddenHeart.Archetype
{
	/// <summary>
	/// Holds the game's data tables and the archetypes built from them. On waking it loads the
	/// tables shipped with the game (Resources GameData/{TableName}.json, one JSON array of rows
	/// each); the gate scene's ConstData reply then replaces every table that the server sends
	/// (same table names, same row fields). Lookups return null (or an empty list) for what the
	/// tables lack.
	/// </summary>
	public class HHArchetypeDataManager : HHArchetypeSingleton<HHArchetypeDataManager>
	{
		/// <summary>Folder under Resources of the shipped tables.</summary>
		public const string GameDataPath = "GameData";

		/// <summary>The names of the tables, as files and as fields of the ConstData reply.</summary>
		public static readonly string[] TableNames =
		{
			"CharacterInfo", "CharacterSkillInfo", "ClientCharacterInfo", "FamilyInfo", "PawnSoundGroup",
			"WeaponInfo", "ImpactEffect", "SkillInfo", "CuriousSkillClassMappingInfo", "SkillSpecialMoveInfo",
			"ProjectileAssetInfo", "ProjectileArchetype", "ShopItemInfo", "StageInfo", "PremiumCharInfo",
			"CharacterLevelGrowthStat", "CrestEnchantInfo", "CrestEnchantMiscInfo", "CrestCompoundInfo",
			"CrestFormChangeInfo", "CharacterPromotionInfo", "ItemNavigationInfo", "PlayPersistentItemInfo",
			"PlayConsumableItemInfo", "OpenGameTypeConstraint", "ChargePlayTicketConstraint", "GameFixedData",
			"CharacterPortraitInfo", "GamePlayLevelExp", "ArenaRewardInfo", "CrestItemInfo",
		};

		/// <summary>The default highest character level, until the level table says otherwise.</summary>
		public const int DefaultMaxLevel = 60;

		private static int s_MaxLevel = DefaultMaxLevel;
		/// <summary>The highest character level: the last level of the level experience table.</summary>
		public static int MaxLevel { get { return s_MaxLevel; } }

		#region Tables
		private List<cgt_CharacterInfo> m_CharacterInfo = new List<cgt_CharacterInfo>();
		private List<cgt_CharacterSkillInfo> m_CharacterSkillInfo = new List<cgt_CharacterSkillInfo>();
		private List<cgt_ClientCharacterInfo> m_ClientCharacterInfo = new List<cgt_ClientCharacterInfo>();
		private List<cgt_FamilyInfo> m_FamilyInfo = new List<cgt_FamilyInfo>();
		private List<cgt_PawnSoundGroup> m_PawnSoundGroup = new List<cgt_PawnSoundGroup>();
		private List<cgt_WeaponInfo> m_WeaponInfo = new List<cgt_WeaponInfo>();
		private List<cgt_ImpactEffect> m_ImpactEffect = new List<cgt_ImpactEffect>();
		private List<cgt_SkillInfo> m_SkillInfo = new List<cgt_SkillInfo>();
		private List<cgt_CuriousSkillClassMappingInfo> m_CuriousSkillClassMappingInfo = new List<cgt_CuriousSkillClassMappingInfo>();
		private List<cgt_SkillSpecialMoveInfo> m_SkillSpecialMoveInfo = new List<cgt_SkillSpecialMoveInfo>();
		private List<cgt_ProjectileAssetInfo> m_ProjectileAssetInfo = new List<cgt_ProjectileAssetInfo>();
		private List<cgt_ProjectileArchetype> m_ProjectileArchetype = new List<cgt_ProjectileArchetype>();
		private List<cgt_ShopItemInfo> m_ShopItemInfo = new List<cgt_ShopItemInfo>();
		private List<cgt_StageInfo> m_StageInfo = new List<cgt_StageInfo>();
		private List<cgt_PremiumCharInfo> m_PremiumCharInfo = new List<cgt_PremiumCharInfo>();
		private List<cgt_CharacterLevelGrowthStat> m_CharacterLevelGrowthStat = new List<cgt_CharacterLevelGrowthStat>();
		private List<cgt_CrestEnchantInfo> m_CrestEnchantInfo = new List<cgt_CrestEnchantInfo>();
		private List<cgt_CrestEnchantMiscInfo> m_CrestEnchantMiscInfo = new List<cgt_CrestEnchantMiscInfo>();
		private List<cgt_CrestCompoundInfo> m_CrestCompoundInfo = new List<cgt_CrestCompoundInfo>();
		private List<cgt_CrestFormChangeInfo> m_CrestFormChangeInfo = new List<cgt_CrestFormChangeInfo>();
		private List<cgt_CrestItemInfo> m_CrestItemInfo = new List<cgt_CrestItemInfo>();
		private List<cgt_CharacterPromotionInfo> m_CharacterPromotionInfo = new List<cgt_CharacterPromotionInfo>();
		private List<cgt_ItemNavigationInfo> m_ItemNavigationInfo = new List<cgt_ItemNavigationInfo>();
		private List<cgt_PlayPersistentItemInfo> m_PlayPersistentItemInfo = new List<cgt_PlayPersistentItemInfo>();
		private List<cgt_PlayConsumableItemInfo> m_PlayConsumableItemInfo = new List<cgt_PlayConsumableItemInfo>();
		private List<cgt_OpenGameTypeConstraint> m_OpenGameTypeConstraint = new List<cgt_OpenGameTypeConstraint>();
		private List<cgt_ChargePlayTicketConstraint> m_ChargePlayTicketConstraint = new List<cgt_ChargePlayTicketConstraint>();
		private List<cgt_GameFixedData> m_GameFixedData = new List<cgt_GameFixedData>();
		private List<cgt_UserPortraitInfo> m_UserPortraitInfo = new List<cgt_UserPortraitInfo>();
		private List<cgt_GamePlayLevelExp> m_GamePlayLevelExp = new List<cgt_GamePlayLevelExp>();
		private List<cgt_ArenaRewardInfo> m_ArenaRewardInfo = new List<cgt_ArenaRewardInfo>();
		#endregion

		#region Archetypes
		private Dictionary<int, HHCharacterInfoArchetype> m_CharacterArchetypes = new Dictionary<int, HHCharacterInfoArchetype>();
		private Dictionary<int, HHFamilyInfo> m_FamilyInfos = new Dictionary<int, HHFamilyInfo>();
		private Dictionary<int, HHPawnSoundsGroup> m_PawnSoundsGroups = new Dictionary<int, HHPawnSoundsGroup>();
		private Dictionary<int, HHGameWeaponArchetype> m_WeaponArchetypes = new Dictionary<int, HHGameWeaponArchetype>();
		private Dictionary<int, HHMaterialImpactEffect> m_ImpactEffects = new Dictionary<int, HHMaterialImpactEffect>();
		private Dictionary<int, HHProjectileArchetype> m_ProjectileArchetypes = new Dictionary<int, HHProjectileArchetype>();
		private Dictionary<string, HHSkillInventoryArchetype> m_SkillArchetypes = new Dictionary<string, HHSkillInventoryArchetype>();
		private Dictionary<string, cgt_GameFixedData> m_GameFixedDatas = new Dictionary<string, cgt_GameFixedData>();
		#endregion

		/// <summary>All user portraits and portrait borders.</summary>
		public List<cgt_UserPortraitInfo> UserPortraitInfos { get { return m_UserPortraitInfo; } }

		public HHLocalizedTextDataManager LocalizedTextMgr { get { return NxSingleton<HHLocalizedTextDataManager>.instance; } }

		protected override void OnAwake()
		{
			base.OnAwake();

			LoadGameData();

			// The gate scene hands the server's ConstData reply to this manager.
			HHGateScene.delegateSetupGameInfoData = SetupGameInfoData;
		}

		/// <summary>
		/// Moves the manager's host object (it has nothing to show; the games park it out of the way).
		/// </summary>
		public void SetLocation(Vector3 newLocation)
		{
			transform.position = newLocation;
		}

		#region Loading
		/// <summary>
		/// Loads every table shipped under Resources GameData and builds the archetypes. A table
		/// without a file stays as it is.
		/// </summary>
		public void LoadGameData()
		{
			for (int i = 0; i < TableNames.Length; ++i)
			{
				TextAsset tableAsset = Resources.Load(string.Format("{0}/{1}", GameDataPath, TableNames[i]), typeof(TextAsset)) as TextAsset;
				if (tableAsset != null)
				{
					LoadTable(TableNames[i], tableAsset.text);
				}
			}
			BuildArchetypes();
			IsReady = true;
		}

		/// <summary>
		/// Reads the ConstData reply of the server (the whole response): every table it carries
		/// replaces the loaded one, its Korean text table goes to the localized text manager, and
		/// the archetypes are built again.
		/// </summary>
		public void SetupGameInfoData(JSON resConstDataAPI)
		{
			JSON constData = (resConstDataAPI != null) ? resConstDataAPI["ConstData"] as JSON : null;
			if (constData == null)
			{
				Debug.LogWarning("HHArchetypeDataManager: the ConstData reply has no tables; the shipped data stays.");
				return;
			}

			for (int i = 0; i < TableNames.Length; ++i)
			{
				List<object> rows = constData[TableNames[i]] as List<object>;
				if (rows != null)
				{
					LoadTable(TableNames[i], JSON.Serialize(rows));
				}
			}
			BuildArchetypes();

			List<object> koreanTexts = constData["LocalizedText_KO"] as List<object>;
			if (koreanTexts != null)
			{
				SetLocalizedText(JsonConvert.DeserializeObject<List<cgt_LocalizedText>>(JSON.Serialize(koreanTexts)), SystemLanguage.Korean);
			}
			IsReady = true;
		}

		/// <summary>
		/// Replaces one table with the rows of a JSON array. An unknown table name is reported and
		/// ignored.
		/// </summary>
		public void LoadTable(string tableName, string json)
		{
			switch (tableName)
			{
				case "CharacterInfo": m_CharacterInfo = ParseRows<cgt_CharacterInfo>(json); break;
				case "CharacterSkillInfo": m_CharacterSkillInfo = ParseRows<cgt_CharacterSkillInfo>(json); break;
				case "ClientCharacterInfo": m_ClientCharacterInfo = ParseRows<cgt_ClientCharacterInfo>(json); break;
				case "FamilyInfo": m_FamilyInfo = ParseRows<cgt_FamilyInfo>(json); break;
				case "PawnSoundGroup": m_PawnSoundGroup = ParseRows<cgt_PawnSoundGroup>(json); break;
				case "WeaponInfo": m_WeaponInfo = ParseRows<cgt_WeaponInfo>(json); break;
				case "ImpactEffect": m_ImpactEffect = ParseRows<cgt_ImpactEffect>(json); break;
				case "SkillInfo": m_SkillInfo = ParseRows<cgt_SkillInfo>(json); break;
				case "CuriousSkillClassMappingInfo": m_CuriousSkillClassMappingInfo = ParseRows<cgt_CuriousSkillClassMappingInfo>(json); break;
				case "SkillSpecialMoveInfo": m_SkillSpecialMoveInfo = ParseRows<cgt_SkillSpecialMoveInfo>(json); break;
				case "ProjectileAssetInfo": m_ProjectileAssetInfo = ParseRows<cgt_ProjectileAssetInfo>(json); break;
				case "ProjectileArchetype": m_ProjectileArchetype = ParseRows<cgt_ProjectileArchetype>(json); break;
				case "ShopItemInfo": m_ShopItemInfo = ParseRows<cgt_ShopItemInfo>(json); break;
				case "StageInfo": m_StageInfo = ParseRows<cgt_StageInfo>(json); break;
				case "PremiumCharInfo": m_PremiumCharInfo = ParseRows<cgt_PremiumCharInfo>(json); break;
				case "CharacterLevelGrowthStat": m_CharacterLevelGrowthStat = ParseRows<cgt_CharacterLevelGrowthStat>(json); break;
				case "CrestEnchantInfo": m_CrestEnchantInfo = ParseRows<cgt_CrestEnchantInfo>(json); break;
				case "CrestEnchantMiscInfo": m_CrestEnchantMiscInfo = ParseRows<cgt_CrestEnchantMiscInfo>(json); break;
				case "CrestCompoundInfo": m_CrestCompoundInfo = ParseRows<cgt_CrestCompoundInfo>(json); break;
				case "CrestFormChangeInfo": m_CrestFormChangeInfo = ParseRows<cgt_CrestFormChangeInfo>(json); break;
				case "CharacterPromotionInfo": m_CharacterPromotionInfo = ParseRows<cgt_CharacterPromotionInfo>(json); break;
				case "ItemNavigationInfo": m_ItemNavigationInfo = ParseRows<cgt_ItemNavigationInfo>(json); break;
				case "PlayPersistentItemInfo": m_PlayPersistentItemInfo = ParseRows<cgt_PlayPersistentItemInfo>(json); break;
				case "PlayConsumableItemInfo": m_PlayConsumableItemInfo = ParseRows<cgt_PlayConsumableItemInfo>(json); break;
				case "OpenGameTypeConstraint": m_OpenGameTypeConstraint = ParseRows<cgt_OpenGameTypeConstraint>(json); break;
				case "ChargePlayTicketConstraint": m_ChargePlayTicketConstraint = ParseRows<cgt_ChargePlayTicketConstraint>(json); break;
				case "GameFixedData": m_GameFixedData = ParseRows<cgt_GameFixedData>(json); break;
				case "CharacterPortraitInfo": m_UserPortraitInfo = ParseRows<cgt_UserPortraitInfo>(json); break;
				case "GamePlayLevelExp": m_GamePlayLevelExp = ParseRows<cgt_GamePlayLevelExp>(json); break;
				case "ArenaRewardInfo": m_ArenaRewardInfo = ParseRows<cgt_ArenaRewardInfo>(json); break;
				case "CrestItemInfo": m_CrestItemInfo = ParseRows<cgt_CrestItemInfo>(json); break;
				default:
					Debug.LogWarning(string.Format("HHArchetypeDataManager: unknown table {0}", tableName));
					break;
			}
		}

		private static List<T> ParseRows<T>(string json)
		{
			List<T> rows = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<List<T>>(json);
			if (rows == null)
			{
				return new List<T>();
			}
			rows.RemoveAll(row => row == null);
			return rows;
		}

		/// <summary>
		/// Gives the localized text manager a text table of a language: when that language is the
		/// selected one its rows are added, and for every key already known the colours of the
		/// table are taken.
		/// </summary>
		public void SetLocalizedText(List<cgt_LocalizedText> texts, SystemLanguage language)
		{
			if (texts == null)
				return;

			HHLocalizedTextDataManager localizedTextMgr = LocalizedTextMgr;
			bool bSelected = HHLocalizedTextDataManager.SelectLanguage == language;
			for (int i = 0, count = texts.Count; i < count; ++i)
			{
				cgt_LocalizedText text = texts[i];
				if (text == null || string.IsNullOrEmpty(text.TextKey))
					continue;

				HHLocalizedTextArchetype known = localizedTextMgr.GetGameDataLocalizedArchetype(text.TextKey);
				if (known != null)
				{
					known.ColorCopyFrom(text);
				}
				else if (bSelected)
				{
					localizedTextMgr.SetLocalizedTextArchetype(new HHLocalizedTextArchetype
					{
						LocalizedTextCategory = text.LocalizedTextCategory,
						TextKey = text.TextKey,
						TextValue = (text.TextValue ?? string.Empty).Replace("\\n", "\n"),
						NormalColor = text.NormalColor ?? string.Empty,
						GradationTopColor = text.GradationTopColor ?? string.Empty,
						GradationBottomColor = text.GradationBottomColor ?? string.Empty,
						OutlineColor = text.OutlineColor ?? string.Empty,
						ShadowColor = text.ShadowColor ?? string.Empty,
					});
				}
			}
		}

		/// <summary>
		/// Builds the archetypes from the tables: families, sound groups, impact effects,
		/// projectiles, weapons, skills (with their special move, projectile and curious effects)
		/// and characters (stats joined with their client row).
		/// </summary>
		private void BuildArchetypes()
		{
			m_FamilyInfos.Clear();
			for (int i = 0; i < m_FamilyInfo.Count; ++i)
			{
				HHFamilyInfo familyInfo = new HHFamilyInfo();
				familyInfo.CopyFrom(m_FamilyInfo[i]);
				m_FamilyInfos[familyInfo.Idx] = familyInfo;
			}

			m_PawnSoundsGroups.Clear();
			for (int i = 0; i < m_PawnSoundGroup.Count; ++i)
			{
				HHPawnSoundsGroup soundsGroup = new HHPawnSoundsGroup();
				soundsGroup.CopyFrom(m_PawnSoundGroup[i]);
				m_PawnSoundsGroups[soundsGroup.Idx] = soundsGroup;
			}

			m_ImpactEffects.Clear();
			for (int i = 0; i < m_ImpactEffect.Count; ++i)
			{
				HHMaterialImpactEffect impactEffect = new HHMaterialImpactEffect();
				impactEffect.CopyFrom(m_ImpactEffect[i]);
				impactEffect.ImpactEffectPackages = HHHelper.ToStringArray(impactEffect.ParticleTemplatePackage);
				impactEffect.ImpactSoundPackages = HHHelper.ToStringArray(impactEffect.ImpactSoundPackage);
				m_ImpactEffects[impactEffect.Idx] = impactEffect;
			}

			m_ProjectileArchetypes.Clear();
			for (int i = 0; i < m_ProjectileArchetype.Count; ++i)
			{
				HHProjectileArchetype projectile = new HHProjectileArchetype();
				projectile.CopyFrom(m_ProjectileArchetype[i]);
				// The asset table fills the packages the projectile row leaves empty.
				cgt_ProjectileAssetInfo assets = m_ProjectileAssetInfo.Find(row => row.ProjectileUID == projectile.ProjectileUID);
				if (assets != null)
				{
					if (string.IsNullOrEmpty(projectile.ProjFlightPackage)) projectile.ProjFlightPackage = assets.ProjFlightPackage;
					if (string.IsNullOrEmpty(projectile.ProjExplosionPackage)) projectile.ProjExplosionPackage = assets.ProjExplosionPackage;
					if (string.IsNullOrEmpty(projectile.EventSoundPackages)) projectile.EventSoundPackages = assets.EventSoundPackages;
					if (string.IsNullOrEmpty(projectile.ExplosionSoundPackage)) projectile.ExplosionSoundPackage = assets.ExplosionSoundPackage;
				}
				m_ProjectileArchetypes[projectile.Idx] = projectile;
			}

			m_WeaponArchetypes.Clear();
			for (int i = 0; i < m_WeaponInfo.Count; ++i)
			{
				HHGameWeaponArchetype weapon = new HHGameWeaponArchetype();
				weapon.CopyFrom(m_WeaponInfo[i]);
				m_WeaponArchetypes[weapon.Idx] = weapon;
			}

			m_SkillArchetypes.Clear();
			for (int i = 0; i < m_SkillInfo.Count; ++i)
			{
				if (string.IsNullOrEmpty(m_SkillInfo[i].SID))
					continue;
				HHSkillInventoryArchetype skill = BuildSkillArchetype(m_SkillInfo[i]);
				m_SkillArchetypes[skill.SID] = skill;
			}

			m_CharacterArchetypes.Clear();
			for (int i = 0; i < m_CharacterInfo.Count; ++i)
			{
				HHCharacterInfoArchetype character = new HHCharacterInfoArchetype();
				character.CopyFrom(m_CharacterInfo[i]);
				character.CopyFrom(m_ClientCharacterInfo.Find(row => row.CID == character.CID));
				m_CharacterArchetypes[character.CID] = character;
			}

			m_GameFixedDatas.Clear();
			for (int i = 0; i < m_GameFixedData.Count; ++i)
			{
				if (!string.IsNullOrEmpty(m_GameFixedData[i].FixedDataKey))
				{
					m_GameFixedDatas[m_GameFixedData[i].FixedDataKey] = m_GameFixedData[i];
				}
			}

			s_MaxLevel = DefaultMaxLevel;
			for (int i = 0; i < m_GamePlayLevelExp.Count; ++i)
			{
				if (m_GamePlayLevelExp[i].CharacterExp < 0)
				{
					s_MaxLevel = m_GamePlayLevelExp[i].Level;
					break;
				}
			}
		}

		/// <summary>
		/// A skill row with what it plays: the special move class, animation and notify times, the
		/// projectile, and its curious effects. A curious effect whose mapping class is a damage
		/// type (HHDmgType*) becomes a damage type of the skill; any other becomes a timed
		/// inventory, the second effect added first so that the first one heads the chain.
		/// </summary>
		private HHSkillInventoryArchetype BuildSkillArchetype(cgt_SkillInfo row)
		{
			HHSkillInventoryArchetype skill = new HHSkillInventoryArchetype();
			skill.CopyFrom(row);

			cgt_SkillSpecialMoveInfo specialMove = m_SkillSpecialMoveInfo.Find(info => info.SID == row.SID);
			if (specialMove != null)
			{
				if (!string.IsNullOrEmpty(specialMove.SpecialMoveClass))
				{
					skill.associateSpecialMoveClass = specialMove.SpecialMoveClass.GetTypeClass(false, true);
					if (skill.associateSpecialMoveClass == null)
					{
						Debug.LogWarning(string.Format("HHArchetypeDataManager: skill {0} names an unknown special move {1}", row.SID, specialMove.SpecialMoveClass));
					}
				}
				skill.SpecialMoveAnimname = specialMove.SpecialMoveAnimName ?? string.Empty;
				skill.SkillAnimNotifyEvents = HHHelper.ToSkillEventArray(specialMove.SkillAnimNotifyEvents);
				skill.bDisableMovement = specialMove.bDisableMovement != 0;
				skill.bIgnoreCollision = specialMove.bIgnoreCollision != 0;
				skill.OptionObject = specialMove.OptionObject ?? string.Empty;
				if (specialMove.ProjectileIdx > 0)
				{
					skill.thisProjectileArchetype = GetProjectileArchetype(specialMove.ProjectileIdx);
				}
			}

			List<string> damageTypes = new List<string>();
			AddCuriousEffect(skill, damageTypes, row.CuriousType2, row.ApplyValue2, row.KeepTime2, row.OverrideOpt2);
			AddCuriousEffect(skill, damageTypes, row.CuriousType, row.ApplyValue, row.KeepTime, row.OverrideOpt);
			damageTypes.Reverse();
			skill.myDamageType = damageTypes.ToArray();

			return skill;
		}

		private void AddCuriousEffect(HHSkillInventoryArchetype skill, List<string> damageTypes, int curiousType, float applyValue, float keepTime, string overrideOpt)
		{
			cgt_CuriousSkillClassMappingInfo mapping = GetCuriousSkillClassMappingInfo(curiousType);
			if (mapping == null || string.IsNullOrEmpty(mapping.MappingClass))
				return;

			if (mapping.MappingClass.IndexOf("HHDmgType") != -1)
			{
				damageTypes.Add(mapping.MappingClass);
			}
			else
			{
				skill.AddTimedInventoryArchetype(new HHSkillInventory.TimedInventoryArchetype(mapping.MappingClass, applyValue, keepTime, overrideOpt ?? string.Empty, curiousType));
			}
		}
		#endregion

		#region Localized Text
		public HHLocalizedTextArchetype GetLocalizedText(string key)
		{
			return LocalizedTextMgr.GetLocalizedText(key);
		}
		#endregion

		#region Characters
		public HHCharacterInfoArchetype GetCharacterInfoArchetype(int CID)
		{
			HHCharacterInfoArchetype character;
			return m_CharacterArchetypes.TryGetValue(CID, out character) ? character : null;
		}

		/// <summary>
		/// Every character of a type, in CID order.
		/// </summary>
		public List<HHCharacterInfoArchetype> GetCharacterInfoArchetype(CharacterType type)
		{
			List<HHCharacterInfoArchetype> characters = new List<HHCharacterInfoArchetype>();
			foreach (HHCharacterInfoArchetype character in m_CharacterArchetypes.Values)
			{
				if (character.Type == (int)type)
				{
					characters.Add(character);
				}
			}
			characters.Sort((x, y) => x.CID.CompareTo(y.CID));
			return characters;
		}

		public cgt_CharacterSkillInfo GetCharacterSkillInfo(int CID)
		{
			return m_CharacterSkillInfo.Find(row => row.CID == CID);
		}

		public HHFamilyInfo GetFamilyInfo(int familyInfoIndex)
		{
			HHFamilyInfo familyInfo;
			return m_FamilyInfos.TryGetValue(familyInfoIndex, out familyInfo) ? familyInfo : null;
		}

		/// <summary>
		/// Forgets how many loaded characters use each family (model).
		/// </summary>
		public void ResetFamilyInfoReferenceCount()
		{
			foreach (HHFamilyInfo familyInfo in m_FamilyInfos.Values)
			{
				familyInfo.ReferenceCount = 0;
			}
		}

		public HHPawnSoundsGroup GetPawnSoundsGroup(int idx)
		{
			HHPawnSoundsGroup soundsGroup;
			return m_PawnSoundsGroups.TryGetValue(idx, out soundsGroup) ? soundsGroup : null;
		}

		/// <summary>
		/// The text key of how fast a character attacks: ASPD is the frames between two attacks
		/// (at 30 frames a second), so up to 1 s is fast, up to 1.5 s normal, beyond that slow.
		/// </summary>
		public string GetAttackSpeedLocalizedTextKey(int CID)
		{
			HHCharacterInfoArchetype character = GetCharacterInfoArchetype(CID);
			if (character == null)
				return "UNKNOWN";

			float attackInterval = character.ASPD * 0.033f;
			if (attackInterval <= 1.0f)
				return "ATTACK_SPEED_FAST";
			if (attackInterval <= 1.5f)
				return "ATTACK_SPEED_NORMAL";
			return "ATTACK_SPEED_SLOW";
		}

		/// <summary>
		/// Experience a character needs to pass a level; -1 at the last level (or past the table).
		/// </summary>
		public float GetCharacterLevelExp(int level)
		{
			cgt_GamePlayLevelExp row = m_GamePlayLevelExp.Find(info => info.Level == level);
			return (row != null) ? row.CharacterExp : -1;
		}

		/// <summary>
		/// Experience the player needs to pass a level; -1 at the last level (or past the table).
		/// </summary>
		public float GetPlayerLevelExp(int level)
		{
			cgt_GamePlayLevelExp row = m_GamePlayLevelExp.Find(info => info.Level == level);
			return (row != null) ? row.PlayerExp : -1;
		}

		/// <summary>The health and attack a character gains on reaching a level (null where the table has no line).</summary>
		public cgt_CharacterLevelGrowthStat GetCharacterLevelGrowthStat(int CID, int level)
		{
			return m_CharacterLevelGrowthStat.Find(row => row.CID == CID && row.Level == level);
		}

		public cgt_CharacterPromotionInfo GetCharacterPromotionInfoCID(int CID, int grade)
		{
			return m_CharacterPromotionInfo.Find(row => row.CID == CID && row.Grade == grade);
		}

		public cgt_CharacterPromotionInfo GetCharacterPromotionInfoEID(string soulEID, int grade)
		{
			return m_CharacterPromotionInfo.Find(row => row.Soul_EID == soulEID && row.Grade == grade);
		}

		/// <summary>
		/// The premium character shown on the loading screens (the first row).
		/// </summary>
		public cgt_PremiumCharInfo GetPremiumCharInfo()
		{
			return (m_PremiumCharInfo.Count > 0) ? m_PremiumCharInfo[0] : null;
		}
		#endregion

		#region Weapons, Projectiles, Skills, Effects
		public HHGameWeaponArchetype GetGameWeaponInfo(int weaponIndex)
		{
			HHGameWeaponArchetype weapon;
			return m_WeaponArchetypes.TryGetValue(weaponIndex, out weapon) ? weapon : null;
		}

		public HHProjectileArchetype GetProjectileArchetype(int projectileIdx)
		{
			HHProjectileArchetype projectile;
			return m_ProjectileArchetypes.TryGetValue(projectileIdx, out projectile) ? projectile : null;
		}

		public HHSkillInventoryArchetype GetSkillInfo(string SID)
		{
			HHSkillInventoryArchetype skill;
			return (!string.IsNullOrEmpty(SID) && m_SkillArchetypes.TryGetValue(SID, out skill)) ? skill : null;
		}

		public HHMaterialImpactEffect GetMaterialImpactEffect(int impactEffectIdx)
		{
			HHMaterialImpactEffect impactEffect;
			return m_ImpactEffects.TryGetValue(impactEffectIdx, out impactEffect) ? impactEffect : null;
		}

		public cgt_CuriousSkillClassMappingInfo GetCuriousSkillClassMappingInfo(int curiousType)
		{
			if (curiousType <= 0)
				return null;
			return m_CuriousSkillClassMappingInfo.Find(row => row.CuriousType == curiousType);
		}

		/// <summary>
		/// The mapping of an inventory class, found by its short or full name.
		/// </summary>
		private cgt_CuriousSkillClassMappingInfo FindCuriousSkillClassMapping(string className)
		{
			if (string.IsNullOrEmpty(className))
				return null;

			return m_CuriousSkillClassMappingInfo.Find(row => !string.IsNullOrEmpty(row.MappingClass) &&
				(row.MappingClass == className || className.EndsWith("." + row.MappingClass) || row.MappingClass.EndsWith("." + className)));
		}

		/// <summary>
		/// The shown name of a curious effect class: its localized description, or the raw
		/// description when the text table lacks it.
		/// </summary>
		public string GetCuriousSkillDescription(string className)
		{
			cgt_CuriousSkillClassMappingInfo mapping = FindCuriousSkillClassMapping(className);
			if (mapping == null || string.IsNullOrEmpty(mapping.Description))
				return string.Empty;

			HHLocalizedTextArchetype text = GetLocalizedText(mapping.Description);
			return (text != null) ? text.TextValue : mapping.Description;
		}

		/// <summary>The effect package shown on a pawn while the class's effect lasts.</summary>
		public string GetCuriousSkillOverlayEffect(string className)
		{
			cgt_CuriousSkillClassMappingInfo mapping = FindCuriousSkillClassMapping(className);
			return (mapping != null && mapping.OverlayEffect != null) ? mapping.OverlayEffect : string.Empty;
		}

		/// <summary>The socket the overlay effect is attached to.</summary>
		public string GetCuriousSkillOverlayEffectAttachmentSockekName(string className)
		{
			cgt_CuriousSkillClassMappingInfo mapping = FindCuriousSkillClassMapping(className);
			return (mapping != null && mapping.AttachmentSocketName != null) ? mapping.AttachmentSocketName : string.Empty;
		}

		/// <summary>The effect package played when the class's buff is enforced (empty: the notify's own).</summary>
		public string GetCuriousSkillBuffEnforce(string className)
		{
			cgt_CuriousSkillClassMappingInfo mapping = FindCuriousSkillClassMapping(className);
			return (mapping != null && mapping.BuffEnforceEffect != null) ? mapping.BuffEnforceEffect : string.Empty;
		}

		/// <summary>Every overlay and buff enforce effect package, once each (to preload).</summary>
		public List<string> GetCuriousSkillOverlayEffects()
		{
			List<string> packages = new List<string>();
			for (int i = 0; i < m_CuriousSkillClassMappingInfo.Count; ++i)
			{
				if (!string.IsNullOrEmpty(m_CuriousSkillClassMappingInfo[i].OverlayEffect))
					packages.AddUnique(m_CuriousSkillClassMappingInfo[i].OverlayEffect);
				if (!string.IsNullOrEmpty(m_CuriousSkillClassMappingInfo[i].BuffEnforceEffect))
					packages.AddUnique(m_CuriousSkillClassMappingInfo[i].BuffEnforceEffect);
			}
			return packages;
		}
		#endregion

		#region Stages
		/// <summary>
		/// The stages of a stage type (chapter) at a difficulty, in sequence order.
		/// </summary>
		public List<cgt_StageInfo> GetStageInfo(StageType stageType, int difficulty)
		{
			List<cgt_StageInfo> stages = m_StageInfo.FindAll(row => row.StageType == (int)stageType && row.GameDifficulty == difficulty);
			stages.Sort((x, y) => x.StageSeq.CompareTo(y.StageSeq));
			return stages;
		}

		/// <summary>
		/// The stages of a match mode, by stage type, sequence and difficulty.
		/// </summary>
		public List<cgt_StageInfo> GetStageInfo(MatchType matchType)
		{
			List<cgt_StageInfo> stages = m_StageInfo.FindAll(row => row.MatchType == (int)matchType);
			stages.Sort((x, y) =>
			{
				int ret = x.StageType.CompareTo(y.StageType);
				if (ret == 0) ret = x.StageSeq.CompareTo(y.StageSeq);
				if (ret == 0) ret = x.GameDifficulty.CompareTo(y.GameDifficulty);
				return ret;
			});
			return stages;
		}

		public cgt_StageInfo GetStageInfo(MatchType matchType, StageType stageType, int stageSeq, int difficulty)
		{
			return m_StageInfo.Find(row => row.MatchType == (int)matchType && row.StageType == (int)stageType &&
				row.StageSeq == stageSeq && row.GameDifficulty == difficulty);
		}

		public cgt_OpenGameTypeConstraint GetOpenGameTypeConstraint(int matchType)
		{
			return m_OpenGameTypeConstraint.Find(row => row.MatchType == matchType);
		}

		/// <summary>
		/// The ticket constraint of the level range that holds a player level.
		/// </summary>
		public cgt_ChargePlayTicketConstraint GetChargePlayTicketConstraint(int playerLevel)
		{
			return m_ChargePlayTicketConstraint.Find(row => row.MinUserLevel <= playerLevel && playerLevel <= row.MaxUserLevel);
		}

		/// <summary>
		/// The rewards of a league, by rank.
		/// </summary>
		public List<cgt_ArenaRewardInfo> GetArenaRewardInfo(ArenaLeague league)
		{
			List<cgt_ArenaRewardInfo> rewards = m_ArenaRewardInfo.FindAll(row => row.League == (int)league);
			rewards.Sort((x, y) => x.Rank_Min.CompareTo(y.Rank_Min));
			return rewards;
		}
		#endregion

		#region Fixed Data
		public cgt_GameFixedData GetGameFixedData(string key)
		{
			cgt_GameFixedData data;
			return (!string.IsNullOrEmpty(key) && m_GameFixedDatas.TryGetValue(key, out data)) ? data : null;
		}
		#endregion

		#region Items
		public cgt_ShopItemInfo GetShopItemInfo(string itemCode)
		{
			return m_ShopItemInfo.Find(row => row.ItemCode == itemCode);
		}

		/// <summary>
		/// The shop items of a view category (a new list, for the caller to sort).
		/// </summary>
		public List<cgt_ShopItemInfo> GetShopItemInfo(ViewCategory viewCategory)
		{
			return m_ShopItemInfo.FindAll(row => row.ViewCategory == (int)viewCategory);
		}

		public cgt_PlayPersistentItemInfo GetPlayPersistentItemInfo(string itemCode)
		{
			return m_PlayPersistentItemInfo.Find(row => row.ItemCode == itemCode);
		}

		public cgt_PlayConsumableItemInfo GetPlayConsumableItemInfo(string itemCode)
		{
			return m_PlayConsumableItemInfo.Find(row => row.ItemCode == itemCode);
		}

		public cgt_ItemNavigationInfo GetItemNavigationInfo(string itemCode)
		{
			return m_ItemNavigationInfo.Find(row => row.ItemCode == itemCode);
		}

		/// <summary>
		/// Where the soul stone of a character is found.
		/// </summary>
		public cgt_ItemNavigationInfo GetItemNavigationInfo(int CID)
		{
			return m_ItemNavigationInfo.Find(row => row.CID == CID);
		}

		public cgt_UserPortraitInfo GetUserPortraitInfo(int UID)
		{
			return m_UserPortraitInfo.Find(row => row.UID == UID);
		}

		public List<cgt_UserPortraitInfo> GetUserPortraitInfo(UserPortraitType portraitType)
		{
			return m_UserPortraitInfo.FindAll(row => row.UserPortraitType == (int)portraitType);
		}
		#endregion

		#region Crests
		public cgt_CrestEnchantInfo GetCrestEnchantInfo(int statType, int itemGrade, int enchantLv)
		{
			return m_CrestEnchantInfo.Find(row => row.StatType == statType && row.ItemGrade == itemGrade && row.EnchantLv == enchantLv);
		}

		public cgt_CrestEnchantMiscInfo GetCrestEnchantMiscInfo(int itemGrade, int enchantLv)
		{
			return m_CrestEnchantMiscInfo.Find(row => row.ItemGrade == itemGrade && row.EnchantLv == enchantLv);
		}

		public cgt_CrestCompoundInfo GetCrestCompoundInfo(int statType, int itemGrade)
		{
			return m_CrestCompoundInfo.Find(row => row.StatType == statType && row.ItemGrade == itemGrade);
		}

		public cgt_CrestFormChangeInfo GetCrestFormChangeInfo(int itemGrade, string EID)
		{
			return m_CrestFormChangeInfo.Find(row => row.ItemGrade == itemGrade && row.EID == EID);
		}

		/// <summary>The crest table row of an item code (grade, stats, shape, icon, text keys).</summary>
		public cgt_CrestItemInfo GetCrestItemInfo(string itemCode)
		{
			if (string.IsNullOrEmpty(itemCode))
				return null;
			return m_CrestItemInfo.Find(row => row.ItemCode == itemCode);
		}

		/// <summary>
		/// The first crest of a main stat, grade and shape (the icon of a crest known only by
		/// those, as on the result screen).
		/// </summary>
		public cgt_CrestItemInfo GetCrestItemInfo(int statType, int itemGrade, int crestFormType)
		{
			return m_CrestItemInfo.Find(row => row.StatType == statType && row.ItemGrade == itemGrade && row.CrestFormType == crestFormType);
		}
		#endregion
	}
}
