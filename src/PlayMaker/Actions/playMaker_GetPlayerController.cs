/*
 * Stores the local player controller exposed by HHNetworkPlayer.LocalPC in an FSM object variable
 * and sends an event, finishing in the same frame.
 */
using HutongGames.PlayMaker;
using Telnolor.Engine.Controller;
using UnityEngine;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Controller")]
	public class playMaker_GetPlayerController : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject storeController;		

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;

		public override void Reset()
		{
			storeController = null;			
			sendEvent = null;		
		}
		public override void  OnEnter()
		{
			Finish();	
			storeController.Value = HHNetworkPlayer.LocalPC; 
			// The event is sent whether or not LocalPC held a controller.
			Fsm.Event(sendEvent);						
		}
	}
}
