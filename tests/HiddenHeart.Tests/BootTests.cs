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
	}
}
