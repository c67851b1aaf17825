using System.IO;
using System.Text.RegularExpressions;
using Telnolor.HiddenHeart;
using UnityEngine;
using Xunit;

namespace HiddenHeart.Tests
{
	public class ArenaTests
	{
		// The arena screen: a squad emptied in the squad view is refused at Start ("부대원을 선택하세요").
		// Slots 1001 and 1002 set again (OrganizePunitiveExpedition) and the short squad confirmed, the match
		// is entered (NotifyEnterGame, EnterArenaGame, the rumble level with the loading screen of both
		// players), the fighters enter by the bell, the score board counts the kills, and Ari's squad fells
		// the short one: End/LeaveArenaGame, the result with the rank and arena points that the server granted,
		// and Exit goes back to the arena screen with the points added. With its replay toggle on, the
		// match is recorded through Everyplay and the result's share button opens the sharing modal; the
		// screen shows the league, and its shop button opens the shop's arena tab.
		[Fact]
		public void AnArenaMatchIsPlayedToItsResult()
		{
			string printed = Player.RunStart(Player.ToLobby +
				"click ARENA_READY\nwait 2\nclick tglReplay\nclick btnSetSquad\nclick MyPawns/1001\nclick MyPawns/1002\nclick MyPawns/1003\n" +
				"click btnCompleteSetSquad\nclick btnGameStart\nwait 1\nshow\nclick btnOK\n" +
				"click CharInfo_1001\nclick CharInfo_1001\nclick CharInfo_1002\nclick CharInfo_1002\nclick btnCompleteSetSquad\nwait 1\n" +
				"click btnGameStart\nwait 1\nclick btnOK\nwait 1\nshow\nwait 5\nshow\nwait 15\nshow\nwait 23\nshow\nwait 40\nshow\nclick btnShareEveryplay\nclick btnExit\nwait 5\nshow\n" +
				"click btnArenaShop\nwait 2\nshow\nquit\n");

			string refused = printed.Substring(0, printed.IndexOf("API/OrganizePunitiveExpedition"));
			Assert.Contains("lblMessage \"부대원을 선택하세요\"", refused);
			Assert.DoesNotContain("API/NotifyEnterGame", refused);

			string level = printed.Substring(printed.IndexOf("API/EnterArenaGame"));
			Assert.Contains("scene 7 Arena\n", level);
			Assert.Contains("\n  Opponent\n    UserName \"Ari\"\n", level);
			Assert.Contains("\nHHArenaGame [state MatchInProgress]\n", level);
			Assert.Contains("\n    EnterTimerRoot\n      EnterTimer1 [sprite Num_Type0_", level);
			Assert.Contains("\n      OpponentPortrait1\n", level);
			Assert.Contains("\n      BlueTeamScore [sprite Num_Type5_1]\n", level);
			Assert.Contains("\nHHArenaHUD [message \"3분 남았습니다\"]\n", level);
			Assert.Contains("Everyplay: recording started\n", level);

			string over = level.Substring(level.IndexOf("API/EndArenaMatch"));
			Assert.Contains("MRT_KilledBySquadKill", over);
			Assert.Contains("API/LeaveArenaGame", over);
			Assert.Contains("\n    Result_Fail\n", over);
			Assert.Contains("    lblArenaScore \"-5\"\n", over);
			Assert.Contains("    lblArenaPoint \"+1\"\n", over);
			Assert.Contains("Everyplay: sharing modal of the last recording (game_mode=Arena, Win_or_lose=defeated", over);
			Assert.DoesNotContain("Exception", printed);

			string back = over.Substring(over.IndexOf("scene 2 Frontend"));
			Assert.Contains("\n  HHArenaScene\n", back);
			Assert.Contains("lblArenaPoint \"1\"\n", back);
			Assert.Contains("lblLeague \"브론즈\"\n", back);
			Assert.Contains("\n    btnArenaShop [button]\n      Label \"투기장 상점\"\n      Active\n", back.Substring(back.LastIndexOf("HHShopScene")));
		}

		// The fighters cast their skills: Ari's mage cures its hurt gunner (SK_0302 heals the squad in view by
		// 30% of its health), then casts its meteor, whose damage actors fall in turn and whose effect's
		// notifies hurt the player's fighters under it.
		[Fact]
		public void TheMageCuresItsSquadAndItsMeteorFallsAsDamageActorsOnTheFightersUnderIt()
		{
			string printed = Player.RunStart(Player.ToLobby +
				"click ARENA_READY\nwait 2\nclick btnGameStart\nwait 35\nshow\nwait 1\nshow\nwait 6.5\nshow\nwait 0.5\nshow\nquit\n");

			string[] shown = printed.Substring(printed.IndexOf("scene 7 Arena")).Split("\nHHArenaGame [state ");
			Assert.Contains("\nHHArenaPawn [hp 581/850]", shown[1]);
			Assert.Contains("\nHHArenaPawn [hp 835/850]", shown[2]);
			Assert.Contains("\nHHArenaPawn [hp 1000/1000]", shown[2]);
			Assert.Equal(2, Regex.Matches(shown[3], "(?<=\n)HHDamageActor\n  P_Proj_Meteor_SkeletonData\n").Count);
			Assert.Contains("\nHHArenaPawn [hp 421/1200]", shown[3]);
			Assert.Contains("\nHHArenaPawn [hp 770/1000]", shown[4]);
		}

		// The time limit ends an arena match in a draw (the game's EndGame turns it into Draw, result
		// type 8): the server scores it as one, with no rank points lost.
		[Fact]
		public void TheTimeLimitEndsAnArenaMatchInADraw()
		{
			var host = Player.Boot(null, new StringWriter());
			foreach (string line in (Player.ToLobby + "click ARENA_READY\nwait 2\nclick btnGameStart\nwait 10").Split('\n'))
				host.Execute(line);
			Object.FindObjectOfType<HHArenaGame>().EndGame(null, "TimeLimit");
			host.Execute("wait 5");

			string shown = HiddenHeart.Start.Host.Show();
			Assert.Contains("\n    Result_Fail\n", shown);
			Assert.Contains("    lblArenaScore \"+0\"\n", shown);
		}
	}
}
