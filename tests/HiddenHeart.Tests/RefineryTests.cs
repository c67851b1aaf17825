using Xunit;

namespace HiddenHeart.Tests
{
	public class RefineryTests
	{
		const string ToRefinery = Player.ToLobby + "click REFINERY\nwait 2\n";

		// Reinforce: a crest chosen as the target and another to use up; the panel shows the level and
		// stat it would reach and the price, the server enchants it (EnchantOwnedCrestItem) and the
		// crest popup shows the reinforced crest; the used crest leaves the list and the gold is paid.
		[Fact]
		public void ACrestIsReinforcedWithAnother()
		{
			string printed = Player.RunStart(ToRefinery + "click 1004/btnEquip\nclick 1005/btnEquip\nshow\nclick btnReinforce\nwait 1\nshow\nclick btnOK\nwait 5\nshow\nquit\n");

			Assert.Contains("      lblBeforeStat \"11\"\n      lblAfterStat \"13\"\n", printed);
			Assert.Contains("      lblReinforceLv \"1/3\"\n", printed);
			Assert.Contains("lblMessage \"힘의 문장을(를) 200 골드에 강화할까요?\"", printed);
			string done = printed.Substring(printed.IndexOf("API/EnchantOwnedCrestItem"));
			Assert.Contains("      lblName \"힘의 문장 +1\"\n", done);
			Assert.Contains("    CrestPopup(Clone)\n      InfoRoot\n        lblTitle \"강화 성공\"\n        lblName \"힘의 문장 +1\"\n        lblDescription \"팔을 강하게 하는 문장.\\n힘 +13\\n", done);
			Assert.Contains("          lblEnchantLv \"1\"\n", done);
			Assert.Contains("lblGold \"4,800\"", done);
			Assert.DoesNotContain("              1005\n", done);
			Assert.DoesNotContain("Exception", printed);
		}

		// Combine: the combine tab lists the fully reinforced crests; two of them are combined
		// (CompoundOwnedCrestItem) into a crest of the next grade, which the crest popup shows.
		[Fact]
		public void TwoFullyReinforcedCrestsAreCombined()
		{
			string printed = Player.RunStart(ToRefinery + "click TabCombine\nwait 1\nshow\nclick 1012/btnEquip\nclick 1013/btnEquip\nshow\nclick btnCombine\nwait 1\nshow\nclick btnOK\nwait 5\nshow\nquit\n");

			string list = printed.Substring(printed.IndexOf("TabCombine [toggle on]"));
			Assert.Contains("              1012\n", list);
			Assert.DoesNotContain("              1004\n", list.Substring(0, list.IndexOf("HHEntryGame")));
			Assert.Contains("          lblName \"힘의 문장 +3\"\n", printed);
			Assert.Contains("lblMessage \"힘의 문장 +3와(과) 힘의 문장 +3을(를) 2등급 힘 문장으로 합성할까요?\"", printed);
			string done = printed.Substring(printed.IndexOf("API/CompoundOwnedCrestItem"));
			Assert.Contains("        lblTitle \"합성 성공\"\n        lblName \"거인의 문장\"\n", done);
			Assert.Contains("      Frame [sprite CrestFrame02]\n", done);
			Assert.Contains("lblGold \"4,500\"", done);
			Assert.DoesNotContain("Exception", printed);
		}

		// Form change: a crest and a form change stone chosen, the change starts
		// (StartFormChangeOwnedCrestItem) with its timer and a local notification for its end; then it
		// is cancelled (CancelFormChangeOwnedCrestItem) and the notification with it.
		[Fact]
		public void AFormChangeStartsWithItsTimerAndIsCancelled()
		{
			string printed = Player.RunStart(ToRefinery + "click TabFormChange\nwait 1\nclick 1014/btnEquip\nclick TabEtcItem\nwait 1\nclick EID0100/btnEquip\nshow\n" +
				"click btnChangeForm\nwait 1\nshow\nclick btnOK\nclick btnChangeForm\nwait 1\nshow\nclick btnOK\nwait 1\nshow\nquit\n");

			Assert.Contains("      lblPrice \"200\"\n      lblTime \"30분 단축\"\n", printed);
			Assert.Contains("Description \"시간을 들여 문장의 형태를 바꾼다.\\n필요 1 (보유 2)\"", printed);
			string started = printed.Substring(printed.IndexOf("API/StartFormChangeOwnedCrestItem"));
			Assert.Contains("NativePlugins: local notification 10002 \"형태 변환 완료\" scheduled in 30 min", started);
			Assert.Contains("lblMessage \"형태 변환을 시작했습니다\"", started);
			Assert.Contains("      lblInfo \"매의 문장 형태 변환 중\"\n      lblTime \"30분 남음\"\n", started);
			Assert.Contains("lblMessage \"형태 변환을 취소할까요? 변환석은 돌려받지 못합니다\"", started);
			string cancelled = started.Substring(started.IndexOf("API/CancelFormChangeOwnedCrestItem"));
			Assert.Contains("NativePlugins: local notification 10002 cancelled", cancelled);
			Assert.Contains("      lblChangeForm \"형태 변환\"\n", cancelled);
			Assert.DoesNotContain("Exception", printed);
		}

