/*
 * Copies the remaining time from the world's game replication info into an FSM float and sends an
 * event. This happens once on entry, or on every frame when everyFrame keeps the action
 * unfinished.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.GameInfo")]
	public class playMaker_GetRemainingTime : FsmStateAction
	{

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;

		[UIHint(UIHint.FsmFloat)]
		public FsmFloat storeRemainingTime;

		[Tooltip("Repeat every frame while the state is active.")]
		public bool everyFrame;

		private NxWorldInfo WorldInfo;
		
		public override void Reset()
		{
			sendEvent = null;
			storeRemainingTime = 0;
			everyFrame = false;
			// The world singleton is cached in Reset and looked up again on entry.
			WorldInfo = NxSingleton<NxWorldInfo>.instance;
		}
		
		public override void OnEnter()
		{
			WorldInfo = NxSingleton<NxWorldInfo>.instance;
			if( !everyFrame )
			{
				Finish();
			}
			if( WorldInfo != null && WorldInfo.GRI != null )
			{
				storeRemainingTime.Value = WorldInfo.GRI.RemainingTime;
			}
			// The event fires even when the world or its replication info is missing, because it
			// sits outside the null check.
			Fsm.Event(sendEvent);
		}
		
		public override void OnUpdate()
		{
			// OnUpdate reuses the world reference looked up in OnEnter rather than fetching the
			// singleton again. In OnUpdate the event is sent on every frame.
			if(WorldInfo!= null && WorldInfo.GRI != null)
			{
				storeRemainingTime.Value = WorldInfo.GRI.RemainingTime;
			}
			Fsm.Event(sendEvent);
		}
	}
}
