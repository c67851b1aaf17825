/*
 * Reads the current game state object from the world singleton's game info and publishes it to
 * three FSM variables: its type name, its integer value and a "TypeName.ValueName" string. It then
 * sends an event. OnEnter does this once. When everyFrame is set, the action is left unfinished so
 * OnUpdate repeats the same read each frame, using the world reference cached on entry.
 */
using HutongGames.PlayMaker;
using Telnolor.Core;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.GameInfo")]
	public class playMaker_GetCurrentGameState : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmString currentStateEnumClassName;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmInt currentStateEnumValue;

		[UIHint(UIHint.Variable)]
		[Tooltip("Human Readable StateName")]
		public FsmString currentStateFullName;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;

		[Tooltip("Repeat every frame while the state is active.")]
		public bool everyFrame;

		private NxWorldInfo WorldInfo;
		
		public override void Reset()
		{
			currentStateEnumClassName = null;
			currentStateEnumValue = null;
			currentStateFullName = null;
			sendEvent = null;
			everyFrame = false;
			// The world singleton is captured in Reset and again in OnEnter. OnEnter and OnUpdate use this cached
			// reference.
			WorldInfo = NxSingleton<NxWorldInfo>.instance;
		}
		public override void OnEnter()
		{
			WorldInfo = NxSingleton<NxWorldInfo>.instance;
			if( !everyFrame )
			{
				Finish();
			}
			if( WorldInfo != null && WorldInfo.GameInfo != null)
			{
				object state = WorldInfo.GameInfo.GetState();
				if(state != null)
				{
					currentStateEnumClassName.Value = state.GetType().FullName;
					// Unboxing to int requires the state to be a boxed int or an enum whose
					// underlying type is int. Any other type throws InvalidCastException.
					currentStateEnumValue.Value = (int)state;
					// For example, a state of enum type A.B whose member is Playing produces
					// "A.B.Playing".
					currentStateFullName.Value = string.Format("{0}.{1}",currentStateEnumClassName.Value, state.ToString());
				}				
				Fsm.Event(sendEvent);
			}	
			
		}
		public override void OnUpdate()
		{
			if(WorldInfo != null && WorldInfo.GameInfo !=null)
			{
				object state = WorldInfo.GameInfo.GetState();
				if(state != null)
				{
					currentStateEnumClassName.Value = state.GetType().FullName;
					currentStateEnumValue.Value = (int)state;
					currentStateFullName.Value = string.Format("{0}.{1}",currentStateEnumClassName.Value, state.ToString());
				}				
				// The event is sent whenever game info exists, even if the state is null, and here
				// that happens on every frame that the action keeps running.
				Fsm.Event(sendEvent);
			}			
		}
	}
}
