using Xunit;

namespace HiddenHeart.Tests
{
	public class SocialTests
	{
		// The friends' follow tab: a recommended player is invited (InviteFriend) and its button is
		// disabled, so a second invitation is refused; Chan's invitation is accepted (AcceptFriend) and
		// the game friends' tab shows Chan.
		[Fact]
		public void AFriendIsInvitedAndAnInvitationAccepted()
		{
			string printed = Player.RunStart(Player.ToLobby + "click FRIEND_MANAGEMENT\nwait 2\nclick TabFollowFriends\nwait 1\nshow\n" +
				"click RecommendFriend_200001/btnInvite\nwait 1\nclick RecommendFriend_200001/btnInvite\nwait 1\nclick InviteFriend_1011/btnAccept\nwait 1\nshow\n" +
				"click TabGameFriends\nwait 1\nshow\nquit\n");

			Assert.Contains("          InviteFriend_1011\n", printed);
			Assert.Contains("lblDescription \"Ari\\n유나\"\n            btnInvite [button]\n", printed);
			string invited = printed.Substring(printed.IndexOf("API/InviteFriend"));
			Assert.Equal(1, printed.Split("API/InviteFriend").Length - 1);
			Assert.Contains("lblDescription \"Ari\\n유나\"\n            btnInvite [button, disabled]\n", invited);
			string accepted = invited.Substring(invited.IndexOf("API/AcceptFriend"));
			Assert.DoesNotContain("InviteFriend_1011", accepted);
			Assert.Contains("          Friend_200003\n", accepted);
			Assert.Contains("lblName \"Chan [808080](유나)[-]\"\n", accepted);
			Assert.DoesNotContain("Exception", printed);
		}

		// A guest linked to Facebook (the options' game info) sees its platform friends: the two who
		// play, with their game nicknames, and the three to invite, from one PlatformFriends reply;
		// Send crystal opens the mini shop; an invitation sends the app request to the friends who do not play.
		[Fact]
		public void TheFacebookFriendsOfALinkedAccountAreListedAndInvited()
		{
			string printed = Player.RunStart(Player.ToLobby + "click btnQuickMenu\nclick QuickMenuIcon4\nclick TabGameInfo\nclick btnLinkageAccount\nwait 1\nclick btnOK\nclick btnExit\nwait 1\n" +
				"click FRIEND_MANAGEMENT\nwait 2\nclick TabPlatformAppFriends\nwait 1\nclick Row0/btnSendCrystal\nwait 1\nshow\nclick MiniShop(Clone)/btnExit\nclick TabPlatformFriends\nwait 1\nshow\n" +
				"click PlatformFriend_0/btnInvite\nwait 1\nquit\n");

			string listed = printed.Substring(printed.IndexOf("API/PlatformFriends"));
			Assert.Equal(1, printed.Split("API/PlatformFriends").Length - 1);
			Assert.Contains("    PlatformAppFriends\n", listed);
			Assert.Contains("lblName \"Ari\"\n", listed);
			Assert.Contains("lblName \"Bora\"\n", listed);
			Assert.Contains("    MiniShop(Clone)\n      Tabs\n", listed);
			Assert.Contains("          PlatformFriend_2\n", listed.Substring(listed.LastIndexOf("    PlatformFriends\n")));
			Assert.Contains("FB.AppRequest \"Invite Popup\" (MonsterCrew) sent: {\"request\":\"1\",\"to\":[\"invite-100000000000004\",\"invite-100000000000005\",\"invite-100000000000006\"]}\n",
				listed.Substring(listed.LastIndexOf("    PlatformFriends\n")));
			Assert.DoesNotContain("Exception", printed);
		}

