using System.IO;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

namespace HiddenHeart.Tests
{
	public class LevelScriptTests
	{
		// A level script from its data file runs through the game's own actions: the music action
		// finishes, the modulus action stores 4 % 3 in the shared variable, and the FSM rests in Idle.
		[Fact]
		public void LevelScriptFromItsDataFileRunsTheGamesActions()
		{
			var host = Player.Boot(null, new StringWriter());
			host.Execute("spawn LevelScript.Stage1.Zone1");

			var fsm = GameObject.Find("LevelScript.Stage1.Zone1").GetComponent<PlayMakerFSM>().Fsm;
			Assert.Equal("Idle", fsm.ActiveState.Name);
			Assert.Equal(1, ((FsmInt)fsm.GetVariable("Wave")).Value);
		}
	}
}
