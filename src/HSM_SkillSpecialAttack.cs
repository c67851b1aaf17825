/*
 * Adds weapon-based aiming helpers and the default notify behavior for attack skills, with
 * HSM_SpecialAttack as an empty concrete subclass. The helpers forward to the owner's weapon and
 * return fixed fallbacks when the owner or weapon is missing. The inherited Tick calls
 * NotifyEvent, which here hands the skill's timed inventory to pawns picked by the archetype's
 * RangeType.
 */
namespace Telnolor.HiddenHeart
{
    using Telnolor.Core;
    using Telnolor.Engine;
    using Telnolor.Helper;
    using UnityEngine;

    public class HSM_SpecialAttack : HSM_SpecialAttackBase
    {
    }

    public class HSM_SpecialAttackBase : HSM_SkillMoveBase
    {
        protected Vector3 GetPhysicalFireDirection()
        {
            // Without an owner or weapon, this falls back to Vector3.right and each location
            // helper below falls back to Vector3.zero, so the weapon is never dereferenced while
            // null.
            if ((base.HHPawnOwner == null) || (base.HHPawnOwner.myWeapon == null))
            {
                return Vector3.right;
            }
            return base.HHPawnOwner.myWeapon.GetPhysicalFireDirection();
        }

        protected Vector3 GetPhysicalFireStartLoc(Vector3 AimDir)
        {
            if ((base.HHPawnOwner == null) || (base.HHPawnOwner.myWeapon == null))
            {
                return Vector3.zero;
            }
            return base.HHPawnOwner.myWeapon.GetPhysicalFireStartLoc(AimDir);
        }

        protected Vector3 InstantFireEndTrace(Vector3 StartTrace)
        {
            if ((base.HHPawnOwner == null) || (base.HHPawnOwner.myWeapon == null))
            {
                return Vector3.zero;
            }
            return base.HHPawnOwner.myWeapon.InstantFireEndTrace(StartTrace);
        }

        public Vector3 InstantFireEndTrace(Vector3 StartTrace, float modifyWeaponRange)
        {
            if ((base.HHPawnOwner == null) || (base.HHPawnOwner.myWeapon == null))
            {
                return Vector3.zero;
            }
            return base.HHPawnOwner.myWeapon.InstantFireEndTrace(StartTrace, modifyWeaponRange);
        }

        protected Vector3 InstantFireStartTrace()
        {
            if ((base.HHPawnOwner == null) || (base.HHPawnOwner.myWeapon == null))
            {
                return Vector3.zero;
            }
            return base.HHPawnOwner.myWeapon.InstantFireStartTrace();
        }

        protected Vector3 InstantFireStartTrace(float modifyWeaponRange)
        {
            if ((base.HHPawnOwner == null) || (base.HHPawnOwner.myWeapon == null))
            {
                return Vector3.zero;
            }
            return base.HHPawnOwner.myWeapon.InstantFireStartTrace(modifyWeaponRange);
        }

        protected Vector3 ProjectileFireEndTrace(NxActor TargetActor)
        {
            if ((base.HHPawnOwner == null) || (base.HHPawnOwner.myWeapon == null))
            {
                return Vector3.zero;
            }
            // Passes this move's cached projectile archetype to the weapon.
            return base.HHPawnOwner.myWeapon.ProjectileFireEndTrace(TargetActor, this.thisProjectileArchetype);
        }

        protected Vector3 ProjectileFireStartTrace(Transform socketName)
        {
            if ((base.HHPawnOwner == null) || (base.HHPawnOwner.myWeapon == null))
            {
                return Vector3.zero;
            }
            return base.HHPawnOwner.myWeapon.ProjectileFireStartTrace(socketName);
        }

        /// <summary>
        /// Runs for every notify that fires, whatever its index, so a skill with several notifies
        /// applies the timed inventory each time. It needs a game info, an owner and both
        /// archetypes. RangeType 0 targets the owner's enemy, 2 targets same-team pawns within
        /// DamageRadius (compared squared in 2D), and 5 targets every same-team pawn. Other types
        /// do nothing.
        /// </summary>
        protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime)
        {
            NxGameInfo GameInfo = NxSingleton<NxWorldInfo>.instance.GameInfo;
            if (((base.HHPawnOwner != null) && (GameInfo != null)) && ((this.SkillInventory != null) && (this.SkillInventory.timedInventoryArchetype != null)) && (this.SkillInventory.thisSkillInventoryArchetype != null))
            {
                if (this.SkillInventory.thisSkillInventoryArchetype.RangeType == 0)
                {
                    this.ApplyTimedInventory(base.HHPawnOwner.EnemyPawn);
                }
                else if (this.SkillInventory.thisSkillInventoryArchetype.RangeType == 2)
                {
                    for (NxGamePawn curPawn = NxGamePawn.AllPawns; curPawn != null; curPawn = curPawn.NextPawn)
                    {
                        float bblast = this.DamageRadius;
                        bblast *= bblast;
                        if ((MathHelperInternal.SizeSquared2D(curPawn.Location - base.HHPawnOwner.Location) <= bblast) && GameInfo.OnSameTeam(curPawn, base.HHPawnOwner))
                        {
                            // The cast yields null for pawns that are not HHGamePawn, and
                            // ApplyTimedInventory skips those.
                            this.ApplyTimedInventory(curPawn as HHGamePawn);
                        }
                    }
                }
                else if (this.SkillInventory.thisSkillInventoryArchetype.RangeType == 5)
                {
                    for (NxGamePawn curPawn = NxGamePawn.AllPawns; curPawn != null; curPawn = curPawn.NextPawn)
                    {
                        if (GameInfo.OnSameTeam(curPawn, base.HHPawnOwner))
                        {
                            this.ApplyTimedInventory(curPawn as HHGamePawn);
                        }
                    }
                }
            }
        }
    }
}
