using System.IO;
using System.Linq;
using Xunit;

namespace HiddenHeart.Tests
{
	public class FrontendTests
	{
		// The lobby's daily ad: a first tap shows the tooltip, a second plays the ad (PreviewAds, the ad
		// stand-in plays it to its end, ReceiptAdsItem) and the reward popup and the header show the
		// server's crystals, the item popup the crest and the soul stones of the data's second and third
		// rewards; after the day's five ads (DailyADCount) the tooltip says so and a tap sends nothing.
		[Fact]
		public void TheDailyAdsRewardReachesTheCurrenciesUntilNoneIsLeft()
		{
			string ad = "click btnUnityAds\nclick btnUnityAds\nwait 2\n";
			string printed = Player.RunStart(Player.ToLobby + "click btnUnityAds\nshow\nclick btnUnityAds\nwait 1\nshow\n" + ad + "show\nclick ItemPopup(Clone)/btnOK\n" +
				ad + "show\nclick ItemPopup(Clone)/btnOK\n" + ad + ad + "click btnUnityAds\nclick btnUnityAds\nwait 1\nshow\nquit\n");

			Assert.Contains("lblAdTooltip \"광고를 보고 보상 받기 (오늘 5/5 남음)\"", printed);
			Assert.Contains("UnityAds: ad of zone dailyAd shown and finished", printed);
			Assert.Contains("lblMessage \"일일 광고 보상: 크리스탈 5개\"", printed);
			Assert.Contains("lblCrystal \"105\"", printed);
			Assert.Contains("분 후 다음 광고 (오늘 4/5 남음)\"", printed.Substring(printed.IndexOf("lblAdTooltip \"")));
			string last = printed.Substring(printed.LastIndexOf("API/ReceiptAdsItem"));
			Assert.Contains("lblAdTooltip \"오늘은 더 볼 수 있는 광고가 없습니다\"", last);
			Assert.Contains("lblCrystal \"115\"", last);
			string[] popups = printed.Split("    ItemPopup(Clone)\n");
			Assert.Contains("      lblName \"매의 문장\"\n", popups[1]);
			Assert.Contains("      lblTitle \"유나의 영혼석\"\n", popups[2]);
			Assert.DoesNotContain("API/PreviewAds", last);
			Assert.Equal(5, printed.Split("API/ReceiptAdsItem").Length - 1);
			Assert.DoesNotContain("Exception", printed);
		}

		// The co-op (open from level 5) is locked in the lobby and refuses the click; the adventure's modes:
		// the co-op is locked with its text and refuses the click; the world map's stages are open and
		// their button opens the world map.
		[Fact]
		public void TheAdventureOpensItsOpenModeAndRefusesALockedOne()
		{
			string printed = Player.RunStart(Player.ToLobby + "click COOP_LIST\nwait 1\nclick ADVENTURE\nwait 1\nshow\nclick ModeCOOP\nwait 1\nshow\nclick ModeScenario\nwait 1\nshow\nquit\n");

			Assert.Contains("    ModeCOOP [button, disabled]\n      Label \"협동\"\n      Lock\n        lblLockDescription", printed);
			string afterLocked = printed.Substring(printed.IndexOf("ModeCOOP [button, disabled]") + 1);
			Assert.Contains("\n  HHAdventureScene\n", afterLocked);
			Assert.DoesNotContain("HHCOOPListScene", printed);
			Assert.Contains("\n  HHWorldMapScene\n", printed);
			Assert.DoesNotContain("Exception", printed);
		}

