/*
 * Runs a shop screen with three tabs (item, arena and gacha) on top of the purchase flow inherited
 * from HHPurchaseManager. Start calls Init, which finds the tab buttons, item slots and info
 * panels by object name, then either shows the cached network shop data or requests fresh data.
 * Refresh picks the item list for a scene, sorts it and binds it by index to the slots. The shared
 * list ShopItemInfos stays index-aligned with the visible slots. Update counts down to the end of
 * the shop period and asks again, while buy clicks go to PurchaseItem and UpdateEndPurchase
 * rebinds the bought slot.
 */
using System;
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using Telnolor.HiddenHeart;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.UnityCommon;
using static CYRATIA.Unity.Client.HHProtocol;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHShopScene : HHPurchaseManager
	{
        /// <summary>
        /// Holds the widgets of one shop slot, gathered once by InitItemObject and rebound on each
        /// Refresh. Any widget not found under the slot stays null. Both properties forward to
        /// root, so root must be set before they are used.
        /// </summary>
        public class ShopItem
		{
            public GameObject root = null;
            public UITexture icon = null;
            public UILabel lblName = null;
            public UILabel lblPrice = null;
            public UILabel lblBuyLimit = null;
            public UILabel lblDescription = null;
            public UISprite priceIcon_Gold = null;
            public UISprite priceIcon_Cash = null;
            public UISprite priceIcon_Crystal = null;
            public UISprite priceIcon_Friendship = null;
            public UISprite priceIcon_Ad = null;
            public UISprite priceIcon_ArenaPoint = null;
            public GameObject SoldOut = null;

            public UIButton btnBuy = null;
            public HHUILabel lblBuy = null;

			public bool isActive
			{
				get { return root.activeSelf; }
				set
				{
					root.SetActive(value);
				}
			}
			public string name
			{
				get { return root.name; }
				set
				{
					root.name = value;
				}
			}
		}

        /// <summary>
        /// Highlight objects of the three tab buttons. Refresh turns all three off, then turns on
        /// only the current tab's object.
        /// </summary>
        GameObject goItemShopBtnActive = null;
        GameObject goArenaShopBtnActive = null;
        GameObject goGachaShopBtnActive = null;
        /// <summary>
        /// Seconds left until the shop data is requested again. It starts at 0, so a pending
        /// countdown fires on the first Update unless Init or a response has set it from the period
        /// end.
        /// </summary>
        float ShopRefreshRemainTime = 0f;

        List<ShopItem> ShopItemObjs = new List<ShopItem>();
        List<ShopItem> GachaShopItemObjs = new List<ShopItem>();
		GameObject ItemList = null;
        GameObject GachaItemList = null;

		GameObject ItemShopInfo = null;
		Transform RefreshIcon = null;
		UILabel lblRefreshTime = null;
		UIButton btnRefresh = null;
        string _RefreshTimeDescription = string.Empty;

		GameObject ArenaShopInfo = null;
		UILabel lblArenaPoint = null;

		GameObject GachaShopInfo = null;
		UILabel lblFriendshipPoint = null;

        /// <summary>
        /// Counts down by one on each Update call rather than by time, so the value 5 set after a
        /// buy blocks further buys for five frames.
        /// </summary>
        float buyBtnClickedDelay = 0f;

		/// <summary>
		/// Sorted item data for the current tab. Entry i is shown in slot i of whichever slot list
		/// the tab uses.
		/// </summary>
		private List<LimitedShopItemInfoData> ShopItemInfos = new List<LimitedShopItemInfoData>();

		protected override void Start()
		{
			base.Start();
            
            Init();
		}
		
		protected override void Update()
		{
			base.Update();

            // The counter never drops below zero here: with the value 5 it steps through 4, 3, 2,
            // 1 and 0, then stops changing.
            if (buyBtnClickedDelay > 0)
            {
                buyBtnClickedDelay -= 1;
            }
            ShopRefreshRemainTime -= Time.deltaTime;
            // Parking the countdown at float.MaxValue stops a new request on every frame while one
            // is pending. ResponseLimitedShopItemInfo then resets it from the new period end.
            if (ShopRefreshRemainTime <= 0)
            {
                FBLoadingIndicator.instance.Play();
                RequestLimitedShopItemInfo();
                ShopRefreshRemainTime = float.MaxValue;
            }            
        }

		void Init()
		{
            InitItem();
			InitShopInfo();	

            // Each tab button gets its click handler by method name, and its child "Active" is
            // kept as that tab's highlight. A missing button leaves its highlight field null.
            Transform trBtn = NxActorBase.FindObjectByNameBFS(transform, "btnItemShop");
            if (trBtn != null)
            { 
                UIButton btn = trBtn.GetComponent<UIButton>();
		        if (btn != null)
                {
			        btn.onClick.Add(new EventDelegate(this, "OnClicked_ItemShop"));
                }
                trBtn = NxActorBase.FindObjectByNameBFS(trBtn, "Active");
                if (trBtn != null)
                {
                    goItemShopBtnActive = trBtn.gameObject;
                }
            }
            trBtn = NxActorBase.FindObjectByNameBFS(transform, "btnArenaShop");
            if (trBtn != null)
            {
                UIButton btn = trBtn.GetComponent<UIButton>();
                if (btn != null)
                {
                    btn.onClick.Add(new EventDelegate(this, "OnClicked_ArenaShop"));
                }
                trBtn = NxActorBase.FindObjectByNameBFS(trBtn, "Active");
                if (trBtn != null)
                {
                    goArenaShopBtnActive = trBtn.gameObject;
                }
            }
            trBtn = NxActorBase.FindObjectByNameBFS(transform, "btnGachaShop");
            if (trBtn != null)
            {
                UIButton btn = trBtn.GetComponent<UIButton>();
                if (btn != null)
                {
                    btn.onClick.Add(new EventDelegate(this, "OnClicked_GachaShop"));
                }
                trBtn = NxActorBase.FindObjectByNameBFS(trBtn, "Active");
                if (trBtn != null)
                {
                    goGachaShopBtnActive = trBtn.gameObject;
                }
            }
            // Cached data is used only when it is non-empty and its period has not yet ended.
            // Otherwise the screen waits behind the loading indicator for the server response.
            if (NetworkPlayer.ShopItemInfoData == null ||
                NetworkPlayer.ShopItemInfoData.Count == 0 ||
                NetworkPlayer.ShopItemPeriodEndDate <= DateTime.UtcNow)
            {
                FBLoadingIndicator.instance.Play();
                RequestLimitedShopItemInfo();
            }
            else
            {
                // For example, with a period end of 12:00:00 UTC and a current time of 11:59:30,
                // this gives 31 seconds. The extra second means that when the countdown fires, the
                // stored end date has already passed.
                ShopRefreshRemainTime = (float)(NetworkPlayer.ShopItemPeriodEndDate.AddSeconds(1) - DateTime.UtcNow).TotalSeconds;
                Refresh(HudCtrl.CUR_SCENE);
            }
        }
        
        void Refresh(GAMEHUD_SCENE scene)
        {
            goItemShopBtnActive.SetActive(false);
            goArenaShopBtnActive.SetActive(false);
            goGachaShopBtnActive.SetActive(false);
            // The item and arena tabs share the ItemList slots and read network data. The gacha
            // tab has its own slot list and reads its items from archetype data, converted to the
            // same info type.
            if (scene != GAMEHUD_SCENE.GACHA_SHOP)
            {
                ItemList.SetActive(true);
                GachaItemList.SetActive(false);
                if (scene == GAMEHUD_SCENE.SHOP)
                {
                    ShopItemInfos = NetworkPlayer.GetShopItemInfo(ViewCategory.Item);
                    goItemShopBtnActive.SetActive(true);
                }
                else if (scene == GAMEHUD_SCENE.ARENA_SHOP)
                {
                    ShopItemInfos = NetworkPlayer.GetShopItemInfo(ViewCategory.ArenaItem);
                    goArenaShopBtnActive.SetActive(true);
                }
                // Sorting happens before binding, so the comparer's order decides which slot shows
                // which item.
                ShopItemInfos.Sort(new LimitedShopItemInfoDataComparer());
                SetItemObject(ShopItemObjs);
            }
            else
            {
                ItemList.SetActive(false);
                GachaItemList.SetActive(true);
                ShopItemInfos = ArchetypeDataMgr.GetShopItemInfo(ViewCategory.FriendShip).ToLimitedShopItemInfos();
                goGachaShopBtnActive.SetActive(true);
                ShopItemInfos.Sort(new LimitedShopItemInfoDataComparer());
                SetItemObject(GachaShopItemObjs);
            }
            SetShopInfo(scene);
        }

		void InitItem()
		{
			// Every child of ItemList and ItemList_Gacha becomes one slot. The number of children
			// therefore caps how many items a tab can show.
			Transform trItemList = NxActorBase.FindObjectByNameBFS(transform, "ItemList");
			if (trItemList != null)
			{
                ItemList = trItemList.gameObject;
				for (int i = 0; i < trItemList.childCount; ++i)
				{
                    ShopItem shopItem = null;
                    InitItemObject(trItemList.GetChild(i), out shopItem);
                    ShopItemObjs.Add(shopItem);
				}
			}
            trItemList = NxActorBase.FindObjectByNameBFS(transform, "ItemList_Gacha");
            if (trItemList != null)
            {
                GachaItemList = trItemList.gameObject;
                for (int i = 0; i < trItemList.childCount; ++i)
                {
                    ShopItem shopItem = null;
                    InitItemObject(trItemList.GetChild(i), out shopItem);
                    GachaShopItemObjs.Add(shopItem);
                }
            }
        } 

        void InitItemObject(Transform trRoot, out ShopItem outObj)
        {
            outObj = new ShopItem();
            outObj.root = trRoot.gameObject;
			Transform tr = NxActorBase.FindObjectByNameBFS(trRoot, "ItemIcon");
			if (tr != null)
			{
				outObj.icon = tr.GetComponent<UITexture>();
			}
			tr = NxActorBase.FindObjectByNameBFS(trRoot, "lblName");
			if (tr != null)
			{
				outObj.lblName = tr.GetComponent<UILabel>();
			}
			tr = NxActorBase.FindObjectByNameBFS(trRoot, "lblDescription");
			if (tr != null)
			{
				outObj.lblDescription = tr.GetComponent<UILabel>();
			}
			tr = NxActorBase.FindObjectByNameBFS(trRoot, "lblPrice");
			if (tr != null)
			{
				outObj.lblPrice = tr.GetComponent<UILabel>();
			}
			tr = NxActorBase.FindObjectByNameBFS(trRoot, "SoldOut");
			if (tr != null)
			{
				outObj.SoldOut = tr.gameObject;
			}
			tr = NxActorBase.FindObjectByNameBFS(trRoot, "btnBuy");
			if (tr != null)
			{
				outObj.btnBuy = tr.GetComponent<UIButton>();
                if (outObj.btnBuy != null)
                {
					// The click is tied to the slot root (trRoot with "name"). SetItemObject
					// renames that root to the item code, and OnClicked_BuyItem casts its argument
					// to a string for PurchaseItem.
					outObj.btnBuy.onClick.AddDelegateExt(OnClicked_BuyItem, trRoot, typeof(string), "name");
                    outObj.lblBuy = outObj.btnBuy.GetComponentInChildren<HHUILabel>();
                }
			}
			tr = NxActorBase.FindObjectByNameBFS(trRoot, "Friendship");
			if (tr != null)
			{
				outObj.priceIcon_Friendship = tr.GetComponent<UISprite>();
			}
			tr = NxActorBase.FindObjectByNameBFS(trRoot, "Cash");
			if (tr != null)
			{
				outObj.priceIcon_Cash = tr.GetComponent<UISprite>();
			}
			tr = NxActorBase.FindObjectByNameBFS(trRoot, "Crystal");
			if (tr != null)
			{
				outObj.priceIcon_Crystal = tr.GetComponent<UISprite>();
			}
			tr = NxActorBase.FindObjectByNameBFS(trRoot, "Gold");
			if (tr != null)
			{
				outObj.priceIcon_Gold = tr.GetComponent<UISprite>();
			}
			tr = NxActorBase.FindObjectByNameBFS(trRoot, "Ad");
            if (tr != null)
            {
                outObj.priceIcon_Ad = tr.GetComponent<UISprite>();
            }
            tr = NxActorBase.FindObjectByNameBFS(trRoot, "ArenaPoint");
            if (tr != null)
			{
				outObj.priceIcon_ArenaPoint = tr.GetComponent<UISprite>();
			}
            // Slots start hidden and only become visible once SetItemObject binds an item to them.
            outObj.isActive = false;
        }

		/// <summary>
		/// Every slot is hidden first, and only slots with a matching entry are shown again. For
		/// example, with 8 slots and 5 items, slots 0 to 4 are shown and slots 5 to 7 stay hidden;
		/// with 8 items and 5 slots, the last 3 items are not shown.
		/// </summary>
		void SetItemObject(List<ShopItem> ItemObjs)
        {
            for (int i = 0, cnt = ItemObjs.Count; i < cnt; ++i)
            {
                ItemObjs[i].isActive = false;
                if (ShopItemInfos.Count > i)
                {
                    SetItemObject(ShopItemInfos[i], ItemObjs[i]);
                }
            }
        }
        void SetItemObject(LimitedShopItemInfoData itemInfo, ShopItem itemObj)
        {
            itemObj.isActive = true;
            itemObj.name = itemInfo.ItemCode;
            // The icon key is ThumbImg when it is set, and otherwise falls back to ItemCode.
            NxSingleton<HHGameHUDHelper>.instance.SetItemIcon(string.IsNullOrEmpty(itemInfo.ThumbImg) ? itemInfo.ItemCode : itemInfo.ThumbImg, ref itemObj.icon);
            itemObj.lblName.text = Telnolor.Core.NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(itemInfo.ItemCode);
            // The format adds thousands separators and keeps at least one digit: 12500 becomes
            // "12,500" and 0 becomes "0".
            itemObj.lblPrice.text = itemInfo.Price.ToString("#,##0");
            if (itemObj.lblDescription != null)
            {
                itemObj.lblDescription.text = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextDesctiprion(itemInfo.ItemCode);
            }
            // All six price icons are hidden first. Only the icon matching CurrencyType is then
            // handed to SortingWidgetsLocation together with the price label, so any other
            // currency type leaves every icon hidden.
            itemObj.priceIcon_Cash.gameObject.SetActive(false);
            itemObj.priceIcon_Crystal.gameObject.SetActive(false);
            itemObj.priceIcon_Gold.gameObject.SetActive(false);
            itemObj.priceIcon_Friendship.gameObject.SetActive(false);
            itemObj.priceIcon_Ad.gameObject.SetActive(false);
            itemObj.priceIcon_ArenaPoint.gameObject.SetActive(false);
            if (itemInfo.CurrencyType == CurrencyType.Cash)
                HHGameHUDHelper.SortingWidgetsLocation(itemObj.priceIcon_Cash, itemObj.lblPrice);
			else if (itemInfo.CurrencyType == CurrencyType.Crystal)
                HHGameHUDHelper.SortingWidgetsLocation(itemObj.priceIcon_Crystal, itemObj.lblPrice);
			else if (itemInfo.CurrencyType == CurrencyType.Gold)
                HHGameHUDHelper.SortingWidgetsLocation(itemObj.priceIcon_Gold, itemObj.lblPrice);
			else if (itemInfo.CurrencyType == CurrencyType.Friendship)
                HHGameHUDHelper.SortingWidgetsLocation(itemObj.priceIcon_Friendship, itemObj.lblPrice);
			else if (itemInfo.CurrencyType == CurrencyType.ADShop)
                HHGameHUDHelper.SortingWidgetsLocation(itemObj.priceIcon_Ad, itemObj.lblPrice);
            else if (itemInfo.CurrencyType == CurrencyType.ArenaPoint)
                HHGameHUDHelper.SortingWidgetsLocation(itemObj.priceIcon_ArenaPoint, itemObj.lblPrice);
            if (itemObj.SoldOut != null)
            {
                // The sold-out marker is shown exactly when the item is not purchasable.
                itemObj.SoldOut.SetActive(!itemInfo.IsPurchasable);
            }
        }
        
        string RefreshTimeDescription
        {
            get
            {
                // The text is looked up lazily and cached. If the lookup fails, the field stays
                // empty and the lookup is tried again on the next read.
                if (string.IsNullOrEmpty(_RefreshTimeDescription))
                {
                    HHLocalizedTextArchetype localizedArche = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText("ITEM_SHOP_REFRESH_DESCRIPTION");
                    if (localizedArche != null)
                    {
                        _RefreshTimeDescription = localizedArche.TextValue;
                    }
                }
                return _RefreshTimeDescription;
            }
        }

		void InitShopInfo()
		{
			Transform trObj = null;
            Transform trInfo = NxActorBase.FindObjectByNameBFS(transform, "ShopInfo");
            // Without a ShopInfo object, all three panels and their labels stay null.
            if (trInfo == null)
                return;

			trObj = NxActorBase.FindObjectByNameBFS(trInfo, "ArenaShop");
			if (trObj != null)
			{
                ArenaShopInfo = trObj.gameObject;
				lblArenaPoint = trObj.GetComponentInChildren<UILabel>();

                ArenaShopInfo.SetActive(false);
            }
			trObj = NxActorBase.FindObjectByNameBFS(trInfo, "GachaShop");
			if (trObj != null)
			{
                GachaShopInfo = trObj.gameObject;
                lblFriendshipPoint = trObj.GetComponentInChildren<UILabel>();

                GachaShopInfo.SetActive(false);
            }
			// trInfo is reused here: ItemShop is searched for under ShopInfo. Its refresh button,
			// time label and icon are then searched for under ItemShop.
			trInfo = NxActorBase.FindObjectByNameBFS(trInfo, "ItemShop");
			if (trInfo != null)
			{
                ItemShopInfo = trInfo.gameObject;
                trObj = NxActorBase.FindObjectByNameBFS(trInfo, "btnRefresh");
                if (trObj != null)
                {
                    btnRefresh = trObj.GetComponent<UIButton>();
				    if (btnRefresh != null)
				    {
					    btnRefresh.onClick.Add(new EventDelegate(this, "OnClicked_ShopRefresh"));
                    }
                }
				trObj = NxActorBase.FindObjectByNameBFS(trInfo, "lblRefreshTime");
				if (trObj != null)
				{
					lblRefreshTime = trObj.GetComponent<UILabel>();
				}
				RefreshIcon = NxActorBase.FindObjectByNameBFS(trInfo, "RefreshIcon");

                // Each panel is hidden here, and SetShopInfo later shows the one that fits the
                // scene.
                ItemShopInfo.SetActive(false);
            }
        }

        void SetShopInfo(GAMEHUD_SCENE scene)
        {
            if (scene == GAMEHUD_SCENE.SHOP)
            {
                ItemShopInfo.SetActive(true);
				GachaShopInfo.SetActive(false);
				ArenaShopInfo.SetActive(false);
				// The displayed refresh time is the same end-plus-one-second moment the countdown
				// uses, converted to local time. For example, a period end of 23:59:59 UTC is
				// shown as 00:00 UTC moved into the local time zone.
				DateTime endDate = NetworkPlayer.ShopItemPeriodEndDate.AddSeconds(1);
				// RefreshTimeDescription is used as a format string, with the time as its only
				// argument.
				lblRefreshTime.text = string.Format(RefreshTimeDescription, endDate.ToLocalTime().ToString("HH:mm"));
				// The icon is placed to the left of its parent's origin by the label width plus
				// 15. A label 120 wide puts the icon at x = -135.
				RefreshIcon.transform.localPosition = Vector3.left * (lblRefreshTime.width + 15);
            }
            else if (scene == GAMEHUD_SCENE.ARENA_SHOP)
            {
                ItemShopInfo.SetActive(false);
                GachaShopInfo.SetActive(false);
                ArenaShopInfo.SetActive(true);
                lblArenaPoint.text = NetworkPlayer.PlayerInfo.ArenaPoint.ToString("#,##0");
            }
			else if (scene == GAMEHUD_SCENE.GACHA_SHOP)
            {
                ItemShopInfo.SetActive(false);
                GachaShopInfo.SetActive(true);
                ArenaShopInfo.SetActive(false);
                lblFriendshipPoint.text = NetworkPlayer.PlayerInfo.Friendship.ToString("#,##0");
            }
        }

        public void OnClicked_BuyItem(object arg)
        {
            string name = (string)arg;
            // Clicks while the frame counter is still running are dropped, so a repeated tap
            // cannot start a second purchase.
            if (buyBtnClickedDelay > 0)
                return;

            PurchaseItem(name);
            buyBtnClickedDelay = 5;
        }

        public void OnClicked_ShopRefresh()
        {
        }

        public void OnClicked_ItemShop()
        {
            // Tab switches are ignored while a purchase is in progress, and also when the tab is
            // already shown. The scene change happens before Refresh, so later code reads the new
            // CUR_SCENE.
            if (_PurchaseState != eSTATE.IDLE)
                return;
            if (HudCtrl.CUR_SCENE == GAMEHUD_SCENE.SHOP)
                return;

            HudCtrl.sceneChange(GAMEHUD_SCENE.SHOP);
            Refresh(GAMEHUD_SCENE.SHOP);
        }
        public void OnClicked_ArenaShop()
        {
            if (_PurchaseState != eSTATE.IDLE)
                return;
            if (HudCtrl.CUR_SCENE == GAMEHUD_SCENE.ARENA_SHOP)
                return;

            HudCtrl.sceneChange(GAMEHUD_SCENE.ARENA_SHOP);
            Refresh(GAMEHUD_SCENE.ARENA_SHOP);
        }
        public void OnClicked_GachaShop()
        {
            if (_PurchaseState != eSTATE.IDLE)
                return;
            if (HudCtrl.CUR_SCENE == GAMEHUD_SCENE.GACHA_SHOP)
                return;

            HudCtrl.sceneChange(GAMEHUD_SCENE.GACHA_SHOP);
            Refresh(GAMEHUD_SCENE.GACHA_SHOP);
        }

        protected override void UpdateEndPurchase()
        {
            List<ShopItem> objList = null;
            if (HudCtrl.CUR_SCENE != GAMEHUD_SCENE.GACHA_SHOP)
                objList = ShopItemObjs;
            else
                objList = GachaShopItemObjs;
            // When there is no purchased item, cnt is 0 and the loop is skipped. Only the slot
            // whose info has the same ItemIdx as the purchase is replaced and rebound, so the
            // sold-out state and price update without a full Refresh.
            int cnt = objList == null || _LimitedShopItemInfo == null ? 0 : objList.Count;
            for (int i = 0; i < cnt; ++i)
            {
                if (ShopItemInfos.Count > i && ShopItemInfos[i].ItemIdx == _LimitedShopItemInfo.ItemIdx)
                {
                    ShopItemInfos[i] = _LimitedShopItemInfo;
                    SetItemObject(ShopItemInfos[i], objList[i]);
                }
            }
            // The point labels are refreshed after the purchase, before the base class ends the
            // purchase flow.
            SetShopInfo(HudCtrl.CUR_SCENE);
            base.UpdateEndPurchase();
        }

        
        void RequestLimitedShopItemInfo()
        {
            // The response handler is registered before the request is sent. The handler clears it
            // first, so a later response is not routed here.
            HttpClient.ResponseDelegate = ResponseLimitedShopItemInfo;
            HttpClient.ReqLimitedShopItemInfo();
        }
        void ResponseLimitedShopItemInfo(StringBuilder IncomingData)
        {
            HttpClient.ResponseDelegate = null;
            JSON json = new JSON(IncomingData.ToString());
            // Shop data, the countdown and the view are updated only when the error check passes.
            // The loading indicator is stopped in both cases.
            if (HudCtrl.HttpResponseErrorCheck(json["Fault"] as JSON))
            {
                NetworkPlayer.SetShopItemInfo(json);
                ShopRefreshRemainTime = (float)(NetworkPlayer.ShopItemPeriodEndDate.AddSeconds(1) - DateTime.UtcNow).TotalSeconds;
                Refresh(HudCtrl.CUR_SCENE);
            }
            FBLoadingIndicator.instance.Stop();
        }
	}
}
