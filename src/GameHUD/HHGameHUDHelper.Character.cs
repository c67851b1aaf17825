using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Networks;

using static CYRATIA.Unity.Client.HHProtocol;

namespace Telnolor.HiddenHeart.GameHUD
{
	/// <summary>
	/// Characters: their stats at a level and grade, the attack their main stat gives, their
	/// battle power, whether they can be promoted, and the widgets of a character slot.
	/// </summary>
	public partial class HHGameHUDHelper
	{
		/// <summary>How much a grade above the table's raises health and attack (10% a grade).</summary>
		public const float GradeStatRate = 0.1f;

		/// <summary>How much attack one point of the main stat adds, as a share of the base attack (1%).</summary>
		public const float MainStatAttackRate = 0.01f;

		#region Stats
		/// <summary>
		/// A character's table stats at a level and grade: health and attack grow by the level
		/// growth table (its AddHP / AddATK for each level passed; the row's own AddHP / AddATK
		/// where the table has no line) and by 10% for each grade above the table's.
		/// </summary>
		public static cgt_CharacterInfo GetCharStatCalculator(cgt_CharacterInfo info, int level, int grade)
		{
			if (info == null)
				return null;

			cgt_CharacterInfo stat = info.Clone();
			int fromLevel = Mathf.Max(1, info.Level);
			level = Mathf.Max(fromLevel, level);

			float hp = info.HP;
			float atk = info.ATK;
			for (int lv = fromLevel + 1; lv <= level; ++lv)
			{
				cgt_CharacterLevelGrowthStat growth = ArchetypeDataMgr.GetCharacterLevelGrowthStat(info.CID, lv);
				hp += (growth != null) ? growth.AddHP : info.AddHP;
				atk += (growth != null) ? growth.AddATK : info.AddATK;
			}

			float gradeRate = 1f + GradeStatRate * Mathf.Max(0, grade - info.Grade);
			stat.Level = level;
			stat.Grade = Mathf.Max(info.Grade, grade);
			stat.HP = Mathf.RoundToInt(hp * gradeRate);
			stat.ATK = atk * gradeRate;
			stat.STAT_ATK = Mathf.RoundToInt(stat.ATK);
			return stat;
		}

		/// <summary>A character's table stats at a level, at its own grade.</summary>
		public static cgt_CharacterInfo GetCharStatCalculator(cgt_CharacterInfo info, int level)
		{
			return (info != null) ? GetCharStatCalculator(info, level, info.Grade) : null;
		}

		/// <summary>The table stats of a character id at a level and grade (null for an unknown id).</summary>
		public static cgt_CharacterInfo GetCharStatCalculator(int CID, int level, int grade)
		{
			return GetCharStatCalculator(ArchetypeDataMgr.GetCharacterInfoArchetype(CID), level, grade);
		}

		/// <summary>The main stat value of an owned character (the one its table row names).</summary>
		static int GetMainStat(OwnedCharInfo charInfo, int mainStatType)
		{
			switch ((MainStatType)mainStatType)
			{
				case MainStatType.STR: return charInfo.STR;
				case MainStatType.DEX: return charInfo.DEX;
				case MainStatType.WIS: return charInfo.WIS;
			}
			return 0;
		}

		/// <summary>
		/// Attack of a character: the base attack of its level and grade (which holds its table's
		/// main stat, as the server counts it), plus 1% of it for each point of main stat that its
		/// crests add, plus the fixed attack of its crests.
		/// </summary>
		static int CalculateAttack(OwnedCharInfo charInfo, int mainStatBonus, int attackBonus)
		{
			HHCharacterInfoArchetype archetype = ArchetypeDataMgr.GetCharacterInfoArchetype(charInfo.CID);
			cgt_CharacterInfo stat = GetCharStatCalculator(archetype, charInfo.Level, charInfo.Grade);
			if (stat == null)
				return charInfo.ATK;

			int tableMainStat = stat.MSTAT == (int)MainStatType.STR ? stat.STR : stat.MSTAT == (int)MainStatType.DEX ? stat.DEX : stat.MSTAT == (int)MainStatType.WIS ? stat.WIS : 0;
			int mainStat = GetMainStat(charInfo, stat.MSTAT) - tableMainStat + mainStatBonus;
			float atk = stat.ATK + stat.ATK * MainStatAttackRate * mainStat;
			return Mathf.RoundToInt(atk) + attackBonus;
		}