		// The squad's hero, its crests: a crest above the hero's level cannot be equipped; another is
		// equipped (EquipItem) and shows in the hero's info (its form in the frame, the attack), then
		// taken off (UnEquipItem) back to the list, and the first is sold (SellOwnedCrestItem) for the
		// gold that the server gives.
		[Fact]
		public void ACrestIsEquippedTakenOffAndSoldFromTheCharacterInfo()
		{
			string printed = Player.RunStart(Player.ToLobby + "click SQUAD_MANAGEMENT\nwait 1\nclick CharInfo_1001\nwait 1\nclick CrestFrame/0\nwait 1\n" +
				"click 1005/btnEquip\nshow\nclick 1004/btnEquip\nclick btnSave\nclick btnOK\nwait 1\nclick EquipCrestPopup(Clone)/btnExit\nwait 1\n" +
				"click CharacterInfoPopup(Clone)/btnExit\nwait 1\nclick CharInfo_1001\nwait 1\nshow\nclick btnDetailInfoOpen\nwait 1\nshow\n" +
				"click CrestFrame/0\nwait 1\nclick MgrButton/btnWithdraw\nclick btnOK\nwait 1\nshow\nclick 1005/btnSell\nshow\nclick btnOK\nwait 1\nshow\nquit\n");

			Assert.Contains("                btnEquip [button, disabled]\n", printed);
			int equipped = printed.IndexOf("API/EquipItem");
			Assert.True(equipped > printed.IndexOf("btnEquip [button, disabled]"));
			string reopened = printed.Substring(equipped);
			Assert.Contains("lblMessage \"문장을 장착했습니다\"", reopened);
			Assert.Contains("    CharacterInfoPopup(Clone)\n      Crest\n        CrestFrame\n", reopened);
			Assert.Contains("          CrestForm(Clone)\n", reopened);
			Assert.Contains("_attackPower \"333\"", reopened);
			// The hero's model stands in its view and the loading indicator is gone; the detail view
			// opens with the stats (the crest's bonus beside its own) and the skills.
			string[] shown = reopened.Split("\nMain Camera\n");
			Assert.Contains("      _viewRoot\n        Spine_C1001\n", shown[1]);
			Assert.DoesNotContain("FBLoadingIndicator", shown[0]);
			Assert.Contains("          STR\n            Value \"20 [00FF00](11)[-]\"\n            Mark [color 0.00 1.00 0.00]\n", shown[2]);
			Assert.Contains("            Name \"돌진\"\n", shown[2]);
			Assert.Contains("      btnDetailInfoClose [button]\n", shown[2]);
			Assert.DoesNotContain("btnDetailInfoOpen", shown[2]);
			string withdrawn = printed.Substring(printed.IndexOf("API/UnEquipItem"));
			Assert.Contains("              1004\n", withdrawn.Substring(0, withdrawn.IndexOf("API/SellOwnedCrestItem")));
			string sold = printed.Substring(printed.IndexOf("API/SellOwnedCrestItem"));
			Assert.Contains(" 100 골드에 파시겠습니까?\"", printed);
			Assert.Contains(" 100 골드에 팔았습니다\"", sold);
			Assert.Contains("lblGold \"5,100\"", sold);
			Assert.DoesNotContain("              1005\n", sold);
			Assert.DoesNotContain("Exception", printed);
		}

