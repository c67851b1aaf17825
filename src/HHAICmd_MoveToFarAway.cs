/*
 * Orders an AI to walk to a given location and runs that walk as a coroutine. The static
 * MoveToFarAway overloads check the controller, fill in the command's goal and flags, and pass it
 * to AI.Order. ProcessState then plays any needed burrow animation, requests a path, waits for it
 * and steps the owner from waypoint to waypoint each frame. If the next waypoint becomes
 * unreachable or the move timer runs out, a must-complete command picks a new spot, either away
 * from the enemy or empty, and searches again, with at most three path searches in all. Popping
 * the command stops walking and marks the path request as interrupted.
 */
using UnityEngine;
using System.Collections; 
using Telnolor.Helper;
using Telnolor.Engine.Controller;
using Telnolor.Core; 
 
namespace Telnolor.HiddenHeart
{	
 
	public class HHAICmd_MoveToFarAway : HHAICmd_Move_Base
	{
		/// <summary>
		/// Target of the path search; in a must-complete move it is replaced by a freshly chosen
		/// spot when the route breaks.
		/// </summary>
		private Vector3 GoalLocation;
		// Make sure we get to our destination before exiting
		private bool bMustCompleteMove;
		/// <summary>
		/// Only consulted when the move need not complete; the walk then ends as Completed as soon
		/// as a valid enemy can be attacked.
		/// </summary>
		private bool bAllowedToFire;

		//=============================================================
		public static bool MoveToFarAway(HHAIController AI, Vector3 InGoalLocation, NxActor InGoalActor)
		{
			// Default order: must complete, no firing, and flagged as neither a system nor a
			// player order.
			return MoveToFarAway(AI, InGoalLocation, InGoalActor, true, false, false, false);
		}

		//-------------------------------------------------------------
		public static bool MoveToFarAway(HHAIController AI, Vector3 InGoalLocation, NxActor InGoalActor, 
																	bool InOrderBySystem, bool InOrderByPlayer)
		{
			// Keeps must-complete on and firing off; only the two order-origin flags come from the
			// caller.
			return MoveToFarAway(AI, InGoalLocation, InGoalActor, true, false, InOrderBySystem, InOrderByPlayer);
		}

		//-------------------------------------------------------------
		public static bool MoveToFarAway(HHAIController AI, Vector3 InGoalLocation, NxActor InGoalActor, 
															bool bInCompleteMove, bool bInAllowedToFire, 
															bool InOrderBySystem, bool InOrderByPlayer)
		{
			// InGoalActor is used only for the moving-pawn check below; it is never stored on the
			// command.
			if (AI == null || AI.Pawn == null || AI.IsDead())
				return false;
			// A player unit that is holding position accepts this order only when it comes from
			// the player.
			if (AI.bIsPlayer && !InOrderByPlayer && AI.bHoldPosition)
				return false;
			// A goal actor that is a pawn currently moving refuses the order.
			if (InGoalActor as HHGamePawn && (InGoalActor as HHGamePawn).IsMoving())
				return false;
			
			HHAICmd_MoveToFarAway Command = new HHAICmd_MoveToFarAway();
			if (Command != null) {
				// Accepting the move clears hold position, so the unit is free to walk.
				AI.bHoldPosition = false;
	 
				// For Ai Log
				Command.bOrderByPlayer = InOrderByPlayer;
				 
				Command.GoalLocation = InGoalLocation;
				Command.bMustCompleteMove = bInCompleteMove;
				Command.bAllowedToFire = bInAllowedToFire;
				// The returned bool is AI.Order's result, so the caller learns whether the command
				// was accepted.
				return AI.Order(Command, InOrderBySystem);
			}	
			
			return false; 	
		}
		
		//-------------------------------------------------------------
		protected override void InternalPushed()
		{
		}
		
		//-------------------------------------------------------------
		protected override void InternalPopped()
		{
			if(AIOwner != null)
			{
				// Stopping here and setting bInterrupt lets anything still polling the path
				// request, such as the wait loop in ProcessState, treat it as cancelled.
				AIOwner.ForcedStopWalking();
			}
  
			if(PathInfo != null) 
				PathInfo.bInterrupt = true;
		}
		
