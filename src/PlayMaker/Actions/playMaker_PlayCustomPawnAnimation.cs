/*
 * Asks the target pawn to play a named custom animation with a duration, a loop count and a force
 * flag. succeedEvent is sent when PlayCustomAnimation returns true and failedEvent when it returns
 * false. A missing or bDeleteMe pawn returns with neither event.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.Core;
using Telnolor.HiddenHeart;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.GamePawn")]
    public class playMaker_PlayCustomPawnAnimation : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject targetPawn;

        [UIHint(UIHint.FsmEvent)]
        public FsmEvent succeedEvent;
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent failedEvent;

        [RequiredField]
        [UIHint(UIHint.FsmString)]
        public FsmString customAnimationName;
        [UIHint(UIHint.FsmFloat)]
        public FsmFloat AnimationDuration;
        [UIHint(UIHint.FsmInt)]
        public FsmInt loopCount;
        [UIHint(UIHint.FsmBool)]
        public FsmBool bForced;

        public override void Reset()
        {
            targetPawn = null;
            succeedEvent = null;
            failedEvent = null;
            bForced = false;
            AnimationDuration = 0f;
            loopCount = 0;
            // Defaults are the animation name "Stand", a zero duration and loop count, and forcing
            // turned off.
            customAnimationName = "Stand";
        }

        public override void OnEnter()
        {
            Finish();
            HHGamePawn targetActor = targetPawn.Value as HHGamePawn;
            if (targetActor == null || targetActor.bDeleteMe)
            {                
                return;
            }
            // All four inputs are passed through unchanged, so how a 0 duration or loop count
            // behaves is decided inside PlayCustomAnimation.
            if (targetActor.PlayCustomAnimation(customAnimationName.Value, bForced.Value, AnimationDuration.Value, loopCount.Value))
            {
                Fsm.Event(succeedEvent);
            }
            else
            {
                Fsm.Event(failedEvent);
            }
        }
    }
}
