/*
 * Runs a ranged skill command whose reach comes from SkillRange, with a minimum distance that
 * becomes 2.75 once SkillRange is at least 2.75. With bRequireLinear set, the vertical limit is
 * the melee one; otherwise SkillRange fills that slot too. ProcessState selects an enemy if needed
 * and yields a frame. It then casts when the enemy is in reach, first matching the owner's burrow
 * state to the attack, or hands off to HHAICmd_MoveToEnemy.MoveToEnemy with this command's spot
 * finder, reach test and cast method. Each exit sets Status, then pops or aborts the command.
 */
using UnityEngine;
using System.Collections;
using Telnolor.QuariTra;

namespace Telnolor.HiddenHeart
{
public class HHAICmd_Skill_RangeAttack : HHAICmd_Skill_Base
{
//---------------------------------------------------------
//	Telnolor.Framework.RangeAttack
	#region Telnolor.Framework.RangeAttack

	public HHAICmd_Skill_RangeAttack()
	{
		
	}
	
	/// <summary>
	/// At or above 2.75 the range shrinks and the spot distance grows by 2.75: SkillRange 10 passes
	/// 7.25 and 2.75 plus the default spot distance, while SkillRange 2 passes 2 and the plain
	/// default.
	/// </summary>
	public override Vector3 FindBestSpotForAttack()
	{
		if( AIOwner!=null )
		{
			if( SkillInventory!=null && SkillInventory.bRequireLinear )
			{
				if (SkillRange < 2.75f)
				{
					return AIOwner.FindBestSpotForAttack( AIOwner.Enemy ,SkillRange ,HHTeamGame.WithinVerticalMeleeAttackRange, AIOwner.defaultSpotDistance( Enemy ) );
				}
				else
				{
					return AIOwner.FindBestSpotForAttack( AIOwner.Enemy ,SkillRange - 2.75f,HHTeamGame.WithinVerticalMeleeAttackRange, 2.75f + AIOwner.defaultSpotDistance( Enemy ) );
				}
			}
			else
			{
				if (SkillRange < 2.75f)
				{
					return AIOwner.FindBestSpotForAttack( AIOwner.Enemy ,SkillRange,SkillRange , AIOwner.defaultSpotDistance( Enemy ) );
				}
				else
				{
					return AIOwner.FindBestSpotForAttack( AIOwner.Enemy, SkillRange - 2.75f, SkillRange, 2.75f + AIOwner.defaultSpotDistance( Enemy ) );
				}
			}
		}
		
		return Telnolor.Helper.NxHelper.outOfTheWay;
	}
	
