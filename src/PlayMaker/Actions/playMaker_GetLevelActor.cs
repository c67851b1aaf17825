/*
 * On entering the state, marks the action finished and sends finishedEvent, doing no other work.
 */
using Telnolor.Core;
using UnityEngine;
using HutongGames.PlayMaker;
 using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Level;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.Level")]
    public class playMaker_GetLevelActor : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject storeLevelActor;

        [UIHint(UIHint.FsmString)]
        [RequiredField]
        public FsmString LevelActorGUID;

        [UIHint(UIHint.FsmEvent)]
        public FsmEvent finishedEvent;

        /// <summary>
        /// Editor defaults are no stored actor and an empty GUID string.
        /// </summary>
        public override void Reset()
        {   
            storeLevelActor = null;
            LevelActorGUID = string.Empty;
        }

        public override void OnEnter()
        {
            Finish();
            Fsm.Event(finishedEvent);
        }
    }
}
