/*
 * Gives the target pawn a timed inventory through HHGamePawn.CreateTimedInventory. The inventory
 * is built from a class name, an applied value and a remaining time. The action finishes first and
 * returns silently for a missing pawn or an empty class name. Otherwise it sends finishedEvent,
 * even when the pawn is flagged bDeleteMe and nothing is created.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.Core;
using Telnolor.HiddenHeart;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.GamePawn")]
    public class playMaker_GiveTimedInventory : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject targetPawn;

        [UIHint(UIHint.FsmEvent)]
        public FsmEvent finishedEvent;

        [UIHint(UIHint.FsmString)]
        public FsmString TimedInventoryClassName;
        /// <summary>
        /// The editor slider spans 1 to 100. Reset sets both this value and timeRemaining to 1.
        /// </summary>
        [UIHint(UIHint.FsmFloat)][HasFloatSlider(1f, 100f)]
        public FsmFloat appliedValue;
        [UIHint(UIHint.FsmFloat)][HasFloatSlider(1f, 100f)]
        public FsmFloat timeRemaining;

        public override void Reset()
        {
            targetPawn = null;
            finishedEvent = null;
            TimedInventoryClassName = string.Empty;
            appliedValue = 1f;
            timeRemaining = 1f;            
        }

        public override void OnEnter()
        {
            Finish();
            if ((targetPawn.Value as HHGamePawn) == null || string.IsNullOrEmpty(TimedInventoryClassName.Value))
            {
                // Returns before finishedEvent, so invalid input produces no event from this
                // action.
                return;
            }
            if (!(targetPawn.Value as HHGamePawn).bDeleteMe)
            {
                // Only the first three archetype fields come from the action's inputs. The last
                // two are fixed at an empty string and 0.
                HHSkillInventory.TimedInventoryArchetype newInvArchetype = new HHSkillInventory.TimedInventoryArchetype
                    (
                        TimedInventoryClassName.Value,
                        appliedValue.Value,
                        timeRemaining.Value,
                        string.Empty,
                        0
                    );

                (targetPawn.Value as HHGamePawn).CreateTimedInventory(newInvArchetype);
            }
            Fsm.Event(finishedEvent);
        }
    }
}
