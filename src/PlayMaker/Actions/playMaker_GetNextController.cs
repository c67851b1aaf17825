/*
 * Walks the linked list of controllers that starts at NxController.AllControllers, handling one
 * node per state entry. Each entry stores the node under a private cursor and advances the cursor
 * through Next, so re-entering the state yields the next controller.
 */
using HutongGames.PlayMaker;
using Telnolor.Engine.Controller;
using UnityEngine;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Controller")]
	public class playMaker_GetNextController : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject storeNextController;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent loopEvent;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;

		private NxController AllGameControllers;

		public override void Reset()
		{
			storeNextController = null;
			loopEvent = null;
			sendEvent = null;		
		}
		public override void  OnEnter()
		{
			// A null cursor means either a first entry or a finished walk, so the walk restarts
			// from the list head.
			if(AllGameControllers == null)
			{
				AllGameControllers = NxController.AllControllers;
			}
			DoGetNextController();		
			Finish();
		}

		private void DoGetNextController()
		{
			if(AllGameControllers == null)
			{
				// The end of the list is reported through sendEvent; no controller is stored on
				// this entry.
				Fsm.Event(sendEvent);				
				return;
			}
			storeNextController.Value = AllGameControllers;
			AllGameControllers = AllGameControllers.Next;
			if (loopEvent != null)
			{
				Fsm.Event(loopEvent);
			}
		}
	}
}
