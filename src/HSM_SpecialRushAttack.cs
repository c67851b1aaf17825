/*
 * Plays the opening animation of a rush attack, then hands control to the owner's SM_RushAttack
 * move. While the animation runs, the owner cannot move, physics is disabled, and the owner is
 * immune to damage, stun, knockdown, knockback and powerdown. bDoingExit is raised for the length
 * of the animation and cleared at either end. SpecialMoveStarted only plays the animation and does
 * not call the base start.
 */
namespace Telnolor.HiddenHeart
{
    using System;
    using Telnolor.Core;
    using Telnolor.HiddenHeart.SpineExtends;
    using Spine;
    using UnityEngine;

    /// <summary>
    /// HSM_SpecialRushAttack
    /// </summary>
    public class HSM_SpecialRushAttack : HSM_SpecialAttackBase
    {
        /// <summary>
        /// HSM_SpecialRushAttack
        /// </summary>
        public HSM_SpecialRushAttack()
        {
            AnimName = "Out1";
            _bDisableMovement = true;
            // With movement and physics turned off, the owner stays in place for the whole
            // animation.
            bDisablePhysics = true;
        }

        /// <summary>
        /// bIsInvulnerable
        /// </summary>
        public override bool bIsInvulnerable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// bImmuneStun
        /// </summary>
        public override bool bImmuneStun
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// bImmuneKnockdown
        /// </summary>
        public override bool bImmuneKnockdown
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// bImmuneKnockback
        /// </summary>
        public override bool bImmuneKnockback
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// bImmunePowerDown
        /// </summary>
        public override bool bImmunePowerDown
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// AICommandClass
        /// </summary>
        public override Type AICommandClass
        {
            get
            {
                return HHHelper.AICmd_Skill_RushAttackClass;
            }
        }

        /// <summary>
        /// InternalCanDoSpecialMove
        /// </summary>
        protected override bool InternalCanDoSpecialMove()
        {
            // Any living owner may start this move. No range, target or cooldown check is made
            // here.
            return null != HHPawnOwner && 0 < HHPawnOwner.Health;
        }

        /// <summary>
        /// SpecialMoveStarted
        /// </summary>
        /// <param name="bForced"></param>
        /// <param name="PrevMove"></param>
        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            if (null != HHPawnOwner)
            {
                bDoingExit = true;
                // A positive AnimationDuration stretches or shrinks the animation to that length.
                // Otherwise it plays at SpeedModifier.
                if (0.0f < AnimationDuration)
                {
                    HHPawnOwner.SM_PlayByDuration(AnimName, AnimationDuration);
                }
                else
                {
                    HHPawnOwner.SM_Play(AnimName, SpeedModifier);
                }
            }
        }

        /// <summary>
        /// SpecialMoveEnded
        /// </summary>
        /// <param name="PrevMove"></param>
        /// <param name="NextMove"></param>
        public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
        {
            bDoingExit = false;
            base.SpecialMoveEnded(PrevMove, NextMove);
        }

        /// <summary>
        /// SM_AnimEndNotify
        /// </summary>
        /// <param name="skeletonAnimation"></param>
        /// <param name="state"></param>
        /// <param name="trackIndex"></param>
        /// <param name="loopCount"></param>
        public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
        {
            bDoingExit = false;
            // If the owner has a rush attack move, it is forced to start. The early return skips
            // the base end handling, so the handover is the only thing that happens.
            HSM_RushAttack SpMove = HHPawnOwner.FindSpecialMove(HHGamePawn.ESpecialMove.SM_RushAttack) as HSM_RushAttack;
            if (null != SpMove)
            {
                HHPawnOwner.DoSpecialMove(HHGamePawn.ESpecialMove.SM_RushAttack, true);
                return;
            }

            // Owners without SM_RushAttack end the move through the normal base path.
            base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
        }
    }
}
