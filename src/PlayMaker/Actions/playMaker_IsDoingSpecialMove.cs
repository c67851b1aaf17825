/*
 * Tests whether the target pawn is performing the particular special move chosen in NewSpecialMove
 * and sends trueEvent or falseEvent. A missing or bDeleteMe pawn counts as false. Unlike the
 * parameterless check above, the answer depends on which move is asked about.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.Core;
using Telnolor.HiddenHeart;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.GamePawn")]
    public class playMaker_IsDoingSpecialMove : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject targetPawn;

        [UIHint(UIHint.FsmEvent)]
        public FsmEvent trueEvent;
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent falseEvent;

        [UIHint(UIHint.Variable)]
        public HHGamePawn.ESpecialMove NewSpecialMove;

        public override void Reset()
        {
            targetPawn = null;
            trueEvent = null;
            falseEvent = null;
            // Reset selects SM_None, so an action left unconfigured asks about SM_None.
            NewSpecialMove = HHGamePawn.ESpecialMove.SM_None;
        }

        public override void OnEnter()
        {
            Finish();
            HHGamePawn targetActor = targetPawn.Value as HHGamePawn;
            if (targetActor == null || targetActor.bDeleteMe)
            {
                Fsm.Event(falseEvent);
                return;
            }
            if (targetActor.IsDoingSpecialMove(NewSpecialMove))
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
