/*
 * Defines magic skills that act on pawns according to the skill archetype's range type when
 * animation notifies fire. HSM_CastPowerDownMagic applies a timed inventory to enemies and
 * HSM_CastPowerupMagic to allies, choosing targets by self, radius or whole-screen range. The
 * power-up class also plays a notify effect on allies in range when a guided-projectile notify
 * arrives. HSM_DarkSwarm inherits from the power-up class, needs no target and spawns a dark swarm
 * actor at the caster instead.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;
using Telnolor.HiddenHeart.SpineExtends;

namespace Telnolor.HiddenHeart
{
    public class HSM_CastPowerDownMagic : HSM_SpellMagicBase
    {
        public override bool        RequireTarget
        {
            get
            {
                return true;
            }
        }

        public override System.Type AICommandClass
        {
            get
            {
                return HHHelper.AICmd_Skill_PowerDownClass;
            }
        }

        public HSM_CastPowerDownMagic() : base()
        { }

        protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime)
        {
            NxGameInfo gameInfo = NxWorldInfo.instance.GameInfo;
            if (HHPawnOwner == null
                || gameInfo == null
                || timedInventoryArchetype == null
                || SkillInventory == null
                || SkillInventory.thisSkillInventoryArchetype == null)
                return;

            // The archetype's range type selects targets; a type with no case here, such as
            // SRT_Line, applies nothing.
            SkillRangeType  RangeType   = (SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType;
            switch (RangeType)
            {
                case SkillRangeType.SRT_Self:
                    // Self range targets the owner's EnemyPawn, not the owner.
                    ApplyTimedInventory(HHPawnOwner.EnemyPawn);
                    break;
                    
                case SkillRangeType.SRT_Area:
                    {
                    // Distances are compared squared. With DamageRadius 3, RadSq is 9: a pawn
                    // offset by (2, 2) gives 8 and is affected, while one at (3, 1) gives 10 and
                    // is not. Only on-camera pawns outside the owner's team qualify.
                    float  RadSq    = DamageRadius;
                           RadSq    *= RadSq;
                    for (NxGamePawn HitActor = NxGamePawn.AllPawns; HitActor != null; HitActor = HitActor.NextPawn)
                    {
                        if (MathHelperInternal.SizeSquared2D(HitActor.Location - HHPawnOwner.Location) <= RadSq
                           && ! HitActor.CheckOutOfCamera()
                           && ! gameInfo.OnSameTeam(HitActor, HHPawnOwner))
                            ApplyTimedInventory(HitActor as HHGamePawn);
                    }
                    }
                    break;

                case SkillRangeType.SRT_All:
                    {
                    // Every on-camera enemy is affected, whatever its distance.
                    for (NxGamePawn HitActor = NxGamePawn.AllPawns; HitActor != null; HitActor = HitActor.NextPawn)
                    {
                        if (! gameInfo.OnSameTeam(HitActor, HHPawnOwner) && !HitActor.CheckOutOfCamera())
                            ApplyTimedInventory(HitActor as HHGamePawn);
                    }
                    }
                    break;
            }
        }
    }//end class HSM_CastPowerDownMagic



    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Cast PowerUp Skill.
    /// </summary>
    public class HSM_CastPowerupMagic : HSM_SpellMagicBase
    {
        public override bool        RequireTarget
        {
            get
            {
                return true;
            }
        }

        public override System.Type AICommandClass
        {
            get
            {
                return HHHelper.AICmd_Skill_PowerUpClass;
            }
        }

        public HSM_CastPowerupMagic() : base()
        { }

        protected override void     NotifyEvent(int NotifyIndex, float AnimCurrentTime)
        {
            NxGameInfo          gameInfo                = NxWorldInfo.instance.GameInfo;
            if (HHPawnOwner == null
                || gameInfo == null
                || timedInventoryArchetype == null
                || SkillInventory == null
                || SkillInventory.thisSkillInventoryArchetype == null)
                return;

            SkillRangeType      RangeType               = (SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType;
            switch (RangeType)
            {
                case SkillRangeType.SRT_Self:
                    // Self range targets the caster itself.
                    ApplyTimedInventory(HHPawnOwner);
                    break;

                case SkillRangeType.SRT_Area:
                
                    float  RadSq    = DamageRadius;
                            RadSq    *= RadSq;
                    // Uses the same squared-radius test as the power-down area case, but keeps
                    // on-camera pawns on the owner's team.
                    for (NxGamePawn HitActor = NxGamePawn.AllPawns; HitActor != null; HitActor = HitActor.NextPawn)
                    {
                        if (MathHelperInternal.SizeSquared2D(HitActor.Location - HHPawnOwner.Location) <= RadSq
                            && ! HitActor.CheckOutOfCamera()
                            && gameInfo.OnSameTeam(HitActor, HHPawnOwner))
                            ApplyTimedInventory(HitActor as HHGamePawn);
                    }
                    break;

                case SkillRangeType.SRT_All:
                    
                    // Every on-camera ally is affected.
                    for (NxGamePawn HitActor = NxGamePawn.AllPawns; HitActor != null; HitActor = HitActor.NextPawn)
                    {
                        if (gameInfo.OnSameTeam(HitActor, HHPawnOwner) && !HitActor.CheckOutOfCamera())
                            ApplyTimedInventory(HitActor as HHGamePawn);
                    }
                    break;
            }
        }

        /// <summary>
        /// Plays the notify's Spine effect on living allies chosen by range type, without applying
        /// any inventory. It does nothing when the effect package name is empty or for self range.
        /// </summary>
        public override void        AnimNotify_DrawGuidedProjectile
                                            (
                                                HHSpineAnimNotifyScriptable_GuidedProjectile    animNotifyData,
                                                HHSkeletonAnimation                             thisSkeletonAnimation,
                                                Spine.TrackEntry                                trackEntry
                                            )
        {
            if (HHPawnOwner == null
                || animNotifyData == null
                || string.IsNullOrEmpty(animNotifyData.SpineEffectAssetPackage)
                || SkillInventory == null
                || SkillInventory.thisSkillInventoryArchetype == null)
                return;

            SkillRangeType      RangeType                   = (SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType;
            switch (RangeType)
            {
                case SkillRangeType.SRT_Self:
                    break;

                case SkillRangeType.SRT_Line:
                    {
                    // Line range keeps living allies on the firing side within DamageRadius, with
                    // no camera check. A positive fire x keeps pawns at or right of the owner;
                    // otherwise it keeps pawns at or left of it, so a pawn level with the owner
                    // passes either way.
                    Vector2         PhysicalFireDirection                       = HHPawnOwner.myWeapon.GetPhysicalFireDirection();
                    float           DamageRadSq                                 = MathHelperInternal.Squared(DamageRadius);
                    for (NxGamePawn HitActor = NxGamePawn.AllPawns; HitActor != null; HitActor = HitActor.NextPawn)
                    {
                        if (HitActor.Health <= 0
                            || ! HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(HitActor, HHPawnOwner))
                            continue;

                        if (PhysicalFireDirection.x > 0 && HitActor.Location.x < HHPawnOwner.Location.x)
                            continue;

                        if (PhysicalFireDirection.x <= 0 && HitActor.Location.x > HHPawnOwner.Location.x)
                            continue;

                        if (MathHelperInternal.SizeSquared2D(HitActor.Location - HHPawnOwner.Location) > DamageRadSq)
                            continue;

                        (HitActor as HHGamePawn).AnimNotify_PlayEffect(animNotifyData, animNotifyData.SpineEffectAssetPackage);
                    }
                    }
                    break;

                case SkillRangeType.SRT_Area:

                    {
                    float           RadSq                                   = DamageRadius;
                                    RadSq                                   *= RadSq;
                    for (NxGamePawn HitActor = NxGamePawn.AllPawns; HitActor != null; HitActor = HitActor.NextPawn)
                    {
                        // Area range keeps living, on-camera allies within DamageRadius.
                        if (MathHelperInternal.SizeSquared2D(HitActor.Location - HHPawnOwner.Location) <= RadSq
                            && ! HitActor.CheckOutOfCamera()
                            && HitActor.Health > 0
                            && HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(HitActor, HHPawnOwner))
                            (HitActor as HHGamePawn).AnimNotify_PlayEffect(animNotifyData, animNotifyData.SpineEffectAssetPackage);
                    }
                    }
                    break;

                case SkillRangeType.SRT_All:

                    // All range keeps every living ally, including ones off camera.
                    for (NxGamePawn HitActor = NxGamePawn.AllPawns; HitActor != null; HitActor = HitActor.NextPawn)
                    {
                        if (HitActor.Health > 0 && HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(HitActor, HHPawnOwner))
                            (HitActor as HHGamePawn).AnimNotify_PlayEffect(animNotifyData, animNotifyData.SpineEffectAssetPackage);
                    }
                    break;
            }
        }
    }




    /// <summary>
    /// Casts a dark swarm around the caster.
    /// </summary>
    public class HSM_DarkSwarm : HSM_CastPowerupMagic
    {
        /// <summary>
        /// No target is needed, since the swarm is centered on the caster.
        /// </summary>
        public override bool        RequireTarget
        {
            get
            {
                return false;
            }
        }

        public HSM_DarkSwarm() : base()
        { }

        /// <summary>
        /// Replaces the power-up behavior: each notify creates one dark swarm actor at the owner's
        /// current location. The swarm lasts DarkSwarmDuration and is sized by DamageRadius. Unlike
        /// its parent, it needs no timed inventory archetype, only the projectile archetype whose
        /// flight package is passed on.
        /// </summary>
        protected override void     NotifyEvent(int NotifyIndex, float AnimCurrentTime)
        {
            NxGameInfo          gameInfo                = NxWorldInfo.instance.GameInfo;
            if (HHPawnOwner == null
                || gameInfo == null
                || SkillInventory == null
                || SkillInventory.thisProjectileArchetype == null)
                return;

            HHDarkSwarmActor.CreateInstance(HHPawnOwner, HHPawnOwner.Location
                , SkillInventory.DarkSwarmDuration, DamageRadius, SkillInventory.thisProjectileArchetype.ProjFlightPackage);
        }
    }//end class HSM_DarkSwarm
}//end namespace Telnolor.HiddenHeart
