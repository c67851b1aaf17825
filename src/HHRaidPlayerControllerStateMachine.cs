/*
 * Runs a raid player controller with two states, RaidRound and HiddenTimeRound, listed in
 * ERaidControllerState. Entering either state rebinds Controller, myPC and PlayerCamera from
 * Owner, so they match the current owner. Neither state does any work each frame or on exit.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;

namespace Telnolor.HiddenHeart
{
	public class HHRaidPlayerControllerStateMachine : HHPlayerControllerStateMachine
	{
		public enum ERaidControllerState
		{
			RaidRound,
			HiddenTimeRound,
		}

		public HHRaidPlayerControllerStateMachine() { }

		#region RaidRound
		virtual protected void RaidRound_EnterState() {
			Controller = Owner as NxController;
			myPC = Controller as HHPlayerController;
			// Owner must be an HHPlayerController, or myPC is null and this line throws.
			PlayerCamera = myPC.PlayerCamera;
		}
		virtual protected void RaidRound_Update() { }
		virtual protected void RaidRound_ExitState() { }
		#endregion

		#region HiddenTimeRound
		virtual protected void HiddenTimeRound_EnterState() {
			Controller = Owner as NxController;
			myPC = Controller as HHPlayerController;
			PlayerCamera = myPC.PlayerCamera;
		}
		virtual protected void HiddenTimeRound_Update() { }
		virtual protected void HiddenTimeRoundA_ExitState() { }
		#endregion
	}
}