	/// <summary>
	/// In reach also means not too close: below 2.75 the minimum is the owner's collision radius,
	/// otherwise it is 2.75, which is what the ternary yields in the else branches.
	/// </summary>
	public override bool CanAttackEnoughClose( Telnolor.Core.NxActor Other )
	{
		if( AIOwner!=null && Other!=null )
		{
			if( SkillInventory!=null && SkillInventory.bRequireLinear )
			{
				if (SkillRange < 2.75f)
				{
					return !AIOwner.TooCloseToAttack(Other,AIOwner.GetCollisionRadius()) && AIOwner.CanAttackEnoughClose( Other ,SkillRange,HHTeamGame.WithinVerticalMeleeAttackRange );
				}
				else
				{
					return !AIOwner.TooCloseToAttack(Other,((SkillRange < 2.75f)?AIOwner.GetCollisionRadius():2.75f)) && AIOwner.CanAttackEnoughClose( Other,SkillRange,HHTeamGame.WithinVerticalMeleeAttackRange );
				}
			}
			else
			{
				if (SkillRange < 2.75f)
				{
					return !AIOwner.TooCloseToAttack(Other,AIOwner.GetCollisionRadius()) && AIOwner.CanAttackEnoughClose( Other,SkillRange,SkillRange );
				}
				else
				{
					return !AIOwner.TooCloseToAttack(Other,((SkillRange < 2.75f)?AIOwner.GetCollisionRadius():2.75f)) && AIOwner.CanAttackEnoughClose( Other,SkillRange,SkillRange );
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Measures from GoalLocation with Other's collision radius and applies no too-close check;
	/// both size branches pass the same arguments.
	/// </summary>
	public override bool CanAttackEnoughClose( Telnolor.Core.NxActor Other , Vector3 GoalLocation )
	{
		if( AIOwner!=null && Other!=null )
		{
			if( SkillInventory!=null && SkillInventory.bRequireLinear )
			{
				if (SkillRange < 2.75f)
				{
					return AIOwner.CanAttackEnoughClose( GoalLocation, Other.GetCollisionRadius(),SkillRange,HHTeamGame.WithinVerticalMeleeAttackRange );
				}
				else
				{
					return AIOwner.CanAttackEnoughClose( GoalLocation, Other.GetCollisionRadius(),SkillRange,HHTeamGame.WithinVerticalMeleeAttackRange );
				}
			}
			else
			{
				if (SkillRange < 2.75f)
				{
					return AIOwner.CanAttackEnoughClose( GoalLocation, Other.GetCollisionRadius(),SkillRange,  SkillRange );
				}
				else
				{
					return AIOwner.CanAttackEnoughClose( GoalLocation, Other.GetCollisionRadius(),SkillRange,SkillRange );
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Enemy selection happens once, before the loop, followed by one yielded frame, so the loop
	/// condition reads the enemy a frame later.
	/// </summary>
	protected override IEnumerator ProcessState()
	{
		TryCount = 0;
		if( AIOwner!=null )
		{
			if( !AIOwner.HasValidEnemy() ) 
				AIOwner.SelectEnemy( bOrderByPlayer );

			yield return null;
		}

		// Pre-increment caps the loop at TryCount 2; a null owner or no valid enemy skips it and
		// ends as Finished.
		while ( !(AIOwner==null) && (AIOwner.HasValidEnemy() && ++TryCount <= 2))
		{
			if( !AIOwner.bCommandExecutable )
			{
				Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Aborted;
				AbortCommand();
				yield break;
			}

			if( CanAttackEnoughClose( AIOwner.Enemy ) )
			{
				// Waits until castable, then rechecks owner and enemy, because the enemy can
				// become invalid during the wait.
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
				
				//for burrow
				if( AIOwner.CanBurrow )
				{
					// Burrowed without a burrowed attack, the owner unburrows; unburrowed with
					// one, it burrows. Each case waits for its animation flag to clear before
					// casting, and a matching state skips both.
					if( AIOwner.bBurrowed )
					{
						if( !AIOwner.HasBurrowedAttack )
						{
							AIOwner.PlayUnburrowAnimation();
							while( AIOwner.bDoingUnburrow )
							{
								yield return null;
							}
						}
					}
					else if( AIOwner.HasBurrowedAttack )
					{
						AIOwner.PlayBurrowAnimation();
						while( AIOwner.bDoingBurrow )
						{
							yield return null;
						}
					}
				}
				
				// Success only after bDoingSkillAttack clears; a refused cast ends as Finished.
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
				// After MoveToEnemy accepts, waits out bPaused; any ChildStatus but Success ends
				// as Finished.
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
		
		Status = Telnolor.Engine.Controller.NxAICommand.EAICommandStatus.Finished;
		PopCommand();
		yield break;
	}
	
	public override bool ExecuteSpecialMove()
	{
		if( AIOwner==null || (!AIOwner.bCommandExecutable || !AIOwner.HasValidEnemy() || !SkillInventory.CanSpellSkill()))
			return false;
		
		// bWasFiring is set only when the guard passes; a refusal above leaves its previous value.
		bWasFiring = base.ExecuteSpecialMove();
		
		return bWasFiring;
	}
	#endregion Telnolor.Framework.RangeAttack

}
}
