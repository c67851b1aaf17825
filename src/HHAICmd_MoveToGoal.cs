/*
 * Orders an AI to walk to a location, optionally tracking a goal actor, and runs that walk as a
 * coroutine. The static overloads fill in the command and pass it to AI.Order. ProcessState plays
 * any needed burrow animation, requests and waits for a path, and then advances waypoint by
 * waypoint each frame. A move that need not complete can switch to an attack through
 * HHAICmd_Attack_Base when CanAttackEnoughClose holds. bMovingToGoal stays set while the command
 * is pushed and is cleared when it pops.
 */
using UnityEngine;
using System.Collections; 
using Telnolor.Helper;
using Telnolor.Engine.Controller;
using Telnolor.Core; 
 
namespace Telnolor.HiddenHeart
{	
 
	public class HHAICmd_MoveToGoal : HHAICmd_Move_Base
	{
		private Vector3 GoalLocation;
		/// <summary>
		/// Handed to AIOwner.MoveTarget once the path is set.
		/// </summary>
		private NxActor GoalActor;
		// Make sure we get to our destination before exiting
		private bool bMustCompleteMove;	
		private bool bAllowedToFire;	

		//=============================================================
		public static bool MoveToGoal(HHAIController AI, Vector3 InGoalLocation, NxActor InGoalActor)
		{
			// Default order: must complete, no firing, and flagged as neither a system nor a
			// player order.
			return MoveToGoal(AI, InGoalLocation, InGoalActor, true, false, false, false);
		}

		//-------------------------------------------------------------
		public static bool MoveToGoal(HHAIController AI, Vector3 InGoalLocation, NxActor InGoalActor, bool InOrderBySystem, bool InOrderByPlayer)
		{
			return MoveToGoal(AI, InGoalLocation, InGoalActor, true, false, InOrderBySystem, InOrderByPlayer);
		}

		//-------------------------------------------------------------
		public static bool MoveToGoal(HHAIController AI, Vector3 InGoalLocation, NxActor InGoalActor, bool bInCompleteMove, bool bInAllowedToFire, bool InOrderBySystem, bool InOrderByPlayer)
		{
			// Unlike the far-away and hold-position moves, this factory does not refuse a player
			// unit that is holding position, and it does not clear bHoldPosition.
			if (AI == null || AI.Pawn == null || AI.IsDead())
				return false;
			
			HHAICmd_MoveToGoal Command = new HHAICmd_MoveToGoal();
			if (Command != null) {
			 
				// For Ai Log
				Command.bOrderByPlayer = InOrderByPlayer;
				
				Command.GoalLocation = InGoalLocation;
				Command.bMustCompleteMove = bInCompleteMove;
				Command.bAllowedToFire = bInAllowedToFire;
				Command.GoalActor = InGoalActor;
				
				return AI.Order(Command, InOrderBySystem);
			}	
			
			return false; 	
		}
		
		//-------------------------------------------------------------
		protected override void InternalPushed()
		{
			// Paired with the reset in InternalPopped, so the flag is true exactly while this
			// command is on the stack.
			bMovingToGoal = true;
		}

		//-------------------------------------------------------------
		protected override void InternalPopped()
		{
			if(AIOwner != null)
			{
				AIOwner.ForcedStopWalking();
			}
			if(PathInfo != null)
			{
				// Marks any pending path request as cancelled for code that polls bInterrupt.
				PathInfo.bInterrupt = true;
			}
			bMovingToGoal = false;
		}

		protected override void InternalResumed(string OldCommandName)
		{
			// A must-complete move keeps walking after a child returns; otherwise it adopts the
			// child's status and pops itself.
			if (!bMustCompleteMove) // MustCompleteMove = false == We dont have to take orders of what to do next right NOW
			{
				Status = ChildStatus;	// get the ChildStatus
				PopCommand(this);
			}
		}

		//-------------------------------------------------------------
		public override bool CanAttackEnoughClose(NxActor Other)
		{
			// All five checks must pass. The Other argument is ignored, and the owner's current
			// Enemy is tested instead.
			return AIOwner != null 
						&& AIOwner.HasValidEnemy()
						&& AIOwner.ReadyToFire()
						&& !AIOwner.TooCloseToAttack(AIOwner.Enemy)
						&& AIOwner.CanAttack(AIOwner.Enemy);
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
            retryCount++;
			// The first pass brings the counter to 1, so path searches run on passes 1 to 3 and
			// the fourth arrival finishes the command.
			if (retryCount >= 4)
			{
				Status = EAICommandStatus.Finished;
				PopCommand();
				yield break;
			}

			PathInfo = AIOwner.FindPath(GoalLocation);

			if (PathInfo == null)
			{
				Status = EAICommandStatus.Finished;		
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

			// An interrupted or empty path ends the command as Finished without moving.
			if (PathInfo.bInterrupt || PathInfo.PathResult.Count == 0)
			{
				Status = EAICommandStatus.Finished;		
				AbortCommand();		
				yield break;
			}
	
			AIOwner.SetPath(PathInfo);
			AIOwner.MoveTarget = GoalActor;
			// Only the first waypoint is set here; later waypoints are set as each one is reached
			// in the loop below.
			AIOwner.SetMoveTo(AIOwner.NextDestinationLocation);

			// hasPath         : 패스가 끊어졌다는 생각.
			// ReachDestination: 최종 목적지까지 왔다라는 생각
			// canReachDestinaiton : 도착전에 패스가 끊겨있는것
			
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

				if (!bMustCompleteMove)
				{
					// 만일 강제공격이 아니면 공격범위 안쪽으로 들어오면 공격 명령으로 전환.
					if (AIOwner == null) {
						Status = EAICommandStatus.Failed;
						AbortCommand();
						yield break;
					}

					// The attack order is issued first, and this command then pops as Completed.
					if (bAllowedToFire && CanAttackEnoughClose(AIOwner.Enemy) )
					{						
						HHAICmd_Attack_Base.Attack(AIOwner, AIOwner.Enemy);
						Status = EAICommandStatus.Completed;
						PopCommand();
						yield break;
					}
				}

				// Checks run in order: final goal reached, then the current waypoint reached, then
				// the waypoint unreachable or MoveTimer below zero. A must-complete move then
				// searches again toward the same GoalLocation, using up the three-pass limit.
				if (AIOwner.ReachedDestination(GoalLocation))
				{
					Status = EAICommandStatus.Completed;
					PopCommand();
					yield break;
				}
				else if (AIOwner.ReachedDestination(AIOwner.NextDestinationLocation))
				{
					// Arriving at a waypoint when hasPath is false also counts as completing the
					// move.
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
					// 최종적으로 공격해야하는 경우에는 금지된 공간을 지나더라도 가서 시도한다.
					// 2010.07.19 - MoveTimer를 < 0 comparison으로 수정함.
					//				MoveTimer가 0인 경우가 존재하지 않을 수 있음.					
					if (bMustCompleteMove)
						goto retryL;
					else
					{
						// Without must-complete, a broken route ends as Finished rather than
						// retrying.
						Status = EAICommandStatus.Finished;
						PopCommand();
						yield break;
					}
				}	
			} // while(true)	
		} 
	} // HHAICmd_MoveToGoal
	
}
