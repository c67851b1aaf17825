/*
 * Sends an AI on a short scripted walk from its nearest navigation point to one of that point's
 * connected points. ProcessState builds a two-node HHRoute chain, hands it to ScriptedMove and
 * waits until the controller leaves both the ScriptedMove and TurnToMove states. Popping the
 * command clears bMovingToRoute and stops walking.
 */
using UnityEngine;
using System.Collections; 
using Telnolor.Helper;
using Telnolor.Engine.Controller;
using Telnolor.Core; 
using Telnolor.HiddenHeart.Level;

namespace Telnolor.HiddenHeart
{	
	public class HHAICmd_MoveToRoute : HHAICmd_Move_Base
	{
		public static bool MoveToRoute(HHAIController AI, bool InOrderBySystem)
		{
			if (AI == null || AI.Pawn == null || AI.IsDead())
				return false;
			HHAICmd_MoveToRoute Command = new HHAICmd_MoveToRoute();
			if (Command != null) {
				// Route moves are always recorded as non-player orders.
				Command.bOrderByPlayer = false;
				return AI.Order(Command, InOrderBySystem);
			}	
			
			return false; 	
		}
		//-------------------------------------------------------------
		protected override void InternalPopped()
		{
			if(AIOwner != null)
			{
				AIOwner.bMovingToRoute = false;
				AIOwner.ForcedStopWalking();
			}
			if(PathInfo != null)
			{
				PathInfo.bInterrupt = true;
			}
		}

		protected override void InternalResumed(string OldCommandName)
		{
			// After a child returns, the command pops itself unless it holds a found,
			// uninterrupted path.
			if(PathInfo == null || PathInfo.bInterrupt || !PathInfo.bFoundPath)
			{
				Status = ChildStatus;		// get the ChildStatus
				PopCommand(this);
			}
		}
	
		//-------------------------------------------------------------
		protected override IEnumerator ProcessState()
		{
			// An owner already flagged as moving to a route refuses a second route command.
			if (AIOwner == null || !AIOwner.bCanMovable || AIOwner.bMovingToRoute) {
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

			HHLevelZoneNavigationPoint ClosetNav = AIOwner.FindClosetNavigationPoint();
			if (ClosetNav == null)
			{
				Status = EAICommandStatus.Failed;
				AbortCommand();
				yield break;
			}
			
			// Both nodes have zero Duration. CachedRoute starts at the nearest point and links to
			// NextRoute, whose null NextSpot ends the chain.
			HHRoute CachedRoute = new HHRoute();
			HHRoute NextRoute = new HHRoute();
			
			CachedRoute.Duration = 0.0f;
			CachedRoute.NextSpot = NextRoute;
			CachedRoute.Spot = ClosetNav.position;
			
			// A connected point chosen at random becomes the destination.
			ClosetNav = ClosetNav.ConnectedNavigationPoints[NxWorldInfo.Random.Range(0, ClosetNav.ConnectedNavigationPoints.Length - 1)];
			if (ClosetNav == null)
			{
				Status = EAICommandStatus.Failed;
				AbortCommand();
				yield break;
			}

			NextRoute.Duration = 0.0f;
			NextRoute.NextSpot = null;
			NextRoute.Spot = ClosetNav.position;
			
			AIOwner.ScriptedMove(CachedRoute);		
			
			// The command waits while the controller is in either state; once it is in neither,
			// the route counts as Completed.
			while (AIOwner.IsInState(NxControllerStateMachine.EControllerState.ScriptedMove)
						|| AIOwner.IsInState(NxControllerStateMachine.EControllerState.TurnToMove))
			{
				yield return null;
			}

			Status = EAICommandStatus.Completed;
			PopCommand();
			yield break;
		}		
								
	}
			
}
