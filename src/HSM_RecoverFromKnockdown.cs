/*
 * Plays the pawn's rise animation with movement and physics disabled, lets only a knockback
 * interrupt it while the pawn is alive, and resets the pawn's attack counter when the move ends.
 */
using Telnolor.Core;
using Telnolor.Pool;
using Telnolor.Helper;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.SpineExtends;

using Newtonsoft.Json;

namespace Telnolor.HiddenHeart {
	public class HSM_RecoverFromKnockdown : HHSpecialMove
    {
		/// <summary>
		/// Serialized with Newtonsoft.Json, so loaded data can replace the default "Rise".
		/// </summary>
		[JsonProperty]
		public string RecoverFromKnockdownAnimName = "Rise";
		
		public HSM_RecoverFromKnockdown()
		{
			SpecialMove = HHGamePawn.ESpecialMove.SM_RecoverFromKnockdown;
			_bDisableMovement = true;
			bDisablePhysics = true;
		}
		
		/// <summary>
		/// Virtual so a subclass can pick a different rise animation; SpecialMoveStarted uses
		/// whichever name this returns.
		/// </summary>
		protected virtual string GetRecoverFromKnockdownAnimation () {
			return RecoverFromKnockdownAnimName;
		}

		protected override bool InternalCanDoSpecialMove()
		{
			return HHPawnOwner != null && HHPawnOwner.Health > 0;
		}

		/// <summary>
		/// No new move may override this one from this side.
		/// </summary>
		public override bool CanOverrideMoveWith(HHGamePawn.ESpecialMove NewMove)
		{
			return false;
		}
		
		public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove)
		{
			// A missing, deleted or dead owner blocks every override.
			if(HHPawnOwner == null || HHPawnOwner.bDeleteMe || HHPawnOwner.Health <= 0)
				return false;
			
			if(InMove == HHGamePawn.ESpecialMove.SM_Knockback)
				return true;
			
			return false;
		}
		
		public override void SpecialMoveStarted(bool bForced, HHGamePawn.ESpecialMove PrevMove)
		{
			if(HHPawnOwner != null)
			{
				if(AnimationDuration > 0)
					HHPawnOwner.SM_PlayByDuration(GetRecoverFromKnockdownAnimation(), AnimationDuration);
				else
					HHPawnOwner.SM_Play(GetRecoverFromKnockdownAnimation(), SpeedModifier);
			}
		}
		
		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
		{
			if(HHPawnOwner != null) {
				// The attack counter is reset before the base end handling runs.
				HHPawnOwner.ResetAttackCounter();
			}

			base.SpecialMoveEnded(PrevMove, NextMove);
		}
	}
}
