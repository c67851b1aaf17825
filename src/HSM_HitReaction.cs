/*
 * Plays a randomly chosen hit reaction clip, avoiding the one played just before, and provides a
 * momentum push that also updates Velocity. The clip names are fetched from the pawn the first
 * time the move starts. Until SpecialMoveStarted has run, PlayHitReaction only returns
 * AnimationDuration. HSM_HitReactionBoss and HSM_Knockback derive from this class.
 */
using UnityEngine;
using System.ComponentModel;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart;


namespace Telnolor.HiddenHeart
{
    public class HSM_HitReaction : HHSpecialMove
    {
        [Description("Play the animation When you receive critical damage.")]
        protected string[] HitReactionAnimName;
        /// <summary>
        /// Cached length of HitReactionAnimName; zero when the pawn supplies no names.
        /// </summary>
        protected int HitReactionAnimNameLength;

        protected Vector3 Momentum = Vector3.zero;

        /// <summary>
        /// Index of the last chosen clip. CacheOwner resets it to -1, so the first pick can never
        /// count as a repeat.
        /// </summary>
        private int LastHitReactionAnimIndex
        {
            get;
            set;
        }

        public HSM_HitReaction() : base()
        {
            SpecialMove = HHGamePawn.ESpecialMove.SM_HitReaction;

            _bDisableMovement = true;
            bDisablePhysics = false;
            bAlwaysApplyRM = true;

            bIgnoreCollision = true;
        }

        public override void CacheOwner(HHGamePawn InPawn)
        {
            base.CacheOwner(InPawn);
            if (HHPawnOwner != null)
            {
                cachedTransform = HHPawnOwner.transform;
            }
            LastHitReactionAnimIndex = -1;
        }

        /// <summary>
        /// Example with 3 names and a last index of 1: the roll comes from Range(0, 2), and a roll
        /// of 1 matches the last pick, so it becomes (1 + 1) % 2 = 0. With 1 name the wrap uses
        /// modulus 1, so a repeat maps back to 0.
        /// </summary>
        protected string GetHitReactionAnimation()
        {
            int RandomIndex = 0;
            RandomIndex = NxWorldInfo.Random.Range(0, Mathf.Max(HitReactionAnimNameLength - 1, 0));
            if (RandomIndex == LastHitReactionAnimIndex)
            {
                RandomIndex = (RandomIndex = RandomIndex + 1) % Mathf.Max((HitReactionAnimNameLength - 1), 1);
            }

            LastHitReactionAnimIndex = RandomIndex;
            return HitReactionAnimName[LastHitReactionAnimIndex];
        }

        protected override bool InternalCanDoSpecialMove()
        {
            return (HHPawnOwner != null) && (HHPawnOwner.Health > 0) && !HHPawnOwner.bBurrowed;
        }

        public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove)
        {
            switch (NewMove)
            {
                case HHGamePawn.ESpecialMove.SM_FullBodyHitReaction:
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
                // An attack is replaced only for non-player pawns; every other move answers false.
                case HHGamePawn.ESpecialMove.SM_Attack: { return !HHPawnOwner.bIsPlayer; }
                default: break;
            }
            return false;
        }

        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            // Loads the names only once; later starts reuse the cached array.
            if ((HitReactionAnimName == null) && (HHPawnOwner != null))
            {
                HitReactionAnimName = HHPawnOwner.GetHitReactionAnimNames();
                HitReactionAnimNameLength = (HitReactionAnimName == null) ? 0 : HitReactionAnimName.Length;
            }
        }

        /// <summary>
        /// Returns SM_Play's length when no fixed duration is set and AnimationDuration otherwise.
        /// </summary>
        public float PlayHitReaction(string DamageType, Vector3 InMomentum)
        {
            if ((HHPawnOwner != null) && (HitReactionAnimName != null))
            {
                InMomentum.x *= -1.0f;
                if (AnimationDuration > 0)
                    HHPawnOwner.SM_PlayByDuration(GetHitReactionAnimation(), AnimationDuration);
                else
                    return HHPawnOwner.SM_Play(GetHitReactionAnimation(), SpeedModifier);
            }
            return AnimationDuration;
        }

        /// <summary>
        /// Skips raid bosses. The push goes through SimpleMove and RestrictLocation, and Velocity
        /// is set only if the pawn actually moved. For example, a 0.1-unit shift over a 0.02 s
        /// frame gives speed 5, after which the avoidance agent is updated.
        /// </summary>
        protected virtual void ApplyMomentum(Vector3 InMomentum, float multiplier)
        {
            if (HHPawnOwner.IsRaidBoss == false)
            {
                Vector3 start = HHPawnOwner.Location;
                Vector3 dest = (HHPawnOwner.Location + HHPawnOwner.SimpleMove(InMomentum.normalized * HHPawnOwner.knockbackMomentum * multiplier));
                HHPawnOwner.Location = HHAIController.RestrictLocation(dest);
                if (start != HHPawnOwner.Location)
                {
                    
                    HHPawnOwner.Velocity = (HHPawnOwner.Location - start) / Time.deltaTime;

                    HHPawnOwner.UpdateLocalAvoidanceAgentVelocity();
                }
            }
        }
    }
}