		// Form change with a stone that takes no time: the change is done at once and received
		// (ReceiptFormChangeOwnedCrestItem); the crest popup shows the crest in its new form.
		[Fact]
		public void AFinishedFormChangeIsReceived()
		{
			string printed = Player.RunStart(ToRefinery + "click TabFormChange\nwait 1\nclick 1014/btnEquip\nclick TabEtcItem\nwait 1\nclick EID0101/btnEquip\nshow\n" +
				"click btnChangeForm\nwait 1\nclick btnOK\nwait 1\nshow\nclick btnChangeForm\nwait 5\nshow\nquit\n");

			Assert.Contains("      lblTime \"즉시 완료\"\n", printed);
			string started = printed.Substring(printed.IndexOf("API/StartFormChangeOwnedCrestItem"));
			Assert.Contains("      lblInfo \"형태 변환 완료\"\n      Progress\n      btnChangeForm [button]\n      lblChangeForm \"받기\"\n", started);
			string received = started.Substring(started.IndexOf("API/ReceiptFormChangeOwnedCrestItem"));
			Assert.Contains("        lblTitle \"형태 변환 성공\"\n        lblName \"푸른 거인 오크의 문장\"\n", received);
			Assert.Contains("      lblInfo \"형태를 바꿀 문장을 고르세요\"\n", received);
			Assert.DoesNotContain("Exception", printed);
		}

		// The crests' sale by bulk (the inventory's use button on a crest): the DEX crests left out and
		// the reinforced ones too, the two left are sold at once (SellOwnedItem) and the count says so.
		[Fact]
		public void CrestsAreSoldByBulk()
		{
			string printed = Player.RunStart(ToRefinery + "click btnBack\nwait 1\nclick INVENTORY\nwait 1\nclick TabCrest\nwait 1\nclick Line0/0\nclick HHInventoryScene/btnUse\nwait 1\nshow\n" +
				"click tgl_MStatDEX\nclick tgl_ReinforceOff\nwait 1\nshow\nclick CrestSaleByBulkPopup(Clone)/btnSell\nwait 2\nshow\nquit\n");

			Assert.Contains("      lblPrice \"600\"\n", printed);
			Assert.Contains("      lblPrice \"150\"\n      lblSellCount \"2/5개 선택\"\n", printed);
			string sold = printed.Substring(printed.IndexOf("API/SellOwnedItem"));
			Assert.Contains("lblMessage \"문장 2개를 판매했습니다\"", sold);
			Assert.Contains("      lblPrice \"0\"\n      lblSellCount \"0/3개 선택\"\n", sold);
			Assert.DoesNotContain("Exception", printed);
		}

		// A crest sold from the combine tab (SellOwnedCrestItem) leaves every tab's list.
		[Fact]
		public void ACrestSoldFromTheCombineTabLeavesEveryList()
		{
			string printed = Player.RunStart(ToRefinery + "click TabCombine\nwait 1\nclick 1012/btnSell\nwait 1\nclick btnOK\nwait 2\nclick btnOK\n" +
				"click TabReinforce\nwait 1\nshow\nclick TabCombine\nwait 1\nshow\nquit\n");

			string sold = printed.Substring(printed.IndexOf("API/SellOwnedCrestItem"));
			Assert.Contains("\n              1013\n", sold);
			Assert.DoesNotContain("\n              1012\n", sold);
		}

		// Each panel refuses to work with nothing chosen: reinforce, combine and form change each say
		// what to choose and send nothing.
		[Fact]
		public void ThePanelsRefuseToWorkWithNothingChosen()
		{
			string printed = Player.RunStart(ToRefinery + "click btnReinforce\nwait 1\nshow\nclick btnOK\nclick TabCombine\nwait 1\nclick btnCombine\nwait 1\nshow\n" +
				"click btnPopupClose\nclick TabFormChange\nwait 1\nclick btnChangeForm\nwait 1\nshow\nquit\n");

			Assert.Contains("lblMessage \"강화할 문장과 재료 문장을 고르세요\"", printed);
			Assert.Contains("lblMessage \"합성할 문장 두 개를 고르세요\"", printed);
			Assert.Contains("lblMessage \"문장과 형태 변환석을 고르세요\"", printed);
			Assert.DoesNotContain("API/EnchantOwnedCrestItem", printed);
			Assert.DoesNotContain("API/CompoundOwnedCrestItem", printed);
			Assert.DoesNotContain("API/StartFormChangeOwnedCrestItem", printed);
			Assert.DoesNotContain("Exception", printed);
		}
	}
}
