using Xunit;

namespace HiddenHeart.Tests
{
	public class ScenarioTests
	{
		// From the lobby: the world map shows stage 1-1 open, its ready popup shows the squad and the
		// ticket cost, and Start enters the game: the server answers with the level map, the scenario
		// level (EScene.LoadCloth) loads, its match starts and the map's enemies stand in the level.
		[Fact]
		public void AScenarioStageLoadsAndItsMatchStarts()
		{
			string printed = Player.RunStart(
				"wait 2\nclick AgreeTerms\nclick AgreePrivacy\nclick btnGuestLogin\nwait 1\nclick btnOK\nclick btnGuestLogin\nwait 1\n" +
				"type NicknameInput Hero\nclick btnComplete\nwait 3\nclick btnExit\nwait 3\n" +
				"click WORLD_MAP\nwait 1\nclick 1\nwait 1\nshow\nclick btnEnter\nwait 15\nshow\nquit\n");

			Assert.Contains("        1 [button]\n          Label \"1-1\"\n", printed);
			Assert.Contains("      lblUsePlayTicketCount \"x 1\"\n", printed);
			Assert.Contains("API/EnterScenarioGame", printed);
			Assert.Contains("scene 4 Scenario\n", printed);
			Assert.Contains("API/StartScenarioMatch", printed);
			string level = printed.Substring(printed.IndexOf("scene 4 Scenario"));
			Assert.Contains("\nHHScenarioGameHUD\n", level);
			Assert.Contains("\nHHAIPawn\n", level);
			Assert.Contains("\nHHAIPlayerController\n", level);
			Assert.DoesNotContain("Exception", level);
		}
	}
}
