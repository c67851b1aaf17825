using Xunit;

namespace HiddenHeart.Tests
{
	public class RuinTests
	{
		// Started with the ruin's level as its scene argument, the server answers the world map's
		// Enter with GameClass=RuinGame (after the new player's tutorial): the ruin level
		// (EScene.LoadLightProbe) plays HHRuinGame, Start/End/LeaveRuinGame go to the server, the
		// boss's death wins it and the result screen goes back to the world map.
		[Fact]
		public void ARuinMatchIsPlayedToItsResult()
		{
			string printed = Player.RunStart(
				Player.PastTheTutorial +
				"click 1\nwait 1\nclick btnEnter\nwait 6\nclick AutoSkillButtonPrefab(Clone)\nwait 90\nshow\nclick btnExit\nwait 5\nshow\nquit\n",
				scene: "Ruin");

			string level = printed.Substring(printed.IndexOf("API/StartRuinMatch"));
			Assert.Contains("scene 6 Ruin\n", level);
			Assert.Contains("API/EndRuinMatch", level);
			Assert.Contains("API/LeaveRuinGame", level);
			Assert.Contains("\nHHRuinGame [state MatchOver]\n", level);
			Assert.Contains("\n  BackendResult\n    Result_Success\n", level);
			Assert.Contains("\n  HHWorldMapScene\n", level.Substring(level.IndexOf("scene 2 Frontend")));
			Assert.DoesNotContain("Exception", printed);
		}
	}
}
