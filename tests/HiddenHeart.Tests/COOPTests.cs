using Xunit;

namespace HiddenHeart.Tests
{
	public class COOPTests
	{
		// From the lobby (open from level 5): the co-op list shows the co-op stages by name, the first
		// one's ready popup its description and two of the server's players as partners; the friends'
		// tab hides the stage view with its Start, takes the third one offered in place of the first, its
		// close button goes back to the stage, and Start enters the co-op skirmish (EScene.LoadParticle)
		// with that partner (its one Enter), the three squads and the raid boss of the server's
		// stageBossInfo. The squads fight the boss by themselves and kill it: End/LeaveCOOPSkirmishGame go
		// to the server, the result screen shows the reward, and Exit goes back to the co-op list.
		[Fact]
		public void ACOOPSkirmishIsWonByKillingTheRaidBoss()
		{
			string printed = Player.RunStart(
				Player.ToLobby +
				"click COOP_LIST\nwait 1\nclick 0\nwait 1\nshow\nclick FriendsList\nwait 1\nclick Friend_2/btnSelect\nclick btnEnter\nclick btnCloseList\nwait 1\n" +
				"click btnEnter\nwait 1\nshow\nwait 17\nshow\nwait 25\nshow\nclick btnExit\nwait 5\nshow\nquit\n", level: 5);

			Assert.Contains("    1 [button]\n", printed);
			Assert.Contains("      Title \"오우거 토벌\"\n", printed);
			Assert.Contains("      lblStageDescription \"두 동료와 함께 오우거 족장을 토벌하세요\"\n", printed);
			Assert.Contains("          lblName \"Chan\"\n", printed);
			Assert.Contains("nothing active is named btnEnter\n", printed);
			Assert.Equal(2, printed.Split("API/EnterCOOPSkirmishGame").Length);
			string level = printed.Substring(printed.IndexOf("scene 5 COOP"));
			Assert.Contains("    labelUserID \"Ari\"\n", level);
			Assert.DoesNotContain("\"Chan\"", level);
			Assert.Contains("API/StartCOOPSkirmishMatch", printed);
			Assert.Contains("\nHHCOOPSkirmishGame [state MatchInProgress]\n", level);
			Assert.Contains("    Portrait2P_BoxPrefab(Clone)", level);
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
