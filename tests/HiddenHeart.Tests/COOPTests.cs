using Xunit;

namespace HiddenHeart.Tests
{
	public class COOPTests
	{
		// From the lobby: the co-op list shows the co-op stages, the first one's ready popup takes two
		// of the server's players as partners, and Start enters the co-op skirmish (EScene.LoadParticle)
		// with the three squads and the raid boss of the server's stageBossInfo. The squads fight the
		// boss by themselves and kill it: End/LeaveCOOPSkirmishGame go to the server, the result screen
		// shows the reward, and Exit goes back to the co-op list.
		[Fact]
		public void ACOOPSkirmishIsWonByKillingTheRaidBoss()
		{
			string printed = Player.RunStart(
				Player.ToLobby +
				"click COOP_LIST\nwait 1\nclick 0\nwait 1\nshow\n" +
				"click btnEnter\nwait 18\nshow\nwait 25\nshow\nclick btnExit\nwait 5\nshow\nquit\n");

			Assert.Contains("    1 [button]\n", printed);
			Assert.Contains("          lblName \"Chan\"\n", printed);
			Assert.Contains("API/EnterCOOPSkirmishGame", printed);
			string level = printed.Substring(printed.IndexOf("scene 5 COOP"));
			Assert.Contains("API/StartCOOPSkirmishMatch", printed);
			Assert.Contains("\nHHCOOPSkirmishGame [state MatchInProgress]\n", level);
			Assert.Contains("    Portrait2P_BoxPrefab(Clone)\n", level);
			Assert.Contains("\nHHAIRaidBossPawn [hp 7500/7500]\n", level);

			string over = level.Substring(level.IndexOf("API/EndCOOPSkirmishMatch"));
			Assert.Contains("MRT_Killed_Boss", over);
			Assert.Contains("API/LeaveCOOPSkirmishGame", over);
			Assert.Contains("\nHHCOOPSkirmishGame [state MatchOver]\n", over);
			Assert.Contains("\n  BackendResult\n    Result_Success\n", over);
			Assert.Contains("    lblAddGold \"+100\"\n", over);
			Assert.DoesNotContain("Exception", printed);

			string back = over.Substring(over.IndexOf("scene 2 Frontend"));
			Assert.Contains("\n  HHCOOPListScene\n    0 [button]\n", back);
			Assert.Contains("lblGold \"5,100\"\n", back);
		}
	}
}
