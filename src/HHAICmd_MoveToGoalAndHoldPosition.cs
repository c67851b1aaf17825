/*
 * Orders an AI to walk to a location and, if the walk ends as Completed, leaves it holding
 * position. The factory always sets bMustCompleteMove and ignores bInCompleteMove and
 * bInAllowedToFire, so a broken route repeats the path search up to the three-pass limit instead
 * of stopping. CanOverrideCommandWith decides which newer commands may replace this one or run
 * over it, and lets player-ordered attacks and skills through. ProcessState uses the same burrow,
 * path-wait and waypoint loop as the other move commands, but reports path failures as Failed.
 */
using UnityEngine;
using System.Collections; 
using Telnolor.Helper;
using Telnolor.Engine.Controller;
using Telnolor.Core; 
 
namespace Telnolor.HiddenHeart
{	
 
	public class HHAICmd_MoveToGoalAndHoldPosition : HHAICmd_Move_Base
	{
		/// <summary>
		/// Protected, so subclasses can read or change the goal and the must-complete flag.
		/// </summary>
		protected Vector3 GoalLocation;
		private NxActor GoalActor;

		// Make sure we get to our destination before exiting
		protected bool bMustCompleteMove;	

		//=============================================================
		public static bool MoveToGoalAndHoldPosition(HHAIController AI, Vector3 InGoalLocation, NxActor InGoalActor)
		{
			// Default order: flagged as neither a system nor a player order; the must-complete and
			// fire arguments passed on have no effect in the factory.
			return MoveToGoalAndHoldPosition(AI, InGoalLocation, InGoalActor, true, false, false, false);
		}

		//-------------------------------------------------------------
		public static bool MoveToGoalAndHoldPosition(HHAIController AI, Vector3 InGoalLocation, NxActor InGoalActor, bool InOrderBySystem, bool InOrderByPlayer)
		{
			return MoveToGoalAndHoldPosition(AI, InGoalLocation, InGoalActor, true, false, InOrderBySystem, InOrderByPlayer);
		}

		//-------------------------------------------------------------
		public static bool MoveToGoalAndHoldPosition(HHAIController AI, Vector3 InGoalLocation, NxActor InGoalActor, bool bInCompleteMove, bool bInAllowedToFire, bool InOrderBySystem, bool InOrderByPlayer)
		{
			if (AI == null || AI.Pawn == null || AI.IsDead())
				return false;
			// A player unit already holding position accepts a new hold order only from the
			// player.
			if (AI.bIsPlayer && !InOrderByPlayer && AI.bHoldPosition)
				return false;

			HHAICmd_MoveToGoalAndHoldPosition Command = new HHAICmd_MoveToGoalAndHoldPosition();
			if (Command != null) {
				// Hold position is cleared so the unit can walk; InternalPopped sets it again only
				// on success.
				AI.bHoldPosition = false;
			 
				// For Ai Log
				Command.bOrderByPlayer = InOrderByPlayer;
				
				Command.GoalLocation = InGoalLocation;
				Command.GoalActor = InGoalActor;
				// Fixed to true regardless of bInCompleteMove.
				Command.bMustCompleteMove = true;
				return AI.Order(Command, InOrderBySystem);
			}	
			
			return false; 	
		}
		
		//-------------------------------------------------------------
		protected override void InternalPushed()
		{
			bMovingToGoal = true;
		}

		//-------------------------------------------------------------
		protected override void InternalPopped()
		{
			// Only a Completed walk sets hold position; a Failed or aborted walk leaves it
			// cleared.
			if(Status == EAICommandStatus.Completed)
				if(AIOwner != null)
					AIOwner.bHoldPosition = true;

			if(AIOwner != null)
			{
				AIOwner.ForcedStopWalking();
			}
			if(PathInfo != null)
			{
				PathInfo.bInterrupt = true;
			}
			bMovingToGoal = false;
		}

		protected override void InternalResumed(string OldCommandName)
		{
			// With the factory's must-complete flag, the command keeps walking after a child
			// returns instead of popping.
			if(!bMustCompleteMove) // MustCompleteMove = false == We dont have to take orders of what to do next right NOW
			{
				Status = ChildStatus;	// get the ChildStatus
				PopCommand(this);
			}
		}

