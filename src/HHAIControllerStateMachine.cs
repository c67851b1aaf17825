/*
 * Runs the per-state behaviour of an AI controller, with each state written as a group of methods
 * named by the state plus an event suffix: EnterState coroutines and Update, FixedUpdate,
 * PlayerMove, ProcessMove and ExitState handlers. SetOwner has to run before any state, because it
 * caches myAIController and WorldInfo, and most handlers use them without a null check. A route is
 * followed by ScriptedRouteMove pushing ScriptedMove once per spot. ScriptedMove's exit advances
 * RouteList and raises bCompleteScriptedMove, and ScriptedRouteMove_Update reads that flag to push
 * the next spot or pop when the route runs out. The walking-style states steer the pawn toward the
 * controller's next path point each move tick. BattlezoneEnd and BossSpawnScene share
 * SavedPawnLifeSpan to park and restore a summoned pawn's LifeSpan.
 */
namespace Telnolor.HiddenHeart
{
    using Telnolor.Core;
    using Telnolor.Engine.Controller;
    using Telnolor.HiddenHeart.Networks;
    using Telnolor.HiddenHeart.Pool;
    using Telnolor.Engine;
    using Telnolor.Helper;
    using Telnolor.Network;
    using Telnolor.PolyNav2D;
    using System;
    using System.Collections;
    using UnityEngine;
    public class HHAIControllerStateMachine : NxAIControllerStateMachine
    {

        /// <summary>
        /// The owner cast to HHAIController in SetOwner; it is null when the owner is any other
        /// type.
        /// </summary>
        protected HHAIController myAIController;
        protected NxActor destinationActor;
        protected Vector3 destinationPos = Vector3.zero;

        #region Constructors
        public HHAIControllerStateMachine()
        {
        }
        #endregion

#region Common Method

        /// <summary>
        /// Game-specific states, passed to GotoState alongside the engine's EControllerState
        /// values.
        /// </summary>
        public enum EHHAIControllerState
        {
            idle,
            MatchOver,
            WaitingAtOutsideOfWorld,
            InPlayMakerScene,
            PlayerEnteranceScene,
            PlayerExitScene,
            WaitingAtOutsideOfArena,
            KAMIKAZE,
        }
        
        /// <summary>
        /// Calls base first because the next line reads this.Owner, which must already be the new
        /// owner.
        /// </summary>
        public override void SetOwner(NxActor newOwner)
        {
            base.SetOwner(newOwner);
            WorldInfo = this.Owner.WorldInfo;
            myAIController = newOwner as HHAIController;
        }

        /// <summary>
        /// Attack decisions are skipped entirely while bullet time is active.
        /// </summary>
        protected void ChooseAttackMode()
        {
            if (null != myAIController && !HHBulletTimeManager.IsActive())
            {
                myAIController.ChooseAttackMode();
            }
        }

         /// <summary>
         /// Ticks the callback at roughly 30 Hz until myAIController becomes null; the loop has no
         /// other exit condition.
         /// </summary>
         public void OnAICommand( Action<float> cbOnAICommandUpdate )
        {
            StartCoroutine(OnAICommandUpdate(cbOnAICommandUpdate));
        }

        /// <summary>
        /// Each tick passes a fixed step of 1/30 s (about 0.0333) no matter how long the wait
        /// really took, so callers should not treat it as measured time.
        /// </summary>
        private IEnumerator OnAICommandUpdate(Action<float> cbOnAICommandUpdate)
        {
            while( null != cbOnAICommandUpdate && null != myAIController ) 
            {
                yield return new WaitForSeconds( 1.0f / 30.0f);
                cbOnAICommandUpdate( 1.0f / 30.0f );
            }
        }
        #endregion

        // HHAIControllerState.WaitingForPawn

        #region Default event - WaitingForPawn 
        
        protected override IEnumerator WaitForPawn_EnterState()
        {
            // The controller is re-read from Owner because this state can be entered before
            // anything else set Controller.
            this.Controller = this.Owner as NxController;
           
            if( null != Controller )
            {
                // For non-player controllers, the replication info is registered as inactive
                // before the controller goes back to the pool.
                if( !Controller.bIsPlayer )
                    NxPlayerReplicationInfo.AddInactivePRI(Controller.PlayerReplicationInfo);

                // release AI controller into pool
                HHAIController aiController = Controller as HHAIController;
                // Returns this controller to the shared pool so it can be reused for another pawn.
                NxSingleton<HHAIControllerPool>.instance.ReleaseAIController(aiController);
            }

            yield break;
        }

