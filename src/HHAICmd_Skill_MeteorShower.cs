/*
 * Runs an area skill as a coroutine that can be cast with or without a target, depending on
 * bRequireTarget. With bRequireTarget false it casts where the owner stands, with no range test
 * and no movement. Otherwise it casts when CanAttackEnoughClose passes, or passes its spot, range
 * and attack callbacks to HHAICmd_MoveToEnemy.MoveToEnemy. ExecuteSpecialMove performs the cast
 * and records bWasFiring. Every exit sets Status before PopCommand.
 */
using System.Collections;
using UnityEngine;
using Telnolor.QuariTra;

namespace Telnolor.HiddenHeart
{
    public class HHAICmd_Skill_MeteorShower : HHAICmd_Skill_Base
    {
        public HHAICmd_Skill_MeteorShower()
        {
        }

        public override Vector3 FindBestSpotForAttack()
        {
            if (AIOwner != null)
            {
                // The spot search pairs SkillRange with the vertical melee limit, while the range
                // tests below pass SkillRange for both values.
                return (AIOwner.FindBestSpotForAttack(AIOwner.Enemy, SkillRange, HHTeamGame.WithinVerticalMeleeAttackRange, AIOwner.defaultSpotDistance(Enemy)));
            }
            return Telnolor.Helper.NxHelper.outOfTheWay;
        }

        public override bool CanAttackEnoughClose(Telnolor.Core.NxActor Other)
        {
            if (AIOwner != null && Other != null)
            {
                // Three conditions must hold: not too close (TooCloseToAttack with 0), within
                // SkillRange for both range values, and the owner's pawn not reported overlapped
                // by CheckOverlappedPawn.
                return (!AIOwner.TooCloseToAttack(Other, 0) && AIOwner.CanAttackEnoughClose(Other, SkillRange, SkillRange) && !HHAIController.CheckOverlappedPawn(AIOwner.myGamePawn));
            }
            return (false);
        }

        public override bool CanAttackEnoughClose(Telnolor.Core.NxActor Other, Vector3 GoalLocation)
        {
            if (AIOwner != null && Other != null)
            {
                // Judges a candidate GoalLocation with the target's collision radius and
                // SkillRange for both values, without the too-close or overlap tests.
                return (AIOwner.CanAttackEnoughClose(GoalLocation, Other.GetCollisionRadius(), SkillRange, SkillRange));
            }
            return (false);
        }

        protected override IEnumerator ProcessState()
        {
            // TryCount restarts at zero, so the ++TryCount <= 2 term passes on this attempt.
            TryCount = 0;
            if (AIOwner != null)
            {
                if (!AIOwner.HasValidEnemy())
                {
                    AIOwner.SelectEnemy(bOrderByPlayer);
                }
                // All entry gates sit in one test with no frame yielded after SelectEnemy. An
                // owner that cannot execute commands reaches the Unknown exit rather than
                // AbortCommand, and the enemy check applies only when bRequireTarget is set.
                if (++TryCount <= 2 && AIOwner != null && (!bRequireTarget || AIOwner.HasValidEnemy()) && AIOwner.bCommandExecutable)
                {
                    if (!bRequireTarget)
                    {
                        // Polls each frame until the skill is castable; only the owner is
                        // re-checked afterwards, not an enemy.
                        while (!SkillInventory.CanSpellSkill())
                        {
                            yield return null;
                        }
                        if (AIOwner != null)
                        {
                            // Aligns burrow state with the attack before casting. Example:
                            // burrowed and HasBurrowedAttack false means it plays the unburrow
                            // animation and waits for bDoingUnburrow to clear.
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
                            // ExecuteSpecialMove still requires a valid enemy, so with no enemy
                            // this untargeted path returns false and ends as Unknown.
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
                    else if (CanAttackEnoughClose(AIOwner.Enemy))
                    {
                        // In-range targeted casts wait for readiness and then cast directly; this
                        // branch does no burrow adjustment.
                        while (!SkillInventory.CanSpellSkill())
                        {
                            yield return null;
                        }
                        if (AIOwner != null && AIOwner.HasValidEnemy() && ExecuteSpecialMove())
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
                    else if (HHAICmd_MoveToEnemy.MoveToEnemy(AIOwner, false, true, false, bOrderByPlayer, FindBestSpotForAttack, CanAttackEnoughClose, ExecuteSpecialMove))
                    {
                        // Waits while paused after MoveToEnemy accepted the move, then reads
                        // ChildStatus.
                        while (bPaused)
                        {
                            yield return null;
                        }
                        // A Finished child leads to one frame's wait, then waiting for
                        // bDoingSkillAttack to clear; bWasFiring is not consulted here.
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
            // Reached when the owner is missing, a gate fails, the cast is refused, or the move is
            // not accepted or does not finish.
            Status = EAICommandStatus.Unknown;
            PopCommand();
        }

        /// <summary>
        /// Rejects the cast unless the owner exists, can execute, has a valid enemy and the skill
        /// is ready, whichever branch calls it. The base result is kept in bWasFiring.
        /// </summary>
        public override bool ExecuteSpecialMove()
        {
            if (AIOwner == null || !AIOwner.bCommandExecutable || !AIOwner.HasValidEnemy() || !SkillInventory.CanSpellSkill())
            {
                return false;
            }
            bWasFiring = base.ExecuteSpecialMove();
            return (bWasFiring);
        }
    }
}
