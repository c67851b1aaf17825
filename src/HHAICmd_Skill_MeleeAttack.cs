/*
 * Runs a melee attack as a coroutine, sized by cachedWeaponRange and
 * HHTeamGame.WithinVerticalMeleeAttackRange rather than a skill range. ProcessState selects an
 * enemy, aborts if commands are no longer executable, and attacks in place when
 * CanAttackEnoughClose passes. Otherwise it delegates the approach to
 * HHAICmd_MoveToEnemy.MoveToEnemy, passing this class's spot, range and attack methods as
 * callbacks. A finished move only counts as success when bWasFiring is set. Each exit sets Status
 * before popping or aborting the command.
 */
using System.Collections;
using UnityEngine;
using Telnolor.QuariTra;

namespace Telnolor.HiddenHeart
{
    public class HHAICmd_Skill_MeleeAttack : HHAICmd_Skill_Base
    {
        public HHAICmd_Skill_MeleeAttack()
        {
        }

        public override Vector3 FindBestSpotForAttack()
        {
            if (AIOwner != null)
            {
                // The spot search uses the weapon's reach and the vertical melee limit, so spots
                // fit the equipped weapon.
                return (AIOwner.FindBestSpotForAttack(AIOwner.Enemy, cachedWeaponRange, HHTeamGame.WithinVerticalMeleeAttackRange, AIOwner.defaultSpotDistance(Enemy)));
            }
            return Telnolor.Helper.NxHelper.outOfTheWay;
        }

        public override bool CanAttackEnoughClose(Telnolor.Core.NxActor Other)
        {
            if(AIOwner != null && Other != null)
            {
                // Requires the owner not to be too close (TooCloseToAttack with 0 as its second
                // argument) and to be within weapon and vertical melee range. Unlike the
                // skill-range commands, there is no overlap check.
                return !AIOwner.TooCloseToAttack(Other, 0) && AIOwner.CanAttackEnoughClose(Other, cachedWeaponRange, HHTeamGame.WithinVerticalMeleeAttackRange);
            }
            return (false);
        }
        /// <summary>
        /// Tests a candidate GoalLocation against the target's collision radius with the same
        /// weapon and vertical limits, without the too-close test.
        /// </summary>
        public override bool CanAttackEnoughClose(Telnolor.Core.NxActor Other, Vector3 GoalLocation)
        {
            if (AIOwner != null && Other != null)
            {
                return (AIOwner.CanAttackEnoughClose(GoalLocation, Other.GetCollisionRadius(), cachedWeaponRange, HHTeamGame.WithinVerticalMeleeAttackRange));
            }
            return (false);
        }

        protected override IEnumerator ProcessState()
        {
            // TryCount restarts at zero, so the ++TryCount <= 2 test passes on this single
            // attempt.
            TryCount = 0;
            if (AIOwner != null)
            {
                if (!AIOwner.HasValidEnemy())
                {
                    AIOwner.SelectEnemy(bOrderByPlayer);
                }
                // One frame passes after any enemy selection; the owner and enemy are then checked
                // again.
                yield return null;
                if (AIOwner != null && AIOwner.HasValidEnemy() && ++TryCount <= 2)
                {
                    // Losing executability aborts the command (Status Aborted) instead of reaching
                    // the Unknown exit.
                    if (!AIOwner.bCommandExecutable)
                    {
                        Status = EAICommandStatus.Aborted;
                        AbortCommand();
                        yield break;
                    }
                    if (CanAttackEnoughClose(AIOwner.Enemy))
                    {
                        // Polls each frame until the skill inventory allows an attack, then
                        // re-validates the enemy, which may have changed during the wait.
                        while (!SkillInventory.CanSpellSkill())
                        {
                            yield return null;
                        }
                        if (AIOwner != null && AIOwner.HasValidEnemy())
                        {
                            // A burrowed owner without a burrowed attack unburrows, and an
                            // unburrowed owner with one burrows. Each case blocks until
                            // bDoingUnburrow or bDoingBurrow clears before the attack is tried.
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
                            // A refused attack falls through to the Unknown exit.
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
                        // Waits out the pause that follows an accepted MoveToEnemy before reading
                        // ChildStatus.
                        while (bPaused)
                        {
                            yield return null;
                        }
                        // Success here needs both a Finished child and bWasFiring true, as set by
                        // ExecuteSpecialMove or SimpleBotFire. A finished move with bWasFiring
                        // false ends as Unknown.
                        if (ChildStatus == EAICommandStatus.Finished && bWasFiring)
                        {
                            // One frame passes before bDoingSkillAttack is first read; the command
                            // finishes only once it clears.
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
            // Every path that does not finish or abort pops the command with Status Unknown.
            Status = EAICommandStatus.Unknown;
            PopCommand();
        }

        /// <summary>
        /// Fires through AIOwner.BotFire(true) instead of the base special move. It skips the
        /// valid-enemy check and records its result in bWasFiring the same way.
        /// </summary>
        private bool SimpleBotFire()
        {
            if (AIOwner == null || !AIOwner.bCommandExecutable || !SkillInventory.CanSpellSkill())
            {
                return (false);
            }
            bWasFiring = AIOwner.BotFire(true);
            return (bWasFiring);
        }

        /// <summary>
        /// Guards against a missing owner, lost executability, no valid enemy or an unready skill,
        /// because MoveToEnemy can also call it. On failure it returns false without touching
        /// bWasFiring.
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
