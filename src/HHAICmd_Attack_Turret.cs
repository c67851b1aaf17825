/*
 * Attack command for a controller that fires from where it stands without moving toward the
 * target. TurretAttack only pushes it when the enemy can already be attacked. ProcessState then
 * retries for a limited number of frames, fixing the burrow state each frame, and fires once
 * CanAttack passes. It ends with success after the attack flag clears, or aborts when the rounds
 * run out or no valid enemy remains.
 */
using System.Collections;

using UnityEngine;

namespace Telnolor.HiddenHeart
{
    using NxActor = Telnolor.Core.NxActor;

    public class HHAICmd_Attack_Turret : HHAICmd_Attack_Base
    {
        /// <summary>
        /// There are three outer rounds (i = 2, 1, 0). Each inner loop pre-decrements from 10, so
        /// it makes 9 tries, and each failed try yields one frame. That gives at most 27 waiting
        /// frames, not counting burrow animations.
        /// </summary>
        protected override IEnumerator ProcessState()
        {
            //Abort after several rounds without a chance to attack
            for (int i = 2; i >= 0; i--)
            {
                if (!AIOwner.HasValidEnemy())
                {
                    AIOwner.SelectEnemy(bOrderByPlayer);
                }

                // If no valid enemy can be found, the loop breaks at once and the command aborts
                // instead of using its remaining rounds.
                if (AIOwner != null && AIOwner.HasValidEnemy())
                {
                    int tempFireCount = 10;
                    while (--tempFireCount > 0)
                    {
                        // This uses the same burrow alignment as the base attack, repeated before
                        // every try because the state can change while waiting.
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

                        if (AIOwner.CanAttack(AIOwner.Enemy))
                        {
                            // Once fired, the command waits only for the attack flag and then pops
                            // with success.
                            AIOwner.BotFire(true);

                            while (bDoingAttack)
                            {
                                yield return null;
                            }

                            Status = EAICommandStatus.ACS_Success;
                            PopCommand();

                            yield break;
                        }
                        else
                        {
                            yield return null;
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            // Every non-firing exit ends as aborted rather than failed.
            Status = EAICommandStatus.ACS_Aborted;
            AbortCommand();
        }

        public static bool TurretAttack(HHAIController AI, NxActor InTarget)
        {
            return TurretAttack(AI, InTarget, false, false);
        }

        /// <summary>
        /// Unlike Attack, this refuses up front when the current enemy cannot be attacked, because
        /// the command never moves to improve its position. The check uses AI.Enemy after any
        /// update from a pawn target.
        /// </summary>
        public static bool TurretAttack(HHAIController AI, NxActor InTarget, bool InOrderBySystem, bool InOrderByPlayer)
        {
            if (AI == null || AI.Pawn == null)
                return false;

            if (AI.Enemy != InTarget && InTarget as Telnolor.Engine.NxGamePawn != null)
            {
                AI.SetEnemy(InTarget as Telnolor.Engine.NxGamePawn);
            }

            if (!AI.CanAttack(AI.Enemy))
                return false;

            //Instantiate new class
            HHAICmd_Attack_Turret NewCommand = new HHAICmd_Attack_Turret();

            //Push it on the stack
            if (NewCommand != null)
            {
                // Stores the player flag.
                NewCommand.bOrderByPlayer = InOrderByPlayer;
                NewCommand.AttackTarget = InTarget;

                return AI.Order(NewCommand, InOrderBySystem);
            }

            return false;
        }
    }
}
