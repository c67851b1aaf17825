/*
 * Copies the local player's pawn, HHNetworkPlayer.LocalPC.myGamePawn, into storePlayerPawn and
 * sends sendEvent each time it writes a new value. OnEnter writes once if the pawn already exists.
 * OnUpdate, when it runs, writes and sends again only when the reference differs from the stored
 * one.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.Engine;
using Telnolor.Core;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Networks;


namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.GamePawn")]
    public class playMaker_GetPlayerPawn : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject storePlayerPawn;

        [UIHint(UIHint.FsmEvent)]
        public FsmEvent sendEvent;

        public override void Reset()
        {
            storePlayerPawn = null;
            sendEvent = null;
        }

        public override void OnEnter()
        {
            if (HHNetworkPlayer.LocalPC != null)
            {
                if (HHNetworkPlayer.LocalPC.myGamePawn != null)
                {
                    storePlayerPawn.Value = HHNetworkPlayer.LocalPC.myGamePawn;
                    Fsm.Event(sendEvent);
                }
            }
            Finish();
        }

        public override void OnUpdate()
        {
            if (HHNetworkPlayer.LocalPC != null)
            {
                if (HHNetworkPlayer.LocalPC.myGamePawn != null)
                {
                    // Reference comparison. If LocalPC or its pawn is null, the stored value is
                    // left unchanged and no event is sent.
                    if (storePlayerPawn.Value != HHNetworkPlayer.LocalPC.myGamePawn)
                    {
                        storePlayerPawn.Value = HHNetworkPlayer.LocalPC.myGamePawn;
                        Fsm.Event(sendEvent);
                    }
                }
            }
        }
    }
}