		// The hero's soul stones: the soul stone popup shows where they are found (Move buttons) and
		// the price, the promotion goes to the server (UpgradeOwnedCharacter) and takes its gold;
		// with the stones spent, the next promotion is refused. A second hero is promoted with its own
		// stones and a hero not owned is acquired with its stones (both of the daily ads' rewards), whose
		// info then opens; its soul stone popup covers the squad screen (a tap on a hero opens nothing).
		[Fact]
		public void AHeroIsPromotedWithItsSoulStonesOnceAndThenRefused()
		{
			string ads = string.Concat(Enumerable.Repeat("click btnUnityAds\nclick btnUnityAds\nwait 2\n", 4));
			string printed = Player.RunStart(Player.ToLobby + ads + "click SQUAD_MANAGEMENT\nwait 1\nclick CharInfo_1001\nwait 1\nclick btnSoulStone\nwait 1\nshow\n" +
				"click btnPromotion\nwait 1\nshow\nclick btnSoulStone\nwait 1\nclick btnPromotion\nwait 1\nshow\n" +
				"click btnOK\nclick SoulStonePopup(Clone)/btnExit\nwait 1\nclick CrestFrame/0\nwait 1\nclick 1004/btnEquip\nwait 1\nshow\n" +
				"click EquipCrestPopup(Clone)/btnExit\nwait 1\nclick CharacterInfoPopup(Clone)/btnExit\nwait 1\nclick CharInfo_1003\nwait 1\nclick btnSoulStone\nwait 1\nshow\n" +
				"click btnPromotion\nwait 1\nclick btnOK\nclick SoulStonePopup(Clone)/btnExit\nwait 1\nclick CharacterInfoPopup(Clone)/btnExit\nwait 1\nclick CharInfo_1004\nwait 1\nclick CharInfo_1003\nclick btnPromotion\nwait 2\nshow\nquit\n");

			Assert.Contains("            lblPrice \"2,000\"\n", printed);
			Assert.Contains("              0 [button]\n                Label \"MOVE\"\n", printed);
			Assert.Contains("lblCount \"20/20\"", printed);
			// A hero not owned has no level to show (the squad screen sorts by it).
			Assert.DoesNotContain("Level \"Lv. -", printed);
			string promoted = printed.Substring(printed.IndexOf("API/UpgradeOwnedCharacter"));
			Assert.Contains("lblGold \"3,000\"", promoted);
			Assert.Contains("lblSoulStoneCurrent \"0\"", promoted);
			Assert.Contains("lblMessage \"영혼석이 부족합니다\"", promoted);
			Assert.Equal(3, printed.Split("API/UpgradeOwnedCharacter").Length - 1);
			string second = promoted.Substring(promoted.IndexOf("lblAfterATK"));
			Assert.Contains("          lblName \"유나의 영혼석\"\n          lblCount \"20/20\"\n", second);
			string acquired = second.Substring(second.LastIndexOf("API/UpgradeOwnedCharacter"));
			Assert.Contains("CharInfo_1003 is covered by SoulStonePopup(Clone)\n", second);
			Assert.Contains("lblMessage \"영웅 획득: 카이\"", acquired);
			Assert.Contains("lblGold \"0\"", acquired);
			Assert.Contains("      _nameLabel \"레인저, 카이\"\n", acquired);
			// The promoted hero's attack (10% a grade) is the one its crest preview counts from.
			Assert.Contains("_attackPower \"330\"", promoted);
			Assert.Contains("lblATK \"330\"", promoted);
			Assert.Contains("lblAfterATK \"366\"", promoted);
			Assert.DoesNotContain("Exception", printed);
		}

