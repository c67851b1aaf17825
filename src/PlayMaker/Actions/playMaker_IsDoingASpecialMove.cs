/*
 * Sends trueEvent when the target HHGamePawn reports IsDoingASpecialMove, and falseEvent
 * otherwise. The action is finished on entry, before either event.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.Core;
using Telnolor.HiddenHeart;


namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.GamePawn")]
    public class playMaker_IsDoingASpecialMove : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject targetPawn;

        [UIHint(UIHint.FsmEvent)]
        public FsmEvent trueEvent;
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent falseEvent;

        public override void Reset()
        {
            targetPawn = null;
            trueEvent = null;
            falseEvent = null;
        }

        public override void OnEnter()
        {
            Finish();
            HHGamePawn targetActor = targetPawn.Value as HHGamePawn;
            // A missing pawn or one flagged bDeleteMe is never queried and always maps to
            // falseEvent.
            if (targetActor == null || targetActor.bDeleteMe)
            {
                Fsm.Event(falseEvent);
                return;
            }
            if (targetActor.IsDoingASpecialMove())
            {
                Fsm.Event(trueEvent);
            }
            else
            {
                Fsm.Event(falseEvent);
            }
        }
    }
}
