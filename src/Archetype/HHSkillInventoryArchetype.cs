/*
 * Extends cgt_SkillInfo with runtime data for a skill: a projectile archetype, special move
 * settings, animation notify events, damage types, and a linked chain of timed inventory
 * archetypes. CopyFrom copies the base fields. Properties cast the two curious type codes to
 * CuriousSkillType and derive heal and berserk flags from them.
 */
using UnityEngine;
using System;

using Telnolor.Core;

namespace Telnolor.HiddenHeart.Archetype
{
	public class HHSkillInventoryArchetype : cgt_SkillInfo 
	{
		private HHProjectileArchetype _thisProjectileArchetype;
		/// <summary>
		/// Head of a singly linked chain joined through each item's Next.
		/// </summary>
		private HHSkillInventory.TimedInventoryArchetype _timedInventoryArchetype;

		public Type associateSpecialMoveClass {get; set;}

		public string SpecialMoveAnimname = string.Empty;
		public bool bDisableMovement = true;
		public bool bIgnoreCollision = false;

		public string OptionObject = string.Empty;

		public SkillAnimNotifyEvent[] SkillAnimNotifyEvents {get; set;}

		public string[] myDamageType;

		public HHProjectileArchetype thisProjectileArchetype
		{
			get{return _thisProjectileArchetype;}
			set{_thisProjectileArchetype = value;}
		}

		public HHSkillInventory.TimedInventoryArchetype timedInventoryArchetype
		{
			get{return _timedInventoryArchetype;}
		}

		public HHMaterialImpactEffect ImpactEffect
		{
			// Looked up on every access, without the caching the projectile archetype does.
			get{return NxSingleton<HHArchetypeDataManager>.instance.GetMaterialImpactEffect(SkillImpactEffectIdx);}
		}
		
		/// <summary>
		/// Prepends, so the newest item becomes the head. Adding A then B gives B, then A through
		/// B.Next. On an empty chain, newItem's existing Next is left as it is.
		/// </summary>
		public void AddTimedInventoryArchetype(HHSkillInventory.TimedInventoryArchetype newItem)
		{
			if(_timedInventoryArchetype == null)
			{
				_timedInventoryArchetype = newItem;
			}
			else
			{
				newItem.Next = _timedInventoryArchetype;
				_timedInventoryArchetype = newItem;
			}
		}


		/// <summary>
		/// Copies only the base skill fields; the projectile, timed chain, special move settings
		/// and notify events are left unchanged.
		/// </summary>
		public void CopyFrom(cgt_SkillInfo from)
		{
			this.Idx = from.Idx;
			this.SID = from.SID;
			this.EquipIdx = from.EquipIdx;
			this.Name = from.Name;
			this.SkillType = from.SkillType;
			this.MinOwnerLev = from.MinOwnerLev;
			this.MaxOwnerLev = from.MaxOwnerLev;
			this.AutoSkillPriority = from.AutoSkillPriority;
			this.Damage = from.Damage;
			this.SkillCoefficient = from.SkillCoefficient;
			this.FixedDamage = from.FixedDamage;
			this.CoolTime = from.CoolTime;
			this.RangeType = from.RangeType;
			this.Range = from.Range;
			this.SeqInterval = from.SeqInterval;
			this.IsPenetration = from.IsPenetration;
			this.Speed = from.Speed;
			this.Motion = from.Motion;
			this.SkillRange = from.SkillRange;
			this.CuriousType = from.CuriousType;
			this.ApplyValue = from.ApplyValue;
			this.KeepTime = from.KeepTime;
			this.OverrideOpt = from.OverrideOpt;
			this.CuriousType2 = from.CuriousType2;
			this.ApplyValue2 = from.ApplyValue2;
			this.KeepTime2 = from.KeepTime2;
			this.OverrideOpt2 = from.OverrideOpt2;
			this.Icon = from.Icon;
			this.SkillImpactEffectIdx = from.SkillImpactEffectIdx;
			this.Text = from.Text;
			this.ActionDescription = from.ActionDescription;
			this.Description = from.Description;
		}
		
		public CuriousSkillType CuriousSkillType01{get{return (CuriousSkillType)this.CuriousType;}}		
		public CuriousSkillType CuriousSkillType02{get{return (CuriousSkillType)this.CuriousType2;}}		

        /// <summary>
        /// True if either curious slot is Effect or Recover.
        /// </summary>
        public bool HasHeal { get { return  CuriousSkillType01 == CuriousSkillType.Effect ||
                                            CuriousSkillType01 == CuriousSkillType.Recover||
                                            CuriousSkillType02 == CuriousSkillType.Effect ||
                                            CuriousSkillType02 == CuriousSkillType.Recover ; } }

        // Berserk
        public bool HasBerserk { get { return ( CuriousSkillType01 == CuriousSkillType.Berserk ) ||
                                              ( CuriousSkillType02 == CuriousSkillType.Berserk ) ; } }
		
	}
}