        protected override void WaitForPawn_Update()
        {

        }
        
        protected override void WaitForPawn_FixedUpdate()
        {
        }

        #endregion
        
        #region Default event - PlayerWalking
        /// <summary>
        /// Entering the walking state needs no setup.
        /// </summary>
        protected override IEnumerator PlayerWalking_EnterState()
        {
            yield break;
        }
        
        /// <summary>
        /// Steers toward the next path point with a full AccelRate push. The vector is normalized,
        /// so its size is always AccelRate (for example 600) whatever the distance. With no path
        /// the zero vector stays zero after normalization, and the pawn gets no acceleration.
        /// </summary>
        protected virtual void PlayerWalking_PlayerMove( float DeltaTime )
        {
            if ( Controller.Pawn == null )
                    return;
                  
            Vector3 prefixAccel = myAIController.hasPath ? MathHelperInternal.Normal2D(myAIController.NextDestinationLocation - this.Controller.PawnLocation) : Vector3.zero;

            prefixAccel = this.Controller.Pawn.AccelRate * prefixAccel.normalized;
            myAIController.ProcessMove(DeltaTime, prefixAccel, Vector3.zero);
        }

        /// <summary>
        /// Writes the requested acceleration straight to the pawn; DeltaRot is not used.
        /// </summary>
        protected virtual void PlayerWalking_ProcessMove( float DeltaTime, ref Vector3 NewAccel, ref Vector3 DeltaRot )
        {
            // Apply input to the pawn.
            if ( Controller.Pawn == null )
            {
                return;
            }

            Controller.Pawn.Acceleration = NewAccel;
        }

        
        /// <summary>
        /// Decision making runs on the fixed step, not every frame.
        /// </summary>
        protected override void PlayerWalking_FixedUpdate()
        {
            PlayerWalking_ExecuteWhatToDoNext();
        }
        
        /// <summary>
        /// Picks the next action for an idle walking AI. It does nothing while either command list
        /// is non-null, because queued commands take priority. The UpdateAttackCounter result gates
        /// each decision. With an enemy the controller chooses an attack. With no enemy, only
        /// player-flagged controllers drop their target; other AIs do nothing.
        /// </summary>
        protected virtual void PlayerWalking_ExecuteWhatToDoNext()
        {
            if (null == this.myAIController || null == this.myAIController.Pawn)
                return;

            if (null != this.myAIController.CommandList || null != this.myAIController.ReservedCommandList)
                return;

            // Enemy changes are ignored during the decision and re-enabled right after it, so the
            // flag is only true inside this block.
            this.myAIController.bIgnoreEnemyChange = true;

            if (this.myAIController.UpdateAttackCounter())
            {
                if (null != this.myAIController.Enemy)
                {
                    ChooseAttackMode();
                }
                else if ( this.myAIController.bIsPlayer )
                {
                    this.myAIController.LoseEnemy();
                }
            }

            this.myAIController.bIgnoreEnemyChange = false;
        }
        
        protected override void PlayerWalking_ExitState()
        {
            // Stops any timer registered as WhatToDoNext before the base exit runs.
            this.ClearTimer("WhatToDoNext");
            base.PlayerWalking_ExitState();
        }
        #endregion
        
        #region Default event - ScriptedRouteMove


        /// <summary>
        /// Handshake flag: ScriptedMove_ExitState sets it and ScriptedRouteMove_Update consumes it
        /// to move on to the next route spot.
        /// </summary>
        protected bool bCompleteScriptedMove { get; set; }

        /// <summary>
        /// Starts the first leg of a route by pushing ScriptedMove; with no route the state pops
        /// immediately.
        /// </summary>
        protected override IEnumerator ScriptedRouteMove_EnterState()
        {
            if (myAIController.RouteList != null)
            {
                myAIController.bMovingToRoute = true;
                bCompleteScriptedMove = false;

                PushState(EControllerState.ScriptedMove);
            }
            else
            {
                PopState();
            }

            yield break;
        }

        /// <summary>
        /// Reports that this state counts as a scripted move.
        /// </summary>
        protected bool ScriptedRouteMove_IsInScriptedMove()
        {
            return true;
        }

