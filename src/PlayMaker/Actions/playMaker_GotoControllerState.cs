/*
 * Builds an enum value from the type name and integer held in an FsmVar and passes it to the
 * target controller's PushState, then sends an event.
 */
using System;
using HutongGames.PlayMaker;
using Telnolor.Engine.Controller;
using UnityEngine;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{

	[ActionCategory("HiddenHeart.Controller")]
	public class playMaker_GotoControllerState : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject targetController;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;

		protected object cachedGotoState;
		public FsmVar gotoState;

		public override void Reset()
		{
			targetController = null;
			gotoState = new FsmVar();
			cachedGotoState = null;
			sendEvent = null;		
		}
		public override void  OnEnter()
		{
			Finish();			
			NxController controller = targetController.Value as NxController;
			// The enum type comes from GetTypeClass on the stored string. Enum.ToObject turns
			// intValue, for example 2, into that type's value 2, even if no member is declared
			// with that value.
			cachedGotoState = Enum.ToObject(gotoState.stringValue.GetTypeClass(),gotoState.intValue);
			if( controller != null && cachedGotoState != null )
			{
				controller.PushState(cachedGotoState);
			}
			// sendEvent fires whether or not a state was pushed.
			Fsm.Event(sendEvent);					
		}
	}
}