		// A player levels by play (ten exp a level): seven wins of stage 1-1 take it to level 15, and the
		// result asks the world map to ask for a rating. The world map shows the first theme's stages (a
		// locked one, which a click does not open), slides to the second theme and back, and asks for the
		// rating once: its OK opens the store page.
		[Fact]
		public void APlayerLevelsTo15ByPlayAndTheWorldMapAsksForARatingOnce()
		{
			string saves = Player.NewSaveFolder();
			Directory.CreateDirectory(saves);
			string win = "click 1\nwait 1\nclick btnEnter\nwait 96\nclick btnExit\nwait 5\n";
			string printed = Player.RunStart(Player.PastTheTutorial + "click 1\nwait 1\nclick btnEnter\nwait 6\nclick AutoSkillButtonPrefab(Clone)\nwait 90\nclick btnExit\nwait 5\n" +
				string.Concat(Enumerable.Repeat(win, 6)) + "show\nclick 3\nclick btnNext\nwait 1\nshow\nclick btnBefore\nwait 1\nshow\nclick 평가하기\nwait 1\n" +
				"click btnBack\nwait 1\nclick WORLD_MAP\nwait 1\nquit\n", saves);

			Assert.Equal(7, printed.Split("API/EndScenarioMatch").Length - 1);
			Assert.Contains("    lblUserLevel \"Lv.15\"\n", printed);
			Assert.Contains("NativePlugins: dialog \"게임이 즐거우신가요?\": 스토어에서 평가해 주세요. [나중에 | 괜찮습니다 | 평가하기]", printed);
			string[] shown = printed.Split("\n  HHWorldMapScene\n");
			Assert.Contains("    btnBefore [button, disabled]\n    btnNext [button]\n    trMapObjRoot\n      Theme1\n        1 [button]\n          Label\n        2 [button]\n          Label \"1-2\"\n        3 [button]\n          Label \"1-3\"\n          Deactive\n", shown[1]);
			Assert.Contains("    btnBefore [button]\n    btnNext [button, disabled]\n    trMapObjRoot\n      Theme2\n        1 [button]\n          Label \"2-1\"\n", shown[2]);
			Assert.Contains("    btnNext [button]\n    trMapObjRoot\n      Theme1\n", shown[3]);
			Assert.DoesNotContain("Theme2", shown[3]);
			Assert.DoesNotContain("ScenarioReadyPopup(Clone)", printed);
			Assert.Contains("NativePlugins: store page of", printed);
			Assert.Equal(1, printed.Split("NativePlugins: dialog").Length - 1);
			Assert.Contains("RateMyApp-Hero\t4", File.ReadAllText(Path.Combine(saves, "PlayerPrefs.txt")));
			Assert.DoesNotContain("Exception", printed);
		}

		// The header: the gold charge opens the popup shop on its gold tab, whose item is bought with
		// crystals (ShopItemPurchase) and the header shows the server's gold and crystal; a second buy
		// without crystals is refused before it reaches the server; the mail button opens the mailbox;
		// the chat button opens the broadcast's list of notices, and its close button closes it; a
		// pressed wealth shows its tooltip until a while after its release.
		[Fact]
		public void TheHeadersChargeOpensThePopupShopAndItsMailTheMailbox()
		{
			string printed = Player.RunStart(Player.ToLobby + "press Gold/Icon\nshow\nrelease Gold/Icon\nwait 4\nclick btnGoldCharge\nwait 1\nshow\nclick IID0020/btnBuy\nwait 1\nclick btnOK\nwait 2\nclick btnOK\nwait 1\n" +
				"click IID0020/btnBuy\nwait 1\nshow\nclick btnOK\nclick PopupShop(Clone)/btnExit\nwait 1\nclick btnMessageBox\nwait 1\nshow\n" +
				"click btnChating\nshow\nclick All/btnExit\nshow\nquit\n");

			string[] tooltips = printed.Split("\n    Tooltip\n");
			Assert.Equal(2, tooltips.Length);
			Assert.StartsWith("      lblTooltip \"골드: 최대 99,999,999\"\n", tooltips[1]);
			Assert.Contains("        TabGOLD [toggle on]\n", printed);
			Assert.Contains("        IID0020\n", printed);
			Assert.Equal(1, printed.Split("API/ShopItemPurchase").Length - 1);
			string bought = printed.Substring(printed.IndexOf("API/ShopItemPurchase"));
			Assert.Contains("lblMessage \"크리스탈이 부족합니다\"", bought);
			Assert.Contains("lblGold \"15,000\"", bought);
			Assert.Contains("lblCrystal \"0\"", bought);
			Assert.Contains("API/MailBox", bought);
			Assert.Contains("\n  HHMessageBoxScene\n", bought);
			Assert.DoesNotContain("Exception", printed);

			string[] shown = bought.Split("\nMain Camera\n");
			Assert.Contains("\n  Broadcast\n    btnAll [button]\n      Label \"ALL\"\n    All\n      Dim\n      ScrollList\n", shown[shown.Length - 2]);
			Assert.DoesNotContain("\n    All\n", shown[shown.Length - 1]);
		}