        /// <summary>
        /// Runs after each ScriptedMove leg has finished. RouteList has already moved to NextSpot,
        /// so a non-null list means another leg to push. ScriptedMove_EnterState clears the flag
        /// again, which stops this push from repeating every frame.
        /// </summary>
        protected override void ScriptedRouteMove_Update()
        {
            if (bCompleteScriptedMove)
            {
                if (myAIController.RouteList != null)
                {
                    myAIController.bMovingToRoute = true;
                    PushState(EControllerState.ScriptedMove);
                }
                else
                {
                    bCompleteScriptedMove = false;
                    PopState();
                }
            }
        }

        protected override void ScriptedRouteMove_FixedUpdate()
        {
        }

        /// <summary>
        /// Clearing bMovingToRoute is what ends the waits in PlayerEnteranceScene_EnterState and
        /// PlayerExitScene_EnterState.
        /// </summary>
        protected override void ScriptedRouteMove_ExitState()
        {
            myAIController.bMovingToRoute = false;
        }
        #endregion

        #region Default event - ScriptedMove


        /// <summary>
        /// Walks to the current route spot. A spot with a Duration above zero uses GetEmptyPath;
        /// otherwise a real path is searched. The coroutine then waits for the path and advances
        /// waypoint by waypoint. It pops as soon as the spot or the final waypoint is reached, or
        /// on any failure.
        /// </summary>
        protected override IEnumerator ScriptedMove_EnterState()
        {
            this.bCompleteScriptedMove = false;
            if (this.myAIController.RouteList != null)
            {
                if (myAIController.myGamePawn != null)
                {
                    int retryCount = 0;

                    // Retry loop: retryCount reaches 1, 2 and 3 on the first three passes and 4 on
                    // the fourth, so at most three path attempts are made before giving up.
                    while (true)
                    {
                        retryCount++;
                        if (retryCount >= 4)
                        {
                            PopState();
                            yield break;
                        }

                        FPathInfo PathInfo = null;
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
                            PopState();
                            yield break;
                        }

                        // The path is filled in asynchronously, so poll one frame at a time and
                        // abort if the controller is gone, can no longer move, or the request was
                        // interrupted.
                        while (!PathInfo.bFoundPath)
                        {
                            yield return null;

                            if (myAIController == null || myAIController.bCanMovable == false || PathInfo.bInterrupt)
                            {
                                PopState();
                                yield break;
                            }
                        }

                        // An interrupted or empty result leaves nothing to follow.
                        if (PathInfo.bInterrupt || PathInfo.PathResult.Count == 0)
                        {
                            PopState();
                            yield break;
                        }

                        // Installs the path and starts moving to its first waypoint.
                        myAIController.SetPath(PathInfo);
                        myAIController.SetMoveTo(myAIController.NextDestinationLocation);

                        while (true)
                        {
                            // Snapshot of the current waypoint taken once per frame; both the
                            // reached test and the snap below use this same value.
                            Vector3 cachedNextDestLocation = myAIController.NextDestinationLocation;
                            // Record route actor
                            if (myAIController.RouteList != null)
                            {
                                // Reaching the route spot itself ends the leg early. Pawn and
                                // controller are both snapped onto the spot so the next leg starts
                                // from its exact position.
                                if (myAIController.ReachedDestination(myAIController.RouteList.Spot))
                                {
                                    myAIController.Pawn.SetLocation(myAIController.RouteList.Spot);
                                    myAIController.SetLocation(myAIController.RouteList.Spot);
                                    PopState();
                                    yield break;
                                }
                            }
                            
                            // Destination is reached
                            if (myAIController.ReachedDestination(cachedNextDestLocation))
                            {
                                // The last waypoint was reached with no path left, so snap to it
                                // and finish.
                                if (!myAIController.hasPath)
                                {
                                    myAIController.Pawn.SetLocation(cachedNextDestLocation);
                                    myAIController.SetLocation(cachedNextDestLocation);
                                    PopState();
                                    yield break;
                                }

                                // Waypoint reached with path remaining: head for the next one.
                                myAIController.SetMoveTo(myAIController.NextDestinationLocation);
                            }
                            else if (!myAIController.CanReachDestination(myAIController.NextDestinationLocation))
                            {
                                // Leaves the inner loop so the outer loop can request a fresh
                                // path, which uses up one of the three attempts.
                                break;
                            }
                            
                            yield return null;
                        }
                    }
                }
            }