		//-------------------------------------------------------------
		public override bool CanOverrideCommandWith(NxAICommand NewCommand)
		{
			// A system-ordered move is never overridden, and a null command is refused.
			if (bOrderBySystem || NewCommand == null)
			{
				return false;
			}
				
			// Any system order aborts this move and is accepted.
			if (NewCommand.bOrderBySystem)
			{
				AbortCommand(this, cachedType);
				return true;
			}
			
			// For the same command type, a replacing instance aborts this one; otherwise
			// acceptance follows bAllowNewSameClassInstance, without aborting this move.
			if (cachedType.Equals(NewCommand.cachedType))
			{
				if (NewCommand.bReplaceActiveSameClassInstance)
				{
					AbortCommand(this, cachedType);
					return true;
				}
				
				if (!NewCommand.bAllowNewSameClassInstance)
				{
					return false;
				}
				
				return true;
			}
			
			else if (NewCommand.bOrderByPlayer)
			{
				// A player-ordered attack or skill command is accepted without aborting this move;
				// every other new command is refused.
				if (NewCommand.cachedType.IsEqualOrSubclass(typeof(HHAICmd_Attack_Base))
					|| NewCommand.cachedType.IsEqualOrSubclass(typeof(HHAICmd_Skill_Base)))
				{
					return true;
				}
			}
			
			return false;			
		}

		//-------------------------------------------------------------
		// Fall into a coroutine AI State 
		protected override IEnumerator ProcessState()
		{
			if (AIOwner == null || !AIOwner.bCanMovable) {
				Status = EAICommandStatus.Failed;
				AbortCommand();
				yield break;
			}

			if (AIOwner.CanBurrow)
			{
				if (AIOwner.bBurrowed && !AIOwner.HasBurrowedMove)
				{
					AIOwner.PlayUnburrowAnimation();
					while (AIOwner.bDoingUnburrow)
						yield return null;
				}
				else if (!AIOwner.bBurrowed && AIOwner.HasBurrowedMove)
				{
					AIOwner.PlayBurrowAnimation();
					while (AIOwner.bDoingBurrow)
						yield return null;
				}
			}

			int retryCount = 0;
retryL:			
			if (++retryCount >= 4)
			{
				// The fourth arrival at retryL, after three path searches, ends the move as
				// Finished, which does not set hold position.
				Status = EAICommandStatus.Finished;
				PopCommand();
				yield break;
			}
			
			PathInfo = AIOwner.FindPath(GoalLocation);
			
			if (PathInfo == null)
			{
				// Unlike the other move commands, a missing or empty path is reported as Failed
				// here.
				Status = EAICommandStatus.Failed;		
				AbortCommand();		
				yield break;
			}

			// 패스를 찾을때까지 기다림.
			while (!PathInfo.bFoundPath)
			{
				yield return null;
				if (AIOwner == null || !AIOwner.bCanMovable || PathInfo.bInterrupt)
				{
					Status = EAICommandStatus.Failed;
					AbortCommand();
					yield break;
				}
			}

			if (PathInfo.bInterrupt || PathInfo.PathResult.Count == 0)
			{
				Status = EAICommandStatus.Failed;		
				AbortCommand();		
				yield break;
			}

			AIOwner.SetPath(PathInfo);
			AIOwner.MoveTarget = GoalActor;
			AIOwner.SetMoveTo(AIOwner.NextDestinationLocation);
			while (true)
			{
				// Yield
				yield return null;
				// If committed suicide eg. fell off a ledge or burned by torch
				if (AIOwner == null || !AIOwner.bCanMovable) {
					Status = EAICommandStatus.Failed;
					AbortCommand();
					yield break;
				}

				if (!(bMustCompleteMove) && AIOwner == null)
				{
					Status = EAICommandStatus.Failed;
					AbortCommand();
					yield break;
				}

				// Reaching the final goal, or a waypoint with no path left, is Completed, so
				// InternalPopped then sets hold position.
				if (AIOwner.ReachedDestination(GoalLocation))
				{
					Status = EAICommandStatus.Completed;
					PopCommand();
					yield break;
				}
				else if (AIOwner.ReachedDestination(AIOwner.NextDestinationLocation))
				{
					if (!AIOwner.hasPath)
					{
						Status = EAICommandStatus.Completed;
						PopCommand();
						yield break;
					}
					AIOwner.SetMoveTo(AIOwner.NextDestinationLocation);
				}
				else if (!AIOwner.CanReachDestination(AIOwner.NextDestinationLocation) || AIOwner.MoveTimer < 0)
				{
					// 2010.07.19 - MoveTimer를 < 0 comparison으로 수정함.
					//				MoveTimer가 0인 경우가 존재하지 않을 수 있음.
					if (bMustCompleteMove)
						goto retryL;
					else
					{
						// Without must-complete, a broken route still counts as Completed, so
						// InternalPopped would set hold position.
						Status = EAICommandStatus.Completed;
						PopCommand();
						yield break;
					}
				}	
			} // while(true)	
		} 
	} // HHAICmd_MoveToGoalAndHoldPosition	
}
