using System;
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using HiddenHeart.Start;
using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;
using UnityEngine;
using Xunit;

namespace HiddenHeart.Tests
{
	public class BootTests
	{
		// A new player boots from the logo, which fades in and out, to the lobby on typed commands: the terms
		// with their pages, which keep the guest login back until both are agreed, a refused short
		// nickname, a given one, the notice and its second page; the lobby shows its buttons and the name.
		[Fact]
		public void BootReachesTheLobbyOfANewGuest()
		{
			string printed = Player.RunStart(
				"wait 0.2\nshow\nwait 0.9\nshow\nwait 0.9\nshow\nclick btnGuestLogin\nclick AgreeTerms\nclick AgreePrivacy\nclick btnGuestLogin\nwait 1\n" +
				"type NicknameInput a\nclick btnComplete\nshow\nclick btnOK\n" +
				"type NicknameInput Hero\nclick btnComplete\nwait 3\nshow\nclick 1\nshow\nclick btnExit\nwait 3\nscene\nshow\nquit\n");

			Assert.Contains("scene 1 Entry\n", printed);
			Assert.Contains("    Logo \"TELNOLOR\" [alpha 0.33]\n", printed);
			Assert.Contains("    Logo \"TELNOLOR\" [alpha 0.47]\n", printed);
			Assert.Contains("WebView: http://downloads.example/Terms/Terms.txt", printed);
			Assert.Contains("WebView: http://downloads.example/Terms/Privacy.txt", printed);
			Assert.True(printed.IndexOf("btnGuestLogin is covered by Terms\n") < printed.IndexOf("API/Auth"));
			Assert.Contains("      Label \"GUEST\"\n", printed);
			Assert.Contains("              Title \"Welcome to CYRATIA\"\n", printed);
			Assert.Contains("              Title \"Play tickets\"\n", printed);
			Assert.Contains("lblMessage \"닉네임은 2자 이상이어야 합니다\"", printed);
			Assert.Contains("scene 2 Frontend\n", printed);
			Assert.Contains("  LobbyScene\n    WORLD_MAP [button]\n", printed);
			Assert.Contains("    SHOP [button]\n", printed);
			Assert.Contains("    lblUserName \"Hero\"\n", printed);
		}

		// The options of one start are read back by the next (the saves stay in the same folder); a
		// guest links its account to Facebook, which allows the logout, and the logout shows the login.
		[Fact]
		public void OptionsAreKeptAndLogoutReturnsToTheLogin()
		{
			const string toLobby = "wait 2\nclick AgreeTerms\nclick AgreePrivacy\nclick btnGuestLogin\nwait 1\nclick btnOK\nclick btnGuestLogin\nwait 1\n" +
				"type NicknameInput Hero\nclick btnComplete\nwait 3\nclick btnExit\nwait 3\nclick btnQuickMenu\nclick QuickMenuIcon4\n";
			string saves = Player.NewSaveFolder();
			string first = Player.RunStart(toLobby + "click BGM/Off\nclick SleepTimeout/Toggle\nclick btnExit\nquit\n", saves);
			Assert.Contains("scene 2 Frontend\n", first);

			string second = Player.RunStart(toLobby + "show\nclick TabGameInfo\nclick btnHelp\nclick btnService\nclick btnLinkageAccount\nwait 1\nclick btnOK\nclick btnLogout\nwait 3\nshow\nquit\n", saves);
			Assert.Contains("OpenURL: https://www.facebook.com/examplegamepage\n", second);
			Assert.Contains("OpenURL: mailto:support@gamestudio.example?subject=", second);
			Assert.Contains("        BGM\n          On [toggle off]\n          Off [toggle on]\n", second);
			Assert.Contains("        SleepTimeout\n          Toggle [toggle on]\n", second);
			string afterLogout = second.Substring(second.IndexOf("API/Logout"));
			Assert.Contains("scene 1 Entry\n", afterLogout);
			Assert.Contains("  LoginScene\n    btnGuestLogin [button]\n", afterLogout);
		}

		// Each button of the lobby opens its screen, and the header's back button returns to the lobby.
		[Fact]
		public void LobbyButtonsOpenTheirScreensAndBackReturns()
		{
			string[] screens = { "WORLD_MAP", "ADVENTURE", "SHOP", "ARENA_READY", "INVENTORY", "SQUAD_MANAGEMENT", "FRIEND_MANAGEMENT", "REFINERY", "MISSION_ROOM", "MESSAGE_BOX", "COOP_LIST" };
			string commands = "wait 2\nclick AgreeTerms\nclick AgreePrivacy\nclick btnGuestLogin\nwait 1\ntype NicknameInput Hero\nclick btnComplete\nwait 3\nclick btnExit\nwait 3\n";
			foreach (string screen in screens)
				commands += "click " + screen + "\nwait 1\nshow\nclick btnBack\nwait 1\n";
			string printed = Player.RunStart(commands + "show\nquit\n", level: 5);

			Assert.DoesNotContain("Exception", printed);
			foreach (string screen in new[] { "WorldMap", "Adventure", "Shop", "Arena", "Inventory", "SquadManagement", "FriendManagement", "Refinery", "Mission", "MessageBox", "COOPList" })
				Assert.Contains("\n  HH" + screen + "Scene\n", printed);
			Assert.Contains("\n  LobbyScene\n", printed.Substring(printed.LastIndexOf("HHUIRoot\n")));
		}

