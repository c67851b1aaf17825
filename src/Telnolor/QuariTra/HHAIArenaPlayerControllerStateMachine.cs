/*
 * Arena override of the ScriptedMove state, which walks the controller along the single leg stored
 * in RouteList. It requests a path: an empty path when the route's Duration is positive, a
 * pathfinding query otherwise. It then waits frame by frame until the path is found, and steers
 * from waypoint to waypoint with SetMoveTo until either the route spot or the end of the path is
 * reached. Every exit, whether on success, failure or interruption, pops the state, so the state
 * that pushed it always resumes.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Collections.Generic;
using UnityEngine;
using Telnolor.PolyNav2D;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine;
using Telnolor.QuariTra;
using Newtonsoft.Json;
using Telnolor.Network;
using Telnolor.HiddenHeart;

namespace Telnolor.QuariTra
{
	public class HHAIArenaPlayerControllerStateMachine : HHAIPlayerControllerStateMachine
	{
        protected override IEnumerator ScriptedMove_EnterState()
        {
            bCompleteScriptedMove = false;
            if (myAIController.RouteList != null && myAIController.myGamePawn != null)
            {
                int retryCount = 0;
                retryCount++;
                if (retryCount >= 4)
                {
                    this.PopState();
                    yield break;
                }
                FPathInfo PathInfo = null;
                // Duration above zero selects a straight path to the spot; zero or less selects a
                // full pathfinding search.
                if (myAIController.RouteList.Duration > 0)
                {
                    PathInfo = myAIController.GetEmptyPath(myAIController.RouteList.Spot);
                }
                else
                {
                    PathInfo = myAIController.FindPath(myAIController.RouteList.Spot);
                }
                if (PathInfo == null)
                {
                    this.PopState();
                    yield break;
                }
                // The path may be filled in over several frames; the wait is abandoned if the
                // controller goes away, can no longer move, or the path is interrupted.
                while (!PathInfo.bFoundPath)
                {
                    yield return null;
                    if (myAIController == null || !myAIController.bCanMovable || PathInfo.bInterrupt)
                    {
                        this.PopState();
                        yield break;
                    }
                }
                // A finished search can still come back interrupted or with no points, and then
                // there is nothing to follow.
                if (PathInfo.bInterrupt || PathInfo.PathResult.Count == 0)
                {
                    this.PopState();
                    yield break;
                }

                // The path must be set before NextDestinationLocation can give the first waypoint.
                myAIController.SetPath(PathInfo);
                myAIController.SetMoveTo(myAIController.NextDestinationLocation);
                while (true)
                {
                    yield return null;
                    // The final spot is checked before the waypoint, so the move ends as soon as
                    // the pawn arrives even if waypoints remain.
                    if (myAIController.RouteList != null && myAIController.ReachedDestination(myAIController.RouteList.Spot))
                    {
                        PopState();
                        yield break;
                    }

                    // On reaching a waypoint the next one is taken; once the controller has no
                    // path left, the move ends.
                    if (myAIController.ReachedDestination(myAIController.NextDestinationLocation))
                    {
                        if (!myAIController.hasPath)
                        {
                            PopState();
                            yield break;
                        }
                        myAIController.SetMoveTo(myAIController.NextDestinationLocation);
                    }
                }
            }
            PopState();
            yield break;
        }

	}
}
