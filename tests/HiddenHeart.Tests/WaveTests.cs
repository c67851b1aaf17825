using Xunit;

namespace HiddenHeart.Tests
{
	public class WaveTests
	{
		// Started with the wave defense's level as its scene argument, the server answers the world
		// map's Enter with GameClass=WaveGame and the map's goal score (after the new player's tutorial,
		// in which auto battle was turned on): the level (EScene.LoadWaveDefense) plays HHWaveGame, whose
		// zones bring in their waves at the spawn points when the monsters before them are beaten (the
		// HUD shows the wave); the squad beats every enemy of the map, the last zone's boss too, which
		// reaches the goal score and wins the match, and the result goes back to the world map.
		[Fact]
		public void AWaveMatchPassesItsWavesAndIsWonOnItsGoalScore()
		{
			string printed = Player.RunStart(
				Player.ToLobby + "click WORLD_MAP\nwait 1\nclick 1\nwait 1\nclick btnEnter\nwait 8\nclick AutoSkillButtonPrefab(Clone)\n" +
				"click PauseButtonPrefab(Clone)\nclick btnSurrender\nwait 3\nclick btnExit\nwait 3\n" +
				"click 1\nwait 1\nclick btnEnter\nwait 20\nshow\nwait 20\nshow\nwait 60\nshow\nclick btnExit\nwait 5\nshow\nquit\n",
				scene: "WaveDefense");
			string level = printed.Substring(printed.IndexOf("scene 9 WaveDefense\n"));
			Assert.Contains("\n    Wave \"2/2\"\n", level);
			string over = level.Substring(level.IndexOf("API/EndScenarioMatch"));
			Assert.Contains("API/LeaveScenarioGame", over);
			Assert.Contains("\nHHAIBossPawn [hp 0/", over);
			Assert.Contains("\n  BackendResult\n    Result_Success\n", over);
			Assert.Contains("lblAddGold \"+100\"", over);
			Assert.Contains("\nHHWaveGame [state MatchOver]\n", over);
			Assert.Contains("\n  HHWorldMapScene\n", level.Substring(level.IndexOf("scene 2 Frontend")));
			Assert.DoesNotContain("Exception", printed);
		}

		// The goal is every enemy of the map beaten, by the squad's hand or their own: enemies felled by
		// the console's KillEnemy and, once the squad beats the boss, by the boss's fall (suicides, which
		// score no kill) reach it too, and the match is won.
		[Fact]
		public void AWaveMatchIsWonWhenItsEnemiesFallByTheirOwnHand()
		{
			string printed = Player.RunStart(
				Player.ToLobby + "click WORLD_MAP\nwait 1\nclick 1\nwait 1\nclick btnEnter\nwait 8\nclick AutoSkillButtonPrefab(Clone)\n" +
				"click PauseButtonPrefab(Clone)\nclick btnSurrender\nwait 3\nclick btnExit\nwait 3\nclick 1\nwait 1\nclick btnEnter\nwait 6\n" +
				string.Concat(System.Linq.Enumerable.Repeat("console KillEnemy\nwait 5\n", 4)) + "wait 20\nshow\nquit\n",
				scene: "WaveDefense");

			string over = printed.Substring(printed.IndexOf("scene 9 WaveDefense\n"));
			Assert.Contains("MRT_Killed_All_Enemy", over);
			Assert.Contains("\n  BackendResult\n    Result_Success\n", over);
			Assert.DoesNotContain("Exception", printed);
		}
	}
}
