using System;

using Telnolor.Core;

namespace Telnolor.HiddenHeart.Archetype
{
	/// <summary>
	/// One character as the game uses it: the stats of cgt_CharacterInfo joined with the client
	/// side of cgt_ClientCharacterInfo (family, weapon, sounds, default skills). The family,
	/// weapon and sound group are looked up in the archetype data manager on first use.
	/// </summary>
	public class HHCharacterInfoArchetype : cgt_CharacterInfo
	{
		#region Client Values
		public int FamilyInfoIndex { get; set; }
		public int WeaponIndex { get; set; }
		public int PawnSoundGroupIdx { get; set; }
		public int IsService { get; set; }

		/// <summary>
		/// The SIDs of the skills the character starts with; empty when it has none.
		/// </summary>
		public string[] DefaultInventory { get; set; }
		#endregion

		public HHCharacterInfoArchetype()
		{
			DefaultInventory = new string[0];
		}

		/// <summary>
		/// Copies every stat column of the character table row.
		/// </summary>
		public void CopyFrom(cgt_CharacterInfo from)
		{
			this.CID = from.CID;
			this.Type = from.Type;
			this.Category = from.Category;
			this.Class = from.Class;
			this.WeaponType = from.WeaponType;
			this.Grade = from.Grade;
			this.CharCode = from.CharCode;
			this.Name = from.Name;
			this.NameEng = from.NameEng;
			this.IconImg = from.IconImg;
			this.Level = from.Level;
			this.MSTAT = from.MSTAT;
			this.HP = from.HP;
			this.AddHP = from.AddHP;
			this.STR = from.STR;
			this.DEX = from.DEX;
			this.WIS = from.WIS;
			this.AGI = from.AGI;
			this.ASPD = from.ASPD;
			this.CRI = from.CRI;
			this.CDMG = from.CDMG;
			this.PDEF = from.PDEF;
			this.MDEF = from.MDEF;
			this.RESI = from.RESI;
			this.MSPD = from.MSPD;
			this.RR = from.RR;
			this.MR = from.MR;
			this.APS = from.APS;
			this.STAT_ATK = from.STAT_ATK;
			this.ATK = from.ATK;
			this.AddATK = from.AddATK;
			this.SellPrice = from.SellPrice;
			this.Description = from.Description;
		}

		/// <summary>
		/// Copies the client columns; the default skill list is parsed from its comma-separated
		/// SIDs ("SK_0101,SK_0102"), blanks and "0" dropped.
		/// </summary>
		public void CopyFrom(cgt_ClientCharacterInfo from)
		{
			if (from == null)
				return;

			this.FamilyInfoIndex = from.FamilyInfoIndex;
			this.WeaponIndex = from.WeaponIndex;
			this.PawnSoundGroupIdx = from.PawnSoundGroupIdx;
			this.IsService = from.IsService;

			string[] sids = HHHelper.ToStringArray(from.DefaultInventoryArray);
			if (sids == null)
			{
				this.DefaultInventory = new string[0];
				return;
			}
			for (int i = 0; i < sids.Length; ++i)
			{
				sids[i] = sids[i].Trim();
			}
			this.DefaultInventory = Array.FindAll(sids, sid => sid.Length > 0 && sid != "0");
		}

		#region Archetype References
		private HHFamilyInfo _FamilyInfo;
		public HHFamilyInfo FamilyInfo
		{
			get
			{
				if (_FamilyInfo == null && FamilyInfoIndex > 0)
				{
					_FamilyInfo = NxSingleton<HHArchetypeDataManager>.instance.GetFamilyInfo(FamilyInfoIndex);
				}
				return _FamilyInfo;
			}
		}

		private HHGameWeaponArchetype _GameWeaponArchetype;
		public HHGameWeaponArchetype GameWeaponArchetype
		{
			get
			{
				if (_GameWeaponArchetype == null && WeaponIndex > 0)
				{
					_GameWeaponArchetype = NxSingleton<HHArchetypeDataManager>.instance.GetGameWeaponInfo(WeaponIndex);
				}
				return _GameWeaponArchetype;
			}
		}

		private HHPawnSoundsGroup _PawnSoundsGroup;
		public HHPawnSoundsGroup PawnSoundsGroup
		{
			get
			{
				if (_PawnSoundsGroup == null && PawnSoundGroupIdx > 0)
				{
					_PawnSoundsGroup = NxSingleton<HHArchetypeDataManager>.instance.GetPawnSoundsGroup(PawnSoundGroupIdx);
				}
				return _PawnSoundsGroup;
			}
		}
		#endregion

		#region Utility Property
		public CharacterCategory GetCharacterCategory { get { return (CharacterCategory)this.Category; } }
		public CharacterClass GetCharacterClass { get { return (CharacterClass)this.Class; } }
		public CharacterGrade GetCharacterGrade { get { return (CharacterGrade)this.Grade; } }
		#endregion

		public override string ToString()
		{
			return string.Format("{0} - {1} ({2}), Family: {3}, Weapon: {4}, Skills: {5}", CID, NameEng, Name, FamilyInfoIndex, WeaponIndex, string.Join(",", DefaultInventory));
		}
	}
}
