/*
 * Runs a breath attack that plays a skill animation, darkens the screen for its length and, at
 * each animation notify, damages enemies in front of the muzzle. SpecialMoveStarted captures the
 * facing direction and muzzle position once, and NotifyEvent tests every pawn against them.
 * ProcessInstantHit deals the damage and records the target in HitEnemys, so an enemy is damaged
 * at most once per use. The bDoingBreathOfDragon flag is raised at start and cleared both when the
 * animation ends and when the move ends.
 */
using UnityEngine;
using System.Collections.Generic;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.SpineExtends;

namespace Telnolor.HiddenHeart
{
    public class HSM_BreathOfDragon : HSM_SpecialAttackBase
    {
        protected  List<NxActor>    HitEnemys               = new List<NxActor>();

        private    Vector3          MuzzleFlashSocket       = new Vector3();
        private    Vector3          FireDir                 = new Vector3();
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public                      HSM_BreathOfDragon()
        {
            SpecialMove                     = HHGamePawn.ESpecialMove.SM_BreathOfDragon;

            _bDisableMovement               = true;
            bDisablePhysics                 = true;
        }

        /// <summary>
        /// Always true, as are the four immunity overrides below, for the whole breath.
        /// </summary>
        public override bool        bIsInvulnerable
        {
            get
            {
                return true;
            }
        }

        public override bool        bImmuneStun
        {
            get
            {
                return true;
            }
        }

        public override bool        bImmuneKnockdown
        {
            get
            {
                return true;
            }
        }

        public override bool        bImmuneKnockback
        {
            get
            {
                return true;
            }
        }

        public override bool        bImmunePowerDown
        {
            get
            {
                return true;
            }
        }

        protected override void     NotifyEvent(int NotifyIndex, float AnimCurrentTime)
        {
            // Vertical band from half a collision height below the owner to one and a half above;
            // at y 0 with height 2 it covers -1 to 3.
            float       StartTraceY                 = HHPawnOwner.Location.y - HHPawnOwner.GetCollisionHeight() * 0.5f;
            float       EndTraceY                   = HHPawnOwner.Location.y + HHPawnOwner.GetCollisionHeight() * 1.5f;

            string      DamageType                  = GetDamageType(NotifyIndex);

            NxGamePawn  HitPawn                     = null;
            for (HitPawn = NxGamePawn.AllPawns; HitPawn != null; HitPawn = HitPawn.NextPawn)
            {
                if (HitEnemys.Contains(HitPawn))
                    continue;

                // Allies and deleted pawns are added once, so later notifies skip them.
                if (HitPawn.bDeleteMe || HHPawnOwner.WorldInfo.GameInfo.OnSameTeam(HitPawn, HHPawnOwner))
                    HitEnemys.Add(HitPawn);
                else if (FireDir.x < 0.0f)
                {
                    if (HitPawn.Location.x - HitPawn.GetCollisionRadius() <= MuzzleFlashSocket.x)
                    {
                        if (StartTraceY <= HitPawn.Location.y && EndTraceY >= HitPawn.Location.y)
                            ProcessInstantHit(HitPawn, FireDir, 1, DamageType);
                    }
                }
                else
                {
                    if (HitPawn.Location.x + HitPawn.GetCollisionRadius() >= MuzzleFlashSocket.x)
                    {
                        if (StartTraceY <= HitPawn.Location.y && EndTraceY >= HitPawn.Location.y)
                            ProcessInstantHit(HitPawn, FireDir, 1, DamageType);
                    }
                }
            }
        }

        public override void        SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            bDoingBreathOfDragon                            = true;
            HitEnemys.Clear();

            FireDir                                         = HHPawnOwner.GetPawnDirection();
            // Captured once here and reused by every notify of this use.
            MuzzleFlashSocket                               = ProjectileFireStartTrace(HHPawnOwner.myWeapon.GetMuzzleFlashSockets());

            NumNotifies                                     = SkillAnimNotifyEvents != null ? SkillAnimNotifyEvents.Length : 0;

            lastEventTime                                   = 0.0f;

            bDoingSkillAttack                               = true;
            float   AnimLength                              = AnimationDuration;
            if (HHPawnOwner != null)
            {
                AnimLength = HHPawnOwner.SM_Play(AnimName, HHPawnOwner.FireRateMultiplier, true, false, PlayBlendOutTime);
            }

            // Flash lasts the length returned by SM_Play, or AnimationDuration without an owner,
            // but never less than 0.33 seconds.
            AnimLength = Mathf.Max(AnimLength, 0.33f);
            HHLevelManager.instance.SetFlash(Color.black, AnimLength);
        }

        public override void        SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
        {
            bDoingBreathOfDragon = false;
            base.SpecialMoveEnded(PrevMove, NextMove);
        }

        public override void        SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
        {
            bDoingBreathOfDragon = false;

            base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
        }


        /// <summary>
        /// Damages only live actors, and only where NxHelper.isAuthourity() is true. Otherwise it
        /// returns false without recording the target, so later notifies test it again. Momentum is
        /// 100 times the owner-to-target offset.
        /// </summary>
        protected bool              ProcessInstantHit(NxActor HitActor, Vector2 RealTracerDir, int NumHits, string DamageType)
        {
            int             totalAttackPowerWithBonus       = 0;
            if (HitActor != null
                && ! HitActor.bDeleteMe
                && NxHelper.isAuthourity())
            {
                HitEnemys.Add(HitActor);
                totalAttackPowerWithBonus           = HHPawnOwner.TotalAttackPower;

                HHHitInfo           hitInfo         = new HHHitInfo();
                {
                    hitInfo.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
                    hitInfo.ImpactEffect            = thisSkillInventoryArchetype.ImpactEffect;
                    hitInfo.CriticalImpactEffect    = thisSkillInventoryArchetype.ImpactEffect;
                }

                NxActor.NxHitInfo   hitResult;
                {
                    hitResult.collider              = null;
                    hitResult.normal                = RealTracerDir;
                    hitResult.point                 = Vector3.zero;
                    hitResult.OptionObject          = hitInfo;
                }

                HitActor.TakeDamage(totalAttackPowerWithBonus
                    , HHPawnOwner.Controller
                    , Vector3.zero
                    , 100.0f * (HitActor.Location - HHPawnOwner.Location)
                    , DamageType
                    , HHPawnOwner
                    , ref hitResult);
                return true;
            }

            return false;
        }
    }//end class HSM_BreathOfDragon
}//end namespace Telnolor.HiddenHeart