		//-------------------------------------------------------------
		// Parameter is the Name of the Old Command this comes from
		protected override void InternalResumed(string OldCommandName)
		{
			// MustCompleteMove = false == We dont have to take orders of what to do next right NOW
			if(!bMustCompleteMove) 
			{
				// When a child command returns, a move that need not complete takes over the
				// child's status and removes itself instead of walking on.
				Status = ChildStatus;		// get the ChildStatus
				PopCommand(this);
			}
		}

		//-------------------------------------------------------------
		protected override IEnumerator ProcessState()
		{
			if (AIOwner == null || !AIOwner.bCanMovable) {
				Status = EAICommandStatus.Failed;
				AbortCommand();
				yield break;
			}

			// Units that can burrow first match their state to the move: they unburrow for a
			// surface move or burrow for a burrowed move, waiting frame by frame until the
			// animation flag clears.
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

			// The counter is incremented before the check, so passes 1, 2 and 3 search for a path,
			// and the fourth arrival at retryL ends the command as Finished.
			int retryCount = 0;
retryL:
			if (++retryCount >= 4)
			{
				Status = EAICommandStatus.Finished;
				PopCommand();
				yield break;
			}
			
			// The search result is filled in over later frames, which is why bFoundPath is polled
			// below.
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
			
			// An interrupted or empty path ends the command without any movement.
			if (PathInfo.bInterrupt || PathInfo.PathResult.Count == 0)
			{
				Status = EAICommandStatus.Finished;		
				AbortCommand();		
				yield break;
			}

			AIOwner.SetPath(PathInfo);
			// No actor is followed; the walk aims only at GoalLocation.
			AIOwner.MoveTarget = null;

			// 2010.09.27 - 캐릭터 걷기 개선으로 한번 셋팅하면 도착할때까지 MoveToward하지 않게함.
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

				if (!bMustCompleteMove)
				{
					// 만일 강제공격이 아니면 공격범위 안쪽으로 들어오면 공격 명령으로 전환.
					if (AIOwner == null) {
						Status = EAICommandStatus.Failed;
						AbortCommand();
						yield break;
					}

					// Only the enemy's attackability is tested here; no attack is ordered before
					// the command pops.
					if (bAllowedToFire && AIOwner.HasValidEnemy() && AIOwner.CanAttack(AIOwner.Enemy) ) {						
						Status = EAICommandStatus.Completed;
						PopCommand();
						yield break;
					}
				}

				// hasReachDestination : 최종 도착지점에 도착했음.
				if (AIOwner.ReachedDestination(GoalLocation))
				{
					Status = EAICommandStatus.Completed;
					PopCommand();
					yield break;
				}
				else if (AIOwner.ReachedDestination(AIOwner.NextDestinationLocation))
				{
					// At an intermediate waypoint with no path left the move counts as done;
					// otherwise the next waypoint becomes the walk target.
					if (!AIOwner.hasPath)
					{
						Status = EAICommandStatus.Completed;
						PopCommand();
						yield break;
					}
					AIOwner.SetMoveTo(AIOwner.NextDestinationLocation);
				}
				// canReachDestinaiton : 도착전에 패스가 끊겨있는것
				else if (!AIOwner.CanReachDestination(AIOwner.NextDestinationLocation) || AIOwner.MoveTimer < 0)
				{
					// After a failed enemy-away search, GoalLocation holds outOfTheWay, which is
					// why it is checked again before falling back to FindEmptySpot; a usable spot
					// jumps back to retryL and uses up one of the three passes.
					if (bMustCompleteMove)
					{
						if (AIOwner.HasValidEnemy())
							GoalLocation = AIOwner.FindSpotFarAwayFromEnemy(AIOwner.Enemy);
						if (!AIOwner.HasValidEnemy() || GoalLocation == NxHelper.outOfTheWay)
							GoalLocation = AIOwner.FindEmptySpot();
						if (GoalLocation != NxHelper.outOfTheWay)
						{
							GoalLocation.y = GoalLocation.z;
							goto retryL;
						}
						// No replacement spot was found, so the move ends as Finished.
						Status = EAICommandStatus.Finished;
						PopCommand();
						yield break;
					}
					else
					{
						// Without must-complete, a broken route or expired timer ends the move at
						// once as Finished.
						Status = EAICommandStatus.Finished;
						PopCommand();
						yield break;
					}
				}	
			} // while(true)	
		} 
	} // HHAICmd_MoveToFarAway
	
}
