/*
 * Knocks a downed pawn into a timed horizontal slide and revives it afterwards.
 * PlayResurrectionAnimation, called separately after start, plays "Down", derives a slide from
 * HitLoc, reports the death to the HUD, grants an invulnerable inventory and grays the sprite.
 * FixedTick moves the pawn along the slide over the animation's length. SM_AnimEndNotify stops the
 * slide and arms ResurrectionDelay, which Tick counts down before restoring health and starting
 * SM_RecoverFromKnockdown. SpecialMoveEnded clears the shared state and undoes the inventory and
 * gray color if the revive never ran.
 */
using UnityEngine;

using Telnolor;
using Telnolor.Pool;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Effects;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart.CameraExtend;

namespace Telnolor.HiddenHeart {
	public class HSM_Resurrection : HHSpecialMove
    {
		
        /// <summary>
        /// Slide duration in seconds; 0 means no slide, and FixedTick then holds the pawn still.
        /// </summary>
        private float XYMoveLength = 0;
		private float XYMoveAccum = 0;
		/// <summary>
		/// Seconds left before revival; only decremented while bPlayRecoverFromKnockdown is set.
		/// </summary>
		private float ResurrectionDelay = 0;
		
		protected bool bPlayRecoverFromKnockdown = false;
		
		private Vector3 Momentum = Vector3.zero;
		private Vector3 StartLocation = Vector3.zero;
		private Vector3 DestinationLocation = Vector3.zero;
		
		/// <summary>
		/// Fraction of HealthMax given back on revival.
		/// </summary>
		private float RecoveryHealth = 1;
		
		/// <summary>
		/// Held from PlayResurrectionAnimation until the revive effect or the end of the move
		/// disposes it.
		/// </summary>
		private HHInvulnerableInventory InvulnerableInventory { get; set; }
		
		public HSM_Resurrection()
		{
			SpecialMove = HHGamePawn.ESpecialMove.SM_Resurrection;
			_bDisableMovement = true;
			bDisablePhysics = true;
			bAlwaysApplyRM = false;
			bIgnoreCollision = true;
			AnimName = "Down";
		}
		
		public override bool bIsInvulnerable { get {return true;} }
		public override bool bImmuneStun { get {return true;} }
		public override bool bImmuneKnockdown { get {return true;} }
		public override bool bImmuneKnockback { get {return true;} }
		public override bool bImmunePowerDown { get {return true;} }
		
		public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove)
		{
			return true;
		}
		
