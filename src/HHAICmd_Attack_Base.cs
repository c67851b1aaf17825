/*
 * Runs one attack order for an AI controller as a coroutine on the controller's command stack. The
 * static Attack factory picks a melee or ranged subclass from the controller's weapon flag, points
 * the controller at the target, and pushes the command with Order. ProcessState then fires at once
 * if the subclass range test passes. Otherwise it pushes a move-to-enemy child that gets this
 * command's spot search, range test and fire callback, and it waits for that child. A fire made
 * during the move is recorded in bWasFiring and decides success. The transition hooks let move
 * commands run on top of an attack, but never replace it.
 */
using System.Collections;
using Telnolor.QuariTra;

namespace Telnolor.HiddenHeart
{
	using NxActor = Telnolor.Core.NxActor;
	using NxGamePawn = Telnolor.Engine.NxGamePawn;
	using NxAICommand = Telnolor.Engine.Controller.NxAICommand;

    public abstract class HHAICmd_Attack_Base : HHAICmd_SpecialMove
    {
        /// <summary>
        /// The factories store the requested target here, but the attack loop reads AIOwner.Enemy,
        /// which Attack only updates when the target is a pawn.
        /// </summary>
        protected NxActor AttackTarget { get; set; }

        /// <summary>
        /// Holds the result of the last BotFire made through ExecuteSpecialMove. After a successful
        /// child move, the attack only counts as done when this is true.
        /// </summary>
        public bool bWasFiring;

        /// <summary>
        /// Only a successful attack resets the owner's attack counter, so failed or aborted
        /// commands leave it as it was.
        /// </summary>
        protected override void InternalPopped()
        {
            if (AIOwner != null && Status == EAICommandStatus.ACS_Success)
            {
                AIOwner.ResetAttackCounter();
            }

            base.InternalPopped();
        }

        public static bool Attack(HHAIController AI, NxActor InTarget)
        {
            return Attack(AI, InTarget, false, false);
        }

        /// <summary>
        /// Returns false without a controller or pawn; otherwise it returns whatever Order returns.
        /// InOrderBySystem goes straight to Order, while InOrderByPlayer is kept on the command and
        /// later passed to SelectEnemy and MoveToEnemy.
        /// </summary>
        public static bool Attack(HHAIController AI, NxActor InTarget, bool InOrderBySystem, bool InOrderByPlayer)
        {
            //Instantiate new class
            HHAICmd_Attack_Base NewCommand = null;

            if (AI == null || AI.Pawn == null)
                return false;

            // Only a pawn can become the enemy. For a non-pawn target the current enemy stays
            // unchanged, and the target lives only in AttackTarget.
            if (AI.Enemy != InTarget && InTarget as NxGamePawn != null)
            {
                AI.SetEnemy(InTarget as NxGamePawn);
            }

            //Check AI's ranged weapon status
            if (AI.bMeleeWeapon)
            {
                // The weapon flag picks the subclass, and so which range test and spot search
                // ProcessState will use.
                NewCommand = new HHAICmd_Attack_Melee();
            }
            else
            {
                NewCommand = new HHAICmd_Attack_Range();
            }

            //Push it on the stack
            if (NewCommand != null)
            {
                // Stores the player flag; the system flag is passed to Order.
                NewCommand.bOrderByPlayer = InOrderByPlayer;
                NewCommand.AttackTarget = InTarget;

                return AI.Order(NewCommand, InOrderBySystem);
            }

            return false;
        }

        /// <summary>
        /// The coroutine yields one frame at a time and always ends with a pop: success after a
        /// completed fire, failure on every other path.
        /// </summary>
        protected override IEnumerator ProcessState()
        {
            if (AIOwner != null)
            {
                // Asks for a new enemy only when the current one is invalid, then tests validity
                // again below.
                if (!AIOwner.HasValidEnemy())
                {
                    AIOwner.SelectEnemy(bOrderByPlayer);
                }

                if (AIOwner.HasValidEnemy())
                {
                    // The subclass override decides in-range; for melee this also rejects a pawn
                    // that is too close or overlapped.
                    if (CanAttackEnoughClose(AIOwner.Enemy))
                    {
                        //I can hit the target, stand still and fire at it
                        if (AIOwner.CanBurrow)
                        {
                            // Matches the burrow state to the attack before firing. A burrowed
                            // pawn without a burrowed attack unburrows, an exposed pawn that has
                            // one burrows, and each animation is waited out through its flag.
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

                        // The return value is ignored here; completion is judged only by waiting
                        // out bDoingAttack.
                        AIOwner.BotFire(true);

                        // bDoingAttack may not be set in the same frame as the fire call.
                        yield return null;

                        // Success is reported only once the attack flag clears, so
                        // CanOverrideCommandWith keeps blocking replacement until then.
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
                        //I can not attack this target, move to the enemy as closer as possible
                        if (HHAICmd_MoveToEnemy.MoveToEnemy(AIOwner, false, true, false, bOrderByPlayer, FindBestSpotForAttack, CanAttackEnoughClose, ExecuteSpecialMove))
                        {
                            // Execution stays here until the command is no longer paused, and only
                            // then is the child's result read.
                            while (bPaused)
                            {
                                yield return null;
                            }

                            // Reaching the spot is not enough: the move must have triggered
                            // ExecuteSpecialMove with a BotFire that returned true.
                            if (ChildStatus == EAICommandStatus.ACS_Success && bWasFiring)
                            {
                                yield return null;

                                while (bDoingAttack)
                                {
                                    yield return null;
                                }

                                Status = EAICommandStatus.ACS_Success;
                                PopCommand();

                                yield break;
                            }
                        }
                    }
                }
            }

            // Reached with no owner, no valid enemy, a refused MoveToEnemy, or a move that ended
            // without a successful fire.
            Status = EAICommandStatus.ACS_Failed;
            PopCommand();
        }

        /// <summary>
        /// Same as ExecuteSpecialMove except that it does not check for a valid enemy.
        /// </summary>
        private bool SimpleBotFire()
        {
            if (AIOwner == null || !AIOwner.bCommandExecutable)
                return false;

            bWasFiring = AIOwner.BotFire(true);
            return bWasFiring;
        }

        /// <summary>
        /// Passed to MoveToEnemy as its fire callback. It refuses when the owner cannot execute
        /// commands or has no valid enemy, and it stores the fire result in bWasFiring for
        /// ProcessState.
        /// </summary>
        public override bool ExecuteSpecialMove()
        {
            if (AIOwner == null || !AIOwner.bCommandExecutable || !AIOwner.HasValidEnemy())
                return false;

            bWasFiring = AIOwner.BotFire(true);
            return bWasFiring;
        }

        /// <summary>
        /// A move command may be pushed on top of an attack; every other command goes to the base
        /// rule.
        /// </summary>
        public override bool AllowTransitionTo(NxAICommand AttemptCommand)
        {
            if (AttemptCommand as HHAICmd_Move_Base != null)
            {
                return true;
            }

            return base.AllowTransitionTo(AttemptCommand);
        }

        /// <summary>
        /// Move commands can never replace an attack. Any other command can, but only while no
        /// attack is playing.
        /// </summary>
        public override bool CanOverrideCommandWith(NxAICommand NewCommand)
        {
            if (NewCommand as HHAICmd_Move_Base != null)
            {
            	return false;
            }

            return !bDoingAttack;
        }
    }
}
