/*
 * Plays a pawn's death animation and, for pawns that cannot burrow, slides the body sideways away
 * from the hit while the animation runs. PlayDeathAnimation chooses the clip and its duration,
 * fixes the slide endpoints and turns the pawn. FixedTick then interpolates the position on each
 * physics step and derives Velocity from the movement, and SM_AnimEndNotify stops the slide and
 * starts the body decay. All four subclasses halve SpeedModifier. The boss variants also remove
 * bots when they start, hide the boss HUD and report the death to a team game, and the raid-boss
 * variant uses its own clip and halves game speed.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.SpineExtends;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
namespace Telnolor.HiddenHeart
{
    public class HSM_Death : HHSpecialMove
    {
        /// <summary>
        /// Seconds the death animation runs: either the configured AnimationDuration or the length
        /// that SM_Play reports.
        /// </summary>
        protected float DeathAnimationDuration;

        /// <summary>
        /// Seconds over which FixedTick slides the body; zero means no slide. It is forced to zero
        /// when the slide completes, when the push is zero, for burrowing pawns and at animation
        /// end.
        /// </summary>
        protected float XYMoveLength;
        /// <summary>
        /// Seconds of slide elapsed so far; divided by XYMoveLength it gives the interpolation
        /// fraction.
        /// </summary>
        protected float XYMoveAccum;
        private Vector3 Momentum = Vector3.zero;
        /// <summary>
        /// Slide endpoints, fixed once per death in PlayDeathAnimation and interpolated by
        /// FixedTick.
        /// </summary>
        protected Vector3 StartLocation = Vector3.zero;
        protected Vector3 DestinationLocation = Vector3.zero;

        /// <summary>
        /// Serialized through Json.NET so the clip can come from data; an override of
        /// GetDeathAnimation ignores it.
        /// </summary>
        [JsonProperty]
        public string DeathAnimName = "Down";

        /// <summary>
        /// Movement and physics are off and collision is ignored, so only the interpolation in
        /// FixedTick moves the body.
        /// </summary>
        public HSM_Death() : base()
        {
            SpecialMove = HHGamePawn.ESpecialMove.SM_DeathAnim;

            _bDisableMovement = true;
            bDisablePhysics = true;
            bAlwaysApplyRM = false;

            bIgnoreCollision = true;
        }

        protected virtual string GetDeathAnimation() { return DeathAnimName; }

        /// <summary>
        /// Answers true for every move, unlike the entrance and exit moves, which answer false.
        /// </summary>
        public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove)
        {
            return true;
        }

        public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove)
        {
            return true;
        }

        /// <summary>
        /// Must run before FixedTick can slide anything, because it sets cachedTransform and the
        /// slide endpoints. Returns true on every path.
        /// </summary>
        public virtual bool PlayDeathAnimation(string DamageTypeName, Vector3 HitLoc)
        {
            if (HHPawnOwner != null)
            {
                DeathAnimationDuration = AnimationDuration;
                // A positive configured duration stretches the clip to fit it. Otherwise the
                // length SM_Play returns, which depends on SpeedModifier, sets both the slide
                // length and DeathAnimationDuration.
                if (AnimationDuration > 0.0f)
                {
                    XYMoveLength = AnimationDuration;
                    HHPawnOwner.SM_PlayByDuration(GetDeathAnimation(), AnimationDuration);
                }
                else
                {
                    XYMoveLength = HHPawnOwner.SM_Play(GetDeathAnimation(), SpeedModifier);
                    DeathAnimationDuration = XYMoveLength;
                }
                cachedTransform = HHPawnOwner.transform;
            }
            XYMoveAccum = 0;

            if (HHPawnOwner.CanBurrow == false)
            {
                // The push length is knockdownMomentum plus NxWorldInfo.Random.Range(0, 25)
                // multiples of MakePixelPerfectUnit, taken along the 2D normal of HitLoc. Zeroing
                // y and z afterwards keeps the slide on x only.
                Momentum = MathHelperInternal.Normal2D(HitLoc) * (HHPawnOwner.knockdownMomentum + NxWorldInfo.Random.Range(0, 25) * HHGame.MakePixelPerfectUnit);
                Momentum.y = 0.0f;
                Momentum.z = 0.0f;

                // Turns the pawn toward the reverse of HitLoc.
                HHPawnOwner.SetDirection(-HitLoc);
                // With a zero push there is nothing to slide, so XYMoveLength is cleared and
                // FixedTick only zeroes Velocity.
                if (MathHelperInternal.IsZero(Momentum) == false)
                {
                    StartLocation = HHPawnOwner.Location;
                    DestinationLocation = StartLocation + Momentum;
                }
                else
                {
                    XYMoveLength = 0.0f;
                }
            }
            else
            {
                XYMoveLength = 0.0f;
            }

            return true;
        }

        /// <summary>
        /// The fraction XYMoveAccum / XYMoveLength drives the lerp. With XYMoveLength 1.0 and
        /// DeltaTime 0.02, the fraction reaches 0.5 after 25 steps and the body is halfway to
        /// DestinationLocation.
        /// </summary>
        public override void FixedTick(float DeltaTime)
        {
            if ((cachedTransform == null) || (HHPawnOwner == null))
                return;

            Vector3 PreMotionLocation = cachedTransform.position;
            if (XYMoveLength > 0.0f)
            {
                Vector3 NewLocation = cachedTransform.position;

                XYMoveAccum += DeltaTime;
                NewLocation = Vector3.Lerp(StartLocation, DestinationLocation, XYMoveAccum / XYMoveLength);
                // Once the fraction reaches 1 the slide is over. Lerp clamps at 1, so this step
                // lands exactly on DestinationLocation, and the next step takes the else branch
                // and zeroes Velocity.
                if (XYMoveAccum / XYMoveLength >= 1.0f)
                {
                    XYMoveLength = 0.0f;
                    XYMoveAccum = 0.0f;
                }

                cachedTransform.position = NewLocation;
                // Velocity mirrors this step's displacement per second, because the position is
                // set directly with physics off.
                HHPawnOwner.Velocity = (cachedTransform.position - PreMotionLocation) / DeltaTime;
            }
            else
            {
                HHPawnOwner.Velocity = Vector3.zero;
            }
        }

        /// <summary>
        /// Empty and without a base call, so starting the move does nothing; the animation begins
        /// only when PlayDeathAnimation is called.
        /// </summary>
        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
        }

        /// <summary>
        /// Cancels any remaining slide before handing the body to DecayDeadBody.
        /// </summary>
        public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
        {
            XYMoveLength = 0.0f;
            if (HHPawnOwner != null)
            {
                HHPawnOwner.DecayDeadBody();
            }
        }

        /// <summary>
        /// Drops the attachedEmitters reference and skips the base end logic.
        /// </summary>
        public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
        {
            attachedEmitters = null;
        }
    }

    public class HSM_DeathAIPlayer : HSM_Death
    {
        public HSM_DeathAIPlayer() : base()
        {
            // Half speed matters only when AnimationDuration is not positive, because only SM_Play
            // receives SpeedModifier.
            SpeedModifier = 0.5f;
        }
    }

    public class HSM_DeathBoss : HSM_Death
    {

        public HSM_DeathBoss() : base()
        {
            SpeedModifier = 0.5f;
        }

        /// <summary>
        /// Removes the team game's bots as soon as the boss death starts; has no effect outside a
        /// team game.
        /// </summary>
        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            if ((HHPawnOwner == null) || (HHPawnOwner.WorldInfo == null) || (HHPawnOwner.WorldInfo.GameInfo == null))
            { return; }

            HHTeamGame TeamGame = HHPawnOwner.WorldInfo.GameInfo as HHTeamGame;
            if (TeamGame != null)
            {
                TeamGame.KillBots();
            }
        }

        public override bool PlayDeathAnimation(string DamageTypeName, Vector3 HitLoc)
        {
            // Runs the normal death setup first, then hides the boss HUD. Returns true whatever
            // the base returned.
            base.PlayDeathAnimation(DamageTypeName, HitLoc);
            
            GameHUD.HHGameHUDHelper.HideHUDBossDead();
            return true;
        }

        /// <summary>
        /// Tells the team game the boss clip has finished, passing a zero second argument, then
        /// runs the base end, which stops the slide and decays the body.
        /// </summary>
        public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
        {
            if (WorldInfo.GameInfo as HHTeamGame)
            {
                (WorldInfo.GameInfo as HHTeamGame).NotifyBossDeathAnimEnd(Controller, 0.0f);
            }
            base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
        }
    }

    public class HSM_DeathPlayer : HSM_Death
    {
        public HSM_DeathPlayer() : base()
        {
            SpeedModifier = 0.5f;
        }
    }


    public class HSM_DeathRaidBoss : HSM_Death
    {
        public HSM_DeathRaidBoss() : base()
        {
            SpeedModifier = 0.5f;
        }

        /// <summary>
        /// Fixed clip name, so DeathAnimName has no effect for raid bosses.
        /// </summary>
        protected override string GetDeathAnimation()
        {
            return "Die1";
        }

        public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
        {
            if ((HHPawnOwner == null) || (HHPawnOwner.WorldInfo == null) || (HHPawnOwner.WorldInfo.GameInfo == null))
            { return; }

            HHTeamGame TeamGame = HHPawnOwner.WorldInfo.GameInfo as HHTeamGame;
            if (TeamGame != null)
            {
                TeamGame.KillBots();
            }
        }

        public override bool PlayDeathAnimation(string DamageTypeName, Vector3 HitLoc)
        {
            // Halves the current game speed before the clip starts: from 1.0 it drops to 0.5, and
            // each further call halves it again.
            HHPawnOwner.WorldInfo.GameInfo.SetGameSpeed(HHPawnOwner.WorldInfo.GameInfo.GameSpeed * 0.5f);

            base.PlayDeathAnimation(DamageTypeName, HitLoc);
            GameHUD.HHGameHUDHelper.HideHUDBossDead();
            
            // HSM_DeathBoss reports at animation end, but this class reports here at the start and
            // passes the pawn's LifeSpan instead of zero. The inherited SM_AnimEndNotify only
            // decays the body.
            if (WorldInfo.GameInfo as HHTeamGame)
            {
                (WorldInfo.GameInfo as HHTeamGame).NotifyBossDeathAnimEnd(Controller, HHPawnOwner.LifeSpan);
            }
            return true;
        }
    }
}
