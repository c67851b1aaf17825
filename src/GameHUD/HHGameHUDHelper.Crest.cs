using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using UnityEngine;

using Telnolor.Core;
using Telnolor.AssetBundleHelper;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Networks;

using static CYRATIA.Unity.Client.HHProtocol;

namespace Telnolor.HiddenHeart.GameHUD
{
	/// <summary>
	/// Crests: their names, descriptions and icons, the crest frame and forms of the character
	/// screens, and the stats a character gains or loses when a crest is worn or taken off.
	/// </summary>
	public partial class HHGameHUDHelper
	{
		/// <summary>The prefab of a crest frame ({0}: the frame type, two digits).</summary>
		public const string CrestFrameFilePath = "GameHUD.Frontend.CrestFrame{0:00}";

		// Names and stat texts worked out once per language (ResetCrestLocalizedText forgets them).
		static readonly Dictionary<string, string> s_CrestNames = new Dictionary<string, string>();
		static readonly Dictionary<string, string> s_StatNames = new Dictionary<string, string>();

		static HHArchetypeDataManager ArchetypeDataMgr { get { return NxSingleton<HHArchetypeDataManager>.instance; } }
		static HHLocalizedTextDataManager LocalizedTextMgr { get { return NxSingleton<HHLocalizedTextDataManager>.instance; } }

		#region Texts
		/// <summary>Forgets the crest texts worked out in the previous language.</summary>
		public static void ResetCrestLocalizedText()
		{
			s_CrestNames.Clear();
			s_StatNames.Clear();
		}

		/// <summary>A text of the selected language; the key itself when the text table lacks it.</summary>
		static string Localize(string key)
		{
			if (string.IsNullOrEmpty(key))
				return string.Empty;
			HHLocalizedTextArchetype text = LocalizedTextMgr.GetLocalizedText(key);
			return (text != null && !string.IsNullOrEmpty(text.TextValue)) ? text.TextValue : key;
		}

		/// <summary>The name of a crest item code (its table row's name text); the code when the table lacks it.</summary>
		public static string GetCrestFormName(string itemCode)
		{
			if (string.IsNullOrEmpty(itemCode))
				return string.Empty;

			string name;
			if (s_CrestNames.TryGetValue(itemCode, out name))
				return name;

			cgt_CrestItemInfo row = ArchetypeDataMgr.GetCrestItemInfo(itemCode);
			name = (row != null) ? Localize(row.Name) : itemCode;
			s_CrestNames[itemCode] = name;
			return name;
		}

		/// <summary>The name of a crest, with "+n" for its enchant level when it has one.</summary>
		public static string GetCrestFormName(HHCrestItemInfo crestItemInfo)
		{
			if (crestItemInfo == null)
				return string.Empty;
			string name = GetCrestFormName(crestItemInfo.ItemCode);
			return (crestItemInfo.EnchantLv > 0) ? string.Format("{0} +{1}", name, crestItemInfo.EnchantLv) : name;
		}

		static string GetStatName(string key)
		{
			string name;
			if (!s_StatNames.TryGetValue(key, out name))
			{
				name = Localize(key);
				s_StatNames[key] = name;
			}
			return name;
		}

		/// <summary>The text key of a main stat's name.</summary>
		static string GetMainStatKey(int statType)
		{
			switch ((MainStatType)statType)
			{
				case MainStatType.STR: return "STRENGTH";
				case MainStatType.DEX: return "DEXTERITY";
				case MainStatType.WIS: return "WISDOM";
			}
			return string.Empty;
		}

		/// <summary>The main stat line of a crest: "Strength +12".</summary>
		public static string GetCrestItemMainStatString(HHCrestItemInfo crestItemInfo)
		{
			if (crestItemInfo == null || crestItemInfo.StatType == (int)MainStatType.None)
				return string.Empty;

			int value = 0;
			switch ((MainStatType)crestItemInfo.StatType)
			{
				case MainStatType.STR: value = crestItemInfo.STR; break;
				case MainStatType.DEX: value = crestItemInfo.DEX; break;
				case MainStatType.WIS: value = crestItemInfo.WIS; break;
			}
			return string.Format(CultureInfo.InvariantCulture, "{0} +{1:#,##0}", GetStatName(GetMainStatKey(crestItemInfo.StatType)), value);
		}

