/*
 * Sets the enemy of an AI controller to the pawn held in an FSM object, then finishes without
 * sending any event.
 */
using HutongGames.PlayMaker;
using Telnolor.Engine.Controller;
using UnityEngine;
using Telnolor.Engine;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Controller")]
	public class playMaker_SetEnemy : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject targetController;		

		[UIHint(UIHint.Variable)]
		[ObjectType(typeof(NxGamePawn))]
		[RequiredField]
		public FsmObject EnemyActor;
		
		public override void Reset()
		{
			targetController = null;
			EnemyActor = null;
		}
		public override void  OnEnter()
		{
			Finish();
			
			HHAIController controller = targetController.Value as HHAIController;
			if(controller != null)
			{
				// A value that is not an NxGamePawn reaches SetEnemy as null.
				controller.SetEnemy(EnemyActor.Value as NxGamePawn);
			}
		}
	}
}
