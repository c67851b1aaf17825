/*
 * Stun state: aborts queued commands, disables movement and physics, and plays the stun animation
 * with the pawn's FireRateMultiplier as speed when not given a fixed duration. Animation end is
 * ignored, so the stun lasts until other code ends it or an allowed move overrides it.
 */
using UnityEngine;
using System.ComponentModel;

using Telnolor.Core;
using Telnolor.Pool;
using Telnolor.Helper;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.SpineExtends;

namespace Telnolor.HiddenHeart {
    public class HSM_Stun : HHSpecialMove
    {
		[Description("Play the Animation that plays when you stunned.")]
        public string StunAnimName = "Stun";

		public HSM_Stun()
		{
			SpecialMove = HHGamePawn.ESpecialMove.SM_Stunned;
			_bDisableMovement = true;
			bDisablePhysics = true;
		}

		public override bool bImmuneKnockback { get { return true; } }
		/// <summary>
		/// Knockback and knockdown cannot interrupt a stun; Stun, unlike the other moves here, is
		/// not made invulnerable.
		/// </summary>
		public override bool bImmuneKnockdown { get { return true; } }
		
		protected override bool InternalCanDoSpecialMove()
		{
			return HHPawnOwner != null && HHPawnOwner.Health > 0;
		}
		
		public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove)
		{
			return false;
		}
		
		/// <summary>
		/// Only skills 01 to 10, a basic attack or a knockback may replace the stun.
		/// </summary>
		public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove)
		{
			switch(InMove)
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
			case HHGamePawn.ESpecialMove.SM_Knockback:
				return true;
			}
			
			return false;
		}
		
		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
		{
			AbortCommandList();
			if(HHPawnOwner != null) 
			{
				if(AnimationDuration > 0)
					HHPawnOwner.SM_PlayByDuration(StunAnimName, AnimationDuration, true, true, PlayBlendOutTime);
				else
					HHPawnOwner.SM_Play(StunAnimName, HHPawnOwner.FireRateMultiplier, true, true, PlayBlendOutTime);
			}
		}
		
        /// <summary>
        /// Left empty so the end of the animation does not end the stun.
        /// </summary>
        public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount) 
		{
		}
    }
}
