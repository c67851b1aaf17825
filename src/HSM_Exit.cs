/*
 * Plays a pawn's exit animation under the same protections as the entrance: invulnerable, immune
 * to stun, knockdown, knockback and power-down, with movement and physics disabled.
 * SpecialMoveStarted raises bDoingExit and plays "Out1". At animation end an AI owner is told it
 * is waiting outside the world, and then either ChainedSpecialMove starts or the base end handling
 * runs.
 */
using UnityEngine;

using Telnolor.HiddenHeart.SpineExtends;

namespace Telnolor.HiddenHeart
{
    public class HSM_Exit : HHSpecialMove
    {
        public override bool bIsInvulnerable { get { return true; } }
        public override bool bImmuneStun { get { return true; } }
        public override bool bImmuneKnockdown { get { return true; } }
        public override bool bImmuneKnockback { get { return true; } }
        public override bool bImmunePowerDown { get { return true; } }

        /// <summary>
        /// Move to start after the exit clip; SM_None leaves the exit to the base end handling.
        /// </summary>
        public HHGamePawn.ESpecialMove ChainedSpecialMove
        {
            get;
            set;
        }

        public HSM_Exit()
        {
            SpecialMove = HHGamePawn.ESpecialMove.SM_Exit;
            ChainedSpecialMove = HHGamePawn.ESpecialMove.SM_None;

            AnimName = "Out1";
            _bDisableMovement = true;
            bDisablePhysics = true;
        }
        /// <summary>
        /// Requires a living owner that is not flagged for deletion.
        /// </summary>
        protected override bool InternalCanDoSpecialMove()
        {
            return (HHPawnOwner != null) && (HHPawnOwner.Health > 0) && (HHPawnOwner.bDeleteMe == false);
        }

        /// <summary>
        /// Answers false for every move.
        /// </summary>
        public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove)
        {
            return false;
        }

        /// <summary>
        /// Answers false only when the incoming move is another exit.
        /// </summary>
        public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove)
        {
            switch (InMove)
            {
                case HHGamePawn.ESpecialMove.SM_Exit: { return false; }
                default: break;
            }
            return true;
        }

        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            if (HHPawnOwner != null)
            {
                bDoingExit = true;

                // A positive AnimationDuration fixes the clip length; zero or less plays the clip
                // at SpeedModifier.
                if (AnimationDuration > 0)
                    HHPawnOwner.SM_PlayByDuration(AnimName, AnimationDuration);
                else
                    HHPawnOwner.SM_Play(AnimName, SpeedModifier);
            }
        }

        public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
        {
            bDoingExit = false;
            base.SpecialMoveEnded(PrevMove, NextMove);
        }

        public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
        {
            // Cleared before any chaining, so a chained move starts with bDoingExit already false.
            bDoingExit = false;

            // Runs before chaining, so the AI is notified even when a chained move takes over.
            if (AIOwner != null)
            {
                AIOwner.WaitingAtOutsideOfWorld();
            }

            if (ChainedSpecialMove != HHGamePawn.ESpecialMove.SM_None)
            {
                // Falls back to the base end if the pawn lacks the chained move.
                HHSpecialMove chainSpecialMove = HHPawnOwner.FindSpecialMove(ChainedSpecialMove);
                if (chainSpecialMove != null)
                {
                    HHPawnOwner.DoSpecialMove(ChainedSpecialMove, true);
                }
                else
                {
                    base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
                }
            }
            else
            {
                base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
            }
        }
    }
}
