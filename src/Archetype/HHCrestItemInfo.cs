using System;

using UnityEngine;

using Telnolor.Core;
using Telnolor.Helper.MiniJson;

using static CYRATIA.Unity.Client.HHProtocol;

namespace Telnolor.HiddenHeart.Archetype
{
	/// <summary>
	/// A crest item the player owns: what the server keeps of it (OwnedCrestItemInfoData: owned
	/// index, item code, level limit, enchant level and points, main stat value, bonus stat value,
	/// defence, state) joined with the row of its item code in the crest table (grade, main stat,
	/// bonus stat type, crest or gem, shape, icon, text keys). The stats it gives a character
	/// are worked out from both: the main stat is its value plus the enchant gain of its level,
	/// the bonus stat goes to the stat its type names.
	/// </summary>
	public class HHCrestItemInfo
	{
		/// <summary>The stat a crest's bonus (SubStatType column) raises.</summary>
		public enum SubStatType
		{
			None = 0,
			ATK = 1,
			HP = 2,
			PDEF = 3,
			MDEF = 4,
			HPA = 5,
			HPR = 6,
			CRI = 7,
			CDMG = 8,
			AGI = 9,
		}

		/// <summary>ExceptOwnedItemState of a crest a character wears.</summary>
		public const int EquippedState = 6;

		#region Owned data (server)
		public long OwnedCrestItemInfoIdx { get; set; }
		public string ItemCode { get; set; }
		public int LevelLimit { get; set; }
		public int EnchantLv { get; set; }
		public int EnchantAccumulatePoint { get; set; }
		public int MainStatTypeValue { get; set; }
		public float SubStatTypeValue { get; set; }
		public int D_PDEF { get; set; }
		public int D_MDEF { get; set; }
		public int ExceptOwnedItemState { get; set; }
		#endregion

		#region Table data
		public int ItemGrade { get; set; }
		public int StatType { get; set; }
		public int SubStat { get; set; }
		public int CrestItemType { get; set; }
		public int CrestFormType { get; set; }
		public string NameKey { get; set; }
		public string DescriptionKey { get; set; }
		public string Icon { get; set; }
		#endregion

		#region Stats given to a character
		public int STR { get; private set; }
		public int DEX { get; private set; }
		public int WIS { get; private set; }
		public int ATK { get; private set; }
		public int HP { get; private set; }
		public int HPA { get; private set; }
		public int HPR { get; private set; }
		public int PDEF { get; private set; }
		public int MDEF { get; private set; }
		public float CRI { get; private set; }
		public float CDMG { get; private set; }
		public float AGI { get; private set; }
		#endregion

		public bool IsEquipped { get { return ExceptOwnedItemState == EquippedState; } }
		public MainStatType MainStat { get { return (MainStatType)StatType; } }
		public SubStatType BonusStat { get { return (SubStatType)SubStat; } }

		public HHCrestItemInfo()
		{
		}

		/// <summary>A crest from the server's data, joined with its table row.</summary>
		public HHCrestItemInfo(OwnedCrestItemInfoData owned)
		{
			if (owned != null)
			{
				OwnedCrestItemInfoIdx = owned.OwnedCrestItemInfoIdx;
				ItemCode = owned.ItemCode;
				LevelLimit = owned.LevelLimit;
				EnchantLv = owned.EnchantLv;
				EnchantAccumulatePoint = owned.EnchantAccumulatePoint;
				MainStatTypeValue = owned.MainStatTypeValue;
				SubStatTypeValue = owned.SubStatTypeValue;
				D_PDEF = owned.D_PDEF;
				D_MDEF = owned.D_MDEF;
				ExceptOwnedItemState = owned.ExceptOwnedItemState;
			}
			UpdateTableData();
		}

		/// <summary>A crest from the server's data (null for none).</summary>
		public static HHCrestItemInfo GetHHOwnedCrestItemInfo(OwnedCrestItemInfoData owned)
		{
			return (owned != null) ? new HHCrestItemInfo(owned) : null;
		}

		/// <summary>
		/// A crest from an owned crest object of a reply (the fields of OwnedCrestItemInfoData;
		/// the owned index is also read as "OwnedInfoIdx", the name the game results use). Null
		/// for none.
		/// </summary>
		public static HHCrestItemInfo GetHHOwnedCrestItemInfo(JSON json)
		{
			if (json == null)
			{
				return null;
			}

			long ownedIdx = json.ToLong("OwnedCrestItemInfoIdx");
			if (ownedIdx == 0)
			{
				ownedIdx = json.ToLong("OwnedInfoIdx");
			}

			return new HHCrestItemInfo(new OwnedCrestItemInfoData
			{
				OwnedCrestItemInfoIdx = ownedIdx,
				ItemCode = json.ToString("ItemCode"),
				LevelLimit = json.ToInt("LevelLimit"),
				EnchantLv = json.ToInt("EnchantLv"),
				EnchantAccumulatePoint = json.ToInt("EnchantAccumulatePoint"),
				MainStatTypeValue = json.ToInt("MainStatTypeValue"),
				SubStatTypeValue = json.ToFloat("SubStatTypeValue"),
				D_PDEF = json.ToInt("D_PDEF"),
				D_MDEF = json.ToInt("D_MDEF"),
				ExceptOwnedItemState = json.ToInt("ExceptOwnedItemState"),
			});
		}