            // Reached when there is no route or no game pawn, so the state ends without moving.
            PopState();
            yield break;
        }
        
        /// <summary>
        /// Same steering as PlayerWalking_PlayerMove: a full AccelRate push toward the next path
        /// point, or none without a path.
        /// </summary>
        protected virtual void ScriptedMove_PlayerMove( float DeltaTime )
        {
            if ( Controller.Pawn == null )
                return;
                  
            Vector3 prefixAccel = myAIController.hasPath ? MathHelperInternal.Normal2D(myAIController.NextDestinationLocation - this.Controller.PawnLocation) : Vector3.zero;

            prefixAccel = this.Controller.Pawn.AccelRate * prefixAccel.normalized;
            myAIController.ProcessMove(DeltaTime, prefixAccel, Vector3.zero);
        }

        /// <summary>
        /// Copies the acceleration to the pawn, as in the walking state.
        /// </summary>
        protected virtual void ScriptedMove_ProcessMove( float DeltaTime, ref Vector3 NewAccel, ref Vector3 DeltaRot )
        {
            // Apply input to the pawn.
            if ( Controller.Pawn == null )
            {
                return;
            }

            Controller.Pawn.Acceleration = NewAccel;
        }

        protected bool ScriptedMove_IsInScriptedMove()
        {
            return true;
        }

        protected override void ScriptedMove_Update()
        {
        }
        
        protected override void ScriptedMove_FixedUpdate()
        {

        }
        
        /// <summary>
        /// Runs however the move ended, so the route always advances to NextSpot even if the spot
        /// was never reached. The pawn is also forced to stop walking.
        /// </summary>
        protected override void ScriptedMove_ExitState()
        {
            this.bCompleteScriptedMove = true;
            
            if (this.myAIController.RouteList != null)
            {
                this.myAIController.RouteList = this.myAIController.RouteList.NextSpot;
            }
            this.myAIController.ForcedStopWalking();
        }
        #endregion
        
        #region Default event - RoundEnded
        
        /// <summary>
        /// Queued commands are dropped when the round ends.
        /// </summary>
        protected override IEnumerator RoundEnded_EnterState()
        {
            if (null != this.myAIController)
            {
                this.myAIController.ResetCommandList();
            }

            this.Controller = this.Owner as NxController;

            yield break;
        }

        /// <summary>
        /// Polled each update; once the game has ended the controller moves to MatchOver.
        /// </summary>
        protected override void RoundEnded_Update()  
        {
            if (this.WorldInfo != null && this.WorldInfo.GameInfo != null && this.WorldInfo.GameInfo.bGameEnded)
                this.GotoState( EHHAIControllerState.MatchOver );
        }
        #endregion

        /// <summary>
        /// Drops reserved commands and aborts the running one. For summoned controllers it saves
        /// the pawn's LifeSpan and sets it to 0.0; BattlezoneEnd_ExitState puts the saved value
        /// back.
        /// </summary>
        protected virtual void BattlezoneEnd_EnterState()
        {
            if (null != this.myAIController)
            {
                this.myAIController.ResetReservedCommandList();

                NxAICommand cmd = this.myAIController.GetActiveCommand();
                if (null != cmd)
                    cmd.AbortCommand();
                
                if (this.myAIController.isSummonedController)
                {
                    this.SavedPawnLifeSpan = this.myAIController.Pawn.LifeSpan;
                    this.myAIController.Pawn.LifeSpan = 0.0f; // IMPORTANT
                }
            }
        }

        protected virtual void BattlezoneEnd_Update()
        {

        }
        
        /// <summary>
        /// Same steering as the walking state, so the AI keeps following its path during this
        /// state.
        /// </summary>
        protected virtual void BattlezoneEnd_PlayerMove(float DeltaTime)
        {
            if (Controller.Pawn == null)
                return;

            Vector3 prefixAccel = myAIController.hasPath ? MathHelperInternal.Normal2D(myAIController.NextDestinationLocation - this.Controller.PawnLocation) : Vector3.zero;

            prefixAccel = this.Controller.Pawn.AccelRate * prefixAccel.normalized;
            myAIController.ProcessMove(DeltaTime, prefixAccel, Vector3.zero);
        }

        protected virtual void BattlezoneEnd_ProcessMove(float DeltaTime, ref Vector3 NewAccel, ref Vector3 DeltaRot)
        {
            // Apply input to the pawn.
            if (Controller.Pawn == null)
            {
                return;
            }

            Controller.Pawn.Acceleration = NewAccel;
        }

