using System.Text.RegularExpressions;
using Xunit;

namespace HiddenHeart.Tests
{
	public class LevelActorTests
	{
		// Stage 1-2 (open once 1-1 is won with auto battle): the server's map places the level's areas
		// in its first zone (AreaInfo), and the level manager puts their prefabs there. The damage area
		// hurts the squad every second from the start, while the enemies are still untouched; the
		// shrine area on the way in gives the squad its berserk (speed x1.5); the healing shrine at
		// the first slot heals a hurt pawn from its pool of 100, which that empties, and then turns
		// itself off; the felled squad's loss turns the camera gray.
		[Fact]
		public void TheAreasOfAZoneActOnTheSquadAndTheShrineStopsWhenItsPoolIsEmpty()
		{
			string printed = Player.RunStart(ScenarioTests.PastTheTutorial +
				"click 1\nwait 1\nclick btnEnter\nwait 6\nclick AutoSkillButtonPrefab(Clone)\nwait 90\nclick btnExit\nwait 5\n" +
				"click 2\nwait 1\nclick btnEnter\nwait 5\nshow\nwait 8\nshow\nconsole KillSquad\nwait 5\nshow\nquit\n");

			string[] shown = printed.Substring(printed.LastIndexOf("scene 4 Scenario")).Split("\nHHScenarioGame [state ");
			Assert.Contains("\nHHHealingShrine(Clone) [pool 100]\n", shown[1]);
			Assert.Matches(@"\nHHAIPlayerPawn \[hp 7\d\d/800\]\n", shown[1]);
			Assert.Equal(3, Regex.Matches(shown[1], @"\nHHAIPawn \[hp 330/330\]\n").Count);

			Assert.Equal(3, Regex.Matches(shown[2], @"\nHHAIPlayerPawn \[hp \d+/\d+\] \[speed x1.5\]\n").Count);
			Assert.Contains("\nHHHealingShrine(Clone) [pool 0, off]\n", shown[2]);

			Assert.StartsWith("MatchOver]", shown[3]);
			Assert.DoesNotContain("[grayscale]", shown[1]);
			Assert.Contains("\nHHPostProcess [grayscale]\n", shown[2]);
			Assert.DoesNotContain("Exception", printed);
		}
	}
}
