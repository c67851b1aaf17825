/*
 * Reads TotalMagicDefensePower from the HHGamePawn in targetGamePawn into storeTotalDefensePower
 * and sends finishedEvent. Unless everyFrame is set, the action finishes as soon as it is entered.
 * With everyFrame, OnUpdate re-reads the value from the pawn cached at entry and sends sendEvent
 * each frame.
 */
using Telnolor.Core;
using Telnolor.Engine;
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.GamePawn")]
    public class playMaker_GetTotalMagicDefense : FsmStateAction
    {   
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent finishedEvent;
        
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent sendEvent;
                
        [UIHint(UIHint.FsmInt)]
        public FsmInt storeTotalDefensePower;
        
        //Input
        [UIHint(UIHint.FsmObject)]
        public FsmObject targetGamePawn;

        private HHGamePawn cachedGamePawn;

        [Tooltip("Repeat every frame. Useful for changing over time.")]
        public bool everyFrame;

        public override void Reset()
        {
            sendEvent = null;
            finishedEvent = null;
            storeTotalDefensePower = 0;
            targetGamePawn = null;
            cachedGamePawn = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            // Finish is called before the read, yet the value is still read and finishedEvent
            // still sent in this same call.
            if (!everyFrame)
                Finish();
            
            cachedGamePawn = targetGamePawn.Value as HHGamePawn;
            // A missing pawn leaves storeTotalDefensePower unchanged and sends nothing. With
            // everyFrame, the null cache also makes OnUpdate do nothing.
            if (cachedGamePawn != null)
            {
                storeTotalDefensePower.Value = cachedGamePawn.TotalMagicDefensePower;
                Fsm.Event(finishedEvent);
            }
        }        

        public override void OnUpdate()
        {
            if (cachedGamePawn != null)
            {
                storeTotalDefensePower.Value = cachedGamePawn.TotalMagicDefensePower;
                Fsm.Event(sendEvent);
            }
        }
    }
}