		// The mailbox: a mail opened and received (ReceiveMailBoxItem: its crystals in the header),
		// another deleted (DeleteMailBoxItem), the rest received at once (ReceiveAllMailBoxItem: each
		// mail's own reward, the play tickets in the header); with no mail left, receiving all is refused.
		[Fact]
		public void MailIsReceivedOneByOneAndAllAtOnce()
		{
			string printed = Player.RunStart(Player.ToLobby + "click MESSAGE_BOX\nwait 1\nshow\nclick Grid/0\nwait 1\nshow\nclick btnPopup_Pickup\nwait 1\nshow\n" +
				"click btnOK\nclick 1/btnDelete\nwait 1\nshow\nclick btnOK\nclick btnPickupAll\nwait 1\nshow\nclick btnOK\nclick btnPickupAll\nwait 1\nshow\nquit\n");

			Assert.Contains("lblName \"Welcome\"\n          lblDescription \"A gift for your first steps.\"\n", printed);
			Assert.Contains("    0\n      texIcon\n      sprFrame\n      Rank\n      lblSenderName \"CYRATIA\"\n      lblTitle \"Welcome\"\n", printed);
			string one = printed.Substring(printed.IndexOf("API/ReceiveMailBoxItem"));
			Assert.Contains("lblMessage \"우편을 받았습니다\"", one);
			Assert.Contains("lblCrystal \"200\"", one);
			string deleted = one.Substring(one.IndexOf("API/DeleteMailBoxItem"));
			Assert.Contains("lblMessage \"우편을 삭제했습니다\"", deleted);
			Assert.DoesNotContain("lblName \"A crest\"", deleted);
			string all = deleted.Substring(deleted.IndexOf("API/ReceiveAllMailBoxItem"));
			Assert.Contains("lblMessage \"모든 우편을 받았습니다\"", all);
			Assert.DoesNotContain("lblName \"Play tickets\"", all);
			Assert.Contains("lblPlayTicketScenario \"35/30\"", all);
			Assert.Contains("lblMessage \"받을 우편이 없습니다\"", all.Substring(all.LastIndexOf("API/ReceiveAllMailBoxItem")));
			Assert.DoesNotContain("Exception", printed);
		}

		// A received crest mail and item mail each show their item in the item popup (the crest with
		// its frame and stats, the soul stones with their count), whose OK closes it.
		[Fact]
		public void AReceivedMailShowsItsItemInThePopup()
		{
			string printed = Player.RunStart(Player.ToLobby + "click MESSAGE_BOX\nwait 1\nclick 2/btnPickup\nwait 1\nshow\nclick ItemPopup(Clone)/btnOK\nclick 2/btnPickup\nwait 1\nshow\n" +
				"click ItemPopup(Clone)/btnOK\nwait 1\nshow\nquit\n");

			string crest = printed.Substring(printed.IndexOf("API/ReceiveMailBoxItem"));
			Assert.Contains("    ItemPopup(Clone)\n      root\n      sprShopItemIcon [sprite CrestIcon]\n      lblTitle \"매의 문장\"\n      texIcon\n      sprIconBack [sprite CrestFrame01]\n", crest);
			Assert.Contains("      lblDescription \"눈을 밝게 하는 문장.\\n민첩 +14", crest);
			string stones = crest.Substring(crest.LastIndexOf("API/ReceiveMailBoxItem"));
			Assert.Contains("      lblName \"레온의 영혼석 x5\"\n      lblDescription \"레온을 부르거나 승급할 때 쓴다.\"\n", stones);
			Assert.DoesNotContain("ItemPopup(Clone)", stones.Substring(stones.LastIndexOf("  HHMessageBoxScene\n")));
			Assert.DoesNotContain("Exception", printed);
		}

		// The attendance book (the mission room's quick menu): DailyAttend shows the month's rewards,
		// the day's reward is received (ReceiveDailyAttendItem), the day is checked and the book
		// closes; a second receipt the same day is refused.
		[Fact]
		public void TheDaysAttendanceRewardIsReceivedOnce()
		{
			string printed = Player.RunStart(Player.ToLobby + "click MISSION_ROOM\nwait 1\nclick btnQuickMenu\nclick QuickMenuIcon2\nwait 1\nshow\nclick btnReceive\nwait 0.5\nshow\nwait 2\nshow\n" +
				"click btnQuickMenu\nclick QuickMenuIcon2\nwait 1\nclick btnReceive\nwait 1\nshow\nquit\n");

			Assert.Contains("        ARLabel \"남은 출석 28일\"\n", printed);
			Assert.Contains("        Day7\n          Icon [sprite RewardIcon_Crystal]\n          Description \"20\"\n", printed);
			string received = printed.Substring(printed.IndexOf("API/ReceiveDailyAttendItem"));
			Assert.Contains("        ARLabel \"남은 출석 27일\"\n", received);
			Assert.Contains("        Day1\n          Check\n          Icon [sprite RewardIcon_Gold]\n", received);
			string closed = received.Substring(received.IndexOf("HHUIRoot", received.IndexOf("Day1")));
			Assert.DoesNotContain("AttendanceBook(Clone)", closed.Substring(0, closed.IndexOf("API/DailyAttend")));
			string again = printed.Substring(printed.LastIndexOf("API/ReceiveDailyAttendItem"));
			Assert.Contains("lblMessage \"오늘의 출석 보상은 이미 받았습니다\"", again);
			Assert.DoesNotContain("Exception", printed);
		}

