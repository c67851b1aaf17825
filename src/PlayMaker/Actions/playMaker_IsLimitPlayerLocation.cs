/*
 * Holds two level actions built on HHAIController's point checks. One sends an event depending on
 * whether a position is valid; the other stores the position as returned by RestrictLocation. Both
 * do nothing while the application is not playing or a level is loading, and with everyFrame on
 * they repeat the same work in OnUpdate.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Level")]
	public class playMaker_IsLimitPlayerLocation : FsmStateAction
	{
		public FsmVector3 vector3;
		
		[UIHint(UIHint.FsmEvent)]
		public FsmEvent trueEvent;
		
		[UIHint(UIHint.FsmEvent)]
		public FsmEvent falseEvent;
		
		[Tooltip("Repeat every frame. Useful for changing over time.")]
		public bool everyFrame;
		
		public override void Reset()
		{
			vector3 = null;
			everyFrame = false;
			trueEvent = null;
			falseEvent = null;
		}
		
		public override void OnEnter()
		{
			// Finish runs first, yet the check below still runs once in this same call.
			if (!everyFrame)
				Finish();
			
			if (Application.isPlaying && !Application.isLoadingLevel) {
				// The events are inverted against the check: an invalid point sends trueEvent and
				// a valid one sends falseEvent.
				if(!HHAIController.PointIsValid( vector3.Value ))
					Fsm.Event(trueEvent);
				else
					Fsm.Event(falseEvent);
			}
		}
		
		public override void OnUpdate()
		{
			if (Application.isPlaying && !Application.isLoadingLevel) {
				if(!HHAIController.PointIsValid( vector3.Value ))
					Fsm.Event(trueEvent);
				else
					Fsm.Event(falseEvent);
			}
		}
	}

	[ActionCategory("HiddenHeart.Level")]
	public class playMaker_LimitPlayerLocation : FsmStateAction
	{
		public FsmVector3 vector3;
		
		[UIHint(UIHint.Variable)]
		public FsmVector3 storeResultVector3;
		
		[Tooltip("Repeat every frame. Useful for changing over time.")]
		public bool everyFrame;
		
		public override void Reset()
		{
			vector3 = null;
			storeResultVector3 = null;
			everyFrame = false;
		}
		
		public override void OnEnter()
		{
			if (!everyFrame)
				Finish();
			
			if (Application.isPlaying && !Application.isLoadingLevel) {
				// storeResultVector3 keeps its previous value on any call skipped by the playing
				// or loading guard.
				storeResultVector3.Value = HHAIController.RestrictLocation( vector3.Value );
			}
		}
		
		public override void OnUpdate()
		{
			if (Application.isPlaying && !Application.isLoadingLevel) {
				storeResultVector3.Value = HHAIController.RestrictLocation( vector3.Value );
			}
		}
	}
}