		// The player's portrait: the popup offers the owned heroes' portraits with the worn one marked;
		// a cancelled choice is dropped, and a chosen one (OK) is the player's, marked when it opens again;
		// the border tab offers the borders, of which one is chosen alike.
		[Fact]
		public void ThePlayersPortraitIsChangedAndACancelledChoiceIsDropped()
		{
			string printed = Player.RunStart(Player.ToLobby + "click UserPortrait\nwait 1\nshow\nclick 1003\nclick btnCancel\nwait 1\nclick UserPortrait\nwait 1\nshow\n" +
				"click 1002\nclick btnOK\nwait 1\nclick UserPortrait\nwait 1\nshow\nclick TabBorder\nclick 103\nclick btnOK\nwait 1\nclick UserPortrait\nwait 1\nclick TabBorder\nshow\nquit\n");

			string[] shown = printed.Split("UserPortraitPopup(Clone)");
			Assert.Contains("            1001 [button]\n              Select\n            1002 [button]\n            1003 [button]\n", shown[1]);
			Assert.Contains("            1001 [button]\n              Select\n            1002 [button]\n            1003 [button]\n", shown[2]);
			Assert.Contains("            1001 [button]\n            1002 [button]\n              Select\n", shown[3]);
			Assert.Contains("            102 [button]\n            103 [button]\n              Select\n", shown[4]);
			Assert.DoesNotContain("Exception", printed);
		}

		// The soul stone popup's Move buttons: the gacha shop's leads to the shop on its gacha tab, the
		// open stage's to the world map with that stage's ready popup, whose rewards list the stones; the
		// locked stage's row has none, the arena's row after it leads to the arena, and the co-op stage's
		// to the co-op list with that stage's ready popup.
		[Fact]
		public void TheSoulStonesMoveButtonsLeadToTheShopAndTheStage()
		{
			string toStones = "click SQUAD_MANAGEMENT\nwait 1\nclick CharInfo_1001\nwait 1\nclick btnSoulStone\nwait 1\n";
			string printed = Player.RunStart(Player.ToLobby + toStones + "click Place(Clone)/4\nwait 1\nshow\nclick btnBack\nwait 1\n" + toStones +
				"show\nclick Place/0\nwait 1\nshow\nclick btnBack\nwait 1\n" + toStones + "click Place(Clone)/2\nwait 1\nshow\n" +
				"click btnBack\nwait 1\n" + toStones + "click Place(Clone)/5\nwait 2\nshow\nquit\n");

			Assert.Contains("\n  HHArenaScene\n", printed);

			Assert.Contains("              Desc \"시나리오 1-2 (쉬움)\"\n              Frame\n            Place(Clone)\n", printed);
			string shop = printed.Substring(printed.IndexOf("API/LimitedShopItemInfo"));
			Assert.Contains("    btnGachaShop [button]\n      Label \"뽑기 상점\"\n      Active\n", shop);
			Assert.Contains("\n  HHWorldMapScene\n", shop);
			Assert.Contains("    ScenarioReadyPopup(Clone)\n", shop);
			Assert.Contains("      RewardScrollView\n        Exp\n        Gold\n        EID0001\n", shop);
			Assert.Contains("\n    COOPReadyPopup(Clone)\n", printed.Substring(printed.LastIndexOf("\n  HHCOOPListScene\n")));
			Assert.DoesNotContain("Exception", printed);
		}

		// A spent play ticket comes back after its charge time (ScenarioPlayTicketChargeTime, 10 minutes):
		// the player info's countdown runs out in game time and RefreshPlayTicket brings the server's count,
		// whose clock goes on with the game's; not before.
		[Fact]
		public void ASpentPlayTicketComesBackAfterItsChargeTime()
		{
			string play = "click 1\nwait 1\nclick btnEnter\nwait 8\nclick PauseButtonPrefab(Clone)\nclick btnSurrender\nwait 3\nclick btnExit\nwait 3\n";
			string printed = Player.RunStart(Player.ToLobby + "click WORLD_MAP\nwait 1\n" + play + play + "wait 570\nshow\nwait 80\nshow\nquit\n");

			int refreshed = printed.IndexOf("API/RefreshPlayTicket");
			Assert.True(refreshed > 0);
			string before = printed.Substring(0, refreshed);
			Assert.Contains("lblPlayTicketScenario \"29/30\"", before.Substring(before.IndexOf("\nHHUIRoot\n")));
			Assert.Contains("lblPlayTicketScenario \"30/30\"", printed.Substring(refreshed));
			Assert.DoesNotContain("Exception", printed);
		}

