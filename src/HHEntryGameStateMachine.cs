/*
 * Entry game states: entering PendingMatch creates the player controller, marks the match as
 * waiting with no countdown and calls StartMatch; entering MatchInProgress does nothing.
 */
using UnityEngine;
using System.Collections;
using Telnolor.Core;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
	public class HHEntryGameStateMachine : HHGameStateMachine
	{
		protected override IEnumerator PendingMatch_EnterState()
		{
			GameInfo = Owner as NxGameInfo;

			GameInfo.CreatePlayerController();

			GameInfo.bWaitingToStartMatch	= true;
			GameInfo.bStartedCountDown		= false;

			GameInfo.StartMatch();
			
			yield break;
		}

		protected override IEnumerator MatchInProgress_EnterState()
		{
			yield break;
		}
	}

}
