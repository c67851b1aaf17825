/*
 * Writes the full name of the current game info's cached type into an FSM string and then sends an
 * event, finishing in the same frame.
 */
using HutongGames.PlayMaker;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.GameInfo")]
	public class playMaker_GetCurrentGameType : FsmStateAction
	{

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;

		[UIHint(UIHint.FsmString)]
		public FsmString storeGameTypeString;
		
		public override void Reset()
		{
			sendEvent = null;
			storeGameTypeString = string.Empty;
		}
		
		public override void OnEnter()
		{
			Finish();
			NxWorldInfo worldInfo = null;
			worldInfo = NxSingleton<NxWorldInfo>.instance;
			
			if(worldInfo != null && worldInfo.GameInfo != null)
			{
				storeGameTypeString.Value = worldInfo.GameInfo.cachedType.FullName;
			}			
			// The event is sent even when the world or its game info is missing; the string then
			// keeps its previous value.
			Fsm.Event(sendEvent);			
		}
	}
}
