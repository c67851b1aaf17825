/*
 * Sets the local player's focus to an actor on entering the state and reports success or failure
 * through events.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Engine.Controller;


namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategoryAttribute("HiddenHeart.Camera")]
	public class playMaker_SetFocus : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmObject Focus;
		
		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;
		
		[UIHint(UIHint.FsmEvent)]
		public FsmEvent failedEvent;

		public override void Reset(){
			Focus = null;
			
			sendEvent = null;
			failedEvent = null;
		}
		
		public override void OnEnter(){
			Finish();
			
			// A value that is not an NxActor becomes null and is still assigned as the focus.
			NxActor newFocus = Focus.Value as NxActor;
			if( HHNetworkPlayer.LocalPC != null )
			{
				HHNetworkPlayer.LocalPC.Focus = newFocus;
				Fsm.Event( sendEvent );
			}
			else
			{
				// With no local player, nothing changes.
				Fsm.Event( failedEvent );
			}
		}
	}
}