		// The quick menu away from the lobby: its icons go to the world map (where its own icon is
		// disabled), the squad, the shop and back to the lobby.
		[Fact]
		public void TheQuickMenusIconsGoToTheirScreens()
		{
			string menu = "click btnQuickMenu\nwait 1\n";
			string printed = Player.RunStart(Player.ToLobby + "click INVENTORY\nwait 1\n" + menu + "click QuickMenuIcon1\nwait 1\nshow\n" + menu +
				"click QuickMenuIcon2\nwait 1\nshow\n" + menu + "click QuickMenuIcon3\nwait 1\nshow\n" + menu + "click QuickMenuIcon0\nwait 1\nshow\nquit\n");

			string[] shown = printed.Split("\nHHUIRoot\n");
			Assert.Contains("      QuickMenuIcon1 [sprite QuickIcon_Worldmap]\n", shown[1]);
			Assert.Contains("\n  HHWorldMapScene\n", shown[1]);
			Assert.Contains("\n  HHSquadManagementScene\n", shown[2]);
			Assert.Contains("\n  HHShopScene\n", shown[3]);
			Assert.Contains("\n  LobbyScene\n", shown[4]);
			Assert.DoesNotContain("Exception", printed);
		}

		// The crest popup's sort buttons: the grade's turns the list to low grades first, the stat's to
		// the DEX crests first.
		[Fact]
		public void TheCrestPopupsSortButtonsReorderItsList()
		{
			string printed = Player.RunStart(Player.ToLobby + "click SQUAD_MANAGEMENT\nwait 1\nclick CharInfo_1001\nwait 1\nclick CrestFrame/0\nwait 1\nshow\n" +
				"click btnSortGrade\nwait 1\nshow\nclick btnSortStat\nwait 1\nshow\nquit\n");

			string[] shown = printed.Split("        EquipCrestPopup(Clone)\n");
			Assert.Equal("1005 1012 1013 1004 1014", CrestOrder(shown[1]));
			Assert.Contains("Label \"등급▲\"", shown[2]);
			Assert.Equal("1012 1013 1004 1005 1014", CrestOrder(shown[2]));
			Assert.Contains("Label \"민첩 우선\"", shown[3]);
			Assert.Equal("1014 1012 1013 1004 1005", CrestOrder(shown[3]));
			Assert.DoesNotContain("Exception", printed);
		}

		static string CrestOrder(string shown)
		{
			return string.Join(" ", System.Text.RegularExpressions.Regex.Matches(shown.Substring(0, shown.IndexOf("lblCount")), @"\n {14}(\d{4})(?=\n)").Select(m => m.Groups[1].Value));
		}

		// The credits (a scene holds them; nothing in the game opens them): a line starts scrolling
		// every two seconds, a copy of the sample label named by its number, and the exit closes them.
		[Fact]
		public void TheCreditsScrollAndClose()
		{
			string printed = Player.RunStart(Player.ToLobby + "spawn CreditPopup\nwait 5\nshow\nclick CreditPopup/btnExit\nwait 1\nshow\nquit\n");

			string shown = printed.Substring(printed.IndexOf("\nCreditPopup\n"));
			Assert.Contains("\n  title_1\n  title_0\n", shown);
			Assert.DoesNotContain("\nCreditPopup\n", shown.Substring(shown.IndexOf("LobbyScene")));
			Assert.DoesNotContain("Exception", printed);
		}
	}
}
