/*
 * Wrath of the Forest skill command whose range checks change shape with the skill archetype. With
 * a positive SeqInterval, vertical reach is limited to the melee band; otherwise it equals
 * SkillRange. ProcessState selects an enemy if none is valid. With a required target, it either
 * casts right away when already in range or hands the approach to HHAICmd_MoveToEnemy, passing its
 * own spot, range and cast callbacks. Without a required target, it first matches the burrow state
 * to the attack and then casts. Any break out of the loop ends in failure.
 */
using UnityEngine;
using System.Collections;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.Core;
using Telnolor.HiddenHeart;

namespace Telnolor.QuariTra
{
    public class HHAICmd_Skill_WrathoftheForest : HHAICmd_Skill_Base
    {
        /// <summary>
        /// Recomputed every time the command is pushed, from the current skill archetype.
        /// </summary>
        bool bSeqInterval {get; set;}
        protected override void InternalPushed()
        {
            base.InternalPushed();
            // With no archetype, the wider SkillRange-by-SkillRange checks are used.
            bSeqInterval = thisSkillInventoryArchetype != null ? thisSkillInventoryArchetype.SeqInterval > 0 : false;
        }

        public override Vector3 FindBestSpotForAttack()
        {
            if(AIOwner != null)
            {
                // Only the vertical limit changes between the two modes; with no owner the
                // out-of-the-way sentinel is returned.
                if(bSeqInterval)
                    return AIOwner.FindBestSpotForAttack(AIOwner.Enemy, SkillRange, HHTeamGame.WithinVerticalMeleeAttackRange, AIOwner.defaultSpotDistance(Enemy));
                return AIOwner.FindBestSpotForAttack(AIOwner.Enemy, SkillRange, SkillRange, AIOwner.defaultSpotDistance(Enemy));
            }
            return NxHelper.outOfTheWay;
        }

        public override bool CanAttackEnoughClose(NxActor Other)
        {
            if(AIOwner != null && Other != null)
            {
                // In range here means not too close, inside the horizontal and vertical limits,
                // and the pawn not overlapping another pawn.
                if(bSeqInterval)
                    return !AIOwner.TooCloseToAttack(Other) && AIOwner.CanAttackEnoughClose(Other, SkillRange, HHTeamGame.WithinVerticalMeleeAttackRange) &&
                        !HHAIController.CheckOverlappedPawn(AIOwner.myGamePawn);
                return !AIOwner.TooCloseToAttack(Other) && AIOwner.CanAttackEnoughClose(Other, SkillRange, SkillRange) &&
                    !HHAIController.CheckOverlappedPawn(AIOwner.myGamePawn);
            }
            return false;
        }

        /// <summary>
        /// Tests a candidate goal location rather than the pawn's current one, using the target's
        /// collision radius, so a move planner can judge spots before walking there.
        /// </summary>
        public override bool CanAttackEnoughClose(NxActor Other, Vector3 GoalLocation)
        {
            if(AIOwner != null && Other != null)
            {
                if (bSeqInterval)
                    return AIOwner.CanAttackEnoughClose(GoalLocation, Other.GetCollisionRadius(), SkillRange, HHTeamGame.WithinVerticalMeleeAttackRange);
                return AIOwner.CanAttackEnoughClose(GoalLocation, Other.GetCollisionRadius(), SkillRange, SkillRange);
            }
            return false;
        }

        protected override IEnumerator ProcessState()
        {
            // TryCount is reset here because the same command instance can be processed again.
            TryCount = 0;
            if(AIOwner != null)
            {
                if (!AIOwner.HasValidEnemy())
                    AIOwner.SelectEnemy(bOrderByPlayer);
                while (++TryCount <= 2)
                {
                    // && binds tighter than ||, so the loop stops when the owner is missing, or
                    // when a target is required but no valid enemy exists.
                    if (AIOwner == null || bRequireTarget && !AIOwner.HasValidEnemy())
                        break;
                    if (bRequireTarget)
                    {
                        if (AIOwner.bCommandExecutable && CanAttackEnoughClose(AIOwner.Enemy))
                        {
                            while (!SkillInventory.CanSpellSkill())
                            {
                                yield return null;
                            }
                            // Waiting for the cooldown can take many frames, so the owner and
                            // enemy are checked again before casting.
                            if (AIOwner == null || !AIOwner.HasValidEnemy())
                                break;
                            if (ExecuteSpecialMove())
                            {
                                while (bDoingSkillAttack)
                                {
                                    yield return null;
                                }
                                Status = NxAICommand.EAICommandStatus.Commandsucceeded;
                                this.PopCommand();
                                yield break;
                            }
                            break;

                        }
                        else
                        {
                            // MoveToEnemy gets this command's spot, range and cast methods as
                            // callbacks. When it returns true, this command waits until it is no
                            // longer paused and then reads ChildStatus to learn whether the
                            // approach succeeded.
                            if (HHAICmd_MoveToEnemy.MoveToEnemy(AIOwner, false, true, false, bOrderByPlayer, FindBestSpotForAttack, CanAttackEnoughClose, ExecuteSpecialMove))
                            {
                                while (bPaused)
                                {
                                    yield return null;
                                }
                                if (ChildStatus == NxAICommand.EAICommandStatus.Commandsucceeded)
                                {
                                    while (bDoingSkillAttack)
                                    {
                                        yield return null;
                                    }
                                    Status = NxAICommand.EAICommandStatus.Commandsucceeded;
                                    this.PopCommand();
                                    yield break;
                                }
                            }
                            break;
                        }
                    }
                    else if (AIOwner.bCommandExecutable)
                    {
                        while (!SkillInventory.CanSpellSkill())
                        {
                            yield return null;
                        }
                        if (AIOwner == null)
                            break;

                        // Burrow state is matched to the attack: a burrowed owner without a
                        // burrowed attack unburrows first, and an unburrowed owner with one
                        // burrows first, each waiting for its animation to finish.
                        if(AIOwner.CanBurrow)
                        {
                            if (AIOwner.bBurrowed && !AIOwner.HasBurrowedAttack)
                            {
                                AIOwner.PlayUnburrowAnimation();
                                while (AIOwner.bDoingUnburrow)
                                {
                                    yield return null;
                                }
                            }
                            else if (!AIOwner.bBurrowed && AIOwner.HasBurrowedAttack)
                            {
                                AIOwner.PlayBurrowAnimation();
                                while (AIOwner.bDoingBurrow)
                                {
                                    yield return null;
                                }
                            }
                        }

                        if (ExecuteSpecialMove())
                        {
                            while (bDoingSkillAttack)
                            {
                                yield return null;
                            }
                            Status = NxAICommand.EAICommandStatus.Commandsucceeded;
                            this.PopCommand();
                            yield break;
                        }
                        break;
                    }
                    else
                        break;
                }
            }
            // Every break ends here; unlike the summon commands, failure pops the command instead
            // of aborting it.
            Status = NxAICommand.EAICommandStatus.Commandfailed;
            this.PopCommand();
            yield break;
        }

        public override bool ExecuteSpecialMove ()
        {
            // The cast also needs a valid enemy, and this applies to the branch that does not
            // require a target as well.
            if(AIOwner == null || !AIOwner.bCommandExecutable || !AIOwner.HasValidEnemy() ||
                !SkillInventory.CanSpellSkill())
                return false;
            // The result is kept in bWasFiring as well as returned.
            bWasFiring = base.ExecuteSpecialMove ();
            return bWasFiring;
        }
    }
}
