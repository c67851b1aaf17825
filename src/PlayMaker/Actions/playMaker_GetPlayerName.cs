/*
 * Resolves a player name for an FSM object that may be a pawn or a controller, and stores it in a
 * string variable. For a pawn it prefers the pawn's own replication info and falls back to its
 * controller's. For a controller it uses the controller's replication info. Only an
 * HHPlayerReplicationInfo supplies a name.
 */
using HutongGames.PlayMaker;
using Telnolor.Engine.Controller;
using UnityEngine;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Controller")]
	public class playMaker_GetPlayerName : FsmStateAction
	{
		
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject targetActor;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmString storePlayerName;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;

		public override void Reset()
		{
			targetActor = null;			
			sendEvent = null;		
		}
		public override void  OnEnter()
		{
			Finish();
			if( targetActor.Value as HHGamePawn != null )
			{
				HHGamePawn actor = targetActor.Value as HHGamePawn;
				if( actor.PlayerReplicationInfo as HHPlayerReplicationInfo != null )
				{
					storePlayerName.Value = (actor.PlayerReplicationInfo as HHPlayerReplicationInfo).OwnerPlayerName;
				}
				else if(actor.Controller != null && actor.Controller.PlayerReplicationInfo as HHPlayerReplicationInfo != null )
				{
					storePlayerName.Value = (actor.Controller.PlayerReplicationInfo as HHPlayerReplicationInfo).OwnerPlayerName;
				}
				// For a pawn, the event is sent even when neither replication info gave a name;
				// the string is then left unchanged.
				Fsm.Event(sendEvent);
				return ;
			}

			if( targetActor.Value as NxController != null 
			   && (targetActor.Value as NxController).PlayerReplicationInfo as HHPlayerReplicationInfo != null )
			{
				storePlayerName.Value = ((targetActor.Value as NxController).PlayerReplicationInfo as HHPlayerReplicationInfo).OwnerPlayerName;	
				Fsm.Event(sendEvent);	
				return ;
			}
			// This is reached when the object is neither a pawn nor a controller with a suitable
			// replication info. No event is sent in that case.
			LogError("targetActor is invalid " + targetActor);
		}
	}
}
