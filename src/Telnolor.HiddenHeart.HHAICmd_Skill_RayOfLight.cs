/*
 * Runs a skill command aimed at the current enemy, with reach fixed to SkillRange plus the
 * vertical melee limit and no minimum distance. ProcessState selects an enemy if none is valid and
 * yields a frame. It then either casts in place after matching the owner's burrow state, or hands
 * off to HHAICmd_MoveToEnemy.MoveToEnemy with this command's spot finder, reach test and cast
 * method. The enemy also serves as the interaction pawn.
 */
using UnityEngine;
using System.Collections;
using Telnolor.QuariTra;

namespace Telnolor.HiddenHeart
{
public class HHAICmd_Skill_RayOfLight : HHAICmd_Skill_Base
{
	#region Telnolor.Framework.RayOfLight

	public HHAICmd_Skill_RayOfLight()
	{
		
	}
	
	public override Vector3 FindBestSpotForAttack()
	{
		if( AIOwner!=null )
		{
			return AIOwner.FindBestSpotForAttack( AIOwner.Enemy ,SkillRange ,HHTeamGame.WithinVerticalMeleeAttackRange, AIOwner.defaultSpotDistance( Enemy ) );
		}
		
		return Telnolor.Helper.NxHelper.outOfTheWay;
	}
	
	public override bool CanAttackEnoughClose( Telnolor.Core.NxActor Other )
	{
		if( AIOwner!=null && Other!=null )
		{
			return AIOwner.CanAttackEnoughClose( Other, SkillRange,HHTeamGame.WithinVerticalMeleeAttackRange );
		}
		
		return false;
	}
	
	/// <summary>
	/// Judges a candidate GoalLocation with Other's collision radius, using the same reach as the
	/// one-argument test.
	/// </summary>
	public override bool CanAttackEnoughClose( Telnolor.Core.NxActor Other , Vector3 GoalLocation )
	{
		if( AIOwner!=null && Other!=null )
		{
			return AIOwner.CanAttackEnoughClose( GoalLocation, Other.GetCollisionRadius(), SkillRange,HHTeamGame.WithinVerticalMeleeAttackRange );
		}
		
		return false;
	}
	
	/// <summary>
	/// Yields null when the enemy is not an HHGamePawn; AIOwner is dereferenced unchecked, so it
	/// must be set.
	/// </summary>
	public override HHGamePawn GetInteractionPawn()
	{
		return AIOwner.Enemy as HHGamePawn;
	}
	
	protected override IEnumerator ProcessState()
	{
		TryCount = 0;
		if( AIOwner!=null )
		{
			if( !AIOwner.HasValidEnemy() ) 
				AIOwner.SelectEnemy( bOrderByPlayer );

			yield return null;
		}

		// Pre-increment caps the loop at TryCount 2; with a null owner or no valid enemy, the
		// command goes straight to Finished.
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
				// Waits until castable, then rechecks owner and enemy, since the enemy may be lost
				// meanwhile.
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
					// Burrow state is matched to the attack before casting, waiting on each
					// animation flag until it clears.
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
				
				// Success waits for bDoingSkillAttack to clear; a refused cast ends as Finished.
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
				// Paused while the move runs; any ChildStatus other than Success finishes the
				// command.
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
		
		// bWasFiring keeps the base cast result, and is left unchanged when the guard refuses.
		bWasFiring = base.ExecuteSpecialMove();
		
		return bWasFiring;
	}
	#endregion Telnolor.Framework.RayOfLight
}
}