		/// <summary>
		/// The bonus stat line of a crest: "Attack +30", "Critical chance +2.78" (whole numbers
		/// for whole stats, up to two decimals for rates); empty for a crest without bonus.
		/// </summary>
		public static string GetCrestItemBonusStatString(HHCrestItemInfo crestItemInfo)
		{
			if (crestItemInfo == null)
				return string.Empty;

			HHCrestItemInfo.SubStatType bonus = crestItemInfo.BonusStat;
			if (bonus == HHCrestItemInfo.SubStatType.None)
				return string.Empty;

			string value;
			switch (bonus)
			{
				case HHCrestItemInfo.SubStatType.CRI: value = crestItemInfo.CRI.ToString("0.##", CultureInfo.InvariantCulture); break;
				case HHCrestItemInfo.SubStatType.CDMG: value = crestItemInfo.CDMG.ToString("0.##", CultureInfo.InvariantCulture); break;
				case HHCrestItemInfo.SubStatType.AGI: value = crestItemInfo.AGI.ToString("0.##", CultureInfo.InvariantCulture); break;
				default: value = Mathf.RoundToInt(crestItemInfo.SubStatTypeValue).ToString("#,##0", CultureInfo.InvariantCulture); break;
			}
			return string.Format("{0} +{1}", GetStatName("STAT_" + bonus), value);
		}

		/// <summary>
		/// The description of a crest: its own text, then its main stat, bonus stat and defence
		/// lines, then the level it asks for, in red when the character (of that level; 0 for
		/// none) is below it.
		/// </summary>
		public static string GetCrestItemDescription(HHCrestItemInfo crestItemInfo, int characterLevel = 0)
		{
			if (crestItemInfo == null)
				return string.Empty;

			StringBuilder sb = new StringBuilder();
			string description = Localize(crestItemInfo.DescriptionKey);
			if (!string.IsNullOrEmpty(description))
				sb.Append(description);

			AppendLine(sb, GetCrestItemMainStatString(crestItemInfo));
			AppendLine(sb, GetCrestItemBonusStatString(crestItemInfo));
			if (crestItemInfo.D_PDEF != 0)
				AppendLine(sb, string.Format("{0} +{1:#,##0}", GetStatName("STAT_PDEF"), crestItemInfo.D_PDEF));
			if (crestItemInfo.D_MDEF != 0)
				AppendLine(sb, string.Format("{0} +{1:#,##0}", GetStatName("STAT_MDEF"), crestItemInfo.D_MDEF));

			if (crestItemInfo.LevelLimit > 0)
			{
				string limit = string.Format(Localize("CREST_LEVEL_LIMIT"), crestItemInfo.LevelLimit);
				// NGUI colour codes: red while the character cannot wear it.
				AppendLine(sb, (characterLevel > 0 && characterLevel < crestItemInfo.LevelLimit) ? "[FF0000]" + limit + "[-]" : limit);
			}
			return sb.ToString();
		}

		static void AppendLine(StringBuilder sb, string line)
		{
			if (string.IsNullOrEmpty(line))
				return;
			if (sb.Length > 0)
				sb.Append('\n');
			sb.Append(line);
		}
		#endregion

		#region Icons
		/// <summary>The icon asset name of a crest table row ("Crest_{stat}_{grade}_{form}" when it names none).</summary>
		static string GetCrestIconName(cgt_CrestItemInfo row, int statType, int itemGrade, int crestFormType)
		{
			if (row != null && !string.IsNullOrEmpty(row.Icon))
				return row.Icon;
			return string.Format(CultureInfo.InvariantCulture, "Crest_{0}_{1:00}_{2}", statType, itemGrade, crestFormType);
		}

		/// <summary>The icon of a crest known by its main stat, grade and shape.</summary>
		public void SetCrestIcon(int statType, int itemGrade, int crestFormType, ref UITexture widget)
		{
			cgt_CrestItemInfo row = ArchetypeDataMgr.GetCrestItemInfo(statType, itemGrade, crestFormType);
			SetItemIcon(GetCrestIconName(row, statType, itemGrade, crestFormType), ref widget);
		}

		/// <summary>The icon of a crest item code.</summary>
		public void SetCrestIcon(string itemCode, ref UITexture widget)
		{
			SetCrestIcon(ArchetypeDataMgr.GetCrestItemInfo(itemCode), ref widget);
		}

		/// <summary>The icon of a crest table row (hidden for none).</summary>
		public void SetCrestIcon(cgt_CrestItemInfo row, ref UITexture widget)
		{
			SetItemIcon((row != null) ? GetCrestIconName(row, row.StatType, row.ItemGrade, row.CrestFormType) : null, ref widget);
		}

