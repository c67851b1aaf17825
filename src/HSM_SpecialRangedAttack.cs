/*
 * Fires one ranged shot for each animation notify of a special attack, either by applying instant
 * damage or by spawning a projectile toward a chosen target. SpecialMoveStarted and
 * SpecialMoveEnded reset the per-move state: the SequencialIdx counter and the HitEnemys list.
 * During one move, HitEnemys holds pawns already fired at and allies already passed over, so later
 * notifies look for new targets. How the target is found depends on the skill's range type. If the
 * resolved end point lies behind the owner, the shot falls back to the enemy location recorded at
 * move start. When there is no flight package, damage is applied at once through ProcessInstantHit
 * and no projectile is spawned.
 */
namespace Telnolor.HiddenHeart
{
    using System;
    using System.Collections.Generic;
    using CYRATIA.Managed.Security;
    using Telnolor.Core;
    using Telnolor.Engine;
    using Telnolor.Helper;
    using Telnolor.HiddenHeart.SpineExtends;
    using Telnolor.Pool;
    using Spine;
    using UnityEngine;

    /// <summary>
    /// HSM_SpecialRangedAttack
    /// </summary>
    public class HSM_SpecialRangedAttack : HSM_SpecialAttackBase
    {
        /// <summary>
        /// SequencialIdx
        /// </summary>
        protected int SequencialIdx = 0;

        /// <summary>
        /// LastEnemyLocation
        /// </summary>
        private Vector3 LastEnemyLocation;

        /// <summary>
        /// MuzzleFlashSocketNames
        /// </summary>
        protected string[] MuzzleFlashSocketNames = null;

        /// <summary>
        /// HitEnemys
        /// </summary>
        protected List<NxActor> HitEnemys = new List<NxActor>();

