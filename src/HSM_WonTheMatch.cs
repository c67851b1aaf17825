/*
 * Invulnerable, immune victory pose that any move may override. Starting does nothing;
 * PlayWonTheMatchAnimation, called separately, plays the pawn's own win animation and returns its
 * duration, and the empty animation-end handler keeps the move active after playback.
 */
using UnityEngine;

using Telnolor;
using Telnolor.Pool;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Effects;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart.CameraExtend;

namespace Telnolor.HiddenHeart {
	public class HSM_WonTheMatch : HHSpecialMove
    {
		public HSM_WonTheMatch() 
		{
		    SpecialMove = HHGamePawn.ESpecialMove.SM_WonTheMatch;
		    AnimName = "Win";
			_bDisableMovement = true;
			bDisablePhysics = true;
		}
		
		public override bool bIsInvulnerable { get { return true; } }
		public override bool bImmuneStun { get { return true; } }
		public override bool bImmuneKnockdown { get { return true; } }
		public override bool bImmuneKnockback { get { return true; } }
		public override bool bImmunePowerDown { get { return true; } }
		
		public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove)
		{
			return true;
		}
		
		public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove)
		{
			return true;
		}
		
		protected override bool InternalCanDoSpecialMove()
		{
			// Requires a living, non-deleted pawn inside the world that has a win animation.
			return HHPawnOwner != null && !HHPawnOwner.bDeleteMe && !HHPawnOwner.AtOutsideOfWorld() && HHPawnOwner.Health > 0 && HHPawnOwner.HasWonTheMatchAnim;
		}
		
		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
		{
		}

		public float PlayWonTheMatchAnimation()
		{
			if(HHPawnOwner != null) 
			{
				// The pawn's own win animation name replaces the default "Win".
				AnimName = HHPawnOwner.GetWonTheMatchAnimName();
				// Duration is AnimationDuration when positive, otherwise what SM_Play reports; 0
				// is returned without an owner.
				float duration = 0;
				if(AnimationDuration > 0)
				{
					HHPawnOwner.SM_PlayByDuration(AnimName, AnimationDuration, true, true, 0f);
					duration = AnimationDuration;
				}
				else
					duration = HHPawnOwner.SM_Play(AnimName, SpeedModifier, true, true, 0f);
				return duration;
			}
			return 0;
		}
		
		/// <summary>
		/// Left empty so the end of the animation does not end the victory move.
		/// </summary>
		public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount) 
		{
        }
	}
}
