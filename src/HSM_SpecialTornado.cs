/*
 * Changes ranged firing so that no target is sought. Each shot spawns a penetrating projectile at
 * the owner's front edge and sends it along the pawn's facing.
 */
namespace Telnolor.HiddenHeart
{
    using Telnolor.Engine;
    using Telnolor.HiddenHeart.SpineExtends;
    using Telnolor.Pool;
    using UnityEngine;

    /// <summary>
    /// HSM_SpecialTornado
    /// </summary>
    public class HSM_SpecialTornado : HSM_SpecialRangedAttack
    {
        /// <summary>
        /// HSM_SpecialTornado
        /// </summary>
        public HSM_SpecialTornado()
        {
        }

        protected override NxProjectile ProjectileFire(string DamageType)
        {
            if (null == HHPawnOwner || null == HHPawnOwner.myWeapon)
            {
                return null;
            }

            // Non-penetrating archetypes fire nothing, so the notify is spent without effect.
            if ((int)ProjectileArchetype.EIsPenetration.EIsPenetration_No == thisProjectileArchetype.IsPenetration)
            {
                return null;
            }

            // The spawn point is one collision radius toward the facing side. For example, with
            // radius 0.5 at (2, 0, 0) and IsFlip set, it is (1.5, 0, 0).
            Vector3 CollOffset = HHPawnOwner.Location + (HHPawnOwner.IsFlip ? Vector3.left * HHPawnOwner.GetCollisionRadius() : Vector3.right * HHPawnOwner.GetCollisionRadius());
            HHProjectile Projectile = thisProjectileArchetype.SpawnProjectile(CollOffset, Quaternion.identity, HHPawnOwner);
            if (null != Projectile)
            {
                Projectile.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
                Projectile.thisProjectileArchetype = thisProjectileArchetype;
                Projectile.MyDamageType = DamageType;

                if (bIsPowerdownTimedInventory)
                {
                    Projectile.timedInventoryArchetype = SkillInventory.timedInventoryArchetype;
                }

                // Initialized with no target and a zero end point, so only the facing direction
                // steers the projectile.
                Projectile.Init(GetPawnDirection(), null, Vector3.zero);
                Projectile.Damage = HHPawnOwner.TotalAttackPower;
                return Projectile;
            }

            return null;
        }
    }
}
