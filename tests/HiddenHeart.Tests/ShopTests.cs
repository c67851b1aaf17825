using Xunit;

namespace HiddenHeart.Tests
{
	public class ShopTests
	{
		// The item shop: a gold item is bought (ShopItemPurchase) and the gacha popup shows it, the header
		// the gold left, and the inventory's Etc tab has the item; the header's title names each screen.
		[Fact]
		public void AGoldPurchaseLowersTheGoldAndAddsTheItem()
		{
			string printed = Player.RunStart(Player.ToLobby + "click SHOP\nwait 2\nclick IID0030/btnBuy\nwait 1\nshow\nclick btnOK\nwait 4\nshow\n" +
				"click GachaPopup(Clone)/btnOK\nclick btnBack\nwait 1\nclick INVENTORY\nwait 1\nclick TabEtc\nwait 1\nclick Line0/3\nshow\nquit\n");

			Assert.Contains("lblMessage \"신속의 주문서를 500 골드에 구매하시겠습니까?\"", printed);
			string bought = printed.Substring(printed.IndexOf("API/ShopItemPurchase"));
			Assert.Contains("    GachaPopup(Clone)\n", bought);
			Assert.Contains("      lblName \"신속의 주문서\"\n", bought);
			Assert.Contains("lblGold \"4,500\"", bought);
			string inventory = printed.Substring(printed.LastIndexOf("  HHInventoryScene\n"));
			Assert.Contains("    lblName \"신속의 주문서\"\n    lblCount \"1\"\n", inventory);
			Assert.Contains("  WealthInfo\n    Title \"상점\"\n", printed.Substring(0, printed.IndexOf("API/ShopItemPurchase")));
			Assert.Contains("  WealthInfo\n    Title \"인벤토리\"\n", printed.Substring(printed.LastIndexOf("  WealthInfo\n")));
			Assert.DoesNotContain("Exception", printed);
		}

		// The balance check: an item dearer than the gold is refused before anything goes to the server.
		[Fact]
		public void APurchaseWithTooLittleGoldIsRefused()
		{
			string printed = Player.RunStart(Player.ToLobby + "click SHOP\nwait 2\nclick IID0031/btnBuy\nwait 1\nshow\nclick btnOK\nwait 1\nshow\nquit\n");

			Assert.Contains("lblPrice \"10,000\"", printed);
			Assert.Contains("lblMessage \"골드가 부족합니다\"", printed);
			Assert.DoesNotContain("API/ShopItemPurchase", printed);
			Assert.Contains("lblGold \"5,000\"", printed.Substring(printed.LastIndexOf("WealthInfo")));
			Assert.DoesNotContain("Exception", printed);
		}

		// The crest slot pack (no item: the server grants it as the fixed data's crest slot item) is bought
		// for its crystals, and the refinery counts ten more crest slots.
		[Fact]
		public void TheCrestSlotPackIsBoughtForItsCrystals()
		{
			string printed = Player.RunStart(Player.ToLobby + "click SHOP\nwait 2\nclick IID0025/btnBuy\nwait 1\nshow\nclick btnOK\nwait 2\nshow\nclick btnOK\nclick btnBack\nwait 1\nclick REFINERY\nwait 2\nshow\nquit\n");

			Assert.Contains("lblMessage \"문장 슬롯 +10을 크리스탈 50개에 구매하시겠습니까?\"", printed);
			string bought = printed.Substring(printed.IndexOf("API/ShopItemPurchase"));
			Assert.Contains("lblMessage \"문장 슬롯 +10 구매 완료\"", bought);
			Assert.Contains("lblCrystal \"50\"", bought);
			Assert.Contains("lblOwnedMaxCount \"/50\"", bought);
			Assert.DoesNotContain("Exception", printed);
		}

		// A real-money item (the header's crystal button opens the shop popup): the server starts the
		// purchase (ShopIAPItemPurchase), the store stand-in answers unpaid, the purchase fails as a failed
		// store purchase does, nothing is verified and the crystals stay.
		[Fact]
		public void ARealMoneyPurchaseEndsUnpaid()
		{
			string printed = Player.RunStart(Player.ToLobby + "click btnCrystalCharge\nwait 1\nclick IID0010/btnBuy\nwait 1\nshow\nclick btnOK\nwait 3\nshow\nclick btnOK\nwait 1\nshow\nquit\n");

			Assert.Contains("lblMessage \"크리스탈 100개를 $0.99에 구매하시겠습니까?\"", printed);
			string started = printed.Substring(printed.IndexOf("API/ShopIAPItemPurchase"));
			Assert.Contains("lblMessage \"구매에 실패했습니다\"", started);
			Assert.DoesNotContain("API/ShopIAPItemVerify", printed);
			Assert.Contains("lblCrystal \"100\"", printed.Substring(printed.LastIndexOf("WealthInfo")));
			Assert.DoesNotContain("Exception", printed);
		}

