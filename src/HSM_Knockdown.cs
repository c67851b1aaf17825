/*
 * Knocks a pawn down, keeps it down for a random time, then starts SM_RecoverFromKnockdown.
 * PlayKnockdown shifts the pawn, plays the down clip, sets a horizontal Velocity and rolls
 * KnockdownDuration. When the clip ends, SM_AnimEndNotify arms bPlayRecoverFromKnockdown, and Tick
 * counts scaled time until the duration passes. SpecialMoveEnded clears the timer, the duration
 * and the flag, so an interrupted knockdown leaves no pending recovery.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.SpineExtends;


using Newtonsoft.Json;

namespace Telnolor.HiddenHeart
{
    public class HSM_Knockdown : HHSpecialMove
    {
        /// <summary>
        /// Seconds of scaled time counted since the down clip ended.
        /// </summary>
        protected float KnockdownDurationTimer;
        protected float KnockdownDuration;
        /// <summary>
        /// Defaults that apply unless the current game is a team game, in which case CacheOwner
        /// copies the game's bounds over them.
        /// </summary>
        protected float KnockdownDurationMin = 0.5f;
        protected float KnockdownDurationMax = 3f;
        [JsonProperty]
        public string KnockdownAnimName = "Down";

        /// <summary>
        /// Set when the down clip ends with the pawn alive. Tick counts only while it is true, and
        /// it is cleared when recovery starts.
        /// </summary>
        protected bool bPlayRecoverFromKnockdown;

        public HSM_Knockdown() : base()
        {
            SpecialMove = HHGamePawn.ESpecialMove.SM_Knockdown;

            _bDisableMovement = false;
            bDisablePhysics = false;
            bAlwaysApplyRM = true;

            bIgnoreCollision = true;
        }

        public override void CacheOwner(HHGamePawn InPawn)
        {
            base.CacheOwner(InPawn);
            KnockdownDuration = 0;
            HHTeamGame TeamGame = NxSingleton<NxWorldInfo>.instance.GameInfo as HHTeamGame;
            if (TeamGame != null)
            {
                KnockdownDurationMin = TeamGame.KnockdownDurationMin;
                KnockdownDurationMax = TeamGame.KnockdownDurationMax;
            }
        }

        public override void Tick(float DeltaTime)
        {
            // Time is scaled by the pawn's CustomTimeDilation times SpeedRateMultiplier. With
            // dilation 0.5, multiplier 1 and a 2 s duration, recovery starts after 4 s of real
            // time.
            if (bPlayRecoverFromKnockdown == true && KnockdownDuration > 0f)
            {
                KnockdownDurationTimer += (DeltaTime * (HHPawnOwner != null ? (HHPawnOwner.CustomTimeDilation * HHPawnOwner.SpeedRateMultiplier) : 1));
                if (KnockdownDurationTimer >= KnockdownDuration)
                {
                    bPlayRecoverFromKnockdown = false;
                    // A pawn that died while down is not recovered. The flag is already cleared,
                    // so this check runs only once per knockdown.
                    if (HHPawnOwner != null && HHPawnOwner.Health > 0)
                    {
                        HHPawnOwner.DoSpecialMove(HHGamePawn.ESpecialMove.SM_RecoverFromKnockdown, true);
                    }
                }
            }
        }

        protected override bool InternalCanDoSpecialMove()
        {
            return (HHPawnOwner != null) && (HHPawnOwner.Health > 0);
        }

        public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove)
        {
            return false;
        }

        /// <summary>
        /// Answers true for the ten skill moves, attack and knockback, and false for everything
        /// else.
        /// </summary>
        public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove)
        {
            switch (InMove)
            {
                case HHGamePawn.ESpecialMove.SM_Skill01:
                case HHGamePawn.ESpecialMove.SM_Skill02:
                case HHGamePawn.ESpecialMove.SM_Skill03:
                case HHGamePawn.ESpecialMove.SM_Skill04:
                case HHGamePawn.ESpecialMove.SM_Skill05:
                case HHGamePawn.ESpecialMove.SM_Skill06:
                case HHGamePawn.ESpecialMove.SM_Skill07:
                case HHGamePawn.ESpecialMove.SM_Skill08:
                case HHGamePawn.ESpecialMove.SM_Skill09:
                case HHGamePawn.ESpecialMove.SM_Skill10:
                case HHGamePawn.ESpecialMove.SM_Attack:
                case HHGamePawn.ESpecialMove.SM_Knockback: { return true; }
                default: break;
            }
            return false;
        }

        public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
        {
            if (HHPawnOwner != null && HHPawnOwner.Health > 0)
            {
                bPlayRecoverFromKnockdown = true;
            }

            // A zero or negative duration means no timed wait, so recovery or ending happens right
            // at animation end instead of in Tick.
            if (bPlayRecoverFromKnockdown == true && KnockdownDuration <= 0f)
            {
                if (HHPawnOwner.Health > 0)
                {
                    HHPawnOwner.DoSpecialMove(HHGamePawn.ESpecialMove.SM_RecoverFromKnockdown, true);
                }
                else
                {
                    HHPawnOwner.EndSpecialMove(HHGamePawn.ESpecialMove.SM_None);
                }
            }
        }

        /// <summary>
        /// Drops queued commands and skips the base start logic.
        /// </summary>
        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            AbortCommandList();
        }

        /// <summary>
        /// Entry point for a knockdown. It clears bBurrowed first. A zero InMomentum falls back to
        /// the pawn's facing with x flipped, so the push still has a direction.
        /// </summary>
        public float PlayKnockdown(string DamageType, Vector3 InMomentum)
        {
            HHPawnOwner.bBurrowed = false;
            if (MathHelperInternal.IsZero(InMomentum))
            {
                InMomentum = HHPawnOwner.GetPawnDirection();
                InMomentum.x *= -1;
            }
            float returnValue = PlayKnockdownAnimation(DamageType, InMomentum);
            HHPawnOwner.ForcedStopWalking();
            InMomentum.y = 0;
            InMomentum.z = 0;
            HHPawnOwner.Velocity = HHPawnOwner.knockdownMomentum * InMomentum.normalized;

            bPlayRecoverFromKnockdown = false;
            KnockdownDurationTimer = 0;
            // With the defaults 0.5 and 3 the wait is random within that range. If a team game
            // sets both min and max to 2, the test fails and the wait is exactly |2| = 2.
            KnockdownDuration = (KnockdownDurationMin < KnockdownDurationMax) ? Telnolor.Core.NxWorldInfo.Random.Range(KnockdownDurationMin, KnockdownDurationMax) : Mathf.Abs(KnockdownDurationMin);

            return returnValue;
        }

        public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
        {
            KnockdownDurationTimer = 0.0f;
            KnockdownDuration = 0;
            bPlayRecoverFromKnockdown = false;
            base.SpecialMoveEnded(PrevMove, NextMove);
        }

        /// <summary>
        /// Unless the pawn can burrow, shifts Location by half of knockdownMomentum along
        /// InMomentum through SimpleMove and RestrictLocation. Then plays KnockdownAnimName and
        /// returns SM_Play's length or AnimationDuration.
        /// </summary>
        private float PlayKnockdownAnimation(string DamageType, Vector3 InMomentum)
        {
            if (HHPawnOwner != null)
            {
                if (HHPawnOwner.CanBurrow == false)
                {
                    Vector3 DestLocation = (HHPawnOwner.Location + HHPawnOwner.SimpleMove(InMomentum.normalized * HHPawnOwner.knockdownMomentum * 0.5f));
                    HHPawnOwner.Location = HHAIController.RestrictLocation(DestLocation);
                }

                if (AnimationDuration > 0)
                    HHPawnOwner.SM_PlayByDuration(KnockdownAnimName, AnimationDuration);
                else
                    return HHPawnOwner.SM_Play(KnockdownAnimName, SpeedModifier);
            }
            return AnimationDuration;
        }

    }

}
