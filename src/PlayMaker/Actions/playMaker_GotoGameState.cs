/*
 * Converts the enum type name and integer stored in an FsmVar into an enum value and asks the
 * current game info to go to that state. It then sends an event, finishing in the same frame.
 */
using System;
using HutongGames.PlayMaker;
using Telnolor.Core;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{

	[ActionCategory("HiddenHeart.GameInfo")]
	public class playMaker_GotoGameState : FsmStateAction
	{
		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;

		protected object cachedGotoState;
		
		public FsmVar gotoState;

		private NxWorldInfo WorldInfo;
		
		public override void Reset()
		{
			gotoState = new FsmVar();
			cachedGotoState = null;
			sendEvent = null;
			WorldInfo = NxSingleton<NxWorldInfo>.instance;
		}
		
		public override void OnEnter()
		{
			WorldInfo = NxSingleton<NxWorldInfo>.instance;
			Finish();
			if( WorldInfo != null && WorldInfo.GameInfo != null)
			{
				// The enum value is rebuilt on every entry, so editing the FsmVar takes effect the
				// next time the state is entered.
				cachedGotoState = Enum.ToObject(gotoState.stringValue.GetTypeClass(),gotoState.intValue);
				WorldInfo.GameInfo.GotoState(cachedGotoState);	
			}
			// The event is sent even when no world or game info exists and no state change was
			// requested.
			Fsm.Event(sendEvent);			
		}
	}
}
