/*
 * Reads a controller's current state, an enum value returned as object, into three variables: its
 * type's full name, its integer value and a combined name, once on entry or every frame.
 */
using UnityEngine;
using System;
using Telnolor.Core;
using HutongGames.PlayMaker;
using Telnolor.Engine.Controller;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategoryAttribute("HiddenHeart.Controller")]
	public class playMaker_GetCurrentControllerState : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmObject targetController;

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
		
		public override void Reset(){
			currentStateEnumClassName = null;
			currentStateEnumValue = null;
			currentStateFullName = null;
			targetController = null;
			sendEvent = null;
			everyFrame = false;
		}
		
		public override void OnEnter(){
			// Finishing before the read still lets this entry read and send the event; everyFrame
			// keeps the action alive for OnUpdate.
			if ( !everyFrame ) {
				Finish();
			}
			
			// The local shadows the field, so the field is reached through this.
			NxController targetController = this.targetController.Value as NxController;
			if( targetController != null )
			{
				System.Object currentState = targetController.GetState();
				if ( currentState != null )
				{
					currentStateEnumClassName.Value = currentState.GetType().FullName;
					currentStateEnumValue.Value = (int)currentState;
					// Example: a state of type Game.EMove with value Run yields "Game.EMove.Run".
					currentStateFullName.Value = string.Format( "{0}.{1}", currentStateEnumClassName.Value, currentState.ToString() );
				}
				
				// Fired whenever a controller is found, even if GetState returned null and the
				// variables were left unchanged.
				Fsm.Event( sendEvent );
			}
		}
		
		public override void OnUpdate(){
			NxController targetController = this.targetController.Value as NxController;
			if( targetController != null )
			{
				System.Object currentState = targetController.GetState();
				if ( currentState != null )
				{
					currentStateEnumClassName.Value = currentState.GetType().FullName;
					currentStateEnumValue.Value = (int)currentState;
					currentStateFullName.Value = string.Format( "{0}.{1}", currentStateEnumClassName.Value, currentState.ToString() );
				}
				
				// With everyFrame this event fires on every update while the controller exists.
				Fsm.Event( sendEvent );
			}
		}
	}
}
