/*
 * Bombard skill: waits until the skill can be cast, then drops out with CommandNone if there is no
 * valid enemy. Otherwise it starts the special move through ExecuteSpecialMove, aborting if that
 * fails. It then waits frame by frame on the exit, bombard and entrance flags in that order before
 * reporting success. The two helpers below start the SM_Bombard and SM_Enterance special moves.
 */
using UnityEngine;
using System.Collections;

namespace Telnolor.HiddenHeart
{
	public class HHAICmd_Skill_Bombard : HHAICmd_Skill_Base
	{
		/// <summary>
		/// Starts SM_Bombard on the pawn against the interaction pawn with its move flags; it
		/// returns true regardless of the outcome.
		/// </summary>
		public bool ExecuteBombardSpecialMove()
		{
			this.myGamePawn.DoSpecialMove(HHGamePawn.ESpecialMove.SM_Bombard, true, this.GetInteractionPawn(), this.GetSpecialMoveFlags(HHGamePawn.ESpecialMove.SM_Bombard));
			return true;
		}

		/// <summary>
		/// Starts SM_Enterance, the move that ends the bombard sequence, and likewise always
		/// returns true.
		/// </summary>
		public bool ExecuteBombardCompleteSpecialMove()
		{
			this.myGamePawn.DoSpecialMove(HHGamePawn.ESpecialMove.SM_Enterance, true, this.GetInteractionPawn(), this.GetSpecialMoveFlags(HHGamePawn.ESpecialMove.SM_Enterance));
			return true;
		}

		protected override IEnumerator ProcessState()
		{
			while (!base.SkillInventory.CanSpellSkill())
			{
				yield return null;
			}
            if (this.AIOwner == null || !this.AIOwner.HasValidEnemy())
			{
				this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandNone;
				base.PopCommand();
			}
		    else if (!this.ExecuteSpecialMove())
			{
				this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandFailed;
				base.AbortCommand();
			}
			else
			{
				// The flags are awaited one after another, so success is reported only once all
				// three have cleared.
				while (this.bDoingExit)
				{
					yield return null;
				}
				while (this.bDoingBombard)
				{
					yield return null;
				}
				while (this.bDoingEnterance)
				{
					yield return null;
				}
				this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandSuccess;
				base.PopCommand();
			}
		}
	}
}