		// A linked account is withdrawn (after its warning) and the login screen comes back.
		[Fact]
		public void ALinkedAccountIsWithdrawnAndTheLoginComesBack()
		{
			string printed = Player.RunStart(Player.ToLobby + "click btnQuickMenu\nclick QuickMenuIcon4\nclick TabGameInfo\nclick btnLinkageAccount\nwait 1\nclick btnOK\n" +
				"click btnWithdrawal\nwait 1\nclick btnOK\nwait 3\nshow\nquit\n");

			int withdrawn = printed.IndexOf("API/UnsuspendAccount");
			Assert.True(withdrawn > 0 && printed.IndexOf("scene 1 Entry\n", withdrawn) > withdrawn);
			Assert.Contains("  LoginScene\n    btnGuestLogin [button]\n", printed.Substring(withdrawn));
		}

		// A session that has had no request for an hour (the test moves the server's clock on) has
		// expired: the server refuses the next request, and the player's OK goes back to the login.
		[Fact]
		public void AnExpiredSessionSendsThePlayerBackToTheLogin()
		{
			var host = Player.Boot(null, new StringWriter());
			foreach (string line in Player.ToLobby.Split('\n')) host.Execute(line);
			var server = (HiddenHeartServer.GameServer)typeof(Host).GetField("s_server", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			Func<DateTime> clock = server.Clock;
			server.Clock = () => clock().AddMinutes(61);
			try
			{
				host.Execute("click MESSAGE_BOX");
				host.Execute("wait 1");
				Assert.Contains("lblMessage \"The session has expired. Please log in again.\"", Host.Show());
				host.Execute("click btnOK");
				host.Execute("wait 3");
				Assert.Equal(1, PlayerLoop.loadedLevel);
			}
			finally
			{
				server.Clock = clock;
			}
		}

		// An expansion file that arrives unreadable shows the quit popup, which cannot be closed, with
		// its text; its button quits the game.
		[Fact]
		public void AnUnreadableExpansionFileShowsTheQuitPopupWhichQuits()
		{
			string folder = Player.NewSaveFolder();
			Directory.CreateDirectory(folder);
			Environment.SetEnvironmentVariable("HH_OBB_PATH", folder);
			try
			{
				var host = Player.Boot(null, new StringWriter());
				host.Execute("wait 1");
				File.CreateSymbolicLink(Path.Combine(folder, "main.1.com.example.obb"), "nowhere");
				host.Execute("wait 1");

				string shown = Host.Show();
				Assert.Contains("FBAppQuitPopup(Clone)\n  lblAppQuitMsg \"게임 데이터 파일을 읽지 못했습니다. 게임을 다시 설치해 주세요\"\n  btnAppQuit [button]\n", shown);
				Assert.DoesNotContain("btnClosePopup", shown);
				Assert.False(host.Execute("click btnAppQuit"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("HH_OBB_PATH", null);
			}
		}

		// A click is a tap, which the game counts as input: a player who clicks is not logged out as
		// idle, and one whose last input is more than ten minutes old is.
		[Fact]
		public void ClicksKeepThePlayerFromTheIdleLogout()
		{
			var host = Player.Boot(null, new StringWriter());
			foreach (string line in Player.ToLobby.Split('\n')) host.Execute(line);
			NxSingleton<HHNetworkPlayer>.instance.LastInputTime = DateTime.UtcNow.AddMinutes(-11);
			host.Execute("click btnQuickMenu");
			host.Execute("wait 1");
			Assert.Equal(2, PlayerLoop.loadedLevel);

			NxSingleton<HHNetworkPlayer>.instance.LastInputTime = DateTime.UtcNow.AddMinutes(-11);
			host.Execute("wait 1");
			Assert.Equal(1, PlayerLoop.loadedLevel);
		}

		// The game's clock running ahead of the device's (a speed hack: each frame three times as
		// long) quits the game; a plain run does not.
		[Fact]
		public void ASpeedHackQuitsTheGame()
		{
			var host = Player.Boot(null, new StringWriter());
			host.Execute("wait 3");
			Assert.False(PlayerLoop.QuitRequested);
			PlayerLoop.FrameStep = 0.1f;
			try { host.Execute("wait 6"); }
			finally { PlayerLoop.FrameStep = 1f / 30f; }
			Assert.True(PlayerLoop.QuitRequested);
		}

		// An obscured value changed behind its encryption (its plain copy, as a memory editor changes
		// it) is found when it is read, and the game quits.
		[Fact]
		public void AChangedObscuredValueQuitsTheGame()
		{
			var host = Player.Boot(null, new StringWriter());
			host.Execute("wait 3");
			object gold = (ObscuredLong)5000L;
			typeof(ObscuredLong).GetField("m_FakeValue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(gold, 99999L);
			Assert.Equal(5000L, (long)(ObscuredLong)gold);
			Assert.True(PlayerLoop.QuitRequested);
		}
	}
}
