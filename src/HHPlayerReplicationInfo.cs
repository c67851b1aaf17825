/*
 * Holds one pawn's combat stats: identity, level, health, attack and defense values, immunity
 * rates, movement speed, extra inventory names and treasure box data. Most stats are filled from a
 * character archetype that is looked up by CID, cached on first read and shared by the derived
 * properties for family info, grade, category, class, default skills and movement speed;
 * ResetFamilyInfo clears that cache. Save copies the stats into a nested snapshot, and Restore
 * writes them back and drops the snapshot. CopyProperties and OverrideWith copy the same fields to
 * or from another instance, a snapshot or a table row.
 */
using UnityEngine;
using System.Collections.Generic;
using System.ComponentModel;
using Telnolor.Core;
using Telnolor.Network;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Level;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart
{
	public class HHPlayerReplicationInfo : NxPlayerReplicationInfo
	{
		/// <summary>
		/// Snapshot used by Save and Restore. It holds only the stat fields: UserUID, SlotIndex,
		/// OwnerPlayerName, IsBoss, the pawn types, current Health and the family and grade caches
		/// are not kept. HealthRecoveryRatePerSec is stored here under AutoHealingRatePerSec.
		/// </summary>
		public class SavedPlayerReplicationInfo
		{
			public int CID;
			[Description("Player current level")]
			public int PlayerLevel = 1;
			public int HealthPoint;
			public int HealthMax;
			public float AttackPower = 100;
			public float PhysicsDefensePower = 50;
			public float MagicDefensePower = 50;
			public float CriticalChanceRate = 10;
			public float CriticalDamageMultiplier = 1;
			public float EvasionRate = 40;
			public float AttributeAttackResistance;
			public float AutoHealingRatePerSec;
			public float AbsorbHealthRate;
			public float SpeedUpRate;
			public float ImmuneStunRate;
			public float ImmuneKnockdownRate;
			public float ImmuneKnockbackRate;
			public float ImmuneCuriousRate;
			public float ImmunePowerdownRate;
			/// <summary>
			/// Holds the raw, unscaled speed exactly as the outer class stores it, -1 included. A
			/// restore therefore brings back an unresolved speed as unresolved.
			/// </summary>
			public float _MovementSpeed = -1;
			public List<string> AdditionalInventory = new List<string>();

			public string OptionObject = string.Empty;
			public List<string> EquippedItemCodes;

			public int MetamorphosisInv_OnDeathLevel { get; set; }

			public float DefaultImmuneKnockdownRate { get; set; }
			public float DefaultImmuneKnockbackRate { get; set; }
			public float DefaultImmuneStunRate { get; set; }
			public float DefaultImmunePowerdownRate { get; set; }

			public TreasureBoxType HasTreasureBoxType;
			public long TreasureBoxUID { get; set; }
		}

		//damage dealt
		public const string DamageDealAmount = "DamageDealAmount";
		//skill usage count
		public const string SkillUsingCount = "SkillUsingCount";

		/// <summary>
		/// Only UserUID and SlotIndex carry this attribute. Newtonsoft reads it to include a member
		/// when serializing.
		/// </summary>
		[JsonProperty]
		public long UserUID;
		[JsonProperty]
		public byte SlotIndex;

		[Description("Player current level")]
		public int PlayerLevel = 1;

		[Description("Extract characterinfo Table - class cgt_CharacterInfo, 캐릭터 코드")]
		public int CID;

		[Description("Health Point, but already exists NxPlayerReplicationInfo::Health, use this value.")]
		//health 자체도 서버와 동기화되지 않고 클라에서 계산되기 때문에 상수로서 인식하고 쓰기가 불편함
		public int HealthPoint = 100;

		[Description("Attack Power")]
		public float AttackPower = 100;
		[Description("Physic Defense Power")]
		public float PhysicsDefensePower = 50;
		[Description("Magic Defense Power")]
		public float MagicDefensePower = 50;
		[Description("Critical Chance")]
		public float CriticalChanceRate = 10;
		[Description("Critical Damage Multiplier")]
		public float CriticalDamageMultiplier = 1;
		[Description("When the probability of avoiding the shot.")]
		public float EvasionRate = 40;
		public float AttributeAttackResistance;
		public float HealthRecoveryRatePerSec;

		[Description("Whenever an attack to regain health.")]
		public float AbsorbHealthRate;

		[Description("additional Movement Speed rate")]
		public float SpeedUpRate;

		public float ImmuneStunRate;
		public float ImmuneKnockdownRate;
		public float ImmuneKnockbackRate;
		public float ImmuneCuriousRate;
		public float ImmunePowerdownRate;

		[Description("Movement Speed (pixels / sec, in pixels)")]
		private float _MovementSpeed = -1;

		[Description("In addition, inventory items to get this character. Buff effects expedition.")]
		public List<string> AdditionalInventory = new List<string>();

		/// <summary>
		/// Cache for thisCharacterInfoArchetype. It is filled on the first read that finds a CID
		/// above zero and is cleared only by ResetFamilyInfo.
		/// </summary>
		private HHCharacterInfoArchetype _thisCharacterInfoArchetype;

		public string OwnerPlayerName { get; set; }
		public bool IsBoss { get; set; }

		public HHGamePawnActor.EPawnAppearanceType PawnAppearanceType { get; set; }

		public HHGamePawnActor.EPawnType PawnType { get; set; }

		private HHFamilyInfo _CharClassInfo;
		/// <summary>
		/// Zero means the grade has not been read yet; Grade and thisCharacterGrade fill it from
		/// the archetype.
		/// </summary>
		private int _CharacteGrade;

		public string OptionObject = string.Empty;

		public float DefaultImmuneKnockdownRate { get; set; }
		public float DefaultImmuneKnockbackRate { get; set; }
		public float DefaultImmuneStunRate { get; set; }
		public float DefaultImmunePowerdownRate { get; set; }

		public float MovementSpeed
		{
			// A positive raw speed is returned, scaled by SpeedUpRate as a percent: raw 300 with
			// SpeedUpRate 20 gives 300 + 20 * 0.01 * 300 = 360. Otherwise the table MSPD minus 100
			// is cached, so MSPD 400 gives a base of 300. With no archetype the raw -1 is scaled
			// and returned, which is -1 when SpeedUpRate is 0. An MSPD of 100 or less caches a
			// value that is not positive, so the value is derived again on every read.
			get
			{
				if (_MovementSpeed > 0 == true)
				{
					return _MovementSpeed + (SpeedUpRate * 0.01f * _MovementSpeed);
				}

				if (thisCharacterInfoArchetype != null)
				{
					// cgt_CharacterInfo Table Value should be +100 for default movement seted
					_MovementSpeed = (thisCharacterInfoArchetype.MSPD - 100);
				}

				return _MovementSpeed + (SpeedUpRate * 0.01f * _MovementSpeed);
			}
			// Stores the raw value as given; no 100 is subtracted here, and SpeedUpRate is applied
			// only when the value is read.
			set { _MovementSpeed = value; }
		}

		//특정 인벤토리를 보유하고있는지 확인한다.
		public bool ContainAdditionalInventory(string invClassName)
		{
			// Linear, case-sensitive ordinal scan. It returns false for an empty list.
			int idx = 0, max = AdditionalInventory.Count;
			for (; idx < max; ++idx)
			{
				if (invClassName == AdditionalInventory[idx])
					return true;
			}
			return false;
		}

		public int MetamorphosisInv_OnDeathLevel { get; set; }

		public HHCharacterInfoArchetype thisCharacterInfoArchetype
		{
			// Returns null without a lookup when CID is zero or negative. A null result from the
			// data manager is not cached, so later reads try the lookup again. Changing CID has no
			// effect here until ResetFamilyInfo clears the cache.
			get
			{
				if (_thisCharacterInfoArchetype != null)
					return _thisCharacterInfoArchetype;

				if (CID > 0)
				{
					_thisCharacterInfoArchetype = NxSingleton<HHArchetypeDataManager>.instance.GetCharacterInfoArchetype(CID);
				}
				return _thisCharacterInfoArchetype;
			}
		}

		//action 에서 defines.cs 의 캐릭터 패밀리에서 속해있는 속성에서 정보를 가져옴.
		public HHFamilyInfo CharClassInfo
		{
			// Caches the archetype's FamilyInfo the first time it is not null and returns null
			// while no archetype can be found. The copy methods move this cache between instances
			// directly.
			get
			{
				if (_CharClassInfo != null) return _CharClassInfo;

				if (thisCharacterInfoArchetype != null)
				{
					_CharClassInfo = thisCharacterInfoArchetype.FamilyInfo;
				}
				return _CharClassInfo;
			}
		}

		public string[] DefaultSkillInventory
		{
			// Returns the archetype's own array, not a copy, or null when there is no archetype,
			// so callers must handle null.
			get
			{
				if (thisCharacterInfoArchetype != null)
				{
					return thisCharacterInfoArchetype.DefaultInventory;
				}
				return null;
			}
		}

		public CharacterCategory GetCharacterCategory
		{
			// With no archetype this returns the enum's zero value.
			get
			{
				if (thisCharacterInfoArchetype != null)
				{
					return thisCharacterInfoArchetype.GetCharacterCategory;
				}
				return 0;
			}
		}

		public CharacterClass GetCharacterClass
		{
			// Like GetCharacterCategory, this falls back to the enum's zero value when there is no
			// archetype.
			get
			{
				if (thisCharacterInfoArchetype != null)
				{
					return thisCharacterInfoArchetype.GetCharacterClass;
				}
				return 0;
			}
		}

		public int Grade
		{
			// The cached grade is read from the archetype only while it is 0, so a nonzero value
			// set through the setter wins over the table value. Setting 0 makes the next read with
			// an archetype reload it. Without an archetype the stored value is returned as it is.
			get
			{
				if (thisCharacterInfoArchetype != null)
				{
					if (_CharacteGrade == 0)
					{
						_CharacteGrade = (int)thisCharacterInfoArchetype.GetCharacterGrade;
					}
				}
				return _CharacteGrade;
			}
			set
			{
				_CharacteGrade = value;
			}
		}

		public CharacterGrade thisCharacterGrade
		{
			// Always returns the archetype's grade when an archetype exists, even if Grade was set
			// to something else. It fills the grade cache as a side effect and returns zero when
			// there is no archetype.
			get
			{
				if (thisCharacterInfoArchetype != null)
				{
					if (_CharacteGrade == 0)
					{
						_CharacteGrade = (int)thisCharacterInfoArchetype.GetCharacterGrade;
					}
					return thisCharacterInfoArchetype.GetCharacterGrade;
				}
				return 0;
			}
		}

		/// <summary>
		/// Sets Health and HealthMax equal to HealthPoint, so the pawn starts at full health.
		/// SpeedUpRate, the immunity rates, AbsorbHealthRate and HealthRecoveryRatePerSec are left
		/// unchanged on both branches, and the fallback branch also leaves
		/// AttributeAttackResistance as it was.
		/// </summary>
		public void ResetDefaultPlayerStat()
		{
			if (thisCharacterInfoArchetype != null)
			{
				HealthPoint = thisCharacterInfoArchetype.HP;
				Health = HealthPoint;
				HealthMax = HealthPoint;
				AttackPower = thisCharacterInfoArchetype.ATK;
				PhysicsDefensePower = thisCharacterInfoArchetype.PDEF;
				MagicDefensePower = thisCharacterInfoArchetype.MDEF;
				CriticalChanceRate = thisCharacterInfoArchetype.CRI;
				CriticalDamageMultiplier = thisCharacterInfoArchetype.CDMG;
				EvasionRate = thisCharacterInfoArchetype.AGI;
				AttributeAttackResistance = thisCharacterInfoArchetype.RESI;
				_MovementSpeed = thisCharacterInfoArchetype.MSPD;
			}
			else
			{
				HealthPoint = 100;
				Health = HealthPoint;
				HealthMax = HealthPoint;
				AttackPower = 100;
				PhysicsDefensePower = 1;
				MagicDefensePower = 1;
				CriticalChanceRate = 0;
				CriticalDamageMultiplier = 1;
				EvasionRate = 0;
				_MovementSpeed = 10;
			}
		}

		/// <summary>
		/// Call this after changing CID so the archetype, family info and speed are read again for
		/// the new CID. The grade cache is not cleared here, so Grade keeps its earlier value.
		/// </summary>
		public void ResetFamilyInfo()
		{
			_thisCharacterInfoArchetype = null;
			_CharClassInfo = null;
			_MovementSpeed = -1;
		}

		public TreasureBoxType HasTreasureBoxType;
		public long TreasureBoxUID
		{
			get;
			set;
		}

		/// <summary>
		/// Has no initializer and is null until assigned. None of the copy or override methods
		/// touch it.
		/// </summary>
		public List<long> TrappedPawnGUID
		{
			get;
			set;
		}

		/// <summary>
		/// Only an HHAIController gets the back-reference; other controllers, or none, are left
		/// alone.
		/// </summary>
		public override void SetOwner(NxActor owner)
		{
			base.SetOwner(owner);
			if (Controller as HHAIController != null)
			{
				(Controller as HHAIController).myPRI = this;	// For [HHAIController::GetContactedEnemy], circular reference
			}
		}

		protected SavedPlayerReplicationInfo _savedPlayerReplicationInfo;
		public SavedPlayerReplicationInfo savedPlayerReplicationInfo
		{
			get
			{
				return _savedPlayerReplicationInfo;
			}
		}

		/// <summary>
		/// Reuses an existing snapshot, so calling Save again overwrites the one saved state
		/// instead of stacking a second one.
		/// </summary>
		public void Save()
		{
			if (_savedPlayerReplicationInfo == null)
			{
				_savedPlayerReplicationInfo = new SavedPlayerReplicationInfo();
			}
			CopyProperties(_savedPlayerReplicationInfo);
		}

		/// <summary>
		/// Does nothing without a snapshot. Clearing it afterwards means a second Restore is a
		/// no-op until Save runs again.
		/// </summary>
		public void Restore()
		{
			if (_savedPlayerReplicationInfo != null)
			{
				OverrideWith(_savedPlayerReplicationInfo);
				_savedPlayerReplicationInfo = null;
			}
		}

		//full copy
		public override void CopyProperties(NxPlayerReplicationInfo PRI)
		{
			// The target must be an HHPlayerReplicationInfo; any other type makes the cast yield
			// null, and the first assignment then throws after the base copy has already run. The
			// archetype cache is not copied, so the target resolves it from the copied CID.
			base.CopyProperties(PRI);
			HHPlayerReplicationInfo nPlayerReplicationInfo = PRI as HHPlayerReplicationInfo;
			nPlayerReplicationInfo.OwnerPlayerName = OwnerPlayerName;
			nPlayerReplicationInfo.IsBoss = IsBoss;
			nPlayerReplicationInfo.PawnAppearanceType = PawnAppearanceType;
			nPlayerReplicationInfo.PawnType = PawnType;

			nPlayerReplicationInfo.UserUID = UserUID;
			nPlayerReplicationInfo.SlotIndex = SlotIndex;
			nPlayerReplicationInfo.CID = CID;
			nPlayerReplicationInfo.PlayerLevel = PlayerLevel;
			nPlayerReplicationInfo.HealthPoint = HealthPoint;
			nPlayerReplicationInfo.Health = Health;
			nPlayerReplicationInfo.HealthMax = HealthMax;
			nPlayerReplicationInfo.AttackPower = AttackPower;
			nPlayerReplicationInfo.PhysicsDefensePower = PhysicsDefensePower;
			nPlayerReplicationInfo.MagicDefensePower = MagicDefensePower;
			nPlayerReplicationInfo.CriticalChanceRate = CriticalChanceRate;
			nPlayerReplicationInfo.CriticalDamageMultiplier = CriticalDamageMultiplier;
			nPlayerReplicationInfo.EvasionRate = EvasionRate;
			nPlayerReplicationInfo.AttributeAttackResistance = AttributeAttackResistance;
			nPlayerReplicationInfo.HealthRecoveryRatePerSec = HealthRecoveryRatePerSec;
			nPlayerReplicationInfo.AbsorbHealthRate = AbsorbHealthRate;
			nPlayerReplicationInfo.SpeedUpRate = SpeedUpRate;
			nPlayerReplicationInfo.ImmuneStunRate = ImmuneStunRate;
			nPlayerReplicationInfo.ImmuneKnockdownRate = ImmuneKnockdownRate;
			nPlayerReplicationInfo.ImmuneKnockbackRate = ImmuneKnockbackRate;
			nPlayerReplicationInfo.ImmuneCuriousRate = ImmuneCuriousRate;
			nPlayerReplicationInfo.ImmunePowerdownRate = ImmunePowerdownRate;
			nPlayerReplicationInfo.DefaultImmuneKnockdownRate = DefaultImmuneKnockdownRate;
			nPlayerReplicationInfo.DefaultImmuneKnockbackRate = DefaultImmuneKnockbackRate;
			nPlayerReplicationInfo.DefaultImmuneStunRate = DefaultImmuneStunRate;
			nPlayerReplicationInfo.DefaultImmunePowerdownRate = DefaultImmunePowerdownRate;

			//movement speed
			nPlayerReplicationInfo._MovementSpeed = _MovementSpeed;
			//이 값은 Character Info 를 참조해서 넣어주지만 직접 Inventory를 넣어줄수도 있기 때문에 AdditionalInventory 라 지칭한.
			nPlayerReplicationInfo.AdditionalInventory = AdditionalInventory;
			nPlayerReplicationInfo.OptionObject = OptionObject;
			nPlayerReplicationInfo.MetamorphosisInv_OnDeathLevel = MetamorphosisInv_OnDeathLevel;
			nPlayerReplicationInfo._CharClassInfo = _CharClassInfo;
			nPlayerReplicationInfo._CharacteGrade = _CharacteGrade;

			nPlayerReplicationInfo.HasTreasureBoxType = HasTreasureBoxType;
			nPlayerReplicationInfo.TreasureBoxUID = TreasureBoxUID;
		}
		//force set all value
		public void CopyProperties(SavedPlayerReplicationInfo PlayerReplicationInfo)
		{
			// Health is not stored; the matching OverrideWith rebuilds it from HealthPoint.
			PlayerReplicationInfo.CID = CID;
			PlayerReplicationInfo.PlayerLevel = PlayerLevel;
			PlayerReplicationInfo.HealthPoint = HealthPoint;
			PlayerReplicationInfo.HealthMax = HealthMax;
			PlayerReplicationInfo.AttackPower = AttackPower;
			PlayerReplicationInfo.PhysicsDefensePower = PhysicsDefensePower;
			PlayerReplicationInfo.MagicDefensePower = MagicDefensePower;
			PlayerReplicationInfo.CriticalChanceRate = CriticalChanceRate;
			PlayerReplicationInfo.CriticalDamageMultiplier = CriticalDamageMultiplier;
			PlayerReplicationInfo.EvasionRate = EvasionRate;
			PlayerReplicationInfo.AttributeAttackResistance = AttributeAttackResistance;
			PlayerReplicationInfo.AutoHealingRatePerSec = HealthRecoveryRatePerSec;
			PlayerReplicationInfo.AbsorbHealthRate = AbsorbHealthRate;
			PlayerReplicationInfo.SpeedUpRate = SpeedUpRate;
			PlayerReplicationInfo.ImmuneStunRate = ImmuneStunRate;
			PlayerReplicationInfo.ImmuneKnockdownRate = ImmuneKnockdownRate;
			PlayerReplicationInfo.ImmuneKnockbackRate = ImmuneKnockbackRate;
			PlayerReplicationInfo.ImmuneCuriousRate = ImmuneCuriousRate;
			PlayerReplicationInfo.ImmunePowerdownRate = ImmunePowerdownRate;
			PlayerReplicationInfo.DefaultImmuneKnockdownRate = DefaultImmuneKnockdownRate;
			PlayerReplicationInfo.DefaultImmuneKnockbackRate = DefaultImmuneKnockbackRate;
			PlayerReplicationInfo.DefaultImmuneStunRate = DefaultImmuneStunRate;
			PlayerReplicationInfo.DefaultImmunePowerdownRate = DefaultImmunePowerdownRate;

			//movement speed
			PlayerReplicationInfo._MovementSpeed = _MovementSpeed;
			//이 값은 Character Info 를 참조해서 넣어주지만 직접 Inventory를 넣어줄수도 있기 때문에 AdditionalInventory 라 지칭한.
			PlayerReplicationInfo.AdditionalInventory = AdditionalInventory;
			PlayerReplicationInfo.OptionObject = OptionObject;
			PlayerReplicationInfo.MetamorphosisInv_OnDeathLevel = MetamorphosisInv_OnDeathLevel;
			PlayerReplicationInfo.HasTreasureBoxType = HasTreasureBoxType;
			PlayerReplicationInfo.TreasureBoxUID = TreasureBoxUID;
		}

		//force copy
		public override void OverrideWith(NxPlayerReplicationInfo PRI)
		{
			// Mirror of CopyProperties, reading from PRI into this instance, and it has the same
			// requirement that PRI be an HHPlayerReplicationInfo.
			base.OverrideWith(PRI);
			HHPlayerReplicationInfo nPlayerReplicationInfo = PRI as HHPlayerReplicationInfo;
			OwnerPlayerName = nPlayerReplicationInfo.OwnerPlayerName;
			IsBoss = nPlayerReplicationInfo.IsBoss;
			PawnAppearanceType = nPlayerReplicationInfo.PawnAppearanceType;
			PawnType = nPlayerReplicationInfo.PawnType;

			UserUID = nPlayerReplicationInfo.UserUID;
			SlotIndex = nPlayerReplicationInfo.SlotIndex;
			CID = nPlayerReplicationInfo.CID;
			PlayerLevel = nPlayerReplicationInfo.PlayerLevel;
			HealthPoint = nPlayerReplicationInfo.HealthPoint;
			Health = nPlayerReplicationInfo.Health;
			HealthMax = nPlayerReplicationInfo.HealthMax;
			AttackPower = nPlayerReplicationInfo.AttackPower;
			PhysicsDefensePower = nPlayerReplicationInfo.PhysicsDefensePower;
			MagicDefensePower = nPlayerReplicationInfo.MagicDefensePower;
			CriticalChanceRate = nPlayerReplicationInfo.CriticalChanceRate;
			CriticalDamageMultiplier = nPlayerReplicationInfo.CriticalDamageMultiplier;
			EvasionRate = nPlayerReplicationInfo.EvasionRate;
			AttributeAttackResistance = nPlayerReplicationInfo.AttributeAttackResistance;
			HealthRecoveryRatePerSec = nPlayerReplicationInfo.HealthRecoveryRatePerSec;
			AbsorbHealthRate = nPlayerReplicationInfo.AbsorbHealthRate;
			SpeedUpRate = nPlayerReplicationInfo.SpeedUpRate;
			ImmuneStunRate = nPlayerReplicationInfo.ImmuneStunRate;
			ImmuneKnockdownRate = nPlayerReplicationInfo.ImmuneKnockdownRate;
			ImmuneKnockbackRate = nPlayerReplicationInfo.ImmuneKnockbackRate;
			ImmuneCuriousRate = nPlayerReplicationInfo.ImmuneCuriousRate;
			ImmunePowerdownRate = nPlayerReplicationInfo.ImmunePowerdownRate;
			DefaultImmuneKnockdownRate = nPlayerReplicationInfo.DefaultImmuneKnockdownRate;
			DefaultImmuneKnockbackRate = nPlayerReplicationInfo.DefaultImmuneKnockbackRate;
			DefaultImmuneStunRate = nPlayerReplicationInfo.DefaultImmuneStunRate;
			DefaultImmunePowerdownRate = nPlayerReplicationInfo.DefaultImmunePowerdownRate;

			//movement speed
			_MovementSpeed = nPlayerReplicationInfo._MovementSpeed;
			//이 값은 Character Info 를 참조해서 넣어주지만 직접 Inventory를 넣어줄수도 있기 때문에 AdditionalInventory 라 지칭한.
			AdditionalInventory = nPlayerReplicationInfo.AdditionalInventory;
			OptionObject = nPlayerReplicationInfo.OptionObject;
			MetamorphosisInv_OnDeathLevel = nPlayerReplicationInfo.MetamorphosisInv_OnDeathLevel;
			_CharClassInfo = nPlayerReplicationInfo._CharClassInfo;
			_CharacteGrade = nPlayerReplicationInfo._CharacteGrade;
			HasTreasureBoxType = nPlayerReplicationInfo.HasTreasureBoxType;
			TreasureBoxUID = nPlayerReplicationInfo.TreasureBoxUID;
		}

		//force set all value
		public void OverrideWith(SavedPlayerReplicationInfo PlayerReplicationInfo)
		{
			// Current Health is set to HealthPoint, so restoring puts the pawn back at its base
			// health rather than the health it had at Save time. The archetype cache is kept, so a
			// different restored CID reaches the derived properties only after ResetFamilyInfo.
			CID = PlayerReplicationInfo.CID;
			PlayerLevel = PlayerReplicationInfo.PlayerLevel;
			HealthPoint = PlayerReplicationInfo.HealthPoint;
			Health = HealthPoint;
			HealthMax = PlayerReplicationInfo.HealthMax;
			AttackPower = PlayerReplicationInfo.AttackPower;
			PhysicsDefensePower = PlayerReplicationInfo.PhysicsDefensePower;
			MagicDefensePower = PlayerReplicationInfo.MagicDefensePower;
			CriticalChanceRate = PlayerReplicationInfo.CriticalChanceRate;
			CriticalDamageMultiplier = PlayerReplicationInfo.CriticalDamageMultiplier;
			EvasionRate = PlayerReplicationInfo.EvasionRate;
			AttributeAttackResistance = PlayerReplicationInfo.AttributeAttackResistance;
			HealthRecoveryRatePerSec = PlayerReplicationInfo.AutoHealingRatePerSec;
			AbsorbHealthRate = PlayerReplicationInfo.AbsorbHealthRate;
			SpeedUpRate = PlayerReplicationInfo.SpeedUpRate;
			ImmuneStunRate = PlayerReplicationInfo.ImmuneStunRate;
			ImmuneKnockdownRate = PlayerReplicationInfo.ImmuneKnockdownRate;
			ImmuneKnockbackRate = PlayerReplicationInfo.ImmuneKnockbackRate;
			ImmuneCuriousRate = PlayerReplicationInfo.ImmuneCuriousRate;
			ImmunePowerdownRate = PlayerReplicationInfo.ImmunePowerdownRate;
			DefaultImmuneKnockdownRate = PlayerReplicationInfo.DefaultImmuneKnockdownRate;
			DefaultImmuneKnockbackRate = PlayerReplicationInfo.DefaultImmuneKnockbackRate;
			DefaultImmuneStunRate = PlayerReplicationInfo.DefaultImmuneStunRate;
			DefaultImmunePowerdownRate = PlayerReplicationInfo.DefaultImmunePowerdownRate;
			//movement speed
			_MovementSpeed = PlayerReplicationInfo._MovementSpeed;
			//이 값은 Character Info 를 참조해서 넣어주지만 직접 Inventory를 넣어줄수도 있기 때문에 AdditionalInventory 라 지칭한.
			AdditionalInventory = PlayerReplicationInfo.AdditionalInventory;
			OptionObject = PlayerReplicationInfo.OptionObject;
			MetamorphosisInv_OnDeathLevel = PlayerReplicationInfo.MetamorphosisInv_OnDeathLevel;
			HasTreasureBoxType = PlayerReplicationInfo.HasTreasureBoxType;
			TreasureBoxUID = PlayerReplicationInfo.TreasureBoxUID;
		}
		//force set Table_Base Value
		public void OverrideWith(cgt_CharacterInfo CharacterInfo)
		{
			// Writes the table row's base stats only; PlayerLevel, SpeedUpRate, the immunity rates
			// and the inventory stay as they were. Speed goes through the MovementSpeed setter,
			// which stores MSPD raw.
			CID = CharacterInfo.CID;
			HealthPoint = CharacterInfo.HP;
			Health = CharacterInfo.HP;
			HealthMax = CharacterInfo.HP;
			AttackPower = CharacterInfo.ATK;
			PhysicsDefensePower = CharacterInfo.PDEF;
			MagicDefensePower = CharacterInfo.MDEF;
			CriticalChanceRate = CharacterInfo.CRI;
			CriticalDamageMultiplier = CharacterInfo.CDMG;
			EvasionRate = CharacterInfo.AGI;
			MovementSpeed = CharacterInfo.MSPD;
			AttributeAttackResistance = CharacterInfo.RESI;
		}

		protected float GetHealth()
		{
			// Returns the health fraction with a floor of 0.05 while alive: Health 50 of 100 gives
			// 0.5, Health 2 of 100 gives 0.05, and any Health at or below 0 gives 0.
			return (Health <= 0) ? 0 : Mathf.Max(0.05f, (float)Health / (float)HealthMax);
		}

		protected float GetCurrentHealth()
		{
			return Health;
		}

		protected float GetHealthMax()
		{
			return HealthMax;
		}
	}//end of public class HHPlayerReplicationInfo : NxPlayerReplicationInfo
}
