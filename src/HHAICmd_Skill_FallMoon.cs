/*
 * Runs one use of a skill as a coroutine. ProcessState picks an enemy if there is none. It casts
 * on the spot when CanAttackEnoughClose says the enemy is in reach. Otherwise it hands movement to
 * HHAICmd_MoveToEnemy.MoveToEnemy, passing FindBestSpotForAttack, CanAttackEnoughClose and
 * ExecuteSpecialMove as callbacks. ExecuteSpecialMove fires the skill and stores the result in
 * bWasFiring. Every exit from ProcessState sets Status and then calls PopCommand or AbortCommand.
 */
using System.Collections;
using UnityEngine;
using Telnolor.QuariTra;

namespace Telnolor.HiddenHeart
{
    public class HHAICmd_Skill_FallMoon : HHAICmd_Skill_Base
    {
        public HHAICmd_Skill_FallMoon()
        {
        }

        /// <summary>
        /// Passes SkillRange for both range arguments, where the melee command passes the vertical
        /// melee limit as the second. The target is AIOwner.Enemy, while the distance hint comes
        /// from defaultSpotDistance on the inherited Enemy member.
        /// </summary>
        public override Vector3 FindBestSpotForAttack()
        {
            if (AIOwner != null)
            {
                return (AIOwner.FindBestSpotForAttack(AIOwner.Enemy, SkillRange, SkillRange, AIOwner.defaultSpotDistance(Enemy)));
            }
            // With no owner there is nothing to search from, so the NxHelper.outOfTheWay position
            // is returned.
            return Telnolor.Helper.NxHelper.outOfTheWay;
        }

        public override bool CanAttackEnoughClose(Telnolor.Core.NxActor Other)
        {
            if(AIOwner != null && Other != null)
            {
                // Being in reach is not enough: the cast is also refused while CheckOverlappedPawn
                // reports the owner's pawn as overlapped, so ProcessState takes the move branch
                // instead.
                return (AIOwner.CanAttackEnoughClose(Other, SkillRange, SkillRange) && !HHAIController.CheckOverlappedPawn(AIOwner.myGamePawn));
            }
            return (false);
        }

        /// <summary>
        /// Judges a GoalLocation rather than the owner's current position, allowing for the
        /// target's collision radius; unlike the one-argument form it has no overlap check.
        /// </summary>
        public override bool CanAttackEnoughClose(Telnolor.Core.NxActor Other, Vector3 GoalLocation)
        {
            if (AIOwner != null && Other != null)
            {
                return (AIOwner.CanAttackEnoughClose(GoalLocation, Other.GetCollisionRadius(), SkillRange, SkillRange));
            }
            return (false);
        }

        protected override IEnumerator ProcessState()
        {
            // TryCount restarts at zero on each run, so the ++TryCount <= 2 test below passes on
            // this single attempt.
            TryCount = 0;
            if (AIOwner != null)
            {
                if (!AIOwner.HasValidEnemy())
                {
                    AIOwner.SelectEnemy(bOrderByPlayer);
                }
                // One frame passes between selecting and re-checking the enemy; AIOwner is
                // null-checked again because it can change across a yield.
                yield return null;
                if (AIOwner != null && AIOwner.HasValidEnemy() && ++TryCount <= 2)
                {
                    // A command that can no longer execute is aborted, so Status reads Aborted
                    // rather than the Unknown of the final exit.
                    if (!AIOwner.bCommandExecutable)
                    {
                        Status = EAICommandStatus.Aborted;
                        AbortCommand();
                        yield break;
                    }
                    if (CanAttackEnoughClose(AIOwner.Enemy))
                    {
                        // Polls every frame until the skill is castable; the enemy is validated
                        // again afterwards because the wait can last many frames.
                        while (!SkillInventory.CanSpellSkill())
                        {
                            yield return null;
                        }
                        if (AIOwner != null && AIOwner.HasValidEnemy())
                        {
                            // Matches burrow state to the attack. A burrowed owner without a
                            // burrowed attack unburrows first, and an unburrowed owner with one
                            // burrows first; either way the cast waits for the animation flag to
                            // clear. Owners that cannot burrow go straight to the cast.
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
                            // If ExecuteSpecialMove refuses, control falls through to the Unknown
                            // exit at the end.
                            if (ExecuteSpecialMove())
                            {
                                while (bDoingSkillAttack)
                                {
                                    yield return null;
                                }
                                Status = EAICommandStatus.Finished;
                                PopCommand();
                                yield break;
                            }
                        }
                    }
                    else if (HHAICmd_MoveToEnemy.MoveToEnemy(AIOwner, false, true, false, bOrderByPlayer, FindBestSpotForAttack, CanAttackEnoughClose, ExecuteSpecialMove))
                    {
                        // Waits while this command is paused after MoveToEnemy accepted the move;
                        // ChildStatus is read only once the pause clears.
                        while (bPaused)
                        {
                            yield return null;
                        }
                        // This branch never calls ExecuteSpecialMove itself. After a Finished
                        // child it gives up one frame and then waits for bDoingSkillAttack to
                        // clear before finishing.
                        if (ChildStatus == EAICommandStatus.Finished)
                        {
                            yield return null;
                            while (bDoingSkillAttack)
                            {
                                yield return null;
                            }
                            Status = EAICommandStatus.Finished;
                            PopCommand();
                            yield break;
                        }
                    }
                }
            }
            // Reached when the owner is missing, no enemy is valid, the cast is refused, or the
            // move is not accepted or does not finish.
            Status = EAICommandStatus.Unknown;
            PopCommand();
        }

        /// <summary>
        /// Repeats the owner, executability, enemy and readiness checks because the method is also
        /// handed to MoveToEnemy as a callback. Any failed check returns false and leaves
        /// bWasFiring unchanged.
        /// </summary>
        public override bool ExecuteSpecialMove()
        {
            if (AIOwner == null || !AIOwner.bCommandExecutable || !AIOwner.HasValidEnemy() || !SkillInventory.CanSpellSkill())
            {
                return false;
            }
            // The base result is both stored in bWasFiring and returned.
            bWasFiring = base.ExecuteSpecialMove();
            return (bWasFiring);
        }
    }
}
