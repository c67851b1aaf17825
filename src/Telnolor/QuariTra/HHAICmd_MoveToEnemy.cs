/*
 * Moves an AI pawn toward its current enemy and, when allowed, attacks once it is close enough.
 * The static MoveToEnemy overloads check the controller, take a command from the pool, fill in its
 * settings and pass it to AI.Order. ProcessState then runs as a coroutine. It first burrows or
 * unburrows as the movement needs, then repeats passes that each pick a goal spot, attack at once
 * if already there, or request a path and follow it. While following the path it watches for a
 * firing chance, a changed target, enemy movement, arrival or a blocked step. MoveTriesRemaining
 * caps the number of passes; InternalPushed resets it, and InternalPopped stops walking and
 * interrupts any pending path search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telnolor;
using Telnolor.Core;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using UnityEngine;
using Telnolor.HiddenHeart;

namespace Telnolor.QuariTra
{
    /// <summary>
    /// A pooled command driven by the base class through InternalPushed, ProcessState,
    /// InternalResumed and InternalPopped; any value set on an earlier use stays until it is
    /// overwritten.
    /// </summary>
    public class HHAICmd_MoveToEnemy : HHAICmd_Move_Base
    {
        /// <summary>
        /// Counts outer passes of ProcessState. The check uses a post-decrement, so a start value
        /// of 10 allows passes at 10 through 1, and the eleventh check sees 0 and ends the command
        /// with Failure.
        /// </summary>
        private int MoveTriesRemaining = MoveRetryCount;
        private const int MoveRetryCount = 10;
        /// <summary>
        /// Squared 2D distance, so an enemy that moves 0.5 units or more from its snapshot makes
        /// the command plan again.
        /// </summary>
        private const float sqrRadius = 0.25f;
        /// <summary>
        /// Set while the command prepares or runs BotFire, including any burrow animation wait, so
        /// that CanOverrideCommandWith refuses replacement. It is cleared again when BotFire
        /// returns false.
        /// </summary>
        public bool bWasFiring;

        /// <summary>
        /// When true, firing is not checked while walking, a blocked step plans again without using
        /// a try, and InternalResumed keeps the command running.
        /// </summary>
        private bool bMustCompleteMove;

        //! 적의 마지막 포지션을 저장함
        private Vector3 LastEnemyLocation;

        //! AI가가진 마지막 적 정보
        private NxActor LastEnemy;

        /// <summary>
        /// Recomputed on every outer pass and shown by ToString.
        /// </summary>
        private Vector3 GoalLocation;

        //! 움직이는 도중에 발사를 허가할것인가
        private bool bAllowedToFire;

        //! 적과의 거리를 신경쓰지 않고 공격에 가장 적합한위치를 판단함
        private Func<Vector3> FindBestSpotForAttackDelegate;

        /// <summary>
        /// When set, it replaces CanAttackEnoughClose and switches attacking to the BotFire route
        /// instead of HHAICmd_Attack_Base.Attack.
        /// </summary>
        private Func<NxActor, bool> CanAttackEnoughCloseDelegate;

        /// <summary>
        /// Returns true when a shot was made, which ends the command with Success. If it is null
        /// while CanAttackEnoughCloseDelegate is set, being in range counts as Success without
        /// firing.
        /// </summary>
        private Func<bool> BotFire;

        public HHAICmd_MoveToEnemy()
            : base()
        {
            bAllowNewSameClassInstance = false;
            bReplaceActiveSameClassInstance = true;
        }

        /// <summary>
        /// The shorter overloads pass false for the order flags and null for every delegate.
        /// </summary>
        public static bool MoveToEnemy(HHAIController AI, bool bInCompleteMove, bool bInAllowedToFire)
        {
            return MoveToEnemy(AI, bInCompleteMove, bInAllowedToFire, false, false, null, null, null);
        }

        public static bool MoveToEnemy(HHAIController AI, bool bInCompleteMove, bool bInAllowedToFire, bool InOrderBySystem,
                                       bool InOrderByPlayer)
        {
            return MoveToEnemy(AI, bInCompleteMove, bInAllowedToFire, InOrderBySystem, InOrderByPlayer, null, null, null);
        }

        public static bool MoveToEnemy(HHAIController AI, bool bInCompleteMove, bool bInAllowedToFire, bool InOrderBySystem,
                                       bool InOrderByPlayer, Func<Vector3> FindBestSpotForAttackDelegate,
                                       Func<NxActor, bool> CanAttackEnoughCloseDelegate)
        {
            return MoveToEnemy(AI, bInCompleteMove, bInAllowedToFire, InOrderBySystem, InOrderByPlayer,
                               FindBestSpotForAttackDelegate, CanAttackEnoughCloseDelegate, null);
        }

        /// <summary>
        /// Rejects a missing AI or pawn, an AI that cannot move or has no valid enemy, and a player
        /// unit holding position unless the player gave the order. Otherwise it clears the hold,
        /// configures a pooled command and returns the result of AI.Order.
        /// </summary>
        public static bool MoveToEnemy(HHAIController AI, bool bInCompleteMove, bool bInAllowedToFire, bool InOrderBySystem,
                                       bool InOrderByPlayer, Func<Vector3> FindBestSpotForAttackDelegate,
                                       Func<NxActor, bool> CanAttackEnoughCloseDelegate, Func<bool> BotFire)
        {
            if (AI == null || AI.Pawn == null || !AI.bCanMovable
                || !AI.HasValidEnemy()
                || (AI.bIsPlayer && !InOrderByPlayer && AI.bHoldPosition))
            {
                return false;
            }

            // Each delegate is assigned even when null, so a reused instance cannot keep callbacks
            // from its previous order.
            var cmd = NxGameObjectPools.PickUpFromPool<HHAICmd_MoveToEnemy>();
            if (cmd != null)
            {
                AI.bHoldPosition = false;
                cmd.bOrderByPlayer = InOrderByPlayer;
                cmd.bMustCompleteMove = bInCompleteMove;
                cmd.bAllowedToFire = bInAllowedToFire;
                cmd.FindBestSpotForAttackDelegate = FindBestSpotForAttackDelegate;
                cmd.CanAttackEnoughCloseDelegate = CanAttackEnoughCloseDelegate;
                cmd.BotFire = BotFire;
                return AI.Order(cmd, InOrderBySystem);
            }

            return false;
        }

        /// <summary>
        /// Pooled instances are reused, so the retry budget and firing flag must be restored each
        /// time the command is pushed.
        /// </summary>
        protected override void InternalPushed()
        {
            MoveTriesRemaining = MoveRetryCount;
            bWasFiring = false;
        }

        /// <summary>
        /// Stops the pawn and marks the path request as interrupted; ProcessState's wait loop and
        /// post-search check abort when they see bInterrupt.
        /// </summary>
        protected override void InternalPopped()
        {
            if (AIOwner != null)
            {
                AIOwner.ForcedStopWalking();
            }

            if (PathInfo != null)
            {
                PathInfo.bInterrupt = true;
            }

            // True for every status other than Success, so both Aborted and Failure count as a
            // failed move.
            bFailedToMoveToEnemy = (Status != NxAICommand.EAICommandStatus.Success);
        }

        /// <summary>
        /// When finishing the move is optional, resuming after another command ends this one with
        /// that command's status instead of continuing the walk.
        /// </summary>
        protected override void InternalResumed(string OldCommandName)
        {
            if (!bMustCompleteMove)
            {
                Status = ChildStatus;
                PopCommand(this);
            }
        }

        /// <summary>
        /// Refuses any replacement while an attack is being prepared or fired, so a burrow wait or
        /// BotFire call is not cut off.
        /// </summary>
        public override bool CanOverrideCommandWith(NxAICommand NewCommand)
        {
            if (bWasFiring)
                return false;

            return base.CanOverrideCommandWith(NewCommand);
        }

        /// <summary>
        /// Targets the enemy's near edge on x: one collision radius from its centre on the owner's
        /// side. Example: enemy x 10, owner x 4, radius 1 gives x 9. If that spot is unreachable,
        /// it tries y offsets of +d, -d, +2d and -2d, where d is overlapDepth. It returns
        /// outOfTheWay when there is no enemy or owner, which ProcessState treats as a reason to
        /// abort.
        /// </summary>
        public override Vector3 FindBestSpotForAttack()
        {
            if (LastEnemy == null || AIOwner == null)
            {
                // This sentinel value is what ProcessState compares GoalLocation against to detect
                // that no spot exists.
                return NxHelper.outOfTheWay;
            }

            var enemyBestLocation = LastEnemy.Location;
            if (LastEnemy.Location.x < AIOwner.Location.x)
            {
                enemyBestLocation.x = LastEnemy.Location.x + LastEnemy.GetCollisionRadius();
            }
            else
            {
                enemyBestLocation.x = LastEnemy.Location.x - LastEnemy.GetCollisionRadius();
            }

            if (AIOwner.CanReachDestination(enemyBestLocation))
            {
                return enemyBestLocation;
            }

            // 유닛겹침회피
            enemyBestLocation.y = LastEnemy.Location.y + HHTeamGame.overlapDepth;
            if (AIOwner.CanReachDestination(enemyBestLocation))
            {
                return enemyBestLocation;
            }

            enemyBestLocation.y = LastEnemy.Location.y - HHTeamGame.overlapDepth;
            if (AIOwner.CanReachDestination(enemyBestLocation))
            {
                return enemyBestLocation;
            }

            enemyBestLocation.y = LastEnemy.Location.y + HHTeamGame.overlapDepth + HHTeamGame.overlapDepth;
            if (AIOwner.CanReachDestination(enemyBestLocation))
            {
                return enemyBestLocation;
            }

            enemyBestLocation.y = LastEnemy.Location.y - HHTeamGame.overlapDepth - HHTeamGame.overlapDepth;
            if (AIOwner.CanReachDestination(enemyBestLocation))
            {
                return enemyBestLocation;
            }

            // If no candidate was reachable, the last one tried, at -2d on y, is returned without
            // a reachability check.
            return enemyBestLocation;
        }

        public override bool CanAttackEnoughClose(NxActor Other)
        {
            // Requires the weapon to be ready, the enemy not too close and attackable, and the
            // owner's pawn not overlapping another pawn.
            return AIOwner != null && AIOwner.ReadyToFire() && !AIOwner.TooCloseToAttack(Other)
                   && AIOwner.CanAttack(Other) && !HHAIController.CheckOverlappedPawn(AIOwner.myGamePawn);
        }

        protected override IEnumerator ProcessState()
        {
            // Cleared at the start so a failure from an earlier use of this pooled instance is not
            // carried over.
            bFailedToMoveToEnemy = false;
            if (AIOwner == null || !AIOwner.bCanMovable || !AIOwner.HasValidEnemy())
            {
                Status = NxAICommand.EAICommandStatus.Aborted;
                AbortCommand();
                yield break;
            }

            // Matches burrow state to the movement: a burrowed unit without a burrowed move
            // unburrows, and an unburrowed unit with one burrows. Each animation is waited out
            // frame by frame, and the owner and enemy are checked again afterward because they can
            // change during the wait.
            if (AIOwner.CanBurrow)
            {
                if (AIOwner.bBurrowed)
                {
                    if (!AIOwner.HasBurrowedMove)
                    {
                        AIOwner.PlayUnburrowAnimation();

                        while (AIOwner.bDoingUnburrow)
                        {
                            yield return null;
                        }

                        if (AIOwner == null || !AIOwner.bCanMovable || !AIOwner.HasValidEnemy())
                        {
                            Status = NxAICommand.EAICommandStatus.Aborted;
                            AbortCommand();
                            yield break;
                        }
                    }
                }
                else if (AIOwner.HasBurrowedMove)
                {
                    AIOwner.PlayBurrowAnimation();

                    while (AIOwner.bDoingBurrow)
                    {
                        yield return null;
                    }

                    if (AIOwner == null || !AIOwner.bCanMovable || !AIOwner.HasValidEnemy())
                    {
                        Status = NxAICommand.EAICommandStatus.Aborted;
                        AbortCommand();
                        yield break;
                    }
                }
            }

            // The target is fixed here; if the controller later switches enemy, the command aborts
            // rather than following the new one.
            LastEnemy = AIOwner.Enemy;

            for (;;)
            {
                // Yields at the top, so every pass, including a retry after a failed attack at the
                // goal, waits a frame.
                yield return null;

                if (MoveTriesRemaining-- <= 0)
                {
                    Status = NxAICommand.EAICommandStatus.Failure;
                    PopCommand();
                    yield break;
                }

                // Reset first so that if a delegate call throws, no goal from the previous pass is
                // left behind.
                GoalLocation = NxHelper.outOfTheWay;
                if (FindBestSpotForAttackDelegate != null)
                {
                    GoalLocation = FindBestSpotForAttackDelegate();
                }
                else
                {
                    GoalLocation = FindBestSpotForAttack();
                }

                if (GoalLocation == NxHelper.outOfTheWay)
                {
                    Status = NxAICommand.EAICommandStatus.Aborted;
                    AbortCommand();
                    yield break;
                }

                // Snapshot used by the follow loop to notice that the enemy has moved.
                LastEnemyLocation = LastEnemy.Location;

                // Already within stopping distance, the pawn snaps to the goal. Without firing
                // permission the move counts as Success. If the attack check fails, the pass ends
                // with continue and the next pass uses another try, so the unit can wait in place
                // until the budget runs out.
                if ((GoalLocation - AIOwner.Pawn.Location).sqrMagnitude <= HHTeamGame.sqrStoppingDistance)
                {
                    AIOwner.Pawn.SetLocation(GoalLocation);
                    AIOwner.SetLocation(GoalLocation);
                    if (bAllowedToFire)
                    {
                        if (CanAttackEnoughCloseDelegate != null)
                        {
                            if (CanAttackEnoughCloseDelegate(LastEnemy))
                            {
                                if (BotFire != null)
                                {
                                    // Set before the burrow wait so that a replacement is refused
                                    // during the animation as well.
                                    bWasFiring = true;
                                    if (AIOwner.CanBurrow)
                                    {
                                        if (AIOwner.bBurrowed)
                                        {
                                            if (!AIOwner.HasBurrowedAttack)
                                            {
                                                AIOwner.PlayUnburrowAnimation();
                                                while (AIOwner.bDoingUnburrow)
                                                {
                                                    yield return null;
                                                }
                                            }
                                        }
                                        else if (AIOwner.HasBurrowedAttack)
                                        {
                                            AIOwner.PlayBurrowAnimation();
                                            while (AIOwner.bDoingBurrow)
                                            {
                                                yield return null;
                                            }
                                        }
                                    }

                                    if (BotFire())
                                    {
                                        Status = NxAICommand.EAICommandStatus.Success;
                                        PopCommand();
                                        yield break;
                                    }
                                    // A failed shot leaves the loop running, so a later pass can
                                    // try again.
                                    bWasFiring = false;
                                }
                                else
                                {
                                    Status = NxAICommand.EAICommandStatus.Success;
                                    PopCommand();
                                    yield break;
                                }
                            }
                        }
                        else
                        {
                            if (CanAttackEnoughClose(LastEnemy))
                            {
                                // Success is reported after calling Attack, whatever Attack itself
                                // returns.
                                HHAICmd_Attack_Base.Attack(AIOwner, AIOwner.Enemy);
                                Status = NxAICommand.EAICommandStatus.Success;
                                PopCommand();
                                yield break;
                            }
                        }
                    }
                    else
                    {
                        Status = NxAICommand.EAICommandStatus.Success;
                        PopCommand();
                        yield break;
                    }

                    continue;
                }

                // The path search finishes over later frames, so the result is polled through
                // bFoundPath below.
                PathInfo = AIOwner.FindPath(GoalLocation);
                if (PathInfo == null)
                {
                    Status = NxAICommand.EAICommandStatus.Aborted;
                    AbortCommand();
                    yield break;
                }

                while (!PathInfo.bFoundPath)
                {
                    yield return null;

                    // Aborts while waiting if the owner stops being able to move, loses its enemy,
                    // or the request is interrupted by InternalPopped.
                    if (AIOwner == null || !AIOwner.bCanMovable || PathInfo.bInterrupt || !AIOwner.HasValidEnemy())
                    {
                        Status = NxAICommand.EAICommandStatus.Aborted;
                        AbortCommand();
                        yield break;
                    }
                }

                // A finished search with no points is treated the same as an interrupted one.
                if (PathInfo.bInterrupt || PathInfo.PathResult.Count == 0)
                {
                    Status = NxAICommand.EAICommandStatus.Aborted;
                    AbortCommand();
                    yield break;
                }

                // The enemy may have changed during the path wait, so it is compared with
                // LastEnemy before the path is applied.
                if (AIOwner.bCanMovable && AIOwner.Enemy == LastEnemy && AIOwner.HasValidEnemy())
                {
                    AIOwner.SetPath(PathInfo);
                    AIOwner.MoveTarget = LastEnemy;
                    AIOwner.SetMoveTo(AIOwner.NextDestinationLocation);
                }
                else
                {
                    Status = NxAICommand.EAICommandStatus.Aborted;
                    AbortCommand();
                    yield break;
                }

                // Follow loop: each break returns to the outer loop, which uses a try and plans
                // again from scratch.
                for (;;)
                {
                    yield return null;

                    // bDeleteMe on the enemy ends the chase even while the controller still points
                    // at it.
                    if (AIOwner == null || !AIOwner.bCanMovable || LastEnemy == null || LastEnemy.bDeleteMe)
                    {
                        Status = NxAICommand.EAICommandStatus.Aborted;
                        AbortCommand();
                        yield break;
                    }

                    // Firing while walking happens only when the move need not be completed, so a
                    // forced move is never cut short by an attack.
                    if (!bMustCompleteMove && bAllowedToFire)
                    {
                        if (CanAttackEnoughCloseDelegate != null)
                        {
                            if (CanAttackEnoughCloseDelegate(LastEnemy))
                            {
                                if (BotFire == null)
                                {
                                    Status = NxAICommand.EAICommandStatus.Success;
                                    PopCommand();
                                    yield break;
                                }

                                bWasFiring = true;
                                if (AIOwner.CanBurrow)
                                {
                                    if (AIOwner.bBurrowed)
                                    {
                                        if (!AIOwner.HasBurrowedAttack)
                                        {
                                            AIOwner.PlayUnburrowAnimation();
                                            while (AIOwner.bDoingUnburrow)
                                            {
                                                yield return null;
                                            }
                                        }
                                    }
                                    else if (AIOwner.HasBurrowedAttack)
                                    {
                                        AIOwner.PlayBurrowAnimation();
                                        while (AIOwner.bDoingBurrow)
                                        {
                                            yield return null;
                                        }
                                    }
                                }

                                if (BotFire())
                                {
                                    Status = NxAICommand.EAICommandStatus.Success;
                                    PopCommand();
                                    yield break;
                                }
                                bWasFiring = false;
                            }
                        }
                        else
                        {
                            if (CanAttackEnoughClose(LastEnemy))
                            {
                                HHAICmd_Attack_Base.Attack(AIOwner, AIOwner.Enemy);
                                Status = NxAICommand.EAICommandStatus.Success;
                                PopCommand();
                                yield break;
                            }
                        }
                    }

                    //타겟이 바뀌었으니 진행을 그만해야함
                    if (LastEnemy != AIOwner.Enemy)
                    {
                        Status = NxAICommand.EAICommandStatus.Aborted;
                        AbortCommand();
                        yield break;
                    }

                    //적이 움직였으니 검사해서 다시 판단해야함
                    if (MathHelperInternal.SizeSquared2D(LastEnemyLocation - LastEnemy.Location) >= sqrRadius)
                    {
                        // Returning to the outer pass uses a try and picks a new goal around the
                        // enemy's new position.
                        break;
                    }

                    // Read once so that both arrival checks below use the same waypoint.
                    var LastInternmediatePoint = AIOwner.NextDestinationLocation;
                    // At the goal with firing allowed and tries left, breaking lets the next pass
                    // fall into the in-range branch and attempt the attack; otherwise arrival
                    // alone is Success.
                    if (AIOwner.ReachedDestination(GoalLocation))
                    {
                        AIOwner.Pawn.SetLocation(GoalLocation);
                        AIOwner.SetLocation(GoalLocation);
                        if (bAllowedToFire && MoveTriesRemaining > 0)
                        {
                            break;
                        }
                        Status = NxAICommand.EAICommandStatus.Success;
                        PopCommand();
                        yield break;
                    }

                    // Reaching a waypoint with no path left counts as arriving; with path left, it
                    // steers to the next point.
                    if (AIOwner.ReachedDestination(LastInternmediatePoint))
                    {
                        if (!AIOwner.hasPath)
                        {
                            AIOwner.Pawn.SetLocation(LastInternmediatePoint);
                            AIOwner.SetLocation(LastInternmediatePoint);
                            if (bAllowedToFire && MoveTriesRemaining > 0)
                            {
                                break;
                            }
                            Status = NxAICommand.EAICommandStatus.Success;
                            PopCommand();
                            yield break;
                        }
                        else
                        {
                            AIOwner.SetMoveTo(AIOwner.NextDestinationLocation);
                        }
                    }
                    else if (!AIOwner.CanReachDestination(AIOwner.NextDestinationLocation))
                    {
                        // The increment cancels the decrement of the next pass, so a forced move
                        // plans again after each blocked step without using up the budget.
                        // Example: 3 becomes 4, and the next check brings it back to 3.
                        if (bMustCompleteMove)
                        {
                            MoveTriesRemaining++;
                            break;
                        }

                        if (bAllowedToFire && MoveTriesRemaining > 0)
                        {
                            break;
                        }

                        // A blocked step with no firing retry available ends as Success, not
                        // Failure.
                        Status = NxAICommand.EAICommandStatus.Success;
                        PopCommand();
                        yield break;
                    }
                    // Together with the yield at the top of the loop, this makes each follow
                    // iteration that reaches the end wait two frames.
                    yield return null;
                }
            }
        }

        public override string ToString()
        {
            // Adds the enemy's instance ID and the current goal only when an enemy exists;
            // otherwise it returns the base text alone.
            if (AIOwner != null && AIOwner.Enemy != null)
            {
                return String.Format("[{0}]({1}) Goal - {2}",
                                     base.ToString(), AIOwner.Enemy.GetInstanceID(), GoalLocation);
            }
            return base.ToString();
        }
    }
}
