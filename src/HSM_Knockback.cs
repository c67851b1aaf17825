/*
 * Knockback reaction built on HSM_HitReaction. It plays a hit reaction clip, stops walking and
 * gives the pawn a horizontal Velocity instead of moving its Location, while leaving movement and
 * physics enabled. On start it aborts queued commands before the base start loads the clip names.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart;


namespace Telnolor.HiddenHeart
{
    public class HSM_Knockback : HSM_HitReaction
    {

        public HSM_Knockback() : base()
        {
            SpecialMove = HHGamePawn.ESpecialMove.SM_Knockback;

            _bDisableMovement = false;
            bDisablePhysics = false;
        }

        protected override bool InternalCanDoSpecialMove()
        {
            return (HHPawnOwner != null) && (HHPawnOwner.Health > 0);
        }

        public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove)
        {
            switch (NewMove)
            {
                case HHGamePawn.ESpecialMove.SM_Knockdown:
                case HHGamePawn.ESpecialMove.SM_Stunned: { return true; }
                default: break;
            }
            return false;
        }

        public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove)
        {
            switch (InMove)
            {
                case HHGamePawn.ESpecialMove.SM_Attack:
                case HHGamePawn.ESpecialMove.SM_HitReaction:
                case HHGamePawn.ESpecialMove.SM_FullBodyHitReaction: { return true; }
                default: break;
            }
            return false;
        }

        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            AbortCommandList();
            base.SpecialMoveStarted(bForced, PrevMove);
        }

        public float PlayKnockback(string DamageType, Vector3 InMomentum)
        {
            float returnValue = 0;
            returnValue = PlayHitReaction(string.Empty, Momentum);
            HHPawnOwner.ForcedStopWalking();
            InMomentum.y = 0;
            InMomentum.z = 0;
            // Only the x direction survives. InMomentum (-3,2,5) becomes (-1,0,0), so Velocity is
            // knockbackMomentum along -x. A zero x gives a zero vector and no push.
            HHPawnOwner.Velocity = HHPawnOwner.knockbackMomentum * InMomentum.normalized;

            return returnValue;
        }

        /// <summary>
        /// Empty, so the inherited position shift never applies; the push comes only from Velocity.
        /// </summary>
        protected override void ApplyMomentum(Vector3 InMomentum, float multiplier)
        {
        }

    }

}
