/*
 * Reads TotalAttackPower from the HHGamePawn in targetGamePawn into storeTotalAttackPower. Without
 * everyFrame it reads once, sends finishedEvent and finishes. With everyFrame it stays active, and
 * OnUpdate re-reads the value and sends sendEvent each frame. A target that is not an HHGamePawn
 * finishes at once with no event.
 */
using Telnolor.Core;
using Telnolor.Engine;
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.GamePawn")]
    public class playMaker_GetTotalAttackPower : FsmStateAction
    {   
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent finishedEvent;
        
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent sendEvent;
       
        [UIHint(UIHint.FsmInt)]
        public FsmInt storeTotalAttackPower;
        
        //Input
        [UIHint(UIHint.FsmObject)]
        public FsmObject targetGamePawn;

        /// <summary>
        /// Set in OnEnter and read by OnUpdate, so the pawn is resolved once per state entry rather
        /// than every frame.
        /// </summary>
        private HHGamePawn cachedGamePawn;  
        
        [Tooltip("Repeat every frame. Useful for changing over time.")]
        public bool everyFrame;

        public override void Reset()
        {
            sendEvent = null;
            finishedEvent = null;
            storeTotalAttackPower = 0;
            targetGamePawn = null;
            cachedGamePawn = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {            
            cachedGamePawn = targetGamePawn.Value as HHGamePawn;
            if (cachedGamePawn != null)
            {
                storeTotalAttackPower.Value = cachedGamePawn.TotalAttackPower;
                // With everyFrame set, neither finishedEvent nor Finish runs here, which keeps the
                // action alive for OnUpdate.
                if (!everyFrame)
                {
                    Fsm.Event(finishedEvent);
                    Finish();
                }
            }
            else
            Finish();
        }

        public override void OnUpdate()
        {
            if (cachedGamePawn != null)
            {
                storeTotalAttackPower.Value = cachedGamePawn.TotalAttackPower;
                Fsm.Event(sendEvent);
            }
        }
    }
}
