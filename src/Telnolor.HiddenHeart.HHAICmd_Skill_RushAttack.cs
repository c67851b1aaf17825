/*
 * Runs a rush skill: waits until the skill can be cast and finishes if there is no owner or valid
 * enemy. Otherwise it casts and waits for the exit, rush and entrance phase flags to clear in turn
 * before reporting Success, and a refused cast aborts. Two public methods start the Bombard and
 * Enterance special moves with the RushAttack flags and always return true.
 */
using UnityEngine;
using System.Collections;

namespace Telnolor.HiddenHeart
{
public class HHAICmd_Skill_RushAttack : HHAICmd_Skill_Base
{
	#region Telnolor.Framework.RushAttack

	public HHAICmd_Skill_RushAttack()
	{
		
	}
	
	public bool ExecuteRushSpecialMove()
	{
		myGamePawn.DoSpecialMove( HHGamePawn.ESpecialMove.SM_Bombard ,true, GetInteractionPawn(), GetSpecialMoveFlags( HHGamePawn.ESpecialMove.SM_RushAttack ) );
		return true;
	}
	public bool ExecuteRushCompleteSpecialMove()
	{
		myGamePawn.DoSpecialMove( HHGamePawn.ESpecialMove.SM_Enterance ,true, GetInteractionPawn(), GetSpecialMoveFlags( HHGamePawn.ESpecialMove.SM_RushAttack ) );
		return true;
	}
	
	protected override IEnumerator ProcessState()
	{
		while ( !SkillInventory.CanSpellSkill() )
		{
			yield return null;
		}

		if( AIOwner==null || !AIOwner.HasValidEnemy())
		{
			Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Finished;
			PopCommand();
			yield break;
		}
		
		// The waits run in sequence, so each phase flag is polled only after the one before it has
		// cleared.
		if( ExecuteSpecialMove() )
		{
			while( bDoingExit )
			{
				yield return null;
			}
			while( bDoingRush )
			{
				yield return null;
			}
			while( bDoingEnterance )
			{
				yield return null;
			}
			
			Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Success;
			PopCommand();
			yield break;
		}
		
		Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Aborted;
		AbortCommand();
		yield break;
	}
		
	#endregion Telnolor.Framework.RushAttack
}
}
