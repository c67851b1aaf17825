/*
 * Casts the target FSM object to a controller and copies its Pawn into the pawn variable. It sends
 * sendEvent on success, or errorEvent when the object is not a controller.
 */
using HutongGames.PlayMaker;
using Telnolor.Engine.Controller;
using UnityEngine;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Controller")]
	public class playMaker_GetPawnFromController : FsmStateAction
	{
		
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject targetController;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmObject targetPawn;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent errorEvent;		

		public override void Reset()
		{
			targetController = null;
			targetPawn = null;
			sendEvent = null;
			errorEvent = null;
		}
		public override void  OnEnter()
		{
			Finish();			
			NxController controller = targetController.Value as NxController;
			if( controller != null )
			{
				// A controller is all that is checked, so success is reported even if the stored
				// Pawn is null.
				targetPawn.Value = controller.Pawn;
				Fsm.Event(sendEvent);
			}
			else
			{
				Fsm.Event(errorEvent);				
			}
		}
	}
}
