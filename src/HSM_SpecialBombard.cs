/*
 * Plays the entry animation for the bombard skill and chains into the SM_Bombard move when it
 * finishes. It runs with movement and physics disabled and keeps the caster fully immune and
 * invulnerable, whatever the skill inventory says. bDoingExit is true from the start of the
 * animation until it ends or the move ends.
 */
namespace Telnolor.HiddenHeart
{
    using Telnolor.HiddenHeart.SpineExtends;
    using System;
    using UnityEngine;

    public class HSM_SpecialBombard : HSM_SpecialAttackBase
    {
        public HSM_SpecialBombard()
        {
            this.AnimName = "Out1";
            this._bDisableMovement = true;
            this.bDisablePhysics = true;
        }

        public override bool bImmuneKnockback =>
            true;

        public override bool bImmuneKnockdown =>
            true;

        public override bool bImmunePowerDown =>
            true;

        public override bool bImmuneStun =>
            true;

        public override bool bIsInvulnerable =>
            true;

        /// <summary>
        /// Only needs a living owner. The base checks on the skill inventory, remainedTime and stun
        /// state are not applied.
        /// </summary>
        protected override bool InternalCanDoSpecialMove()
        {
            return ((base.HHPawnOwner != null) && (base.HHPawnOwner.Health > 0));
        }

        public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
        {
            // When the animation ends, a forced switch to SM_Bombard follows if the owner has that
            // move; otherwise the base end handling runs.
            this.bDoingExit = false;
            HSM_Bombard bombard = base.HHPawnOwner.FindSpecialMove(HHGamePawn.ESpecialMove.SM_Bombard) as HSM_Bombard;
            if (bombard != null)
            {
                base.HHPawnOwner.DoSpecialMove(HHGamePawn.ESpecialMove.SM_Bombard, true);
            }
            else
            {
                base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
            }
        }

        public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
        {
            this.bDoingExit = false;
            base.SpecialMoveEnded(PrevMove, NextMove);
        }

        /// <summary>
        /// Does not run the base start, so no bullet time, focus layer or progress reset happens
        /// here.
        /// </summary>
        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            if (base.HHPawnOwner != null)
            {
                this.bDoingExit = true;
                // A positive AnimationDuration fits the animation to that length; otherwise it
                // plays at SpeedModifier.
                if (this.AnimationDuration > 0f)
                {
                    base.HHPawnOwner.SM_PlayByDuration(this.AnimName, this.AnimationDuration);
                }
                else
                {
                    base.HHPawnOwner.SM_Play(this.AnimName, this.SpeedModifier);
                }
            }
        }

        public override System.Type AICommandClass =>
            HHHelper.AICmd_Skill_BombardClass;
    }
}
