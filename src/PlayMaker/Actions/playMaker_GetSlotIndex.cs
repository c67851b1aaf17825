/*
 * Reads the target pawn's slot index into SlotIndex and sends sendEvent. If targetGamePawn does
 * not hold an HHGamePawn, nothing is written and no event fires.
 */
using Telnolor.Core;
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.Engine;
 

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.GamePawn")]
    public class playMaker_GetSlotIndex : FsmStateAction
    {
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent sendEvent;

        [UIHint(UIHint.Variable)]
        public FsmInt SlotIndex;

        //Input
        [UIHint(UIHint.FsmGameObject)]
        public FsmObject targetGamePawn;

        /// <summary>
        /// Reassigned on every entry from targetGamePawn.
        /// </summary>
        private HHGamePawn cachedGamePawn;

        public override void Reset()
        {
            sendEvent = null;
            SlotIndex = 0;
            targetGamePawn = null;
            cachedGamePawn = null;
        }

        public override void OnEnter()
        {            
            cachedGamePawn = targetGamePawn.Value as HHGamePawn;
            if (cachedGamePawn != null)
            {
                // The explicit cast turns whatever GetSlotIndex returns into the plain int that
                // FsmInt stores.
                SlotIndex.Value = (int)cachedGamePawn.GetSlotIndex();
                Fsm.Event(sendEvent);
            }
            Finish();
        }
    }
}
