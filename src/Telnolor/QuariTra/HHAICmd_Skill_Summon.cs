/*
 * Boss summon skill command. Only a boss controller may run it; any other owner fails at once.
 * ProcessState waits until the skill can be cast and performs the summon move. It then plays the
 * exit move, parks the boss outside the world, waits half a second of dilated time and then until
 * the boss's summoned squad is empty, brings the boss back and plays the entrance move. The exit
 * and entrance stages are skipped when their move cannot start, and the command still succeeds
 * once the summon has run. Overrides and transitions are refused, so once pushed it runs until it
 * pops itself.
 */
using UnityEngine;
using System.Collections;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.Core;
using Telnolor.HiddenHeart;

namespace Telnolor.QuariTra
{
    public class HHAICmd_Skill_Summon : HHAICmd_Skill_Base
    {
        protected override void InternalPushed()
        {
            // A non-boss owner marks the command failed and aborts it instead of starting the base
            // skill setup.
            if(AIOwner as HHAIBossController != null)
                base.InternalPushed();
            else
            {
                Status = NxAICommand.EAICommandStatus.Commandfailed;
                base.AbortCommand();
            }
        }

        /// <summary>
        /// Typed view of the owner; it is null when the owner is not a boss controller.
        /// </summary>
        public HHAIBossController AIBossController
        {
            get { return AIOwner as HHAIBossController;}
        }

        /// <summary>
        /// The result tells the caller whether the entrance move started and whether there is a
        /// bDoingEnterance flag to wait on.
        /// </summary>
        public bool ExecuteEnteranceSpecialMove()
        {
            if(myGamePawn != null && myGamePawn.CanDoSpecialMove(HHGamePawn.ESpecialMove.SM_Enterance))
            {
                myGamePawn.DoSpecialMove(HHGamePawn.ESpecialMove.SM_Enterance);
                return true;
            }
            return false;
        }

        public bool ExecuteExitSpecialMove()
        {
            if (myGamePawn != null && myGamePawn.CanDoSpecialMove(HHGamePawn.ESpecialMove.SM_Exit))
            {
                myGamePawn.DoSpecialMove(HHGamePawn.ESpecialMove.SM_Exit);
                return true;
            }
            return false;
        }

        protected override IEnumerator ProcessState()
        {
            while(!SkillInventory.CanSpellSkill())
            {
                yield return null;
            }
            if (AIOwner == null)
            {
                Status = NxAICommand.EAICommandStatus.Commandaborted;
                this.PopCommand();
                yield break;
            }
            if (ExecuteSpecialMove())
            {

                while (bDoingSummon)
                {
                    yield return null;
                }
                if (ExecuteExitSpecialMove())
                {
                    while (bDoingExit)
                    {
                        yield return null;
                    }
                    if(AIOwner != null)
                        AIOwner.WaitingAtOutsideOfWorld();
                    // Time is scaled by the boss's CustomTimeDilation; at a dilation of 0.5 the
                    // 0.5 threshold takes about one real second.
                    float waitForReady = 0;
                    while(waitForReady < 0.5f)
                    {
                        waitForReady += Time.deltaTime * AIBossController.CustomTimeDilation;
                        yield return null;
                    }
                    // The boss stays parked until no summoned squad member remains, or until the
                    // boss controller or its squad list is gone.
                    while(AIBossController != null && 
                        AIBossController.SummonedSquad != null && AIBossController.SummonedSquad.Count > 0)
                    {
                        yield return null;
                    }
                    if(AIOwner != null)
                        AIOwner.RetrunFromOutsideOfWorld();

                    if (ExecuteEnteranceSpecialMove())
                    {
                        while (bDoingEnterance)
                        {
                            yield return null;
                        }
                    }
                }

                // Success is reported even when the exit move could not start and the boss never
                // left the world.
                Status = NxAICommand.EAICommandStatus.Commandsucceeded;
                this.PopCommand();
                yield break;

            }
            // Reached only when the summon move itself could not start.
            Status = NxAICommand.EAICommandStatus.Commandfailed;
            base.AbortCommand();

            yield break;
        }

        /// <summary>
        /// Returns false for every command, so nothing can replace a running summon.
        /// </summary>
        public override bool CanOverrideCommandWith(NxAICommand NewCommand)
        {
            return false;
        }

        public override bool AllowTransitionTo(NxAICommand AttemptCommand)
        {
            return false;
        }
    }
}