		// The options' language tab: English reloads the localized texts and every label of a
		// localized key changes (the option popup's own, the quick menu's); a guest's withdrawal is
		// refused (its button disabled).
		[Fact]
		public void TheLanguageChangesEveryLocalizedLabel()
		{
			string printed = Player.RunStart(Player.ToLobby + "click btnQuickMenu\nclick QuickMenuIcon4\nwait 1\nclick TabGameInfo\nclick btnWithdrawal\nshow\nclick TabLanguage\nshow\n" +
				"click English_10\nwait 2\nshow\nquit\n");

			Assert.Contains("btnWithdrawal [button, disabled]", printed);
			Assert.DoesNotContain("탈퇴하면 계정의 모든 기록이 지워집니다", printed);
			string korean = printed.Substring(0, printed.IndexOf("English_10 [toggle on]"));
			Assert.Contains("        TabLanguage [toggle on]\n          Label \"언어\"\n", korean);
			Assert.Contains("        Label \"닫기\"\n", korean);
			Assert.Contains("      QuickMenuIcon2 [sprite QuickIcon_Post] [button]\n        Label \"우편함\"\n", korean);
			string english = printed.Substring(printed.IndexOf("English_10 [toggle on]"));
			Assert.Contains("        Label \"Close\"\n", english);
			Assert.Contains("      QuickMenuIcon2 [sprite QuickIcon_Post] [button]\n        Label \"Mailbox\"\n", english);
			string options = printed.Substring(printed.LastIndexOf("GameOptionPopup(Clone)"));
			Assert.Contains("        TabGameSetting [toggle off]\n          Label \"Settings\"\n        TabGameInfo [toggle off]\n          Label \"Game info\"\n        TabLanguage [toggle on]\n          Label \"Language\"\n", options);
			Assert.DoesNotContain("Exception", printed);
		}

		// The lobby's popups open and close: the notice (its close button), the event popup (it closes
		// by itself: the event page is not reached), the options (close) and the quit popup (Escape,
		// close).
		[Fact]
		public void TheLobbysPopupsOpenAndClose()
		{
			string printed = Player.RunStart(Player.ToLobby + "click btnQuickMenu\nclick QuickMenuIcon0\nwait 1\nshow\nclick btnExit\nwait 1\nshow\n" +
				"click btnQuickMenu\nclick QuickMenuIcon1\nwait 1\nshow\nclick btnQuickMenu\nclick QuickMenuIcon4\nwait 1\nshow\nclick btnExit\nwait 1\nshow\n" +
				"key Escape\nwait 1\nshow\nclick btnClosePopup\nwait 1\nshow\nquit\n");

			string[] shows = printed.Split("\nHHUIRoot\n");
			Assert.Contains("    NoticePopup(Clone)\n      TextNotice\n", shows[1]);
			Assert.DoesNotContain("NoticePopup(Clone)", shows[2]);
			// An outside page is not reached twice: at the entry's notice and for the event popup.
			Assert.Equal(2, printed.Split("Couldn't resolve host name").Length - 1);
			Assert.DoesNotContain("FBEventPopup(Clone)", shows[3]);
			Assert.Contains("    GameOptionPopup(Clone)\n", shows[4]);
			Assert.DoesNotContain("GameOptionPopup(Clone)", shows[5]);
			Assert.Contains("\nFBAppQuitPopup(Clone)\n", shows[6]);
			Assert.DoesNotContain("FBAppQuitPopup(Clone)", shows[7]);
			Assert.DoesNotContain("Exception", printed);
		}

		// The options' notification toggles: the shop's refresh is scheduled while its toggle is on
		// (four a day, one a refresh term); off cancels the scheduled notifications, on schedules
		// them again.
		[Fact]
		public void TheShopRefreshNotificationsFollowTheirToggle()
		{
			string printed = Player.RunStart(Player.ToLobby + "click btnQuickMenu\nclick QuickMenuIcon4\nwait 1\nclick RefreshShop/Toggle\nshow\nclick RefreshShop/Toggle\nshow\nquit\n");

			string[] shows = printed.Split("\nHHUIRoot\n");
			Assert.Contains("NativePlugins: local notification 10003_03 \"상점이 갱신되었습니다\" scheduled in ", shows[0]);
			Assert.Contains("NativePlugins: all 4 local notifications cancelled\n", shows[0]);
			Assert.Contains("        RefreshShop\n          Toggle [toggle off]\n", shows[1]);
			Assert.Equal(4, shows[1].Split("\"상점이 갱신되었습니다\" scheduled in ").Length - 1);
			Assert.Contains("        RefreshShop\n          Toggle [toggle on]\n", shows[2]);
			Assert.DoesNotContain("Exception", printed);
		}

