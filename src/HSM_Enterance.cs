/*
 * Plays a pawn's entrance animation with movement and physics disabled, while the pawn is
 * invulnerable and immune to stun, knockdown, knockback and power-down. SpecialMoveStarted raises
 * bDoingEnterance and plays the clip. When the clip ends, SM_AnimEndNotify either starts the move
 * stored in ChainedSpecialMove or runs the base end handling. bDoingEnterance is cleared both at
 * animation end and when the move ends, so it drops at whichever comes first.
 */
using UnityEngine;

using Telnolor.HiddenHeart.SpineExtends;

namespace Telnolor.HiddenHeart
{
    public class HSM_Enterance : HHSpecialMove
    {
        public override bool bIsInvulnerable { get { return true; } }
        public override bool bImmuneStun { get { return true; } }
        public override bool bImmuneKnockdown { get { return true; } }
        public override bool bImmuneKnockback { get { return true; } }
        public override bool bImmunePowerDown { get { return true; } }

        /// <summary>
        /// Move to start once the entrance clip ends; SM_None means none. A caller must set it
        /// before the clip finishes, and it is reset to SM_None after each use.
        /// </summary>
        public HHGamePawn.ESpecialMove ChainedSpecialMove
        {
            get;
            set;
        }

        public HSM_Enterance()
        {
            SpecialMove = HHGamePawn.ESpecialMove.SM_Enterance;
            ChainedSpecialMove = HHGamePawn.ESpecialMove.SM_None;

            _bDisableMovement = true;
            bDisablePhysics = true;

            AnimName = "in1";
        }
        /// <summary>
        /// Only a living pawn that is not flagged for deletion can enter.
        /// </summary>
        protected override bool InternalCanDoSpecialMove()
        {
            return (HHPawnOwner != null) && (HHPawnOwner.Health > 0) && (HHPawnOwner.bDeleteMe == false);
        }

        /// <summary>
        /// Answers false for every move, the opposite of the death move.
        /// </summary>
        public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove)
        {
            return false;
        }

        /// <summary>
        /// Answers false only when the incoming move is another entrance.
        /// </summary>
        public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove)
        {
            switch (InMove)
            {
                case HHGamePawn.ESpecialMove.SM_Enterance: { return false; }
                default: break;
            }
            return true;
        }

        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            if (HHPawnOwner != null)
            {
                bDoingEnterance = true;

                // A positive AnimationDuration stretches the clip to that many seconds; otherwise
                // it plays at SpeedModifier.
                if (AnimationDuration > 0)
                    HHPawnOwner.SM_PlayByDuration(AnimName, AnimationDuration);
                else
                    HHPawnOwner.SM_Play(AnimName, SpeedModifier);
            }
        }

        public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
        {
            bDoingEnterance = false;
            base.SpecialMoveEnded(PrevMove, NextMove);
        }

        public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
        {
            bDoingEnterance = false;
            if (ChainedSpecialMove != HHGamePawn.ESpecialMove.SM_None)
            {
                // Chains only if the pawn actually has the requested move; otherwise it falls back
                // to the base end so the entrance still finishes.
                HHSpecialMove chainSpecialMove = HHPawnOwner.FindSpecialMove(ChainedSpecialMove);
                if (chainSpecialMove != null)
                {
                    HHPawnOwner.DoSpecialMove(ChainedSpecialMove, true);
                }
                else
                {
                    base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
                }

                ChainedSpecialMove = HHGamePawn.ESpecialMove.SM_None;
            }
            else
            {
                base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
            }
        }
    }
}