		/// <summary>The icon of an owned crest.</summary>
		public void SetCrestIcon(HHCrestItemInfo crestItemInfo, ref UITexture widget)
		{
			if (crestItemInfo == null)
			{
				SetItemIcon(null, ref widget);
				return;
			}
			SetItemIcon(string.IsNullOrEmpty(crestItemInfo.Icon)
				? GetCrestIconName(null, crestItemInfo.StatType, crestItemInfo.ItemGrade, crestItemInfo.CrestFormType)
				: crestItemInfo.Icon, ref widget);
		}
		#endregion

		#region Frame and forms
		/// <summary>
		/// Makes a character's crest frame under root (the frame prefab of its type; a bare frame
		/// when there is no prefab) and hands it to onLoaded.
		/// </summary>
		public void GetCrestFrame(Transform root, CrestFrameType frameType, Action<UnityEngine.Object> onLoaded)
		{
			string assetName = string.Format(CultureInfo.InvariantCulture, CrestFrameFilePath, (int)frameType);
			GameObject frame = Spawn(assetName, root, "CrestFrame");
			HHCrestFrameObject frameObject = frame.GetComponent<HHCrestFrameObject>();
			if (frameObject == null)
				frameObject = frame.AddComponent<HHCrestFrameObject>();
			frameObject.Build(frameType);

			if (onLoaded != null)
				onLoaded(frame);
		}

		/// <summary>
		/// Makes a crest form of a shape, main stat and grade under the frame (parent), placed on
		/// its slot, and hands it to onLoaded (which sets its item and puts it into the frame).
		/// </summary>
		public void GetCrestForm(Transform parent, int slotIdx, int itemGrade, int statType, CrestFormType formType, Action<UnityEngine.Object> onLoaded)
		{
			GameObject form = Spawn(CrestFormFilePath, parent, "CrestForm");
			HHCrestFormObject formObject = form.GetComponent<HHCrestFormObject>();
			if (formObject == null)
				formObject = form.AddComponent<HHCrestFormObject>();
			formObject.Init(statType, (int)formType, itemGrade, null);

			HHCrestFrameObject frame = (parent != null) ? parent.GetComponent<HHCrestFrameObject>() : null;
			if (frame != null && slotIdx >= 0)
				form.transform.localPosition = frame.GetSlotLocation(slotIdx) - frame.transform.localPosition;

			if (onLoaded != null)
				onLoaded(form);
		}

		/// <summary>A copy of the prefab of that name under parent (at its origin), or an empty object when there is none.</summary>
		static GameObject Spawn(string assetName, Transform parent, string fallbackName)
		{
			NxAssetLoader loader = NxSingleton<NxAssetLoader>.instance;
			GameObject prefab = loader.asset<GameObject>(assetName);
			if (prefab == null)
			{
				loader.LoadAsset(assetName);
				prefab = loader.asset<GameObject>(assetName);
			}

			GameObject go = (prefab != null) ? UnityEngine.Object.Instantiate(prefab) as GameObject : new GameObject(fallbackName);
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.SetActive(true);
			return go;
		}
		#endregion

		#region Wearing crests
		/// <summary>
		/// A character puts a crest on: the first free crest slot of the character takes it (and
		/// the frame slot it is anchored at), the crest counts as worn, and its stats are added.
		/// </summary>
		public static void EquipCrest(ref OwnedCharInfo charInfo, HHCrestItemInfo crestItemInfo, int slotIdx)
		{
			if (charInfo == null || crestItemInfo == null)
				return;

			long idx = crestItemInfo.OwnedCrestItemInfoIdx;
			if (charInfo.CrestItem1 == 0) { charInfo.CrestItem1 = idx; charInfo.CrestItem1SlotIdx = slotIdx; }
			else if (charInfo.CrestItem2 == 0) { charInfo.CrestItem2 = idx; charInfo.CrestItem2SlotIdx = slotIdx; }
			else if (charInfo.CrestItem3 == 0) { charInfo.CrestItem3 = idx; charInfo.CrestItem3SlotIdx = slotIdx; }
			else if (charInfo.CrestItem4 == 0) { charInfo.CrestItem4 = idx; charInfo.CrestItem4SlotIdx = slotIdx; }
			else
			{
				Debug.LogWarning(string.Format("HHGameHUDHelper.EquipCrest: character {0} wears four crests already", charInfo.OwnedCharInfoIdx));
				return;
			}

			crestItemInfo.ExceptOwnedItemState = HHCrestItemInfo.EquippedState;
			AddCrestStats(charInfo, crestItemInfo, 1);
			GetCharStatCalculator(charInfo);
		}