        /// <summary>
        /// RequireTarget
        /// </summary>
        public override bool RequireTarget
        {
            get
            {
                // RangeType is stored as a number and cast to SkillRangeType. The three
                // target-seeking types need a target. The 360-degree type does not, and any value
                // not listed falls through to false.
                switch ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType)
                {
                    case SkillRangeType.SkillMoveStraight:
                    case SkillRangeType.SkillMoveRandomPosition:
                    case SkillRangeType.SkillMoveTarget:
                    {
                        return true;
                    }
                    case SkillRangeType.SkillMove360rad:
                    {
                        return false;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// AICommandClass
        /// </summary>
        public override Type AICommandClass
        {
            get
            {
                return HHHelper.AICmd_Skill_RangeAttackClass;
            }
        }

        /// <summary>
        /// GetMuzzleFlashSocketName
        /// </summary>
        /// <param name="NotifyIndex"></param>
        public string GetMuzzleFlashSocketName(int NotifyIndex)
        {
            // If the MuzzleFlashSocket option was never parsed, this fixed socket name is
            // returned.
            if (MuzzleFlashSocketNames == null)
            {
                return "FirePoint";
            }

            // Indices outside the array are clamped to its last entry. For example, with two names
            // both index 5 and index -1 return the second name.
            if (NotifyIndex < 0 || MuzzleFlashSocketNames.Length <= NotifyIndex)
            {
                return MuzzleFlashSocketNames[MuzzleFlashSocketNames.Length - 1];
            }

            return MuzzleFlashSocketNames[NotifyIndex];
        }

        /// <summary>
        /// OnSkillInventoryUpdate
        /// </summary>
        protected override void OnSkillInventoryUpdate()
        {
            base.OnSkillInventoryUpdate();

            // The socket list is replaced only when the option is present. Otherwise it keeps its
            // earlier value, which starts as null.
            if (NxGameInfo.HasOption(OptionObject, "MuzzleFlashSocket"))
            {
                var option = NxGameInfo.ParseOption(OptionObject, "MuzzleFlashSocket");

                MuzzleFlashSocketNames = HHHelper.ToStringArray(option);
            }
        }

        /// <summary>
        /// SpecialMoveStarted
        /// </summary>
        /// <param name="bForced"></param>
        /// <param name="PrevMove"></param>
        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            // Clearing here lets targets hit in a previous activation be chosen again.
            SequencialIdx = 0;
            HitEnemys.Clear();

            HHPawnOwner.ChangeDirection();
            // Captured after turning to face the enemy; it is the fallback aim point when no
            // target in front is found. With no enemy set, the owner's own location is used.
            LastEnemyLocation = null != HHPawnOwner.Enemy ? HHPawnOwner.Enemy.Location : HHPawnOwner.Location;
                
            base.SpecialMoveStarted(bForced, PrevMove);

            // A timed inventory that is not a powerdown is applied to the owner now. A powerdown
            // one is handed to each spawned projectile instead.
            if (false == bIsPowerdownTimedInventory)
            {
                ApplyTimedInventory(HHPawnOwner);
            }
        }

        /// <summary>
        /// SpecialMoveEnded
        /// </summary>
        /// <param name="PrevMove"></param>
        /// <param name="NextMove"></param>
        public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
        {
            // Both the start and the end clear this state, so nothing carries over between
            // activations.
            HitEnemys.Clear();

            SequencialIdx = 0;
            
            base.SpecialMoveEnded(PrevMove, NextMove);
        }

        /// <summary>
        /// NotifyEvent
        /// </summary>
        /// <param name="NotifyIndex"></param>
        /// <param name="AnimCurrentTime"></param>
        protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime)
        {
            HHTeamGame game = NxSingleton<NxWorldInfo>.instance.GameInfo as HHTeamGame;
            // If there is no team game, projectile archetype, projectile class or weapon, the
            // notify does nothing and SequencialIdx does not advance.
            if (null == game || null == thisProjectileArchetype || null == thisProjectileArchetype.ProjectileClass || null == HHPawnOwner.myWeapon)
            {
                return;
            }

            ProjectileFire(GetDamageType(NotifyIndex));
            // Counts only the notifies that reached ProjectileFire.
            ++SequencialIdx;
        }

        /// <summary>
        /// ProcessInstantHit
        /// </summary>
        /// <param name="HitActor"></param>
        /// <param name="RealTracerDir"></param>
        /// <param name="NumHits"></param>
        /// <param name="DamageType"></param>
        protected bool ProcessInstantHit(NxActor HitActor, Vector2 RealTracerDir, int NumHits, string DamageType)
        {
            // Returns true only for a non-null actor. That actor is added to HitEnemys so that
            // later notifies in the same move pick another pawn.
            int DamageAmount = 0;

            if (null != HitActor)
            {
                HitEnemys.Add(HitActor);

                // Damage is the owner's full TotalAttackPower. The critical effect reuses the
                // normal ImpactEffect.
                DamageAmount = HHPawnOwner.TotalAttackPower;

                HHHitInfo hitInfo;
                hitInfo.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
                hitInfo.ImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
                hitInfo.CriticalImpactEffect = thisSkillInventoryArchetype.ImpactEffect;

                NxActor.NxHitInfo nxhitInfo;
                nxhitInfo.collider = null;
                nxhitInfo.normal = RealTracerDir;
                nxhitInfo.point = Vector3.zero;
                nxhitInfo.OptionObject = hitInfo;

                // Momentum is 100 times the owner-to-target offset. For example, a target 2 units
                // to the right gets (200, 0, 0), which pushes it away from the owner.
                HitActor.TakeDamage(DamageAmount, HHPawnOwner.Controller, Vector3.zero, 100 * (HitActor.Location - HHPawnOwner.Location), DamageType, HHPawnOwner, ref nxhitInfo);

                return true;
            }

            return false;
        }

        /// <summary>
        /// ProjectileFire
        /// </summary>
        /// <param name="DamageType"></param>
        protected virtual NxProjectile ProjectileFire(string DamageType)
        {
            // Fires from the socket transform reported by the owner's weapon.
            return this.ProjectileFire(DamageType, HHPawnOwner.myWeapon.GetMuzzleFlashSockets());
        }

        /// <summary>
        /// ProjectileFire
        /// </summary>
        /// <param name="DamageType"></param>
        /// <param name="MuzzleFlashSocket"></param>
        protected virtual NxProjectile ProjectileFire(string DamageType, Transform MuzzleFlashSocket)
        {
            Vector3 RealFireDir = GetPhysicalFireDirection();
            // The owner's current enemy is the default target. Straight shots keep it as is.
            NxActor FireTarget = HHPawnOwner.Enemy;

            switch ((SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType)
            {
                case SkillRangeType.SkillMoveStraight:
                break;

                case SkillRangeType.SkillMoveRandomPosition:
                case SkillRangeType.SkillMoveTarget:
                case SkillRangeType.SkillMove360rad:
                {
                    // Walks the linked list of all pawns and stops at the first opponent that
                    // qualifies. If none qualifies, the owner's enemy stays the target.
                    for (NxGamePawn ItPawn = NxGamePawn.AllPawns; null != ItPawn; ItPawn = ItPawn.NextPawn)
                    {
                        if (true == HitEnemys.Contains(ItPawn))
                        {
                            continue;
                        }

                        // A pawn on the owner's team is added to HitEnemys, so the check at 230
                        // skips it on later notifies.
                        if (false == HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(ItPawn, HHPawnOwner))
                        {
                            // Only pawns on the firing side count. When firing right (x > 0),
                            // pawns left of the owner are rejected. An x of 0 or less is treated
                            // as firing left.
                            if (0.0f < RealFireDir.x)
                            {
                                if (ItPawn.Location.x < HHPawnOwner.Location.x)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (HHPawnOwner.Location.x < ItPawn.Location.x)
                                {
                                    continue;
                                }
                            }

                            // The squared 2D distance is compared with SkillRange as it stands.
                            // For example, with SkillRange 9 a pawn 3 units away (9) passes, and
                            // one 4 units away (16) is skipped.
                            if (MathHelperInternal.SizeSquared2D(ItPawn.Location - HHPawnOwner.Location) > SkillRange)
                            {
                                continue;
                            }

                            FireTarget = ItPawn;
                            break;
                        }
                        else
                        {
                            HitEnemys.Add(ItPawn);
                        }
                    }
                }
                break;
            }

            // The final target is recorded even when it is null.
            HitEnemys.Add(FireTarget);
            Vector3 End = FireTarget != null ? ProjectileFireEndTrace(FireTarget) : LastEnemyLocation;
            // If the end point lies behind the owner relative to the fire direction, the shot goes
            // to the location recorded at move start and loses its target.
            if (RealFireDir.x > 0.0f)
            {
                if (End.x < HHPawnOwner.Location.x)
                {
                    End = LastEnemyLocation;
                    FireTarget = null;
                }
            }
            else
            {
                if (End.x > HHPawnOwner.Location.x)
                {
                    End = LastEnemyLocation;
                    FireTarget = null;
                }
            }

            Vector3 Start = this.ProjectileFireStartTrace(MuzzleFlashSocket);
            // Without a flight package the hit is instant. It happens only when a target exists
            // and accepts projectiles, and the method returns null either way.
            if (null == thisProjectileArchetype || string.IsNullOrEmpty(thisProjectileArchetype.ProjFlightPackage))
            {
                if (null != FireTarget && true == FireTarget.bProjTarget)
                {
                    // Jitters the end point by up to a quarter of the target's collision radius.
                    // The z value is set one pixel-perfect unit below the target's z before the
                    // fire effect is drawn.
                    Vector2 RandomValue = NxWorldInfo.Random.insideUnitCircle * (FireTarget.GetCollisionRadius() * 0.25f);
                    End.x += RandomValue.x;
                    End.y += RandomValue.y;
                    End.z = FireTarget.Location.z - HHGame.MakePixelPerfectUnit;
                    HHPawnOwner.myWeapon.PlayFireEffects((int)NxMeshBase.EMeshSlot.MS_Slot0, Start, End);

                    ProcessInstantHit(FireTarget, GetPhysicalFireDirection(), 1, DamageType);
                }

                return null;
            }

            // Spawned at the muzzle position with no rotation.
            HHProjectile Projectile = thisProjectileArchetype.SpawnProjectile(Start, Quaternion.identity, HHPawnOwner);
            if (null != Projectile)
            {
                Projectile.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
                Projectile.thisProjectileArchetype = thisProjectileArchetype;
                Projectile.MyDamageType = DamageType;

                if (bIsPowerdownTimedInventory)
                {
                    Projectile.timedInventoryArchetype = SkillInventory.timedInventoryArchetype;
                }

                if ((int)ProjectileArchetype.EMotion.EMotion_FlyByCurve == thisProjectileArchetype.Motion)
                {
                    // Curved-flight projectiles get a toss height of 100 pixel-perfect units.
                    Projectile.TossY = 100.0f * HHGame.MakePixelPerfectUnit;
                }

                // Non-penetrating or curved projectiles are aimed at End and given FireTarget as
                // their target. Penetrating straight ones get no target. They follow the pawn's
                // facing when there is no target, or the direction to End otherwise.
                if ((int)ProjectileArchetype.EIsPenetration.EIsPenetration_No == thisProjectileArchetype.IsPenetration || (int)ProjectileArchetype.EMotion.EMotion_FlyByCurve == thisProjectileArchetype.Motion)
                {
                    Projectile.Init(End - Start, FireTarget, End);
                }
                else
                {
                    Projectile.Init(null == FireTarget ? GetPawnDirection() : End - Start, null, End);
                }

                // Projectile damage matches the instant-hit amount, the owner's TotalAttackPower.
                Projectile.Damage = HHPawnOwner.TotalAttackPower;
                return Projectile;
            }

            return null;
        }
    }
}
