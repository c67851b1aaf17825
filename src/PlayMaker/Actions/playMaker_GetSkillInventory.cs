/*
 * Asks the target pawn's inventory manager for a skill inventory in one chosen category and stores
 * the result in storeSkillInventory. SkillCategory selects which of the five Can...Skill queries
 * runs. sendEvent fires when the result is an HHSkillInventory. failedEvent fires otherwise,
 * including when the pawn is missing, flagged bDeleteMe or has no inventory manager. The action
 * finishes on every path, right after its event.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.Core;
using Telnolor.HiddenHeart;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.GamePawn")]
    public class playMaker_GetSkillInventory : FsmStateAction
    {
        /// <summary>
        /// Each member selects one query in the switch in OnEnter. Reset picks
        /// ESkillCat_AttackSkill.
        /// </summary>
        public enum ESkillCategory
        {
            ESkillCat_HealSkill,
            ESkillCat_DebuffSkill,
            ESkillCat_BuffSkill,
            ESkillCat_AttackSkill,
            ESkillCat_SummonSkill,
        }

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public ESkillCategory SkillCategory;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject targetPawn;

        //Return
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject storeSkillInventory;

        [UIHint(UIHint.FsmEvent)]
        public FsmEvent sendEvent;
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent failedEvent;

        public override void Reset()
        {
            targetPawn = null;
            storeSkillInventory = null;
            sendEvent = null;
            failedEvent = null;
            SkillCategory = ESkillCategory.ESkillCat_AttackSkill;
        }

        public override void OnEnter()
        {
            HHGamePawn targetActor = targetPawn.Value as HHGamePawn;
            // Checked before any query so the switch never calls through a null or deleting pawn.
            // On this path storeSkillInventory keeps its previous value.
            if (targetActor == null || targetActor.bDeleteMe || targetActor.myInvManager == null)
            {
                Fsm.Event(failedEvent);
                Finish();
                return;
            }
            // Every enum member has a case. A value outside the enum would write nothing, and the
            // check below would then judge the previous stored value.
            switch (SkillCategory)
            {
                case ESkillCategory.ESkillCat_HealSkill:
                    {
                        storeSkillInventory.Value = targetActor.myInvManager.CanHealSkill();
                    } break;
                case ESkillCategory.ESkillCat_DebuffSkill:
                    {
                        storeSkillInventory.Value = targetActor.myInvManager.CanDebuffSkill();
                    } break;
                case ESkillCategory.ESkillCat_BuffSkill:
                    {
                        storeSkillInventory.Value = targetActor.myInvManager.CanBuffSkill();
                    } break;
                case ESkillCategory.ESkillCat_AttackSkill:
                    {
                        storeSkillInventory.Value = targetActor.myInvManager.CanAttackSkill();
                    } break;
                case ESkillCategory.ESkillCat_SummonSkill:
                    {
                        storeSkillInventory.Value = targetActor.myInvManager.CanSummonSkill();
                    } break;
            }
            // The as-cast rejects both null and objects of other types, so a query that returns
            // null sends failedEvent.
            if (storeSkillInventory.Value as HHSkillInventory != null)
            {
                Fsm.Event(sendEvent);
            }
            else
            {
                Fsm.Event(failedEvent);
            }
            Finish();
        }
    }
}
