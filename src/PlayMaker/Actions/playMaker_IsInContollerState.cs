/*
 * Tests whether the target controller is in an enum state built from an FsmVar's type name and
 * integer, and sends isTrue or isFalse accordingly. The enum value is built once in OnEnter and
 * cached. OnUpdate runs only when everyFrame keeps the action unfinished, and it re-tests that
 * same cached value each frame.
 */
using System;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using Telnolor.Engine.Controller;
using UnityEngine;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{

	[ActionCategory("HiddenHeart.Controller")]
	public class playMaker_IsInContollerState : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject targetController;

		[Tooltip("Event to send if IsInGameState() returns True.")]
		public FsmEvent isTrue;

		[Tooltip("Event to send if IsInGameState() returns False.")]
		public FsmEvent isFalse;

		[Tooltip("Repeat every frame while the state is active.")]
		public bool everyFrame;

		/// <summary>
		/// Set only in OnEnter; OnUpdate relies on it already holding the converted state.
		/// </summary>
		protected object cachedTestState;
		public FsmVar testState;

		public override void Reset()
		{
			targetController = null;
			testState = new FsmVar();
			cachedTestState = null;
			isTrue = null;
			isFalse = null;
			everyFrame = false;
		}
		public override void  OnEnter()
		{
			if( !everyFrame ) 
			{
				Finish();
			}
			cachedTestState = Enum.ToObject(testState.stringValue.GetTypeClass(),testState.intValue);
			NxController controller = targetController.Value as NxController;
			// When the object is not a controller, neither event fires, so this action produces no
			// transition.
			if(controller != null)
			{
				if( controller.IsInState(cachedTestState) )
				{
					Fsm.Event(isTrue);
				}
				else
				{
					Fsm.Event(isFalse);					
				}
			}
		}
		
		public override void OnUpdate()
		{
			// The controller is re-read from the FSM variable each frame, so a change to that
			// variable is picked up while the state runs.
			NxController controller = targetController.Value as NxController;
			if(controller != null)
			{
				if( controller.IsInState(cachedTestState) )
				{
					Fsm.Event(isTrue);
				}
				else
				{
					Fsm.Event(isFalse);					
				}
			}
		}
	}
}
