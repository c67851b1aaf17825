/*
 * Overrides the tornado move's projectile firing and its AI command class. The projectile spawns
 * one collision radius in front of the caster. It carries the skill's archetypes, the damage type
 * and the caster's total attack power.
 */
namespace Telnolor.HiddenHeart
{
    using Telnolor.Core;
    using Telnolor.Engine;
    using System;
    using UnityEngine;

    public class HSM_SpecialAngerOfWave : HSM_SpecialTornado
    {
        public override System.Type AICommandClass =>
            typeof(HHAICmd_Skill_AngerOfWave);

        protected override NxProjectile ProjectileFire(string DamageType)
        {
            // No projectile is made without an owner and weapon, or when the projectile
            // archetype's IsPenetration is 0.
            if (((base.HHPawnOwner == null) || (base.HHPawnOwner.myWeapon == null)) || (this.thisProjectileArchetype.IsPenetration == 0))
            {
                return null;
            }
            // Offset by the collision radius toward the facing side: left when IsFlip is set,
            // right otherwise.
            Vector3 ProjLoc = base.HHPawnOwner.Location + (base.HHPawnOwner.IsFlip ? (Vector3.left * base.HHPawnOwner.GetCollisionRadius()) : (Vector3.right * base.HHPawnOwner.GetCollisionRadius()));
            HHProjectile NewActor = this.thisProjectileArchetype.SpawnProjectile(ProjLoc, Quaternion.identity, base.HHPawnOwner);
            if (NewActor != null)
            {
                NewActor.thisSkillInventoryArchetype = base.thisSkillInventoryArchetype;
                NewActor.thisProjectileArchetype = this.thisProjectileArchetype;
                NewActor.MyDamageType = DamageType;
                // The timed inventory travels with the projectile only for powerdown inventories.
                if (this.bIsPowerdownTimedInventory)
                {
                    NewActor.timedInventoryArchetype = base.SkillInventory.timedInventoryArchetype;
                }
                NewActor.Init(base.GetPawnDirection(), null, Vector3.zero);
                NewActor.PS_ProjFlight = base.thisProjectileArchetype.P_ProjFlight;
                // With a flight particle system, the projectile lives as long as that system's
                // duration.
                if (NewActor.PS_ProjFlight)
                {
                    NewActor.LifeSpan = NewActor.PS_ProjFlight.duration;
                }
                NewActor.Damage = base.HHPawnOwner.TotalAttackPower;
                return NewActor;
            }
            return null;
        }
    }
}
