/*
 * Invulnerable, immune roar that does nothing when started; PlayRoarAnimation, called separately,
 * switches AnimName to the pawn's roar animation, shakes the camera, plays the animation and roar
 * sound, and returns how long it runs. bDoingRoar is set during playback and cleared at animation
 * end, at move end, or when there is no owner.
 */
using UnityEngine;

using Telnolor.Pool;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart.CameraExtend;

namespace Telnolor.HiddenHeart {
	public class HSM_Roar : HHSpecialMove
    {
		public HSM_Roar()
		{
			SpecialMove = HHGamePawn.ESpecialMove.SM_Roar;
			AnimName = "Stand";
			_bDisableMovement = true;
			bDisablePhysics = true;
		}
		
		public override bool bIsInvulnerable { get { return true; } }
		public override bool bImmuneStun { get { return true; } }
		public override bool bImmuneKnockdown { get { return true; } }
		public override bool bImmuneKnockback { get { return true; } }
		public override bool bImmunePowerDown { get { return true; } }
		
		protected override bool InternalCanDoSpecialMove()
		{
			// The move is allowed only if the pawn actually has an animation under its roar name.
			return HHPawnOwner != null && HHPawnOwner.Health > 0 && HHPawnOwner.GetAnimation(HHPawnOwner.GetRoarAnimName()) != null;
		}
		
		/// <summary>
		/// Empty because playback is started by PlayRoarAnimation instead.
		/// </summary>
		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
		{
		}
		
		public float PlayRoarAnimation() 
		{
			bDoingRoar = true;
			AnimName = HHPawnOwner.GetRoarAnimName();
			
			if(HHCamera.instance != null) 
			{
				HHCamera.instance.PlayShakeCamera(HHPawnOwner.Controller, 3, true, 50f, 50f, 10000f, 0.4f);
			}
			if(HHPawnOwner != null) 
			{
				float duration = 0;
				// Returned duration is AnimationDuration when positive, otherwise the length
				// SM_Play reports.
				if(AnimationDuration > 0)
				{
					HHPawnOwner.SM_PlayByDuration(AnimName, AnimationDuration);
					duration = AnimationDuration;
				}
				else
					duration = HHPawnOwner.SM_Play(AnimName, SpeedModifier);

			    HHPawnOwner.PlayRoarSound();
				return duration;
			}
			// Reached only without an owner: the flag is cleared and 0 is returned.
			bDoingRoar = false;
			return 0;
		}
		
		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
		{
			bDoingRoar = false;
			base.SpecialMoveEnded(PrevMove, NextMove);
		}
		
		public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount) 
		{
			bDoingRoar = false;
			// Refills an empty AnimName from the pawn's roar name before passing to the base end
			// handling.
			if(string.IsNullOrEmpty(AnimName))
				AnimName = HHPawnOwner.GetRoarAnimName();
			base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
        }
	}
}
