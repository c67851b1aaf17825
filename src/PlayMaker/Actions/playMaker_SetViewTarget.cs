/*
 * Hands an actor to the local player's SetViewTarget on entering the state, then fires sendEvent,
 * or failedEvent when no local player exists.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;


namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategoryAttribute("HiddenHeart.Camera")]
	public class playMaker_SetViewTarget : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject ViewTarget;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent failedEvent;
		
		public override void Reset(){
			
			ViewTarget = null;
			sendEvent = null;
			failedEvent = null;
		}
		
		public override void OnEnter(){
			// Finishing first still lets the events below fire during this entry.
			Finish();
			
			// A value that is not an NxActor is passed on as null.
			NxActor newFocus = ViewTarget.Value as NxActor;
			if ( HHNetworkPlayer.LocalPC != null )
			{	
				HHNetworkPlayer.LocalPC.SetViewTarget( newFocus );
				Fsm.Event( sendEvent );
			}
			else
			{
				Fsm.Event( failedEvent );
			}
		}
	}
}