		/// <summary>Works out an owned character's attack again from its stats and the crests it wears; the same object.</summary>
		public static OwnedCharInfo GetCharStatCalculator(OwnedCharInfo charInfo)
		{
			if (charInfo == null)
				return null;

			int crestAttack = 0;
			List<HHCrestItemInfo> crests = GetEquippedCrests(charInfo);
			for (int i = 0; i < crests.Count; ++i)
				crestAttack += crests[i].ATK;

			charInfo.ATK = CalculateAttack(charInfo, 0, crestAttack);
			return charInfo;
		}

		/// <summary>The attack an owned character would have with that crest put on as well.</summary>
		public static int GetCharStatCalculator(OwnedCharInfo charInfo, HHCrestItemInfo crestItemInfo)
		{
			if (charInfo == null)
				return 0;
			if (crestItemInfo == null)
				return charInfo.ATK;

			int crestAttack = crestItemInfo.ATK;
			List<HHCrestItemInfo> crests = GetEquippedCrests(charInfo);
			for (int i = 0; i < crests.Count; ++i)
				crestAttack += crests[i].ATK;

			int mainStatBonus = 0;
			HHCharacterInfoArchetype archetype = ArchetypeDataMgr.GetCharacterInfoArchetype(charInfo.CID);
			if (archetype != null)
			{
				switch ((MainStatType)archetype.MSTAT)
				{
					case MainStatType.STR: mainStatBonus = crestItemInfo.STR; break;
					case MainStatType.DEX: mainStatBonus = crestItemInfo.DEX; break;
					case MainStatType.WIS: mainStatBonus = crestItemInfo.WIS; break;
				}
			}
			return CalculateAttack(charInfo, mainStatBonus, crestAttack);
		}
		#endregion

		#region Battle power
		/// <summary>
		/// Battle power: twice the attack, plus both defences and a fifth of the health, raised by
		/// the evasion rate in percent.
		/// </summary>
		public static int CalculateBattlePower(int CID, int level, float attack, float physicalDefence, float magicalDefence, float health, float evasion)
		{
			if (CID <= 0)
				return 0;
			float power = (attack * 2f + physicalDefence + magicalDefence + health * 0.2f) * (1f + Mathf.Max(0f, evasion) / 100f);
			return Mathf.RoundToInt(power);
		}

		public static int CalculateBattlePower(OwnedCharInfo charInfo)
		{
			return (charInfo != null) ? CalculateBattlePower(charInfo.CID, charInfo.Level, charInfo.ATK, charInfo.PDEF, charInfo.MDEF, charInfo.HP, charInfo.AGI) : 0;
		}

		/// <summary>The battle power of one of the player's characters by its owned index (0 for none).</summary>
		public static int CalculateBattlePower(long ownedCharInfoIdx)
		{
			return CalculateBattlePower(NxSingleton<HHNetworkPlayer>.instance.GetOwnedCharacter(ownedCharInfoIdx));
		}

		public static int CalculateBattlePower(ExpeditionChar expeditionChar)
		{
			return (expeditionChar != null) ? CalculateBattlePower(expeditionChar.CID, expeditionChar.Level, expeditionChar.ATK, expeditionChar.PDEF, expeditionChar.MDEF, expeditionChar.HP, expeditionChar.AGI) : 0;
		}

		public static int CalculateBattlePower(SquadMemberInfo squadMember)
		{
			return (squadMember != null) ? CalculateBattlePower(squadMember.CID, squadMember.PlayerLevel, squadMember.AttackPower,
				squadMember.PhysicsDefensePower, squadMember.MagicDefensePower, squadMember.HealthPoint, squadMember.EvasionRate) : 0;
		}

		/// <summary>The battle power of a fighter of the match (0 for an empty slot).</summary>
		public static int CalculateBattlePower(HHPlayerReplicationInfo pri)
		{
			return (pri != null) ? CalculateBattlePower(pri.CID, pri.PlayerLevel, pri.AttackPower,
				pri.PhysicsDefensePower, pri.MagicDefensePower, pri.HealthPoint, pri.EvasionRate) : 0;
		}
		#endregion

