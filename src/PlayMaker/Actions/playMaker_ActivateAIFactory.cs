/*
 * On entering the state, checks whether storeLevelActor holds an HHActorFactoryAIActor and, if so,
 * calls its ActivateActor; finishedEvent is sent whether or not activation happened.
 */
using Telnolor.Core;
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Level;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.Level")]
    public class playMaker_ActivateAIFactory : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        public FsmObject storeLevelActor;

        [UIHint(UIHint.FsmString)]
        public FsmString LevelActorGUID;
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent finishedEvent;

        public override void Reset()
        {   
            storeLevelActor = null;
            LevelActorGUID = string.Empty;            
            finishedEvent = null;
        }

        public override void OnEnter()
        {
            Finish();
            // The as-cast gives null for an empty variable or any other type, so such objects are
            // skipped silently with no error logged.
            if ((storeLevelActor.Value as HHActorFactoryAIActor) != null)
            {
                (storeLevelActor.Value as HHActorFactoryAIActor).ActivateActor();    
            }
            Fsm.Event(finishedEvent);
        }
    }
}