        /// <summary>
        /// Restores the LifeSpan saved on entry. BossSpawnScene writes the same SavedPawnLifeSpan
        /// field, so entering one of these states while the other's saved value is pending would
        /// replace it.
        /// </summary>
        protected virtual void BattlezoneEnd_ExitState()
        {
            if (this.myAIController.isSummonedController)
            {
                this.myAIController.Pawn.LifeSpan = this.SavedPawnLifeSpan;
                this.SavedPawnLifeSpan = 0.0001f;
            }
        }

        
        /// <summary>
        /// The match-over hooks are empty here; HHAIPlayerControllerStateMachine replaces the enter
        /// coroutine.
        /// </summary>
        protected virtual IEnumerator MatchOver_EnterState()
        {
            yield break;
        }

        protected virtual void MatchOver_Update()
        {
        }

        protected virtual void MatchOver_ExitState()
        {
        }

        protected virtual void WaitingAtOutsideOfWorld_EnterState()
        {

        }

        protected virtual void WaitingAtOutsideOfWorld_Update()
        {

        }

        /// <summary>
        /// This waiting state reports the controller as outside the world.
        /// </summary>
        protected bool WaitingAtOutsideOfWorld_AtOutsideOfWorld()
        {
            return true;
        }

        protected virtual void WaitingAtOutsideOfWorld_ExitState()
        {

        }

        protected virtual void InPlayMakerScene_EnterState()
        {
        }

        protected virtual void InPlayMakerScene_Update()
        {
        }

        protected virtual void InPlayMakerScene_ExitState()
        {
        }

        /// <summary>
        /// LifeSpan of a summoned pawn held while BattlezoneEnd or BossSpawnScene is active.
        /// </summary>
        private float SavedPawnLifeSpan { get; set; }

        /// <summary>
        /// Pauses the active command rather than aborting it, so it can resume after the scene. A
        /// summoned pawn's LifeSpan is saved and set to 0.0, as in BattlezoneEnd.
        /// </summary>
        protected virtual void BossSpawnScene_EnterState()
        {
            NxAICommand cmd = this.myAIController.GetActiveCommand();

            if (null != cmd)
                cmd.Paused(null);

            if (this.myAIController.isSummonedController)
            {
                this.SavedPawnLifeSpan = this.myAIController.Pawn.LifeSpan;
                this.myAIController.Pawn.LifeSpan = 0.0f;
            }
        }

        protected bool BossSpawnScene_AtOutsideOfWorld()
        {
            return true;
        }

        protected virtual void BossSpawnScene_Update()
        {

        }

        /// <summary>
        /// Restores the summoned pawn's LifeSpan first, then resumes the command that was paused on
        /// entry.
        /// </summary>
        protected virtual void BossSpawnScene_ExitState()
        {
            if (this.myAIController.isSummonedController)
            {
                this.myAIController.Pawn.LifeSpan = SavedPawnLifeSpan;
                this.SavedPawnLifeSpan = 0.0001f;
            }

            NxAICommand cmd = this.myAIController.GetActiveCommand();

            if (null != cmd)
                cmd.Resumed(string.Empty);
        }

        /// <summary>
        /// Plays the entrance with local avoidance off. With a route, the pawn walks it until
        /// bMovingToRoute is cleared; otherwise the entrance special move plays and the coroutine
        /// waits until it stops. The state then pops itself.
        /// </summary>
        protected IEnumerator PlayerEnteranceScene_EnterState()
        {
            if (null != myAIController)
            {
                myAIController.bIgnoreLocaclAvoidance = true;
            }

            // myAIController is dereferenced here without a check, so this state expects a valid
            // owner.
            if (myAIController.RouteList != null)
            {
                myAIController.bMovingToRoute = true;
                myAIController.ScriptedMove(myAIController.RouteList);

                while (myAIController.bMovingToRoute)
                {
                    yield return null;
                }
            }
            else
            {
                myAIController.PlayEnteranceSM();

                while (myAIController.IsDoingSpecialMove(HHGamePawn.ESpecialMove.SM_Enterance))
                {
                    yield return null;
                }
            }

            PopState();

            yield break;
        }

        protected bool PlayerEnteranceScene_IsInScriptedMove()
        {
            return true;
        }