		// The gacha tab: a crest box bought with friendship points; the server draws the crest and the
		// gacha popup shows it (its frame, name and stats) after the box's animations. The box has a
		// purchase limit, so the popup offers to draw again, and that draws a second crest (a grade-2 one).
		[Fact]
		public void AGachaDrawShowsTheCrestTheServerDrew()
		{
			string printed = Player.RunStart(Player.ToLobby + "click SHOP\nwait 2\nclick btnGachaShop\nwait 1\nshow\nclick IID0050/btnBuy\nwait 1\nclick btnOK\nframes 2\nshow\nwait 4\nshow\n" +
				"click btnRePurchase\nwait 1\nclick PopupMessage(Clone)/btnOK\nwait 4\nshow\nquit\n");

			string gacha = printed.Substring(printed.IndexOf("    ItemList_Gacha\n"));
			Assert.Contains("\n      IID0050\n", gacha.Substring(0, gacha.IndexOf("API/ShopItemPurchase")));
			string drawn = printed.Substring(printed.IndexOf("API/ShopItemPurchase"));
			Assert.Contains("      btnOK [button, disabled]\n", drawn);
			string again = drawn.Substring(drawn.LastIndexOf("API/ShopItemPurchase"));
			string shown = drawn.Substring(0, drawn.Length - again.Length);
			shown = shown.Substring(shown.LastIndexOf("GachaPopup(Clone)"));
			Assert.Contains("      sprIconBack [sprite CrestFrame01]\n", shown);
			Assert.Contains("      lblName \"문장 보석\"\n      lblDescription \"강화할 때 문장에 쓰인다.\\n힘 +14\\nLv. 1 이상 장착 가능\"\n      btnOK [button]\n        Label \"OK\"\n      btnRePurchase [button]\n", shown);
			Assert.Contains("lblFriendship \"50/9,999\"", drawn);
			Assert.Contains("      sprIconBack [sprite CrestFrame02]\n      trGradeRoot\n      lblName \"샘의 문장\"\n", again);
			Assert.Contains("lblFriendship \"0/9,999\"", again);
			Assert.DoesNotContain("Exception", printed);
		}

		// The popup shop's ad-priced crystals: the purchase plays the ad (the ad stand-in plays it to
		// its end), then the server takes one of the day's ad purchases and gives the crystals.
		[Fact]
		public void AnAdPricedItemIsBoughtByWatchingTheAd()
		{
			string printed = Player.RunStart(Player.ToLobby + "click btnCrystalCharge\nwait 1\nclick IID0012/btnBuy\nwait 1\nshow\nclick btnOK\nwait 2\nshow\nquit\n");

			Assert.Contains("lblMessage \"광고를 보고 크리스탈 10개를 받으시겠습니까?\"", printed);
			string bought = printed.Substring(printed.IndexOf("UnityAds: ad of zone shopPurchaseAD shown and finished\n"));
			Assert.Contains("API/ShopItemPurchase", bought);
			Assert.Contains("lblPrice \"4/5\"", bought);
			Assert.Contains("lblCrystal \"110\"", bought);
			Assert.DoesNotContain("Exception", printed);
		}

		// The inventory: a stack of potions chosen in the Etc tab is sold two at a time through the sell
		// popup (SellOwnedItem), the message says for how much and the header has the gold; a grade-2
		// crest shows its frame and sells for the price its popup offers; the soul stones' tab lists
		// them, and Use goes to the squad with the stone's hero and its soul stone popup.
		[Fact]
		public void AnItemIsSoldFromTheInventory()
		{
			string printed = Player.RunStart(Player.ToLobby + "click INVENTORY\nwait 1\nclick TabEtc\nwait 1\nclick Line0/2\nclick HHInventoryScene/btnSell\nwait 1\nclick btnPlus\nshow\n" +
				"click ItemSellPopup(Clone)/btnSell\nwait 1\nshow\nclick btnPopupClose\nwait 1\nshow\nclick TabCrest\nwait 1\nclick Line0/0\nclick HHInventoryScene/btnSell\nwait 1\n" +
				"click ItemSellPopup(Clone)/btnSell\nwait 1\nshow\nclick btnPopupClose\nclick TabSoulStone\nwait 1\nclick Line0/0\nshow\nclick HHInventoryScene/btnUse\nwait 1\nshow\nquit\n");

			Assert.Contains("lblSelectCount \"2\"\n      lblMaxCount \"/5\"\n      lblSellPrice \"10\"\n", printed);
			string sold = printed.Substring(printed.IndexOf("API/SellOwnedItem"));
			Assert.Contains("lblMessage \"물약을(를) 10 골드에 팔았습니다\"", sold);
			Assert.Contains("lblGold \"5,010\"", sold);
			Assert.Contains("    lblCount \"3\"\n", sold.Substring(sold.IndexOf("HHInventoryScene", sold.IndexOf("btnPopupClose"))));
			string crest = sold.Substring(sold.LastIndexOf("API/SellOwnedItem"));
			Assert.Contains("      sprCrestBack [sprite CrestFrame02]\n", crest);
			Assert.Contains("      lblSellPrice \"100\"\n", crest);
			Assert.Contains("lblMessage \"거인의 문장을(를) 100 골드에 팔았습니다\"", crest);
			string stones = crest.Substring(crest.IndexOf("  HHInventoryScene\n", crest.IndexOf("btnPopupClose")));
			Assert.Contains("    lblItemCount \"영혼석 1\"\n", stones);
			Assert.Contains("    lblName \"레온의 영혼석\"\n", stones);
			string used = stones.Substring(stones.IndexOf("screen: HHCharacterInfoPopup"));
			Assert.Contains("        SoulStonePopup(Clone)\n", used);
			Assert.Contains("      _nameLabel \"전사, 레온\"\n", used);
			Assert.DoesNotContain("Exception", printed);
		}
	}
}
