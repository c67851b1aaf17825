/*
 * Minion summon skill command. It waits until the skill can be cast, then tries the special move
 * up to three times within the same frame. On the first successful start it waits for the attack
 * to finish and succeeds; if none start, it fails through AbortCommand. Overrides and transitions
 * are refused.
 */
using UnityEngine;
using System.Collections;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart;

namespace Telnolor.QuariTra
{
    public class HHAICmd_Skill_SummonMinion : HHAICmd_Skill_Base
    {
        protected override IEnumerator ProcessState()
        {
            while (!SkillInventory.CanSpellSkill())
            {
                yield return null;
            }
            if (AIOwner == null)
            {
                Status = NxAICommand.EAICommandStatus.Commandaborted;
                this.PopCommand();
                yield break;
            }

            int TryCount = 3;
            // Starting at 3, the pre-decrement gives passes with 2, 1 and 0, so there are three
            // attempts in total.
            while (--TryCount >= 0)
            {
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
            }
            Status = NxAICommand.EAICommandStatus.Commandfailed;
            base.AbortCommand();

            yield break;
        }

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
