/*
 * Runs an AI skill command whose reach depends on the skill archetype's range type. Melee and
 * MeleeArc measure with SkillRange and the vertical melee limit, Radial uses DamageRadius in both
 * slots, and Global casts with no approach. ProcessState waits until the skill can be cast. It
 * then casts at once when the enemy is in reach, or hands off to HHAICmd_MoveToEnemy.MoveToEnemy
 * with this command's spot finder, reach test and cast method as callbacks. Each exit sets Status,
 * then pops the command, or aborts it when Status is Aborted.
 */
using UnityEngine;
using System.Collections;
using Telnolor.QuariTra;

namespace Telnolor.HiddenHeart
{
public class HHAICmd_Skill_PowerDown : HHAICmd_Skill_Base
{
//---------------------------------------------------------
//	Telnolor.Framework.SkillDown
	#region Telnolor.Framework.SkillDown

	public HHAICmd_Skill_PowerDown()
	{
		
	}
	
	/// <summary>
	/// Picks a place to stand; with no owner or any other range type, such as Global, it returns
	/// NxHelper.outOfTheWay.
	/// </summary>
	public override Vector3 FindBestSpotForAttack()
	{
		if( AIOwner!=null )
		{
			if( (SkillInventory.thisSkillInventoryArchetype.RangeType == (int)SkillRangeType.Melee) ||
			   (SkillInventory.thisSkillInventoryArchetype.RangeType == (int)SkillRangeType.MeleeArc) 	)
			{
				return AIOwner.FindBestSpotForAttack( AIOwner.Enemy ,SkillRange ,HHTeamGame.WithinVerticalMeleeAttackRange , AIOwner.defaultSpotDistance( Enemy ) );
			}
			else if( SkillInventory.thisSkillInventoryArchetype.RangeType == (int)SkillRangeType.Radial )
			{
				// Radial passes DamageRadius in both slots that melee fills with SkillRange and
				// the vertical melee limit, keeping the same default spot distance.
				return AIOwner.FindBestSpotForAttack( AIOwner.Enemy ,DamageRadius, DamageRadius , AIOwner.defaultSpotDistance( Enemy ) );
			}
		}
		
		return Telnolor.Helper.NxHelper.outOfTheWay;
	}
	
