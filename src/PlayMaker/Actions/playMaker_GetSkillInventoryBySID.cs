/*
 * Looks up a skill inventory on the target pawn by the string SID, through
 * HasSkillInventoryOfClass, and stores it in storeSkillInventory. finishedEvent is sent when an
 * HHSkillInventory comes back and failedEvent otherwise. The action is finished before any check
 * runs.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.Core;
using Telnolor.HiddenHeart;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.GamePawn")]
    public class playMaker_GetSkillInventoryBySID : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject targetPawn;

        //Return
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject storeSkillInventory;

        [UIHint(UIHint.FsmString)]
        [RequiredField]
        public FsmString SID;

        [UIHint(UIHint.FsmEvent)]
        public FsmEvent finishedEvent;
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent failedEvent;

        public override void Reset()
        {
            targetPawn = null;
            storeSkillInventory = null;
            SID = string.Empty;
            finishedEvent = null;
            failedEvent = null;
        }

        public override void OnEnter()
        {
            Finish();
            HHGamePawn targetActor = targetPawn.Value as HHGamePawn;
            // A null or empty SID fails the same way as a null, deleting or manager-less pawn. In
            // each case storeSkillInventory is left as it was.
            if (string.IsNullOrEmpty(SID.Value) || targetActor == null || targetActor.bDeleteMe || targetActor.myInvManager == null)
            {
                Fsm.Event(failedEvent);
                return;
            }
            storeSkillInventory.Value = targetActor.myInvManager.HasSkillInventoryOfClass(SID.Value);
            // Checks the type of the stored value, so a null lookup result sends failedEvent.
            if (storeSkillInventory.Value as HHSkillInventory != null)
            {
                Fsm.Event(finishedEvent);
            }
            else
            {
                Fsm.Event(failedEvent);
            }
        }
    }
}
