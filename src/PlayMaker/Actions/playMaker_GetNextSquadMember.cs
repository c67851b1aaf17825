/*
 * Iterates the local team's squad members, handling one member per state entry. On the first entry
 * it copies the linked list of squad members into a list. Each entry then stores the member at the
 * current index and raises loopEvent. When the index passes the end, it resets to zero and sends
 * sendEvent, so the next entry rebuilds the copy.
 */
using System;
using HutongGames.PlayMaker;
using Telnolor.Engine.Controller;
using UnityEngine;
using System.Collections.Generic;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{

	[ActionCategory("HiddenHeart.Controller")]
	public class playMaker_GetNextSquadMember : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmObject storeNextController;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent loopEvent;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;

		private List<NxController> GameControllers = new List<NxController>();
		private int nextControllerIndex = 0;

		public override void Reset()
		{
			storeNextController = null;
			loopEvent = null;
			sendEvent = null;
			nextControllerIndex = 0;
		}
		public override void  OnEnter()
		{
			if (nextControllerIndex == 0)
			{
				GameControllers.Clear();
				// Requires the current game info to be an HHTeamGame; for any other type the
				// as-cast yields null.
				HHTeamGame Game = NxSingleton<NxWorldInfo>.instance.GameInfo as HHTeamGame;			
				for(NxAIController sm = Game.myTeamInfo.Squads.SquadMembers; sm != null; sm = sm.NextSquadMember)
				{
					GameControllers.Add(sm);
				}
			}
			DoGetNextController();		
			Finish();
		}
		
		private void DoGetNextController()
		{
			// With three members, entries store indices 0, 1 and 2, and the fourth entry resets
			// the index and sends sendEvent instead.
			if( nextControllerIndex >= GameControllers.Count)
			{
				nextControllerIndex = 0;
				Fsm.Event(sendEvent);				
				return ;
			}
			
			storeNextController.Value = GameControllers[nextControllerIndex];
			nextControllerIndex ++;
			if (loopEvent != null)
			{
				Fsm.Event(loopEvent);
			}
		}
	}
}
