/*
 * PlayMaker state actions that let an FSM command an HHAIController held in an object variable.
 * Each command's OnEnter marks the action finished and casts its variables. It then calls a static
 * command helper and sends sendEvent if the helper returns true. It sends failedEvent if the
 * helper returns false or a variable holds the wrong type. The base action's OnEnter does nothing.
 */
using UnityEngine;


using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;


using HutongGames.PlayMaker;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.AICommand")]
    public class playMaker_AICommand : FsmStateAction
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmObject ownerController;

        [UIHint(UIHint.FsmEvent)]
        public FsmEvent sendEvent;
        
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent failedEvent;

        /// <summary>
        /// Puts the owner field into variable mode and clears both events, which subclasses extend
        /// through base.Reset().
        /// </summary>
        public override void Reset()
        {
            ownerController = new FsmObject();
            ownerController.UseVariable = true;

            sendEvent = null;
            failedEvent = null;
        }

        /// <summary>
        /// Empty, and it does not call Finish. The subclasses override it without calling it.
        /// </summary>
        public override void OnEnter()
        {
        }
    }

    #region Move
    [ActionCategory("HiddenHeart.AICommand")]
    public abstract class playMaker_AICmd_Move_Base : playMaker_AICommand
    {
    }

    #region MoveToGoal
    /// <summary>
    /// HHAI가 Goal로 이동한다.
    /// </summary>
    [ActionCategory("HiddenHeart.AICommand")]
    public class playMaker_MoveToGoal : playMaker_AICmd_Move_Base
    {
        [RequiredField]
        [UIHint(UIHint.FsmVector3)]
        public FsmVector3 targetLocation;

        public override void Reset()
        {
            base.Reset();

            // Left null by Reset. OnEnter reads targetLocation.Value, so the field must be
            // assigned in the editor.
            targetLocation = null;
        }

        public override void OnEnter()
        {
            // Marking the action finished first means it runs once per state entry, whatever the
            // outcome; the events are sent afterwards.
            base.Finish();

            HHAIController ownerHHAIController = ownerController.Value as HHAIController;

            if (ownerHHAIController != null)
            {
                // The helper's boolean result alone picks the event; the null and flag arguments
                // are passed as they stand.
                if (HHAICmd_MoveToGoal.MoveToGoal(ownerHHAIController, targetLocation.Value, null, true, false))
                {
                    Fsm.Event(sendEvent);
                }
                else
                {
                    Fsm.Event(failedEvent);
                }
            }
            else
            {
                Fsm.Event(failedEvent);
            }
        }
    }
    #endregion

    #region MoveToRoute
    /// <summary>
    /// HHAI가 지정된 Route를 걷는다.
    /// </summary>
    [ActionCategory("HiddenHeart.AICommand")]
    public class playMaker_MoveToRoute : playMaker_AICmd_Move_Base
    {
        public override void OnEnter()
        {
            base.Finish();

            HHAIController ownerHHAIController = ownerController.Value as HHAIController;

            if (ownerHHAIController != null)
            {
                // Unlike MoveToGoal, no target is passed, only the controller and one flag.
                if (HHAICmd_MoveToRoute.MoveToRoute(ownerHHAIController, true))
                {
                    Fsm.Event(sendEvent);
                }
                else
                {
                    Fsm.Event(failedEvent);
                }
            }
            else
            {
                Fsm.Event(failedEvent);
            }
        }
    }
    #endregion
    #endregion

    #region Skill
    [ActionCategory("HiddenHeart.AICommand")]
    public class playMaker_AICmd_Skill_Base : playMaker_AICommand
    {
        /// <summary>
        /// Although it is named as a store, it is read as input. It must hold an HHSkillInventory,
        /// whose AICommandClass is passed along with the inventory itself.
        /// </summary>
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject storeSkillInventory;

        public override void Reset()
        {
            base.Reset();

            storeSkillInventory = null;
        }

        public override void OnEnter()
        {
            base.Finish();

            HHAIController ownerHHAIController = ownerController.Value as HHAIController;
            HHSkillInventory storeHHSkillInventory = storeSkillInventory.Value as HHSkillInventory;

            // Both casts must succeed; if either fails, failedEvent is sent without calling the
            // helper.
            if (ownerHHAIController != null && storeHHSkillInventory != null)
            {
                if (HHAICmd_Skill_Base.SpellSkill(
                                                    ownerHHAIController,
                                                    storeHHSkillInventory.AICommandClass,
                                                    storeHHSkillInventory,
                                                    true,
                                                    false))
                {
                    Fsm.Event(sendEvent);
                }
                else
                {
                    Fsm.Event(failedEvent);
                }
            }
            else
            {
                Fsm.Event(failedEvent);
            }
        }
    }
    #endregion

    #region Attack
    /// <summary>
    /// HHAI가 Target을 공격한다.
    /// </summary>
    [ActionCategory("HiddenHeart.AICommand")]
    public class playMaker_AICmd_Attack : playMaker_AICommand
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmObject targetActor;

        public override void Reset()
        {
            base.Reset();

            targetActor = null;
        }

        public override void OnEnter()
        {
            base.Finish();

            HHAIController ownerHHAIController = ownerController.Value as HHAIController;
            // Must hold an NxActor; null or another type leads to failedEvent.
            NxActor targetNxActor = targetActor.Value as NxActor;

            if (ownerHHAIController != null && targetNxActor != null)
            {
                if (HHAICmd_Attack_Base.Attack(
                                                ownerHHAIController,
                                                targetNxActor,
                                                true,
                                                false))
                {
                    Fsm.Event(sendEvent);
                }
                else
                {
                    Fsm.Event(failedEvent);
                }
            }
            else
            {
                Fsm.Event(failedEvent);
            }
        }
    }
    #endregion
}
