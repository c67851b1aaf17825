using System.Text.RegularExpressions;
using Xunit;

namespace HiddenHeart.Tests
{
	public class WaveTests
	{
		// Started with the wave defense's level as its scene argument, the server answers the world
		// map's Enter with GameClass=WaveGame (after the new player's tutorial): the level
		// (EScene.LoadWaveDefense) plays HHWaveGame, whose zones bring in their waves at the spawn
		// points when the monsters before them are beaten; the first zone's end waits for a key, the
		// second zone is beaten too, and the felled squad's revival (no revival item) ends the match
		// with the failed result, which goes back to the world map.
		[Fact]
		public void AWaveMatchPassesItsWavesAndIsPlayedToItsResult()
		{
			string printed = Player.RunStart(
				Player.PastTheTutorial +
				"click 1\nwait 1\nclick btnEnter\nwait 40\nshow\nkey Space\nwait 30\nshow\nconsole KillSquad\nwait 8\nshow\nclick btnExit\nwait 5\nshow\nquit\n",
				scene: "WaveDefense");

			string level = printed.Substring(printed.IndexOf("scene 9 WaveDefense\n"));
			string[] shown = level.Split("\nHHWaveGame [state ");
			// The first zone: its three monsters and two waves of two are beaten.
			Assert.StartsWith("BattlezoneEnd]", shown[1]);
			Assert.Equal(7, Regex.Matches(shown[1], @"\nHHAIPawn \[hp 0/").Count);
			// The second zone: its two monsters and two waves of two too.
			Assert.StartsWith("MatchInProgress]", shown[2]);
			Assert.Equal(13, Regex.Matches(shown[2], @"\nHHAIPawn \[hp 0/").Count);
			Assert.Contains("RevivalPopup(Clone) under HHUIRoot", shown[2]);
			Assert.Contains("API/EndScenarioMatch", shown[2]);
			Assert.Contains("API/LeaveScenarioGame", shown[2]);
			Assert.Contains("\n  BackendResult\n    Result_Fail\n", shown[2]);
			Assert.StartsWith("MatchOver]", shown[3]);
			Assert.Contains("\n  HHWorldMapScene\n", level.Substring(level.IndexOf("scene 2 Frontend")));
			Assert.DoesNotContain("Exception", printed);
		}
	}
}
