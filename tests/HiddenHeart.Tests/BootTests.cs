using Xunit;

namespace HiddenHeart.Tests
{
	public class BootTests
	{
		// A new player boots from the logo to the lobby on typed commands: the terms, the guest login,
		// a refused short nickname, a given one, the notice; the lobby shows its buttons and the name.
		[Fact]
		public void BootReachesTheLobbyOfANewGuest()
		{
			string printed = Player.RunStart(
				"wait 2\nshow\nclick AgreeTerms\nclick AgreePrivacy\nclick btnGuestLogin\nwait 1\n" +
				"type NicknameInput a\nclick btnComplete\nshow\nclick btnOK\n" +
				"type NicknameInput Hero\nclick btnComplete\nwait 3\nclick btnExit\nwait 3\nscene\nshow\nquit\n");

			Assert.Contains("scene 1 Entry\n", printed);
			Assert.Contains("      Label \"GUEST\"\n", printed);
			Assert.Contains("lblMessage \"NICKNAME_LIMIT_WARNING\"", printed);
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

			string second = Player.RunStart(toLobby + "show\nclick TabGameInfo\nclick btnLinkageAccount\nwait 1\nclick btnOK\nclick btnLogout\nwait 3\nshow\nquit\n", saves);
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
	}
}
