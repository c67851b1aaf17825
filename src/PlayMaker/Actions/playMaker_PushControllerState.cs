/*
 * Builds an enum state from an FsmVar's type name and integer and passes it to the target
 * controller's PushState. sendEvent is sent only when the push happens.
 */
using System;
using HutongGames.PlayMaker;
using Telnolor.Engine.Controller;
using UnityEngine;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{

	[ActionCategory("HiddenHeart.Controller")]
	public class playMaker_PushControllerState : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject targetController;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;

		protected object cachedPushState;
	
		public FsmVar pushState;
		
		public override void Reset()
		{
			pushState = new FsmVar();
			cachedPushState = null;
			sendEvent = null;
			targetController	 = null;
		}
		public override void  OnEnter()
		{
			Finish();
			NxController controller = targetController.Value as NxController;
			// The conversion runs before the controller check, so a bad type name or value fails
			// even when no controller is set.
			cachedPushState = Enum.ToObject(pushState.stringValue.GetTypeClass(),pushState.intValue);
			if( controller != null && cachedPushState != null)
			{
				controller.PushState(cachedPushState);
				// No event fires when the object is not a controller, so this action then produces
				// no transition.
				Fsm.Event(sendEvent);				
			}
		}
	}
}