        /// <summary>
        /// Turns local avoidance back on and resets the attack counter used by UpdateAttackCounter.
        /// </summary>
        protected void PlayerEnteranceScene_ExitState()
        {
            if (null != myAIController)
            {
                myAIController.bIgnoreLocaclAvoidance = false;
                myAIController.ResetAttackCounter();
            }
        }

        /// <summary>
        /// Mirror of the entrance scene: walks the route or plays the exit special move, then pops.
        /// </summary>
        protected IEnumerator PlayerExitScene_EnterState()
        {
            if (null != myAIController)
            {
                myAIController.bIgnoreLocaclAvoidance = true;
            }

            if (myAIController.RouteList != null)
            {
                myAIController.bMovingToRoute = true;
                myAIController.ScriptedMove(myAIController.RouteList);

                while (myAIController.bMovingToRoute)
                {
                    yield return null;
                }
            }
            else
            {
                myAIController.PlayExitSM();

                while (myAIController.IsDoingSpecialMove(HHGamePawn.ESpecialMove.SM_Exit))
                {
                    yield return null;
                }
            }

            PopState();

            yield break;
        }

        protected bool PlayerExitScene_IsInScriptedMove()
        {
            return true;
        }

        /// <summary>
        /// Unlike the entrance exit handler, this one leaves the attack counter untouched.
        /// </summary>
        protected void PlayerExitScene_ExitState()
        {
            if (null != myAIController)
            {
                myAIController.bIgnoreLocaclAvoidance = false;
            }
        }

        protected virtual void WaitingAtOutsideOfArena_EnterState()
        {

        }

        protected virtual void WaitingAtOutsideOfArena_Update()
        {

        }

        /// <summary>
        /// This waiting state also reports the controller as outside the world.
        /// </summary>
        protected bool WaitingAtOutsideOfArena_AtOutsideOfWorld()
        {
            return true;
        }

        protected virtual void WaitingAtOutsideOfArena_ExitState()
        {
        }

        protected virtual void KAMIKAZE_EnterState()
        {
            this.myAIController.bIgnoreMaxSeeDistance = false;  // For Battlezone
            // Gives the pawn a self-destruct special move of type HSM_SelfDestruct.
            this.myAIController.myGamePawn.CreateSM<HSM_SelfDestruct>(HHGamePawn.ESpecialMove.SM_SelfDestruct);
        }

        /// <summary>
        /// Same steering as the walking state.
        /// </summary>
        protected void KAMIKAZE_PlayerMove(float DeltaTime)
        {
            if (Controller.Pawn == null)
                return;

            Vector3 prefixAccel = myAIController.hasPath ? MathHelperInternal.Normal2D(myAIController.NextDestinationLocation - this.Controller.PawnLocation) : Vector3.zero;

            prefixAccel = this.Controller.Pawn.AccelRate * prefixAccel.normalized;
            myAIController.ProcessMove(DeltaTime, prefixAccel, Vector3.zero);
        }

        protected void KAMIKAZE_ProcessMove(float DeltaTime, ref Vector3 NewAccel, ref Vector3 DeltaRot)
        {
            // Apply input to the pawn.
            if (Controller.Pawn == null)
            {
                return;
            }

            Controller.Pawn.Acceleration = NewAccel;
        }

        /// <summary>
        /// Decision step for the kamikaze state, gated by the pending command lists and the attack
        /// counter as in PlayerWalking_ExecuteWhatToDoNext. With an enemy and no bullet time, the
        /// controller runs Kamikaze. Otherwise it drops the enemy, which also happens when an enemy
        /// exists but bullet time is active.
        /// </summary>
        protected void KAMIKAZE_FixedUpdate()
        {
            if (null == this.myAIController || null == this.myAIController.Pawn)
                return;

            if (null != this.myAIController.CommandList || null != this.myAIController.ReservedCommandList)
                return;

            if (this.myAIController.UpdateAttackCounter())
            {
                this.myAIController.bIgnoreEnemyChange = true;

                if (null != this.myAIController.Enemy && !HHBulletTimeManager.IsActive())
                {
                    this.myAIController.Kamikaze();
                }
                else
                {
                    this.myAIController.LoseEnemy();
                }

                this.myAIController.bIgnoreEnemyChange = false;
            }
        }

        protected void KAMIKAZE_ExitState()
        {

        }
    }
}
