/*
 * Defines per-member squad stat records, with JsonProperty on several fields, that can be copied
 * into an HHPlayerReplicationInfo. An extension clears whole arrays of them. SquadInfo, which is
 * marked obsolete, only wraps an array of members and counts them.
 */
using System;
using System.ComponentModel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Telnolor.Helper;

using Telnolor.Engine;

namespace Telnolor.HiddenHeart.Networks
{
	/// <summary>
	/// 모든 Squad 정보를 가지고 있다.
	/// </summary>
    [Obsolete]
	[System.Serializable]
	public class SquadInfo
	{
		/// <summary>
		/// Can be null, in which case SquadMemberCount is 0.
		/// </summary>
		public SquadMemberInfo[] SquadInfos;

		public int SquadMemberCount
		{
			get
			{
				if (SquadInfos != null)
				{
					return SquadInfos.Length;
				}
				return 0;
			}
		}
	}

	/// <summary>
	/// Squad 멤버의 레벨, 체력, 강화 보너스를 통합한 정보를 가지고 있다.
	/// </summary>
	[System.Serializable]
	public class SquadMemberInfo
	{
		[JsonProperty]
		public long UserUID;
		[JsonProperty]
		public long PlayerID;

		[JsonProperty]
		[Description("Extract characterinfo Table - class cgt_CharacterInfo, 캐릭터 코드")]
		public int CID;
		public int Grade;

		[JsonProperty]
		public byte SlotIndex;
		
		[Description("Player current level")]
		public int PlayerLevel;
		public int PlayerExp;

		[Description("Health Point, but already exists NxPlayerReplicationInfo::Health, use this value.")]
		public int HealthPoint;

		[Description("Strength")]
		public int Strength;
		
		[Description("Dexterity")]
		public float Dexterity;

		[Description("Wisdom")]
		public int Wisdom;

		[Description("Attack Power")]
		public float AttackPower;
		
		[Description("Physics Defense Power")]
		public float PhysicsDefensePower;
		
		[Description("Magic Defense Power")]
		public float MagicDefensePower;

		[Description("Critical Chance")]
		public float CriticalChanceRate;
		
		[Description("Critical Damage Multiplier")]
		public float CriticalDamageMultiplier;
		
		[Description("When the probability of avoiding the shot.")]
		public float EvasionRate;

		public float AttributeAttackResistance;
		
		public float AbsorbHealthRate;
				
		public float HealthRecoveryRatePerSec;

		public int Health;

		/// <summary>
		/// Sets stats to zero, except CriticalDamageMultiplier, which is set to 1. Grade and
		/// MagicDefensePower are left unchanged.
		/// </summary>
		public void Clear()
		{
			PlayerID = 0;
			UserUID = 0;
			CID = 0;
			SlotIndex = 0;
			PlayerLevel = 0;
			PlayerExp = 0;
			HealthPoint = 0;
			Strength = 0;
			Dexterity = 0;
			Wisdom = 0;
			AttackPower = 0;
			PhysicsDefensePower = 0;
			CriticalChanceRate = 0;
			CriticalDamageMultiplier = 1;
			EvasionRate = 0;
			AttributeAttackResistance = 0;
			AbsorbHealthRate = 0;
			HealthRecoveryRatePerSec = 0;
			Health = 0;
		}

		/// <summary>
		/// Copies only some fields: PlayerExp, Strength, Dexterity, Wisdom and
		/// AttributeAttackResistance are not copied. thisPRI must not be null.
		/// </summary>
		public void Set(HHPlayerReplicationInfo thisPRI)
		{
			thisPRI.UserUID = UserUID;
			thisPRI.PlayerID = PlayerID;
			thisPRI.CID = CID;
			thisPRI.Grade = Grade;
			thisPRI.SlotIndex = SlotIndex;
			thisPRI.PlayerLevel = PlayerLevel;
			thisPRI.HealthPoint = HealthPoint;
			thisPRI.AttackPower = AttackPower;
			thisPRI.PhysicsDefensePower = PhysicsDefensePower;
			thisPRI.MagicDefensePower = MagicDefensePower;
			thisPRI.CriticalChanceRate = CriticalChanceRate;
			thisPRI.CriticalDamageMultiplier = CriticalDamageMultiplier;
			thisPRI.EvasionRate = EvasionRate;
			thisPRI.AbsorbHealthRate = AbsorbHealthRate;
			thisPRI.HealthRecoveryRatePerSec = HealthRecoveryRatePerSec;
			thisPRI.Health = Health;
		}
	}

	public static class HHSquadMemberInfoExtension
	{
		/// <summary>
		/// A null array and null elements are skipped; each element is cleared in place.
		/// </summary>
		public static void Clear(this SquadMemberInfo[] thisSquadMemberInfos)
		{
			if (thisSquadMemberInfos == null)
			{
				return;
			}

			for (int i = 0; i < thisSquadMemberInfos.Length; i++)
			{
				if (thisSquadMemberInfos[i] != null)
				{
					thisSquadMemberInfos[i].Clear();
				}
			}
		}
	}
}
