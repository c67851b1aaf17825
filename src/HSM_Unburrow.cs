/*
 * Brings a burrowed pawn out of the ground: the start plays the pawn's own UnburrowAnim while the
 * pawn is invulnerable and immune. At animation end the pawn is marked unburrowed and either
 * ChainedSpecialMove starts, if set and found on the pawn, or the base end handling runs.
 * ChainedSpecialMove is cleared after one use.
 */
using UnityEngine;
using Telnolor.Pool;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.SpineExtends;

namespace Telnolor.HiddenHeart {
	public class HSM_Unburrow : HHSpecialMove
    {
		public HSM_Unburrow()
		{
			SpecialMove = HHGamePawn.ESpecialMove.SM_Enterance;
			// SM_None means no follow-up move.
			ChainedSpecialMove = HHGamePawn.ESpecialMove.SM_None;
			_bDisableMovement = true;
			bDisablePhysics = true;
			AnimName = "in1";
		}
		
		public override bool bIsInvulnerable { get { return true; } }
		public override bool bImmuneStun { get { return true; } }
		public override bool bImmuneKnockdown { get { return true; } }
		public override bool bImmuneKnockback { get { return true; } }
		public override bool bImmunePowerDown { get { return true; } }

		public HHGamePawn.ESpecialMove ChainedSpecialMove { get; set; }
		
		protected override bool InternalCanDoSpecialMove()
		{
			// Allowed only for a living, non-deleted pawn that is burrowed and has an unburrow
			// animation.
			return HHPawnOwner != null && HHPawnOwner.Health > 0 && !HHPawnOwner.bDeleteMe && HHPawnOwner.bBurrowed && HHPawnOwner.HasUnburrowAnim;
		}
		
		public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove)
		{
			return false;
		}
		
		public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove)
		{
			// Every move except SM_Burrow may override an unburrow.
			switch(InMove)
			{
			case HHGamePawn.ESpecialMove.SM_Burrow:
				return false;
			}
			
			return true;
		}
		
		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
		{
			if(HHPawnOwner != null) 
			{
                bDoingUnburrow = true;
                // The pawn's UnburrowAnim replaces the default "in1" each time the move starts.
                AnimName = HHPawnOwner.UnburrowAnim;

				if(AnimationDuration > 0)
					HHPawnOwner.SM_PlayByDuration(AnimName, AnimationDuration);
				else
					HHPawnOwner.SM_Play(AnimName, SpeedModifier);
			}
		}
		
		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove) 
		{
		    bDoingUnburrow = false;
		    // Cleared here as well as at animation end, so an interrupted unburrow still leaves
		    // the pawn unburrowed.
		    HHPawnOwner.bBurrowed = false;
			base.SpecialMoveEnded(PrevMove, NextMove);
		}
		
		public override void SM_AnimEndNotify(HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount) 
		{
			bDoingUnburrow = false;
			HHPawnOwner.bBurrowed = false;

			if(ChainedSpecialMove != HHGamePawn.ESpecialMove.SM_None)
			{
				var move = HHPawnOwner.FindSpecialMove(ChainedSpecialMove);
				// If the pawn has the chained move it starts directly; otherwise the base end
				// handling runs as if nothing were chained.
				if(move != null)
					HHPawnOwner.DoSpecialMove(ChainedSpecialMove, true);
				else
					base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
				// Reset so the chain runs once; a caller must set it again before the next
				// unburrow.
				ChainedSpecialMove = HHGamePawn.ESpecialMove.SM_None;
			}
			else
			{
				base.SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
			}
		}
    }
}
