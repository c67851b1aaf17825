/*
 * Plays a full-body hit reaction and pushes the pawn back by half its knockbackMomentum, clamped
 * by HHAIController.RestrictLocation. The push is skipped when the pawn resists knockback or is a
 * raid boss. PlayHitReaction is the entry point: it moves the pawn first and then plays the clip
 * the pawn names for this reaction.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart;


namespace Telnolor.HiddenHeart
{
    public class HSM_FullBodyHitReaction : HHSpecialMove
    {
        protected Vector3 Momentum = Vector3.zero;

        public HSM_FullBodyHitReaction() : base()
        {
            SpecialMove = HHGamePawn.ESpecialMove.SM_FullBodyHitReaction;

            _bDisableMovement = true;
            bDisablePhysics = false;
            bAlwaysApplyRM = true;

            bIgnoreCollision = true;
        }

        /// <summary>
        /// Caches the owner's transform once the owner is known.
        /// </summary>
        public override void CacheOwner(HHGamePawn InPawn)
        {
            base.CacheOwner(InPawn);
            if (HHPawnOwner != null)
            {
                cachedTransform = HHPawnOwner.transform;
            }
        }

        protected override bool InternalCanDoSpecialMove() 
        {
            // Also requires the pawn to have a full-body hit reaction clip, so pawns without one
            // never enter this move.
            return (HHPawnOwner != null) && (HHPawnOwner.Health > 0) && !HHPawnOwner.bBurrowed && HHPawnOwner.GetAnimation(HHPawnOwner.GetFullBodyHitReactionAnimName()) != null;
        }

        /// <summary>
        /// Only knockdown and stun answer true.
        /// </summary>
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

        /// <summary>
        /// Answers true for an attack, a hit reaction or another full-body hit reaction.
        /// </summary>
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

        /// <summary>
        /// Returns SM_Play's length when no fixed duration is set and AnimationDuration otherwise.
        /// With no owner it returns AnimationDuration unchanged.
        /// </summary>
        public float PlayHitReaction(string DamageType, Vector3 InMomentum)
        {
            if (HHPawnOwner != null)
            {
                if (HHPawnOwner.bImmuneKnockback == false)
                {
                    ApplyMomentum(InMomentum, 0.5f);
                }
                InMomentum.x *= -1.0f;

                if(AnimationDuration > 0)
                    HHPawnOwner.SM_PlayByDuration(HHPawnOwner.GetFullBodyHitReactionAnimName(), AnimationDuration);
                else
                    return HHPawnOwner.SM_Play(HHPawnOwner.GetFullBodyHitReactionAnimName(), SpeedModifier);
            }
            return AnimationDuration;
        }

        private void ApplyMomentum(Vector3 InMomentum, float multiplier)
        {
            // Sets Location directly instead of using Velocity. Example: knockbackMomentum 4 and
            // InMomentum (3,0,4) give the normalized vector (0.6,0,0.8) times 2, an offset of
            // (1.2,0,1.6) before clamping.
            if (HHPawnOwner.IsRaidBoss == false)
            {
                Vector3 DestLocation = (HHPawnOwner.Location + InMomentum.normalized * HHPawnOwner.knockbackMomentum * multiplier);
                DestLocation = HHAIController.RestrictLocation(DestLocation);
                HHPawnOwner.Location = DestLocation;
            }
        }
    }
}