	/// <summary>
	/// Measures from the owner's current position; Global or any unlisted range type, a null owner
	/// or a null Other all give false.
	/// </summary>
	public override bool CanAttackEnoughClose( Telnolor.Core.NxActor Other )
	{
		if( AIOwner!=null && Other!=null )
		{
			if( (SkillInventory.thisSkillInventoryArchetype.RangeType == (int)SkillRangeType.Melee) ||
			   (SkillInventory.thisSkillInventoryArchetype.RangeType == (int)SkillRangeType.MeleeArc) 	)
			{
				return AIOwner.CanAttackEnoughClose( Other ,SkillRange,HHTeamGame.WithinVerticalMeleeAttackRange );
			}
			else if( SkillInventory.thisSkillInventoryArchetype.RangeType == (int)SkillRangeType.Radial )
			{
				return AIOwner.CanAttackEnoughClose( Other, DamageRadius, DamageRadius);
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Same range-type split as the overload above, but measures from GoalLocation using Other's
	/// collision radius, so a candidate spot is judged before moving there.
	/// </summary>
	public override bool CanAttackEnoughClose( Telnolor.Core.NxActor Other , Vector3 GoalLocation )
	{
		if( AIOwner!=null && Other!=null )
		{
			if( (SkillInventory.thisSkillInventoryArchetype.RangeType == (int)SkillRangeType.Melee) ||
			   (SkillInventory.thisSkillInventoryArchetype.RangeType == (int)SkillRangeType.MeleeArc) 	)
			{
				return AIOwner.CanAttackEnoughClose( GoalLocation, Other.GetCollisionRadius(), SkillRange,HHTeamGame.WithinVerticalMeleeAttackRange );
			}
			else if( SkillInventory.thisSkillInventoryArchetype.RangeType == (int)SkillRangeType.Radial )
			{
				return AIOwner.CanAttackEnoughClose( GoalLocation, Other.GetCollisionRadius(), DamageRadius, DamageRadius);
			}
		}

		return false;
	}

	protected override IEnumerator ProcessState()
	{
		// This wait comes before any enemy is chosen, so the command sits idle while the skill is
		// not ready.
		while ( !SkillInventory.CanSpellSkill() )
		{
			yield return null;
		}
		
		TryCount = 0;
		// Pre-increment caps the loop at TryCount 2; each branch of the body ends with yield
		// break, or with break to the Finished exit below.
		while ( AIOwner!=null && ++TryCount <= 2 )
		{
			// Global skills skip enemy selection and movement; a refused cast breaks out to
			// Finished.
			if( SkillInventory.thisSkillInventoryArchetype.RangeType == (int)SkillRangeType.Global )
			{
				if( ExecuteSpecialMove() )
				{
					while( bDoingSkillAttack )
					{
						yield return null;
					}
					
					Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Success;
					PopCommand();
					yield break;
				}
				break;
			}

			// Selects an enemy only when none is valid, passing bOrderByPlayer; if still none, the
			// loop breaks to Finished.
			if( !AIOwner.HasValidEnemy() ) 
				AIOwner.SelectEnemy( bOrderByPlayer );
			
			if( !AIOwner.HasValidEnemy() )
				break;

			// An owner that cannot run commands ends as Aborted through AbortCommand instead of
			// Finished.
			if( !AIOwner.bCommandExecutable )
			{
				Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Aborted;
				AbortCommand();
				yield break;
			}

			if( CanAttackEnoughClose( AIOwner.Enemy ) )
			{
				// Waits for readiness again, then rechecks owner and enemy, since the enemy can
				// become invalid during the frames spent waiting.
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
				
				// Success is reported only once bDoingSkillAttack clears; a cast refused by
				// ExecuteSpecialMove ends as Finished, not Aborted.
				if( ExecuteSpecialMove() )
				{
					while( bDoingSkillAttack )
					{
						yield return null;
					}
					
					Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Success;
					PopCommand();
					yield break;
				}

				Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Finished;
				PopCommand();
				yield break;
			}
			else if( HHAICmd_MoveToEnemy.MoveToEnemy( AIOwner, false, true, false, bOrderByPlayer,
								  new System.Func<Vector3>(this.FindBestSpotForAttack),
			                      new System.Func<Telnolor.Core.NxActor,bool> (this.CanAttackEnoughClose),
			                      new System.Func<bool>(this.ExecuteSpecialMove)) )
			{
				// MoveToEnemy accepted: wait while this command is paused, then any ChildStatus
				// other than Success ends it as Finished.
				while(bPaused)
				{
					yield return null;
				}
				
				if( ChildStatus != Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Success )
				{
					Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Finished;
					PopCommand();
					yield break;
				}

				// One frame passes before bDoingSkillAttack is polled.
				yield return null;

				while( bDoingSkillAttack )
				{
					yield return null;
				}

				Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Success;
				PopCommand();
				yield break;
			}
			else
			{
				Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Finished;
				PopCommand();
				yield break;
			}
		}

		// Reached when the owner is null, no enemy could be selected, or a Global cast was
		// refused.
		Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Finished;
		PopCommand();
		yield break;
	}
	
	public override bool ExecuteSpecialMove()
	{
		
		// The Global path also passes through this guard, so it still needs a valid enemy and a
		// ready skill.
		if( AIOwner==null || (!AIOwner.bCommandExecutable || !AIOwner.HasValidEnemy() || !SkillInventory.CanSpellSkill()))
			return false;
		
		return base.ExecuteSpecialMove();
	}
	#endregion Telnolor.Framework.SkillDown

}
}