		#region Promotion
		/// <summary>
		/// Whether a character can be promoted to that grade: the promotion exists and the player
		/// has the soul stones and the gold it asks.
		/// </summary>
		public static bool CheckForUpgradeCharacter(int CID, int grade)
		{
			cgt_CharacterPromotionInfo promotion = ArchetypeDataMgr.GetCharacterPromotionInfoCID(CID, grade);
			if (promotion == null)
				return false;

			HHNetworkPlayer networkPlayer = NxSingleton<HHNetworkPlayer>.instance;
			OwnedInventoryItemInfo stones = (networkPlayer.OwnedInventoryItems != null) ? networkPlayer.OwnedInventoryItems.FindItem(promotion.Soul_EID) : null;
			int stoneCount = (stones != null) ? stones.Count : 0;
			long gold = (networkPlayer.PlayerInfo != null) ? networkPlayer.PlayerInfo.GameMoney : 0;
			return stoneCount >= promotion.Soul_Count && gold >= promotion.Soul_Charge;
		}

		/// <summary>Whether any character the player owns can be promoted to its next grade.</summary>
		public static bool CheckForUpgradeCharacter()
		{
			List<OwnedCharInfo> characters = NxSingleton<HHNetworkPlayer>.instance.OwnedCharacter;
			for (int i = 0; characters != null && i < characters.Count; ++i)
			{
				if (characters[i] != null && CheckForUpgradeCharacter(characters[i].CID, characters[i].Grade + 1))
					return true;
			}
			return false;
		}
		#endregion

		#region Character slot
		/// <summary>
		/// Fills a character slot: portrait, name, "Lv. n" (unless hidden, or not a level: the squad
		/// screen sorts the heroes not owned with 0, int.MinValue or int.MaxValue as theirs), grade
		/// stars, class and main stat (attribute) sprites ("Class_{class}", "Attribute_{main stat}").
		/// </summary>
		public static void SetCharacterObject(int CID, int level, int grade, ref CharacterObject obj, bool bHideLevel)
		{
			if (obj == null)
				return;

			HHGameHUDHelper helper = NxSingleton<HHGameHUDHelper>.instance;
			if (obj.Portrait != null)
				helper.SetPortrait(CID, ref obj.Portrait);

			if (obj.Name != null)
				obj.Name.text = LocalizedTextMgr.GetGameDataLocalizedTextCharacterName(CID);

			if (obj.Level != null)
			{
				obj.Level.gameObject.SetActive(!bHideLevel && level > 0 && level < int.MaxValue);
				obj.Level.text = string.Format(CultureInfo.InvariantCulture, "Lv. {0}", level);
			}

			if (obj.RankRoot != null)
				SetGradeIcon(obj.RankRoot, grade, (obj.Portrait != null) ? obj.Portrait.depth + 1 : 0);

			HHCharacterInfoArchetype archetype = ArchetypeDataMgr.GetCharacterInfoArchetype(CID);
			if (obj.Class != null && archetype != null)
				obj.Class.spriteName = string.Format(CultureInfo.InvariantCulture, "Class_{0}", archetype.Class);
			if (obj.Attribute != null && archetype != null)
				obj.Attribute.spriteName = string.Format(CultureInfo.InvariantCulture, "Attribute_{0}", archetype.MSTAT);
		}

		/// <summary>Fills a character slot with one of the player's characters (hidden root for an unknown index).</summary>
		public static void SetCharacterInfo(long ownedCharInfoIdx, ref CharacterObject obj)
		{
			if (obj == null)
				return;
			OwnedCharInfo info = NxSingleton<HHNetworkPlayer>.instance.GetOwnedCharacter(ownedCharInfoIdx);
			if (info == null)
			{
				if (obj.root != null)
					obj.root.SetActive(false);
				return;
			}
			SetCharacterObject(info.CID, info.Level, info.Grade, ref obj, false);
		}

		/// <summary>Fills the character slot under root with a squad member of a match.</summary>
		public static void SetCharcterInfoBySquad(SquadMemberInfo squadMember, GameObject root)
		{
			if (squadMember == null || root == null)
				return;
			CharacterObject obj = GetCharacterObject(root);
			SetCharacterObject(squadMember.CID, squadMember.PlayerLevel, squadMember.Grade, ref obj, false);
		}
		#endregion
	}

	/// <summary>Finding the widgets of a character slot from its root object.</summary>
	public static class HHGameHUDHelperExtensions
	{
		/// <summary>The widgets of the character slot this object is the root of.</summary>
		public static HHGameHUDHelper.CharacterObject GetCharacterObject(this GameObject root)
		{
			return HHGameHUDHelper.GetCharacterObject(root);
		}
	}
}
