/*
 * Walks the linked list of game pawns one step per state entry, so a state that loops back to
 * itself visits each pawn in turn. The first entry takes the list head from NxGamePawn.AllPawns.
 * Each entry stores the current pawn in storeNextGamePawn and moves the private cursor to
 * NextPawn.
 */
using Telnolor.Core;
using UnityEngine;
using HutongGames.PlayMaker;

using Telnolor.Engine;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.GamePawn")]
    public class playMaker_GetNextPawn : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmObject storeNextGamePawn;

        [UIHint(UIHint.FsmEvent)]
        public FsmEvent loopEvent;

        [UIHint(UIHint.FsmEvent)]
        public FsmEvent finishedEvent;

        private NxGamePawn AllGamePawns;

        public override void Reset()
        {
            storeNextGamePawn = null;
            loopEvent = null;
            finishedEvent = null;
        }

        public override void OnEnter()
        {
            if (AllGamePawns == null)
            {
                AllGamePawns = NxGamePawn.AllPawns;
            }
            DoGetNextGamePawn();
            Finish();
         }
        
        private void DoGetNextGamePawn()
        {
            // The cursor is null past the last pawn or for an empty list, which sends
            // finishedEvent. The next entry then reloads the head, so the walk starts over.
            if (AllGamePawns == null)
            {
                Fsm.Event(finishedEvent);
                return;
            }
            storeNextGamePawn.Value = AllGamePawns;
            AllGamePawns = AllGamePawns.NextPawn;
            // With no loopEvent set, the pawn is still stored but no event fires from this step.
            if (loopEvent != null)
            {
                Fsm.Event(loopEvent);
            }
        }
    }
}
