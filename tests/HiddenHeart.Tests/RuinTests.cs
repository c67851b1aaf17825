using Xunit;

namespace HiddenHeart.Tests
{
	public class RuinTests
	{
		// Started with the ruin's level as its scene argument, the server answers the world map's
		// Enter with GameClass=RuinGame (after the new player's tutorial): the ruin level
		// (EScene.LoadLightProbe) plays HHRuinGame, Start/End/LeaveRuinGame go to the server, the
		// boss's death wins it and the result screen goes back to the world map; the next play's squad
		// starts with the HP that the last one ended with.
		[Fact]
		public void ARuinMatchIsPlayedToItsResult()
		{
			string printed = Player.RunStart(
				Player.PastTheTutorial +
				"click 1\nwait 1\nclick btnEnter\nwait 6\nclick AutoSkillButtonPrefab(Clone)\nwait 90\nshow\nclick btnExit\nwait 5\nshow\n" +
				"click 1\nwait 1\nclick btnEnter\nwait 7\nshow\nquit\n",
				scene: "Ruin");

			string level = printed.Substring(printed.IndexOf("API/StartRuinMatch"));
			Assert.Contains("scene 6 Ruin\n", level);
			Assert.Contains("API/EndRuinMatch", level);
			Assert.Contains("API/LeaveRuinGame", level);
			Assert.Contains("\nHHRuinGame [state MatchOver]\n", level);
			Assert.Contains("\n  BackendResult\n    Result_Success\n", level);
			Assert.Contains("\n  HHWorldMapScene\n", level.Substring(level.IndexOf("scene 2 Frontend")));
			string ended = level.Substring(0, level.IndexOf("scene 2 Frontend"));
			string hurt = ended.Substring(ended.LastIndexOf("HHAIPlayerPawn [hp ") + 19);
			hurt = hurt.Substring(0, hurt.IndexOf('/'));
			Assert.NotEqual("1200", hurt);
			Assert.Contains("HHAIPlayerPawn [hp " + hurt + "/", level.Substring(level.LastIndexOf("scene 6 Ruin")));
			Assert.DoesNotContain("Exception", printed);
		}

		// A lost ruin ends the crew's run: the next play starts with the squad's full HP, not the
		// wipe's.
		[Fact]
		public void TheRuinAfterALostOneStartsWithALivingSquad()
		{
			string printed = Player.RunStart(
				Player.PastTheTutorial +
				"click 1\nwait 1\nclick btnEnter\nwait 6\nconsole KillSquad\nwait 1\nconsole KillSquad\nwait 8\nclick btnExit\nwait 4\n" +
				"click 1\nwait 1\nclick btnEnter\nwait 7\nshow\nquit\n",
				scene: "Ruin");

			string next = printed.Substring(printed.LastIndexOf("scene 6 Ruin"));
			Assert.Contains("\nHHAIPlayerPawn [hp 1200/1200]\n", next);
			Assert.DoesNotContain("\nHHAIPlayerPawn [hp 0/", next);
		}
	}
}
