/*
 * Casts a skill that needs no target: it aborts at once if bRequireTarget is set, waits until the
 * skill can be cast, then tries ExecuteSpecialMove up to three times. It succeeds once the attack
 * flag clears and aborts if every try is refused.
 */
using UnityEngine;
using System.Collections;

namespace Telnolor.HiddenHeart
{
public class HHAICmd_Skill_PowerUp : HHAICmd_Skill_Base
{
	#region Telnolor.Framework.SkillUp

	public HHAICmd_Skill_PowerUp()
	{
		
	}

	protected override IEnumerator ProcessState()
	{
		if( bRequireTarget )
		{
			Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Aborted;
			AbortCommand();
			yield break;			
		}
		
		while ( !SkillInventory.CanSpellSkill() )
		{
			yield return null;
		}
		
		if( AIOwner==null )
		{
			Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Finished;
			PopCommand();
			yield break;
		}
		
		// --TryCount from 3 gives 2, 1 and 0, so three tries, all in the same frame with no yield
		// between them.
		int TryCount=3;
		while ( (--TryCount) >= 0 )
		{
			if( ExecuteSpecialMove() )
			{
				while ( bDoingSkillAttack )
				{
					yield return null;
				}
				Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Success;
				PopCommand();
				yield break;
			}
		}
		Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Aborted;
		AbortCommand();
		yield break;		
	}

	#endregion Telnolor.Framework.SkillUp
}
}