		public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove)
		{
			return true;
		}
		
		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
		{
			// Drops queued commands so nothing the pawn had planned runs while it is down.
			AbortCommandList();
		}
		
		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
		{
			ResurrectionDelay = 0;
			bPlayRecoverFromKnockdown = false;
			// A non-null inventory means the revive effect never ran, so the gray color is undone
			// here as well.
			if (InvulnerableInventory != null)
			{
				InvulnerableInventory.Dispose();
				InvulnerableInventory = null;
				if (HHPawnOwner != null && HHPawnOwner.spineAnimation != null)
				{
					HHPawnOwner.spineAnimation.SetGrayscaledColor(false);
				}
			}
			base.SpecialMoveEnded(PrevMove, NextMove);
		}
		
		public bool PlayResurrectionAnimation(string DamageTypeName, Vector3 HitLoc, float RecoveryHealth, float ResurrectionDelay)
		{
			if(HHPawnOwner != null) {
				if(AnimationDuration > 0) {
					XYMoveLength = AnimationDuration;
					HHPawnOwner.SM_PlayByDuration(AnimName, AnimationDuration);
				} else {
					// The slide lasts as long as SM_Play reports the animation takes.
					XYMoveLength = (float)HHPawnOwner.SM_Play(AnimName, SpeedModifier);
				}
				cachedTransform = HHPawnOwner.transform;
			}
			
			XYMoveAccum = 0;
			// Direction is Normal2D of HitLoc; magnitude is the pawn's knockdownMomentum plus
			// HHGame.Random.Range(0, 25) pixel units. Y and Z are then zeroed so only a horizontal
			// slide remains.
			Momentum = MathHelperInternal.Normal2D(HitLoc) * (HHPawnOwner.knockdownMomentum + HHGame.Random.Range(0, 25) * HHGame.MakePixelPerfectUnit);
			Momentum.y = 0;
			Momentum.z = 0;
			// The pawn turns to face opposite HitLoc.
			HHPawnOwner.SetDirection(-HitLoc);
			// With zero momentum the start and destination are both the current location, since
			// XYMoveLength still drives FixedTick.
			if(!MathHelperInternal.IsZero(Momentum))
			{
				StartLocation = HHPawnOwner.Location;
				DestinationLocation = StartLocation + Momentum;
			}
			else
			{
				StartLocation = HHPawnOwner.Location;
				DestinationLocation = StartLocation;
			}
			// The revive countdown stays disarmed until the animation reports its end.
			bPlayRecoverFromKnockdown = false;
			this.ResurrectionDelay = ResurrectionDelay;
			this.RecoveryHealth = RecoveryHealth;

			(HHNetworkPlayer.LocalPC.MyHUD as HHTeamHUD).Died(HHPawnOwner);

			InvulnerableInventory = HHPawnOwner.CreateInventoryExt(typeof(HHInvulnerableInventory), false, NetworkViewID.unassigned) as HHInvulnerableInventory;

            if (HHPawnOwner.spineAnimation != null)
            {
                HHPawnOwner.spineAnimation.SetGrayscaledColor(true);
            }

            return true;
		}
		
		public override void Tick(float DeltaTime)
		{
			// Runs only after the animation has ended.
			if(bPlayRecoverFromKnockdown)
			{
				ResurrectionDelay -= DeltaTime;
				if(ResurrectionDelay <= 0)
				{
					bPlayRecoverFromKnockdown = false;
					// Health is checked again when the delay expires; if it is not above zero, no
					// revive happens here.
					if(HHPawnOwner != null && HHPawnOwner.Health > 0) {
						PlayResurrectionEffect();

						HHPawnOwner.DoSpecialMove(HHGamePawn.ESpecialMove.SM_RecoverFromKnockdown, true);
					}
				}
			}
		}

		private void PlayResurrectionEffect () {
			if (HHPawnOwner.spineAnimation != null)
			{
				HHPawnOwner.spineAnimation.SetGrayscaledColor(false);
			}
			
			// The result is truncated to int: HealthMax 150 and RecoveryHealth 0.33 give 49.5,
			// stored as 49.
			HHPawnOwner.Health = (int)(HHPawnOwner.HealthMax * RecoveryHealth);
			// Grants 2 seconds of spawn protection in place of the disposed invulnerable
			// inventory.
			HHPawnOwner.SpawnProtection(2f);
						
			if (InvulnerableInventory != null)
            {
				InvulnerableInventory.Dispose();
				InvulnerableInventory = null;
			}
			
			var emit = NxSingleton<NxEmitterPool>.instance.GetEmitter("Effects.Common.P_ResurrectionLight_Circle");
			if (emit != null)
			{
				emit.transform.position = HHPawnOwner.Location;
				// The light effect is scaled to the pawn's 2D collision width.
				emit.startSizeMultiplier = HHPawnOwner.CollisionSize2D.x / 1f;
				emit.SetOwner(HHPawnOwner);
				emit.ActivateSystem();
			}
		}
		
		public override void FixedTick(float DeltaTime)
		{
			if(cachedTransform == null || HHPawnOwner == null)
				return;
			
			var prevLoc = cachedTransform.position;
			// Example: XYMoveLength 0.8 and DeltaTime 0.02 reach the ratio 1 after 40 ticks,
			// landing on DestinationLocation and clearing the slide.
			if(XYMoveLength > 0)
			{
				Vector3 newLocation = cachedTransform.position;
				XYMoveAccum += DeltaTime;
				newLocation = Vector3.Lerp(StartLocation, DestinationLocation, XYMoveAccum/XYMoveLength);
					
				if((XYMoveAccum/XYMoveLength) >= 1)
				{
					XYMoveLength = 0;
					XYMoveAccum = 0;
				}
				Vector3 limitLocation = HHPawnOwner.LimitPlayerLocation(newLocation);
				// When LimitPlayerLocation moves the point, the slide stops after this step.
				if(MathHelperInternal.NotEquals(limitLocation, newLocation))
				{
					XYMoveLength = 0;
				}
				cachedTransform.position = limitLocation;
				// Velocity comes from the actual displacement this step, so a clamped step reports
				// a smaller speed.
				HHPawnOwner.Velocity = (cachedTransform.position - prevLoc) / DeltaTime;
			}
			else
			{
				HHPawnOwner.Velocity = Vector3.zero;
			}
		}
		
        public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount) 
		{
			// Animation end stops any remaining slide and arms the revive countdown in Tick.
			bPlayRecoverFromKnockdown = true;
			XYMoveLength = 0;
        }
	}
}