		/// <summary>
		/// Reads the crest table row of the item code again and works the stats out anew (after
		/// the tables were replaced, or the enchant level changed). A code the table lacks keeps
		/// grade, type and shape as they are; its main stat is then read from the reply's main
		/// stat type when the row is missing.
		/// </summary>
		public void UpdateTableData()
		{
			HHArchetypeDataManager dataMgr = NxSingleton<HHArchetypeDataManager>.instance;
			cgt_CrestItemInfo row = (dataMgr != null) ? dataMgr.GetCrestItemInfo(ItemCode) : null;
			if (row != null)
			{
				ItemGrade = row.ItemGrade;
				StatType = row.StatType;
				SubStat = row.SubStatType;
				CrestItemType = row.CrestItemType;
				CrestFormType = row.CrestFormType;
				NameKey = row.Name;
				DescriptionKey = row.Description;
				Icon = row.Icon;
				// The server's level limit wins; the table's is the default of a new crest.
				if (LevelLimit == 0)
				{
					LevelLimit = row.LevelLimit;
				}
			}
			else if (!string.IsNullOrEmpty(ItemCode))
			{
				Debug.LogWarning(string.Format("HHCrestItemInfo: no crest table row for {0}", ItemCode));
			}

			CalculateStats(dataMgr);
		}

		/// <summary>The enchant gain of the main stat at the crest's enchant level (0 at level 0).</summary>
		public int GetEnchantMainStatBonus()
		{
			return GetEnchantMainStatBonus(NxSingleton<HHArchetypeDataManager>.instance, EnchantLv);
		}

		int GetEnchantMainStatBonus(HHArchetypeDataManager dataMgr, int enchantLv)
		{
			if (dataMgr == null || enchantLv <= 0)
			{
				return 0;
			}
			cgt_CrestEnchantInfo enchant = dataMgr.GetCrestEnchantInfo(StatType, ItemGrade, enchantLv);
			if (enchant == null)
			{
				return 0;
			}
			switch ((MainStatType)StatType)
			{
				case MainStatType.STR: return enchant.STR;
				case MainStatType.DEX: return enchant.DEX;
				case MainStatType.WIS: return enchant.WIS;
			}
			return 0;
		}

		void CalculateStats(HHArchetypeDataManager dataMgr)
		{
			STR = DEX = WIS = ATK = HP = HPA = HPR = PDEF = MDEF = 0;
			CRI = CDMG = AGI = 0f;

			int mainStat = MainStatTypeValue + GetEnchantMainStatBonus(dataMgr, EnchantLv);
			switch ((MainStatType)StatType)
			{
				case MainStatType.STR: STR = mainStat; break;
				case MainStatType.DEX: DEX = mainStat; break;
				case MainStatType.WIS: WIS = mainStat; break;
			}

			int roundedBonus = Mathf.RoundToInt(SubStatTypeValue);
			switch ((SubStatType)SubStat)
			{
				case SubStatType.ATK: ATK = roundedBonus; break;
				case SubStatType.HP: HP = roundedBonus; break;
				case SubStatType.PDEF: PDEF = roundedBonus; break;
				case SubStatType.MDEF: MDEF = roundedBonus; break;
				case SubStatType.HPA: HPA = roundedBonus; break;
				case SubStatType.HPR: HPR = roundedBonus; break;
				case SubStatType.CRI: CRI = SubStatTypeValue; break;
				case SubStatType.CDMG: CDMG = SubStatTypeValue; break;
				case SubStatType.AGI: AGI = SubStatTypeValue; break;
			}
		}

		/// <summary>The server's form of this crest (to send it back or to copy it).</summary>
		public OwnedCrestItemInfoData ToOwnedCrestItemInfoData()
		{
			return new OwnedCrestItemInfoData
			{
				OwnedCrestItemInfoIdx = OwnedCrestItemInfoIdx,
				ItemCode = ItemCode,
				LevelLimit = LevelLimit,
				EnchantLv = EnchantLv,
				EnchantAccumulatePoint = EnchantAccumulatePoint,
				MainStatTypeValue = MainStatTypeValue,
				SubStatTypeValue = SubStatTypeValue,
				D_PDEF = D_PDEF,
				D_MDEF = D_MDEF,
				ExceptOwnedItemState = ExceptOwnedItemState,
			};
		}

		public override string ToString()
		{
			return string.Format("Crest[{0}] {1} grade {2} +{3} {4}", OwnedCrestItemInfoIdx, ItemCode, ItemGrade, EnchantLv, (MainStatType)StatType);
		}
	}
}