		/// <summary>A character takes a crest off: its crest slot empties and the crest's stats are taken away.</summary>
		public static void UnequipCrest(ref OwnedCharInfo charInfo, HHCrestItemInfo crestItemInfo)
		{
			if (charInfo == null || crestItemInfo == null)
				return;

			long idx = crestItemInfo.OwnedCrestItemInfoIdx;
			if (charInfo.CrestItem1 == idx) { charInfo.CrestItem1 = 0; charInfo.CrestItem1SlotIdx = -1; }
			else if (charInfo.CrestItem2 == idx) { charInfo.CrestItem2 = 0; charInfo.CrestItem2SlotIdx = -1; }
			else if (charInfo.CrestItem3 == idx) { charInfo.CrestItem3 = 0; charInfo.CrestItem3SlotIdx = -1; }
			else if (charInfo.CrestItem4 == idx) { charInfo.CrestItem4 = 0; charInfo.CrestItem4SlotIdx = -1; }
			else
				return;

			crestItemInfo.ExceptOwnedItemState = 0;
			AddCrestStats(charInfo, crestItemInfo, -1);
			GetCharStatCalculator(charInfo);
		}

		/// <summary>
		/// A worn crest changed (reinforced): the character wearing it loses the stats of the old
		/// crest and gains those of the new one; the equipped list holds the new one.
		/// </summary>
		public static void UpdateEquipedCrest(HHCrestItemInfo oldCrest, HHCrestItemInfo newCrest)
		{
			if (oldCrest == null || newCrest == null)
				return;

			HHNetworkPlayer networkPlayer = NxSingleton<HHNetworkPlayer>.instance;
			newCrest.ExceptOwnedItemState = HHCrestItemInfo.EquippedState;

			List<OwnedCharInfo> characters = networkPlayer.OwnedCharacter;
			for (int i = 0; characters != null && i < characters.Count; ++i)
			{
				OwnedCharInfo charInfo = characters[i];
				if (charInfo == null || !IsWearing(charInfo, oldCrest.OwnedCrestItemInfoIdx))
					continue;

				AddCrestStats(charInfo, oldCrest, -1);
				AddCrestStats(charInfo, newCrest, 1);
				GetCharStatCalculator(charInfo);
			}

			List<HHCrestItemInfo> equipped = networkPlayer.EquippedCrestItem;
			int index = (equipped != null) ? equipped.IndexOf(oldCrest) : -1;
			if (index >= 0)
				equipped[index] = newCrest;
		}

		static bool IsWearing(OwnedCharInfo charInfo, long ownedCrestItemInfoIdx)
		{
			return ownedCrestItemInfoIdx != 0 && (charInfo.CrestItem1 == ownedCrestItemInfoIdx || charInfo.CrestItem2 == ownedCrestItemInfoIdx
				|| charInfo.CrestItem3 == ownedCrestItemInfoIdx || charInfo.CrestItem4 == ownedCrestItemInfoIdx);
		}

		/// <summary>Adds (sign 1) or takes away (sign -1) the stats of a crest (ATK is worked out from the others).</summary>
		static void AddCrestStats(OwnedCharInfo charInfo, HHCrestItemInfo crest, int sign)
		{
			charInfo.STR += sign * crest.STR;
			charInfo.DEX += sign * crest.DEX;
			charInfo.WIS += sign * crest.WIS;
			charInfo.HP += sign * crest.HP;
			charInfo.HPA += sign * crest.HPA;
			charInfo.HPR += sign * crest.HPR;
			charInfo.PDEF += sign * (crest.PDEF + crest.D_PDEF);
			charInfo.MDEF += sign * (crest.MDEF + crest.D_MDEF);
			charInfo.CRI += sign * crest.CRI;
			charInfo.CDMG += sign * crest.CDMG;
			charInfo.AGI += sign * crest.AGI;
		}

		/// <summary>The crests a character wears (those of its four crest slots that the equipped list holds).</summary>
		public static List<HHCrestItemInfo> GetEquippedCrests(OwnedCharInfo charInfo)
		{
			List<HHCrestItemInfo> crests = new List<HHCrestItemInfo>();
			if (charInfo == null)
				return crests;

			List<HHCrestItemInfo> equipped = NxSingleton<HHNetworkPlayer>.instance.EquippedCrestItem;
			long[] idxs = { charInfo.CrestItem1, charInfo.CrestItem2, charInfo.CrestItem3, charInfo.CrestItem4 };
			for (int i = 0; i < idxs.Length; ++i)
			{
				HHCrestItemInfo crest = (idxs[i] != 0 && equipped != null) ? equipped.FindByOwnedCrestItemInfo(idxs[i]) : null;
				if (crest != null)
					crests.Add(crest);
			}
			return crests;
		}
		#endregion
	}
}