		// The coupon popup (nothing in the game opens it; a scene holds it): an empty serial is
		// refused with a warning, and its exit closes it.
		[Fact]
		public void TheCouponPopupRefusesAnEmptySerialAndCloses()
		{
			string printed = Player.RunStart(Player.ToLobby + "spawn CouponPopup\nclick btnConfirm\nwait 1\nshow\nclick btnOK\nclick CouponPopup/btnExit\nwait 1\nshow\nquit\n");

			string[] shows = printed.Split("\nHHUIRoot\n");
			Assert.Contains("      lblMessage \"플레이 티켓이 부족합니다\"\n", shows[1]);
			Assert.Contains("\nCouponPopup\n  inputSerial [input \"\"]\n", shows[1]);
			Assert.DoesNotContain("CouponPopup", shows[2]);
			Assert.DoesNotContain("플레이 티켓이 부족합니다", shows[2]);
			Assert.DoesNotContain("Exception", printed);
		}

		// The examples joined to their stand-ins: the ads example initializes the ads before the
		// lobby does; the maker's three examples, by their on-screen buttons, open the quit popup
		// (closed by its button), show and hide the loading indicator, and open the event popup,
		// which closes by itself as the event page is not reached.
		[Fact]
		public void TheExamplesRunAgainstTheirStandIns()
		{
			string printed = Player.RunStart("spawn UnityAdsExample\nwait 2\nspawn Example_FBAppQuitPopup\nclick Load FBExitPopup\nshow\nclick btnClosePopup\nwait 1\nshow\n" +
				"spawn Example_FBLoadingIndicator\nclick Start\nshow\nclick End\nshow\nspawn Example_FBEventPopup\nclick Load FBEventPopup\nshow\nwait 4\nshow\nquit\n");

			Assert.Contains("scene 1 Entry\nUnityAds: initialized\n", printed);
			string[] shows = printed.Split("\nHHUIRoot\n");
			Assert.Contains("\nFBAppQuitPopup(Clone)\n  lblAppQuitMsg\n", shows[1]);
			Assert.DoesNotContain("FBAppQuitPopup(Clone)", shows[2]);
			Assert.Contains("\nFBLoadingIndicator\n  Label \"LOADING\"\n", shows[3]);
			Assert.DoesNotContain("\nFBLoadingIndicator\n", shows[4]);
			Assert.Contains("\nFBEventPopup(Clone)\n", shows[5]);
			Assert.Contains("Error: Couldn't resolve host name", printed);
			Assert.DoesNotContain("FBEventPopup(Clone)", shows[6]);
			Assert.DoesNotContain("nothing active is named Load", printed);
			Assert.DoesNotContain("Exception", printed);
		}

		// The guild screen (no lobby button; a scene holds it): the join tab shows first, the make
		// tab's name check refuses a name of one letter (its check mark stays gray) and takes one of two;
		// the spaces of a name are left out.
		[Fact]
		public void TheGuildNameCheckRefusesAOneLetterName()
		{
			string printed = Player.RunStart(Player.ToLobby + "spawn HHGuildScene\nshow\nclick TabMake\ntype InputName a\nclick InputName/btnCheck\nshow\n" +
				"type InputName ab\nclick InputName/btnCheck\nshow\ntype InputName a b\nshow\nquit\n");

			string[] shows = printed.Split("\nHHUIRoot\n");
			Assert.Contains("\nHHGuildScene\n  JoinTab\n    Tab\n      TabJoin [toggle on]\n      TabMake [toggle off]\n    Join\n", shows[1]);
			Assert.Contains("      InputName [input \"a\"]\n        Label \"a\"\n        btnCheck [button]\n          Label \"CHECK\"\n          Icon [color 0.20 0.20 0.20]\n", shows[2]);
			Assert.Contains("      InputName [input \"ab\"]\n        Label \"ab\"\n        btnCheck [button]\n          Label \"CHECK\"\n          Icon\n", shows[3]);
			// A name with a space is checked without it.
			Assert.Contains("      InputName [input \"a b\"]\n        Label \"ab\"\n", shows[4]);
			Assert.DoesNotContain("Exception", printed);
		}

		// The mission room (its code only lays out its rows; the server has no mission API) opens
		// from the lobby and the header's back button closes it.
		[Fact]
		public void TheMissionRoomOpensAndCloses()
		{
			string printed = Player.RunStart(Player.ToLobby + "click MISSION_ROOM\nwait 1\nshow\nclick btnBack\nwait 1\nshow\nquit\n");

			string[] shows = printed.Split("\nHHUIRoot\n");
			Assert.Contains("\n  HHMissionScene\n    TapAll [toggle off]\n", shows[1]);
			Assert.DoesNotContain("HHMissionScene", shows[2]);
			Assert.Contains("\n  LobbyScene\n", shows[2]);
			Assert.DoesNotContain("Exception", printed);
		}
	}
}
