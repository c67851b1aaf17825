/*
 * While a raid boss's spawn scene plays, pauses the AI's active command when the state is entered
 * and resumes it when the state is left, doing nothing each frame in between.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Network;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Level;

namespace Telnolor.HiddenHeart
{
	public class HHAIRaidBossControllerStateMachine : HHAIBossControllerStateMachine
	{
		public HHAIRaidBossControllerStateMachine() { }

		override protected void BossSpawnScene_EnterState() {
			var nxCmd = myAIController.GetActiveCommand();
			if(nxCmd != null) { nxCmd.Paused(null); }
		}

		override protected void BossSpawnScene_Update() { }

		override protected void BossSpawnScene_ExitState() {
			var nxCmd = myAIController.GetActiveCommand();
			if(nxCmd != null) { nxCmd.Resumed(string.Empty); }
		}
	}
}
