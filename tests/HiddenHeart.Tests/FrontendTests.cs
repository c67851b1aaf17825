using Xunit;

namespace HiddenHeart.Tests
{
	public class FrontendTests
	{
		const string ToLobby =
			"wait 2\nclick AgreeTerms\nclick AgreePrivacy\nclick btnGuestLogin\nwait 1\nclick btnOK\nclick btnGuestLogin\nwait 1\n" +
			"type NicknameInput Hero\nclick btnComplete\nwait 3\nclick btnExit\nwait 3\n";

		// The lobby's daily ad: a first tap shows the tooltip, a second plays the ad (PreviewAds, the ad
		// stand-in plays it to its end, ReceiptAdsItem) and the reward popup and the header show the
		// server's crystals; after the day's five ads the tooltip says so and a tap sends nothing.
		[Fact]
		public void TheDailyAdsRewardReachesTheCurrenciesUntilNoneIsLeft()
		{
			string ad = "click btnUnityAds\nclick btnUnityAds\nwait 2\n";
			string printed = Player.RunStart(ToLobby + "click btnUnityAds\nshow\nclick btnUnityAds\nwait 1\nshow\n" + ad + ad + ad + ad +
				"click btnUnityAds\nclick btnUnityAds\nwait 1\nshow\nquit\n");

			Assert.Contains("lblAdTooltip \"Watch an ad for a reward (5/5 left today)\"", printed);
			Assert.Contains("UnityAds: ad of zone dailyAd shown and finished", printed);
			Assert.Contains("lblMessage \"Daily ad reward: 5 crystals\"", printed);
			Assert.Contains("lblCrystal \"105\"", printed);
			string last = printed.Substring(printed.LastIndexOf("API/ReceiptAdsItem"));
			Assert.Contains("lblAdTooltip \"No more ads today\"", last);
			Assert.Contains("lblCrystal \"125\"", last);
			Assert.DoesNotContain("API/PreviewAds", last);
			Assert.Equal(5, printed.Split("API/ReceiptAdsItem").Length - 1);
			Assert.DoesNotContain("Exception", printed);
		}

		// The adventure's modes: the co-op (open from level 5) is locked with its text and refuses the
		// click; the world map's stages are open and their button opens the world map.
		[Fact]
		public void TheAdventureOpensItsOpenModeAndRefusesALockedOne()
		{
			string printed = Player.RunStart(ToLobby + "click ADVENTURE\nwait 1\nshow\nclick ModeCOOP\nwait 1\nshow\nclick ModeScenario\nwait 1\nshow\nquit\n");

			Assert.Contains("    ModeCOOP [button, disabled]\n      Label \"COOP_LIST\"\n      Lock\n        lblLockDescription", printed);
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
			string printed = Player.RunStart(ToLobby + "click SQUAD_MANAGEMENT\nwait 1\nclick CharInfo_1001\nwait 1\nclick CrestFrame/0\nwait 1\n" +
				"click 1005/btnEquip\nshow\nclick 1004/btnEquip\nclick btnSave\nclick btnOK\nwait 1\nclick EquipCrestPopup(Clone)/btnExit\nwait 1\n" +
				"click CharacterInfoPopup(Clone)/btnExit\nwait 1\nclick CharInfo_1001\nwait 1\nshow\n" +
				"click CrestFrame/0\nwait 1\nclick MgrButton/btnWithdraw\nclick btnOK\nwait 1\nshow\nclick 1005/btnSell\nclick btnOK\nwait 1\nshow\nquit\n");

			Assert.Contains("                btnEquip [button, disabled]\n", printed);
			int equipped = printed.IndexOf("API/EquipItem");
			Assert.True(equipped > printed.IndexOf("btnEquip [button, disabled]"));
			string reopened = printed.Substring(equipped);
			Assert.Contains("lblMessage \"The crest is worn\"", reopened);
			Assert.Contains("    CharacterInfoPopup(Clone)\n      Crest\n        CrestFrame\n", reopened);
			Assert.Contains("          CrestForm(Clone)\n", reopened);
			Assert.Contains("_attackPower \"393\"", reopened);
			string withdrawn = printed.Substring(printed.IndexOf("API/UnEquipItem"));
			Assert.Contains("              1004\n", withdrawn.Substring(0, withdrawn.IndexOf("API/SellOwnedCrestItem")));
			string sold = printed.Substring(printed.IndexOf("API/SellOwnedCrestItem"));
			Assert.Contains(" sold for 200 gold\"", sold);
			Assert.Contains("lblGold \"5,200\"", sold);
			Assert.DoesNotContain("              1005\n", sold);
			Assert.DoesNotContain("Exception", printed);
		}

		// The hero's soul stones: the soul stone popup shows where they are found (Move buttons) and
		// the price, the promotion goes to the server (UpgradeOwnedCharacter) and takes its gold;
		// with the stones spent, the next promotion is refused.
		[Fact]
		public void AHeroIsPromotedWithItsSoulStonesOnceAndThenRefused()
		{
			string printed = Player.RunStart(ToLobby + "click SQUAD_MANAGEMENT\nwait 1\nclick CharInfo_1001\nwait 1\nclick btnSoulStone\nwait 1\nshow\n" +
				"click btnPromotion\nwait 1\nshow\nclick btnSoulStone\nwait 1\nclick btnPromotion\nwait 1\nshow\nquit\n");

			Assert.Contains("            lblPrice \"2,000\"\n", printed);
			Assert.Contains("              0 [button]\n                Label \"MOVE\"\n", printed);
			Assert.Contains("lblCount \"20/20\"", printed);
			string promoted = printed.Substring(printed.IndexOf("API/UpgradeOwnedCharacter"));
			Assert.Contains("lblGold \"3,000\"", promoted);
			Assert.Contains("lblSoulStoneCurrent \"0\"", promoted);
			Assert.Contains("lblMessage \"Not enough soul stones\"", promoted);
			Assert.Equal(1, printed.Split("API/UpgradeOwnedCharacter").Length - 1);
			Assert.DoesNotContain("Exception", printed);
		}
	}
}
