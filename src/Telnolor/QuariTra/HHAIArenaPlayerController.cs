/*
 * Arena version of the AI player controller: it marks its replication info as a bot, stages
 * walk-in entrances, and can park its pawn off the arena until it is brought back.
 * PlayPlayerEnteranceScene handles slot 1 differently from the others. For slot 1 it moves the
 * pawn one camera half-width further from the level centre and routes it back to where it started
 * through the PlayerEnteranceScene state. Other slots go to WaitingAtOutsideOfArena, which stores
 * the pawn's position in SavedLocation. RetrunFromOutsideOfArena later passes that position to
 * RetrunFromOutsideOfWorld, which picks a free spot and pops the waiting state.
 */
using System;
using UnityEngine;
using Telnolor.Helper;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Network;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.QuariTra
{
    public class HHAIArenaPlayerController : HHAIPlayerController
    {

        /// <summary>
        /// Tells the base controller to build the arena state machine, which supplies the
        /// ScriptedMove coroutine used by the entrance route.
        /// </summary>
        public override System.Type StateMachineBehaviourExClass
        {
            get{return typeof(HHAIArenaPlayerControllerStateMachine);}
        }

        public override NxPlayerReplicationInfo CreatePRI()
        {
            base.CreatePRI();
            // The base call creates the replication info; bBot is only set when one was actually
            // created, and a null result is passed back unchanged.
            if (PlayerReplicationInfo != null)
            {
                PlayerReplicationInfo.bBot = true;
            }
            return PlayerReplicationInfo;
        }

        public override void PlayPlayerEnteranceScene(int SlotIndex)
        {
            if (Pawn == null)
                return;
            // Only pawns whose appearance type is walk-in get an entrance; any other appearance
            // leaves the pawn where it is.
            if (myPRI.PawnAppearanceType != HHGamePawnActor.EPawnAppearanceType.EPawnAppearanceType_WalkIn)
                return;
            if (SlotIndex == 1)
            {
                if(WorldInfo.GameInfo as HHArenaGame != null && Pawn as HHGamePawn != null)
                {
                    (Pawn as HHGamePawn).SpawnProtection((WorldInfo.GameInfo as HHArenaGame).SpawnProtectionTimer);
                }
                Enemy = null;
                Vector3 GoalLocation = Pawn.Location;

                // The orthographic size is half the view height, so multiplying by aspect gives
                // half the view width in world units. Example: size 5 and aspect 1.6 give 8, so a
                // pawn at x=2 with the bounds centre at x=10 is moved to x=-6.
                float watchRange = HHNetworkPlayer.LocalPC.PlayerCamera.orthographicSize * HHNetworkPlayer.LocalPC.PlayerCamera.aspect;
                Vector3 BoundsCenter = HHLevelManager.GetBoundsCenter();
                float newXPos = GoalLocation.x;
                if (GoalLocation.x < BoundsCenter.x)
                    newXPos -= watchRange;
                else
                    newXPos += watchRange;

                Pawn.SetLocation(new Vector3(newXPos, GoalLocation.y, GoalLocation.z));
                // Keeps the controller's own Location in step with the pawn it just moved.
                Location = Pawn.Location;

                // A one-leg route back to the original spot; the positive Duration makes
                // ScriptedMove request an empty path instead of running pathfinding.
                cachedRoute.Duration = 1f;
                cachedRoute.NextSpot = null;
                cachedRoute.Spot = GoalLocation;

                RouteList = cachedRoute;
                PushState(HHAIControllerStateMachine.EHHAIControllerState.PlayerEnteranceScene);
            }
            else
            {
                WaitingAtOutsideOfArena();
            }
        }


        public override bool SeePawn(NxGamePawn Other, bool bMaySkipChecks)
        {
            if (Pawn == null || Other == null)
                return false;

            if (AtOutsideOfWorld() || Other.Controller == null || Other.Controller.AtOutsideOfWorld())
                return false;
			// The camera-visibility test is run only when the caller does not allow checks to be
			// skipped.
			if(!bMaySkipChecks && CheckOutOfCamera(Other))
        		return false;
			return true;
        }

        public void WaitingAtOutsideOfArena()
        {
            // The state check stops a second call from overwriting SavedLocation with the
            // out-of-the-way position.
            if (Pawn == null || bDeleteMe || Pawn.Health <= 0 ||
                (currentState != null && IsInState(HHAIControllerStateMachine.EHHAIControllerState.WaitingAtOutsideOfArena)))
                return;

            SavedLocation = Pawn.Location;
            Pawn.Location = NxHelper.outOfTheWay;
            PushState(HHAIControllerStateMachine.EHHAIControllerState.WaitingAtOutsideOfArena);
        }

        public void RetrunFromOutsideOfArena()
        {
            if (Pawn == null || bDeleteMe || Pawn.Health <= 0)
                return;

            RetrunFromOutsideOfWorld(SavedLocation);
        }

        public override void RetrunFromOutsideOfWorld(Vector3 newLocation)
        {
            if (Pawn == null || bDeleteMe || Pawn.Health <= 0)
                return;

            // FindSpot looks near newLocation for room matching the pawn's collision radius and
            // the overlap depth; it returns outOfTheWay on failure, and then the requested
            // location is used as is.
            Vector3 SpawnPos = (WorldInfo.GameInfo as HHTeamGame).FindSpot(newLocation, 
                                new Vector3(Pawn.GetCollisionRadius(), HHTeamGame.overlapDepth, HHTeamGame.overlapDepth));
            if(SpawnPos == NxHelper.outOfTheWay)
                SpawnPos = newLocation;
            Pawn.Location = SpawnPos;

            // The state is popped only if the controller is actually waiting outside, so this can
            // also be called while the controller is in other states.
            if (currentState != null && IsInState(HHAIControllerStateMachine.EHHAIControllerState.WaitingAtOutsideOfArena))
                currentState.PopState();
        }

        protected override void ShowSelf()
        {
            // Showing the pawn is suppressed while the game is paused, the match is not in
            // progress, or the controller is parked outside the world.
            if (Pawn == null || bDeleteMe || 
                WorldInfo.GameInfo == null || WorldInfo.GameInfo.gamePaused || 
                !WorldInfo.GameInfo.MatchIsInProgress() || AtOutsideOfWorld())
                return;
            base.ShowSelf();
        }

        public override bool CanReachDestination(Vector3 TestPosition)
        {
            // A goal counts as reachable only if it is valid, not already reserved for this pawn,
            // and, when a nav agent exists, in line of sight from the pawn.
            if (!PointIsValid(TestPosition))
                return false;
            if (AlreadyReservedGoal(myGamePawn, TestPosition))
                return false;

            if (polyNav != null)
            {
                return polyNav.CheckLOS(TestPosition, PawnLocation);
            }
            return true;
        }

        public override void ResetAttackCounter()
        {
            // Both counters restart at their full interval.
            SightCounter = SightCounterInterval;
            AttackCounter = AttackCounterInterval;
        }
    }
}
