/*
 * Runs a tabbed shop popup on top of the purchase manager base class. Init loads and sorts each
 * tab's item list and builds one slot per child of "ItemList". It then fills the slots from the
 * current tab's list and wires the tab, buy and exit buttons. Tab changes and purchase callbacks
 * refill the slots through SetItemObject. The popup registers itself in the frontend controller's
 * open-popup list on Start and removes itself on destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHPopupShop : HHPurchaseManager
	{
		/// <summary>
		/// One entry per tab; Init fills each entry's ShopItemInfos, and the toggle of every entry
		/// is expected to share one toggle group.
		/// </summary>
		[SerializeField] public PopupShopTap[] tapLists;
		/// <summary>
		/// Reusable UI slots, one per child of "ItemList", filled in order from curShopItemInfos.
		/// </summary>
		private List<ShopItem> ShopItemLists = new List<ShopItem>();
		/// <summary>
		/// Points at the list of the selected tab rather than a copy, so it follows that tab's
		/// sorted order.
		/// </summary>
		private List<cgt_ShopItemInfo> curShopItemInfos = new List<cgt_ShopItemInfo>();
		
		/// <summary>
		/// Stays -1 until Init runs, then holds the toggle group of the last tab, which
		/// OnChanged_Tap uses to find the active toggle.
		/// </summary>
		private int tapGroupIdx = -1;
		private ViewCategory _viewCategory = ViewCategory.HEART_BOX;
		private int _ADPurchaseCrystalItemCount = 0;
		
		public ViewCategory viewCategory
		{
			get { return _viewCategory; }
			set { _viewCategory = value; }
		}

		protected override void Start ()
		{
			// The popup is registered before base.Start runs, and OnDestroy removes it from the
			// same list.
			if (HudCtrl as HHFrontendController != null)
				(HudCtrl as HHFrontendController).OpenedPopupList.Add(this.gameObject, true);
			
			base.Start ();
			
			Init();
		}

		protected override void OnDestroy ()
		{
			if (HudCtrl as HHFrontendController != null)
				(HudCtrl as HHFrontendController).OpenedPopupList.Closed(this.gameObject);
			
			base.OnDestroy();
		}
		
		protected override void Update ()
		{
			base.Update ();
			
			// The delay drops by one per frame, not by elapsed time, so the 5.0 set on a buy click
			// blocks further buys for about five frames.
			if (buyBtnClickedDelay > 0.0f)
				buyBtnClickedDelay -= 1;
			
			return;
		}		
		
		private void Init()
		{
			for (int i = 0; i < tapLists.Length; i++)
			{
				tapLists[i].ShopItemInfos = ArchetypeDataMgr.GetShopItemInfo(tapLists[i].category);
				tapLists[i].ShopItemInfos.Sort(new ItemInfoComparer());
				
				// The tab whose category matches viewCategory becomes the current list, and its
				// toggle is switched on.
				if (tapLists[i].category == viewCategory)
				{
					curShopItemInfos = tapLists[i].ShopItemInfos;
					tapLists[i].toggle.value = true;
				}
				
				tapGroupIdx = tapLists[i].toggle.group;
				tapLists[i].toggle.onChange.Add(new EventDelegate(this, "OnChanged_Tap"));
			}

			// Slots must exist before SetItemObject can fill them.
			InitItemGroup();
			SetItemObject();

			Transform trExit = NxActorBase.FindObjectByNameBFS(this.transform, "btnExit");
			if (trExit != null)
			{
                UIButton uiBtnExit = trExit.GetComponent<UIButton>();
				if (uiBtnExit != null)
					uiBtnExit.onClick.Add(new EventDelegate(this, "OnClicked_Exit"));
			}

			Transform trTitle = NxActorBase.FindObjectByNameBFS(this.transform, "lblTitle");
			if (trTitle != null)
			{
				HHUILabel lblTitle = trTitle.GetComponent<HHUILabel>();
				if (lblTitle != null)
					lblTitle.SetLocalizedText(string.Empty);
			}
		}

		private void InitItemGroup()
		{
			Transform trItemList = NxActorBase.FindObjectByNameBFS(this.transform, "ItemList");
			if (trItemList == null)
				return;
			// Every child under "ItemList" becomes a slot, whether or not the current tab has an
			// item for it.
			for (int i = 0; i < trItemList.childCount; i++)
			{
				ShopItem item = null;
				InitItemObject(trItemList.GetChild(i), out item);
				ShopItemLists.Add(item);
			}
		}

		private void InitItemObject(Transform trRoot, out ShopItem outShopItem)
		{
			outShopItem = new ShopItem();
			outShopItem.root = trRoot.gameObject;

			Transform trIcon = NxActorBase.FindObjectByNameBFS(trRoot, "ItemIcon");
			if (trIcon != null)
			{
				outShopItem.icon = trIcon.GetComponent<UITexture>();
			}

			trIcon = NxActorBase.FindObjectByNameBFS(trRoot, "lblName");
			if (trIcon != null)
				outShopItem.lblName = trIcon.GetComponent<UILabel>();
			trIcon = NxActorBase.FindObjectByNameBFS(trRoot, "lblPrice");
			if (trIcon != null)
				outShopItem.lblPrice = trIcon.GetComponent<UILabel>();
			trIcon = NxActorBase.FindObjectByNameBFS(trRoot, "btnBuy");
			if (trIcon != null)
			{
                outShopItem.btnBuy = trIcon.GetComponent<UIButton>();
				if (outShopItem.btnBuy != null)
				{
					// The click is wired to read the slot root's name, which SetItemObject sets to
					// the item code, so OnClicked_BuyItem receives that code as its argument.
					outShopItem.btnBuy.onClick.AddDelegateExt(OnClicked_BuyItem, trRoot, typeof(string), "name");
	                outShopItem.lblBuy = outShopItem.btnBuy.GetComponentInChildren<HHUILabel>();
				}
			}

			// 가격 아이콘들.
			trIcon = NxActorBase.FindObjectByNameBFS(trRoot, "Friendship");
			if (trIcon != null)
				outShopItem.priceIcon_Friendship = trIcon.GetComponent<UISprite>();
			trIcon = NxActorBase.FindObjectByNameBFS(trRoot, "Cash");
			if (trIcon != null)
				outShopItem.priceIcon_Cash = trIcon.GetComponent<UISprite>();
			trIcon = NxActorBase.FindObjectByNameBFS(trRoot, "Crystal");
			if (trIcon != null)
				outShopItem.priceIcon_Crystal = trIcon.GetComponent<UISprite>();
			trIcon = NxActorBase.FindObjectByNameBFS(trRoot, "Gold");
			if (trIcon != null)
				outShopItem.priceIcon_Gold = trIcon.GetComponent<UISprite>();
			trIcon = NxActorBase.FindObjectByNameBFS(trRoot, "Ad");
			if (trIcon != null)
				outShopItem.priceIcon_Ad = trIcon.GetComponent<UISprite>();
			trIcon = NxActorBase.FindObjectByNameBFS(trRoot, "ArenaPoint");
			if (trIcon != null)
				outShopItem.priceIcon_ArenaPoint = trIcon.GetComponent<UISprite>();
			
			trIcon = NxActorBase.FindObjectByNameBFS(trRoot, "SoldOut");
			if (trIcon != null)
			{
				outShopItem.goSoldOut = trIcon.gameObject;
				outShopItem.goSoldOut.SetActive(false);
			}

			// New slots start hidden until SetItemObject assigns them an item.
			outShopItem.isActive = false;
		}

		/// <summary>
		/// Hides every slot, then shows the first N, where N is the smaller of the slot count and
		/// the item count. With 6 slots and 4 items, slots 4 and 5 stay hidden; with 3 slots and 4
		/// items, the fourth item is not shown.
		/// </summary>
		private void SetItemObject()
		{
			for (int i = 0; i < ShopItemLists.Count; i++)
			{
				ShopItemLists[i].isActive = false;
				if (curShopItemInfos != null && i < curShopItemInfos.Count)
					SetItemObject(curShopItemInfos[i], ShopItemLists[i]);
			}
		}

		private void SetItemObject(cgt_ShopItemInfo itemInfo, ShopItem itemObj)
		{
			itemObj.isActive = true;
			// Renaming the root also changes what the buy button passes, so each slot's buy click
			// follows whichever item it currently shows.
			itemObj.name = itemInfo.ItemCode;

			// Falls back to the item code as the icon key when ThumbImg is empty.
			NxSingleton<HHGameHUDHelper>.instance.SetItemIcon(string.IsNullOrEmpty(itemInfo.ThumbImg) ? itemInfo.ItemCode : itemInfo.ThumbImg, ref itemObj.icon);
			itemObj.lblName.text = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(itemInfo.ItemCode);
			itemObj.goSoldOut.SetActive(false);
			if (itemInfo.CurrencyType == (int)eCurrencyType.AD)
			{
				// Clamps the player's remaining ad purchases to the configured limit and marks the
				// slot sold out at zero or below. With a limit of 5, a count of 7 becomes 5 and
				// shows "5/5". A count of 0 shows "0/5" with the sold-out marker.
				if (NetworkPlayer.RemainingPurchaseADCount > ADPurchaseCrystalItemCount)
				{
					NetworkPlayer.RemainingPurchaseADCount = ADPurchaseCrystalItemCount;
				}
				else if (NetworkPlayer.RemainingPurchaseADCount <= 0)
				{
					NetworkPlayer.RemainingPurchaseADCount = 0;
					itemObj.goSoldOut.SetActive(true);
				}

				itemObj.lblPrice.text = string.Format("{0}/{1}", NetworkPlayer.RemainingPurchaseADCount, ADPurchaseCrystalItemCount);
			}
			else
			{
				// The "#,##0.##" format shows 12500 as "12,500" and 1.5 as "1.5".
				itemObj.lblPrice.text = itemInfo.Price.ToString("#,##0.##");
			}

			// All price icons are switched off before the icon matching the currency type is laid
			// out next to the price label.
			itemObj.priceIcon_Cash.gameObject.SetActive(false);
			itemObj.priceIcon_Crystal.gameObject.SetActive(false);
			itemObj.priceIcon_Gold.gameObject.SetActive(false);
			itemObj.priceIcon_Friendship.gameObject.SetActive(false);
			itemObj.priceIcon_Ad.gameObject.SetActive(false);
			itemObj.priceIcon_ArenaPoint.gameObject.SetActive(false);
			if (itemInfo.CurrencyType == (int)eCurrencyType.CASH)
			{
				HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[] { itemObj.priceIcon_Cash, itemObj.lblPrice });
			}
			else if (itemInfo.CurrencyType == (int)eCurrencyType.CRYSTAL)
			{
				HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[] { itemObj.priceIcon_Crystal, itemObj.lblPrice });
			}
			else if (itemInfo.CurrencyType == (int)eCurrencyType.GOLD)
			{
				HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[] { itemObj.priceIcon_Gold, itemObj.lblPrice });
			}
			else if (itemInfo.CurrencyType == (int)eCurrencyType.FRIENDSHIP)
			{
				HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[] { itemObj.priceIcon_Friendship, itemObj.lblPrice });
			}
			else if (itemInfo.CurrencyType == (int)eCurrencyType.AD)
			{
				HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[] { itemObj.priceIcon_Ad, itemObj.lblPrice });
			}
			else if (itemInfo.CurrencyType == (int)eCurrencyType.ARENAPOINT)
			{
				HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[] { itemObj.priceIcon_ArenaPoint, itemObj.lblPrice });
			}
			
		}

		/// <summary>
		/// Loaded lazily from fixed game data. Zero is treated as "not loaded", so a missing entry
		/// or a stored value of 0 makes every access query the data again.
		/// </summary>
		private int ADPurchaseCrystalItemCount
		{
			get
			{
				if (_ADPurchaseCrystalItemCount == 0)
				{
					cgt_GameFixedData fixedData = ArchetypeDataMgr.GetGameFixedData("ADPurchaseCrystalItemCount");
					if (fixedData != null)
					{
						_ADPurchaseCrystalItemCount = fixedData.IntValue;
					}
				}

				return _ADPurchaseCrystalItemCount;
			}
		}
		
		/// <summary>
		/// Only hides the slots; their names, labels and icons keep their last values until
		/// SetItemObject runs again.
		/// </summary>
		private void Clear()
		{
			for (int i = 0; i < ShopItemLists.Count; i++)
			{
				ShopItemLists[i].isActive = false;
			}
		}
		
		[System.Serializable]
		public class PopupShopTap
		{
			public UIToggle toggle;
			public ViewCategory category;
			public HHUILabel lblName;
			public List<cgt_ShopItemInfo> ShopItemInfos = new List<cgt_ShopItemInfo>();
		}

		public class ShopItem
		{
			public GameObject root;
			public UITexture icon;
			public UILabel lblName;
			public UILabel lblPrice;
			public UISprite priceIcon_Gold;
			public UISprite priceIcon_Cash;
			public UISprite priceIcon_Crystal;
			public UISprite priceIcon_Friendship;
			public UISprite priceIcon_Ad;
			public UISprite priceIcon_ArenaPoint;
			public UIButton btnBuy;
			public HHUILabel lblBuy;
			public GameObject goSoldOut;

			/// <summary>
			/// Both properties pass through to root, so root must be assigned before either is
			/// used.
			/// </summary>
			public bool isActive
			{
				get { return root.activeSelf; }
				set { root.SetActive(value); }
			}

			public string name
			{
				get { return root.name; }
				set { root.name = value; }
			}

		}
		
		#region BtnDelegate

		private float buyBtnClickedDelay = 0;
		public void OnClicked_BuyItem(object arg)
		{
			string itemCode = (string) arg;
			if (buyBtnClickedDelay > 0.0f)
				return;
			PurchaseItem(itemCode);
			buyBtnClickedDelay = 5.0f;
		}

		public void OnClicked_Exit()
		{
			// Closing is refused while a purchase is in progress, so the popup stays alive for the
			// purchase callbacks.
			if (_PurchaseState != eSTATE.IDLE)
				return;

			Destroy(this.gameObject);
		}
		
		#endregion

		#region PurchaseManagerCallback

		protected override void queryInventorySucceededEvent(OnePF.Inventory inventory)
		{
			base.queryInventorySucceededEvent(inventory);
			// Slots are refilled after the inventory query only when the first item of the current
			// tab has no IAP product IDs.
			if (curShopItemInfos != null
			    &&	curShopItemInfos.Count > 0
			    &&  string.IsNullOrEmpty(curShopItemInfos[0].IAPProductIDs)
			    )
			{
	            SetItemObject();
			}
		}		

		protected override void UpdateEndPurchase()
		{
			base.UpdateEndPurchase();

			// Refreshes the slots after a purchase, which updates the remaining ad count and the
			// sold-out markers.
			SetItemObject();			
		}

		#endregion

        public void OnChanged_Tap()
        {
            // With no active toggle in the group, all slots stay hidden. If no tab matches the
            // active toggle, the previous list is shown again.
            UIToggle activeTap = UIToggle.GetActiveToggle(tapGroupIdx);
            if (activeTap == null)
            {
                Clear();
                return;
            }
            Clear();

            for (int i = 0; i < tapLists.Length; i++)
            {
                if (tapLists[i].toggle == activeTap)
                    curShopItemInfos = tapLists[i].ShopItemInfos;
            }
			
            SetItemObject();
        }
	}
}
