/*
 * Finds the navigation point nearest to the NxActor held in otherActor, using
 * FindClosetNavigationPoint on the current game, and writes the result into storeLevelActor. The
 * game comes from NxWorldInfo.instance.GameInfo and must be an HHGame. Each failure is reported
 * through LogError.
 */
using Telnolor.Core;
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Level;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.Level")]
    public class playMaker_FindClosetNavigationPoint : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject storeLevelActor;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject otherActor;

        [UIHint(UIHint.FsmEvent)]
        public FsmEvent finishedEvent;

        public override void Reset()
        {
            storeLevelActor = null;
            otherActor = null;
        }

        public override void OnEnter()
        {
            Finish();
            // A missing or non-NxActor input returns before any event is sent, so this action
            // fires no finishedEvent.
            if ((otherActor.Value as NxActor) == null)
            {
                LogError("Owner Actor is null. Require NxActor object.");
                return;
            }


            HHGame currentGame = NxWorldInfo.instance.GameInfo as HHGame;
            if (null == currentGame)
            {
                LogError("NOT SUPPORT GAME CLASS.");
            }
            else
            {
                storeLevelActor.Value = currentGame.FindClosetNavigationPoint(otherActor.Value as NxActor);
                if (null == storeLevelActor.Value)
                {
                    LogError("FindClosetNavigationPoint() has failed.");
                }
            }
            // Also reached after an unsupported game class or a null lookup result, so those cases
            // still send finishedEvent.
            Fsm.Event(finishedEvent);
        }
    }
}
