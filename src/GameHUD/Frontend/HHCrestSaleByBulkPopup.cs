/*
 * Sells owned crests in bulk. Toggles for main stat, grade and reinforcement filter
 * NetworkPlayer.OwnedCrestItem into SellCrestLists, and every toggle change rebuilds that list,
 * its count label and its total price. Selling sends the list to the server in batches of at most
 * SaleByBulk_OneTime_MaxCount. Each successful response updates player info and wealth, drops the
 * sold crests from both lists and sends the next batch; when none remain it reports the total
 * sold. If anything was sold, closing the popup calls ClosedItemSellPopupDelegate.
 */
using UnityEngine;
using System.Collections.Generic;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Helper;
using Telnolor.Helper.GameAnalytics;
using static CYRATIA.Unity.Client.HHProtocol;
using Newtonsoft.Json;
using System.Text;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHCrestSaleByBulkPopup : HHPopupBase
	{
		public delegate void ClosedItemSellPopup();
		/// <summary>
		/// Static hook that OnDestroy invokes only after at least one batch has sold.
		/// </summary>
		public static ClosedItemSellPopup ClosedItemSellPopupDelegate = null;

		#region Member field		
		public UIToggle tgl_MStatSTR;
		public UIToggle tgl_MStatDEX;
		public UIToggle tgl_MStatWIS;
		public UIToggle tgl_Grade1;
		public UIToggle tgl_Grade2;
		public UIToggle tgl_Grade3;
		public UIToggle tgl_Grade4;
		public UIToggle tgl_Grade5;
		public UIToggle tgl_Grade6;
		public UIToggle tgl_ReinforceOn;
		public UIToggle tgl_ReinforceOff;
		public UIButton btnSell;
		public UIButton btnClosePopup;		
		public UISprite sprPriceIcon;
		public HHUILabel lblPrice;
		public HHUILabel lblSellCount;
		
		/// <summary>
		/// isRequestSellItem blocks a second request while one is pending. TotalSellCount and
		/// SellCount track the whole multi-batch sale.
		/// </summary>
		private bool isRequestSellItem = false;
		private bool isSellItems = false;
		/// <summary>
		/// 0 means the limit has not been read yet; see SaleByBulk_OneTime_MaxCount.
		/// </summary>
		private int _SaleByBulk_OneTime_MaxCount = 0;
		private int TotalSellCount = 0;
		private int SellCount = 0;

		private List<HHCrestItemInfo> SellCrestLists = new List<HHCrestItemInfo>();
		#endregion
		
		#region Engine Method
		private void Start()
		{
			if( HudCtrl as HHFrontendController != null ) {				
				(HudCtrl as HHFrontendController).OpenedPopupList.Add( gameObject, true );
			}
			Init();
			SetSellInfo();

			HHGameAnalyticsHelper.LogScreen(GetType().Name);
		}

		private void Init()
		{
			// Labels read as the number plus the localized GRADE word, or "3 Grade" when that text
			// is missing.
			string GradeFormat = string.Empty;
			HHLocalizedTextArchetype defaultData = ArchetypeDataMgr.GetLocalizedText("GRADE");
			if(defaultData != null) {
				GradeFormat = "{0} " + defaultData.TextValue;
			}
			else {
				GradeFormat = "{0} Grade";
			}

			HHUILabel label = tgl_Grade1.GetComponentInChildren<HHUILabel>();
			if( label != null ) {
				label.text = string.Format(GradeFormat, 1);
			}

			label = tgl_Grade2.GetComponentInChildren<HHUILabel>();
			if( label != null ) {
				label.text = string.Format(GradeFormat, 2);
			}

			label = tgl_Grade3.GetComponentInChildren<HHUILabel>();
			if( label != null ) {
				label.text = string.Format(GradeFormat, 3);
			}

			label = tgl_Grade4.GetComponentInChildren<HHUILabel>();
			if( label != null ) {
				label.text = string.Format(GradeFormat, 4);
			}

			label = tgl_Grade5.GetComponentInChildren<HHUILabel>();
			if( label != null ) {
				label.text = string.Format(GradeFormat, 5);
			}

			label = tgl_Grade6.GetComponentInChildren<HHUILabel>();
			if( label != null ) {
				label.text = string.Format(GradeFormat, 6);
			}
		}

		private void OnDestroy()
		{
			if( HudCtrl as HHFrontendController != null ) {
				(HudCtrl as HHFrontendController).OpenedPopupList.Closed( gameObject );
			}

			if(isSellItems && ClosedItemSellPopupDelegate != null) {
				ClosedItemSellPopupDelegate();
			}
		}
		#endregion

		#region public Method
		public void OnChangedToggle()
		{
			SetSellInfo();
		}

		public void OnClickedSell()
		{
			// An empty selection only shows a message box, and no request is sent.
			if(SellCrestLists.Count == 0) {
				HHPopupMessage temp = HudCtrl.NewMessageBox();
				if(temp != null) {
					temp.InitLocalizedText("CREST_SALE_BY_BULK_SELECT_ITEM", (int)HHPopupMessage.TYPE.BUTTON_OK);				
				}
			}
			else {
				SellCrestItem();
			}
		}

		public void OnClickedClosePopup()
		{
			Destroy(gameObject);
		}

		private void SetSellInfo()
		{
			SetSellList();
			SetSellCount();
			SetSellPrice();
		}

		private void SetSellList()
		{
			// Stat types 1–3 and grades 1–6 are dropped when their toggle is off, and other values
			// pass those checks. Enchanted crests (EnchantLv not 0) are dropped only while
			// tgl_ReinforceOff is on.
			SellCrestLists.Clear();
			for (int i = 0, listMax = NetworkPlayer.OwnedCrestItem.Count; i < listMax; i++) {				
				if(NetworkPlayer.OwnedCrestItem[i].StatType == 1 && !tgl_MStatSTR.value)	continue;
				if(NetworkPlayer.OwnedCrestItem[i].StatType == 2 && !tgl_MStatDEX.value)	continue;
				if(NetworkPlayer.OwnedCrestItem[i].StatType == 3 && !tgl_MStatWIS.value)	continue;
				if(NetworkPlayer.OwnedCrestItem[i].ItemGrade == 1 && !tgl_Grade1.value)	continue;
				if(NetworkPlayer.OwnedCrestItem[i].ItemGrade == 2 && !tgl_Grade2.value)	continue;
				if(NetworkPlayer.OwnedCrestItem[i].ItemGrade == 3 && !tgl_Grade3.value)	continue;
				if(NetworkPlayer.OwnedCrestItem[i].ItemGrade == 4 && !tgl_Grade4.value)	continue;
				if(NetworkPlayer.OwnedCrestItem[i].ItemGrade == 5 && !tgl_Grade5.value)	continue;
				if(NetworkPlayer.OwnedCrestItem[i].ItemGrade == 6 && !tgl_Grade6.value)	continue;
				if(NetworkPlayer.OwnedCrestItem[i].EnchantLv != 0 && tgl_ReinforceOff.value)	continue;

				SellCrestLists.Add(NetworkPlayer.OwnedCrestItem[i]);
			}
		}

		private void SetSellCount()
		{
			// Re-applies the localized template first, because the line below overwrites the label
			// text. {0} gets the selected count and {1} the owned total.
			lblSellCount.SetLocalizedText();
			lblSellCount.text = string.Format(lblSellCount.text, SellCrestLists.Count, NetworkPlayer.OwnedCrestItem.Count);
		}

		private void SetSellPrice()
		{
			int totalPrice = 0;
			for(int i = 0, listMax = SellCrestLists.Count; i < listMax; i++) {
				// The price comes from enchant misc data by grade and enchant level, and a crest
				// with no entry adds nothing.
				cgt_CrestEnchantMiscInfo Data = ArchetypeDataMgr.GetCrestEnchantMiscInfo(SellCrestLists[i].ItemGrade, SellCrestLists[i].EnchantLv);
				if(Data != null) {
					totalPrice += Data.SellPrice;
				}
			}

			lblPrice.text = totalPrice.ToString("#,##0");
			HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[]{sprPriceIcon, lblPrice});
		}

		private int SaleByBulk_OneTime_MaxCount {
			get {
				// Read once and cached, defaulting to 50 when fixed data lacks the key. A stored
				// value of 0 leaves the field at 0, so the data is read again on each access.
				if(_SaleByBulk_OneTime_MaxCount == 0) {
					_SaleByBulk_OneTime_MaxCount = 50;
					cgt_GameFixedData Data = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("CrestSaleByBulk_OneTime_MaxCount");
					if(Data != null) {
						_SaleByBulk_OneTime_MaxCount = Data.IntValue;
					}
				}
				return _SaleByBulk_OneTime_MaxCount;
			}
		}

		private void SellCrestItem()
		{
			if(isRequestSellItem == true) {
				return;
			}

			// Set only on the first batch, so it keeps the size of the whole sale across the
			// chained calls.
			if(TotalSellCount == 0) TotalSellCount = SellCrestLists.Count;
			isRequestSellItem = true;

			List<long> SellList = new List<long>();
			// For example, 120 selected crests with a limit of 50 go out as batches of 50, 50 and
			// 20.
			int sellMaxCount = SaleByBulk_OneTime_MaxCount < SellCrestLists.Count ? SaleByBulk_OneTime_MaxCount : SellCrestLists.Count;
			for(int i = 0; i < sellMaxCount; i++) {
				SellList.Add(SellCrestLists[i].OwnedCrestItemInfoIdx);					
			}

			HttpClient.ResponseDelegate += ResSellOwnedItem;		
			HttpClient.ReqSellOwnedItem(14, sellMaxCount, SellList);
		}

		private void ResSellOwnedItem(StringBuilder IncomingData)
		{
			isRequestSellItem = false;
			SellOwnedCrestItemResponse response = JsonConvert.DeserializeObject<SellOwnedCrestItemResponse>(IncomingData.ToString());
			if(HudCtrl.HttpResponseErrorCheck(response) == true) {
				SuccessedSellCrest(response);
			}
			else {
				// An error resets the counters unless every crest was already counted.
				// SellCrestLists keeps the unsold crests, so pressing Sell again carries on from
				// there.
				if(SellCount != TotalSellCount) {
					TotalSellCount = 0;
					SellCount = 0;
				}
			}
		}

		private void SuccessedSellCrest(SellOwnedCrestItemResponse response)
		{
			isSellItems = true;

			NetworkPlayer.PlayerInfo = response.PlayerInfo;
			HHWealthInfo wealth = HudCtrl.GetComponentInChildren<HHWealthInfo>();
			if( wealth != null ) {
				wealth.SetWealthInfo();
			}

			// 서버에 전송할 판매 리스트만큼 제거
			int sellMaxCount = SaleByBulk_OneTime_MaxCount < SellCrestLists.Count ? SaleByBulk_OneTime_MaxCount : SellCrestLists.Count;
			for(int i = 0; i < sellMaxCount; i++) {
				NetworkPlayer.OwnedCrestItem.Remove(SellCrestLists[i]);
			}

			SellCount += sellMaxCount;
			SellCrestLists.RemoveRange(0, sellMaxCount);
			if(SellCrestLists.Count != 0) {
				// Sends the next batch at once, since ResSellOwnedItem has already cleared
				// isRequestSellItem.
				SellCrestItem();
			}
			else {
				HHLocalizedTextArchetype localizedData = ArchetypeDataMgr.GetLocalizedText("CREST_SALE_BY_BULK_SUCCESSED");
				if(localizedData == null) return;
				// GetLocalizedText hands out a copy of a text with a placeholder, so formatting it
				// here leaves the stored template as it is.
				localizedData.TextValue = string.Format(localizedData.TextValue, SellCount);
				HHPopupMessage temp = HudCtrl.NewMessageBox();
				if(temp != null) {
					temp.Init(localizedData, (int)HHPopupMessage.TYPE.BUTTON_OK);				
				}
				// Clears the counters and rebuilds the list from what the player still owns, ready
				// for another sale.
				TotalSellCount = 0;
				SellCount = 0;
				SetSellInfo();
			}
		}
		#endregion
	}
}
