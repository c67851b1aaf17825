/*
 * Branches the FSM on whether the networked player has already played the current stage, sending
 * falseEvent if so and trueEvent otherwise. The action finishes at once, and the event is sent
 * from OnEnter in the same call.
 */
using UnityEngine;
using HutongGames.PlayMaker;

using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	// #. playMaker_IsFirstPlayThisStage
	[ActionCategory("HiddenHeart.Level")]
	public class playMaker_IsFirstPlayThisStage : FsmStateAction
	{
		[UIHint(UIHint.FsmEvent)]
		public FsmEvent trueEvent;
		
		[UIHint(UIHint.FsmEvent)]
		public FsmEvent falseEvent;
		
		public override void Reset()
		{
			trueEvent = null;
			falseEvent = null;
		}
		
		public override void OnEnter()
		{
			Finish();
			if (NxSingleton<HHNetworkPlayer>.instance.IsAlreadyPlayedStage()) {
				Fsm.Event( falseEvent );
			} else {
				Fsm.Event( trueEvent );
			}
		}
	}
}
