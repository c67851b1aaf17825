/*
 * Breath-of-dragon skill: waits until the skill can be cast, and ends with CommandNone if there is
 * no valid enemy. It aborts if ExecuteSpecialMove fails. Otherwise it waits frame by frame for the
 * exit, entrance and breath flags to clear, in that order, before reporting success. The two
 * helpers start special moves on the pawn.
 */
using UnityEngine;
using System.Collections;
namespace Telnolor.HiddenHeart
{
	public class HHAICmd_Skill_BreathOfDragon : HHAICmd_Skill_Base
	{
		/// <summary>
		/// Starts a special move on the pawn against the interaction pawn, using the flags looked
		/// up for SM_BreathOfDragon, and returns true regardless of the outcome.
		/// </summary>
		public bool ExecuteBreathOfDragonSpecialMove()
		{
			this.myGamePawn.DoSpecialMove(HHGamePawn.ESpecialMove.SM_Bombard, true, this.GetInteractionPawn(), this.GetSpecialMoveFlags(HHGamePawn.ESpecialMove.SM_BreathOfDragon));
			return true;
		}

		/// <summary>
		/// Starts SM_Enterance with its own flags and always returns true.
		/// </summary>
		public bool ExecuteReadyBreathOfDragonSpecialMove()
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
				// Here the entrance is awaited before the breath, the reverse of the bombard
				// order.
				while (this.bDoingExit)
				{
					yield return null;
				}
				while (this.bDoingEnterance)
				{
					yield return null;
				}
				while (this.bDoingBreathOfDragon)
				{
					yield return null;
				}
				this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandSuccess;
				base.PopCommand();
			}
		}
	}
}
