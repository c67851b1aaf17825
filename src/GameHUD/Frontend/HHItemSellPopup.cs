/*
 * Lets the player choose how many of one owned item to sell, shows the total, and sends the sale
 * to the server. The caller sets ItemType, ItemCode, OwnedItemIdx, OwnedItemCount and EnchantLv
 * before Start, where SetItemInfo looks up the unit price and fills the labels. The plus, minus
 * and maximum buttons change CurItemCnt within 1 to OwnedItemCount, and ButtonEnabled keeps the
 * buttons in step. Selling sends one request guarded by isSellRequest. The response handler
 * updates the local player data and shows a success message; closing that message runs the static
 * close delegate once and destroys the popup.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using CYRATIA.Unity.Client;
using static CYRATIA.Unity.Client.HHProtocol;
using Newtonsoft.Json;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Helper.GameAnalytics;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHItemSellPopup : HHPopupBase
	{
        private static HHItemSellPopup _instance = null;
		public static HHItemSellPopup instance { get { return _instance; } }

        [NonSerialized]
        public HHInventoryScene.eInventoryType	ItemType;
        [NonSerialized]
        public long								OwnedItemIdx;
        [NonSerialized]
        public string							ItemCode;
        [NonSerialized]
        public int								OwnedItemCount;
        [NonSerialized]
        public int								EnchantLv;
        /// <summary>
        /// Unit sell price; stays 0 when no table entry matches.
        /// </summary>
        private int itemPrice = 0;
        public UITexture ItemIcon;
        public UISprite sprCrestBack;
        public Transform GradeRoot;
        public UILabel lblName;
        public UILabel lblCount;
        public UILabel lblPrice;
        public UILabel lblSelectCount;
        public UILabel lblMaxCount;
        public UILabel lblSellPrice;

        public delegate void ClosedItemSellPopup();
        /// <summary>
        /// Static, so it outlives the popup; SuccessedSell_ClosedPopup clears it after one call.
        /// </summary>
        public static ClosedItemSellPopup		ClosedItemSellPopupDelegate = null;

        public UIButton btnMinus;
        public UIButton btnPlus;
        public UIButton btnMaximum;
        
        /// <summary>
        /// Blocks a second sell request until a response arrives.
        /// </summary>
        private bool isSellRequest = false;
        private int CurItemCnt = 1;
        /// <summary>
        /// Starting at 0.15 means plus and minus are ignored for the first 0.15 s. Update counts it
        /// down, and each accepted plus or minus click resets it, so clicks closer together than
        /// that are dropped.
        /// </summary>
        private float ButtonDelay = 0.15f;

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                if(HudCtrl as HHFrontendController != null) { ((HHFrontendController)HudCtrl).OpenedPopupList.Add(gameObject); }
                HHGameAnalyticsHelper.LogScreen(GetType().Name);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        protected void OnDestroy()
        {
            if (HudCtrl as HHFrontendController != null) { ((HHFrontendController)HudCtrl).OpenedPopupList.Closed(gameObject); }
            // Clearing the instance lets the next sell popup open; a second copy that destroyed
            // itself in Awake leaves the open popup's instance alone.
            if (_instance == this)
                _instance = null;
        }

        private void Start()
        {
            // An empty code or a zero count closes the popup before anything is shown.
            if (string.IsNullOrEmpty(ItemCode) || OwnedItemCount == 0)
            {
                GameObject.Destroy(gameObject);
                return;
            }          

            SetItemInfo();
            ButtonEnabled();
        }

        private void Update()
        {
            if(ButtonDelay > 0)
                ButtonDelay -= Time.deltaTime;
        }

        private void SetItemInfo()
        {
            // SoulStone and Etc use the persistent, then the consumable, tables for price; every
            // other type is handled as a crest.
            if (ItemType == HHInventoryScene.eInventoryType.SoulStone ||
                ItemType == HHInventoryScene.eInventoryType.Etc)
            {
                NxSingleton<HHGameHUDHelper>.instance.SetItemIcon(ItemCode, ref ItemIcon);
                sprCrestBack.gameObject.SetActive(false);
                lblName.text = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(ItemCode);

                cgt_PlayPersistentItemInfo item = ArchetypeDataMgr.GetPlayPersistentItemInfo(ItemCode);
                if(item != null)
                {
                    itemPrice = item.Sell;
                }
                else
                {
                    cgt_PlayConsumableItemInfo itemC = ArchetypeDataMgr.GetPlayConsumableItemInfo(ItemCode);
                    if(itemC != null)
                    {
                        itemPrice = itemC.Sell;
                    }
                }
            }
            else
            {
                // The crest price depends on the grade taken from the code together with
                // EnchantLv.
                int CrestGrade = HHHelper.ItemCodeToGrade(ItemCode);

                NxSingleton<HHGameHUDHelper>.instance.SetCrestIcon(ItemCode, ref ItemIcon);
                sprCrestBack.spriteName = string.Format("CrestFrame{0:00}", CrestGrade);
                HHGameHUDHelper.SetGradeIcon(GradeRoot, CrestGrade, ItemIcon.depth + 1);

                cgt_CrestEnchantMiscInfo MiscInfo = ArchetypeDataMgr.GetCrestEnchantMiscInfo(CrestGrade, EnchantLv);
                if(MiscInfo != null)
                {
                    itemPrice = MiscInfo.SellPrice;
                }

                // The crest name comes from the owned crest at OwnedItemIdx; if none matches,
                // lblName keeps the prefab text.
                HHCrestItemInfo CrestInfo = HHExtension.FindByOwnedCrestItemInfo(NetworkPlayer.OwnedCrestItem, OwnedItemIdx);
                if(CrestInfo != null)
                {
                    lblName.text = HHGameHUDHelper.GetCrestFormName(CrestInfo);
                }
            }

            // The empty first argument leaves a leading space, e.g. " 5".
            lblCount.text = string.Format("{0} {1}","", OwnedItemCount);
            lblPrice.text = itemPrice.ToString("#,##0");
            // The "#,###" format prints 0 as an empty string; CurItemCnt starts at 1 here. The
            // total starts at one unit's price.
            lblSelectCount.text = CurItemCnt.ToString("#,###");
            lblMaxCount.text = string.Format("/{0:#,###}", OwnedItemCount);
            lblSellPrice.text = itemPrice.ToString("#,##0");
        }

        public void OnClicked_Close()
        {
            GameObject.Destroy(gameObject);
        }

        public void OnClicked_Minus()
        {
            if (ButtonDelay > 0)
                return;
            ButtonDelay = 0.15f;
            
            // ButtonEnabled disables minus at 1, which keeps the count from going below 1. With
            // itemPrice 150 and a count of 3, the total shows "450".
            --CurItemCnt;
            lblSelectCount.text = CurItemCnt.ToString("#,###");
            lblSellPrice.text = (itemPrice * CurItemCnt).ToString("#,##0");
            ButtonEnabled();
        }

        public void OnClicked_Plus()
        {
            if (ButtonDelay > 0)
                return;
            ButtonDelay = 0.15f;

            ++CurItemCnt;
            lblSelectCount.text = CurItemCnt.ToString("#,###");
            lblSellPrice.text = (itemPrice * CurItemCnt).ToString("#,##0");
            ButtonEnabled();
        }

        public void OnClicked_Maximum()
        {
            // Unlike plus and minus, this does not check ButtonDelay.
            CurItemCnt = OwnedItemCount;
            lblSelectCount.text = CurItemCnt.ToString("#,###");
            lblSellPrice.text = (itemPrice * CurItemCnt).ToString("#,##0");
            ButtonEnabled();
        }

        public void OnClicked_Sell()
        {
            SellOwnedItem();
        }

        private void ButtonEnabled()
        {
            // With OwnedItemCount 1, minus and plus are both disabled.
            if (CurItemCnt <= 1)
            {
                btnMinus.isEnabled = false;
            }
            else
            {
                if(btnMinus.isEnabled == false)
                    btnMinus.isEnabled = true;
            }
            if (CurItemCnt >= OwnedItemCount)
            {
                btnPlus.isEnabled = false;
            }
            else
            {
                if (btnPlus.isEnabled == false)
                    btnPlus.isEnabled = true;
            }
            // Crests disable the maximum button, and nothing in this class enables it again.
            if (ItemType == HHInventoryScene.eInventoryType.Crest)
            {
                btnMaximum.isEnabled = false;
            }
        }

        private void SellOwnedItem()
        {
            if (isSellRequest)
                return;

            isSellRequest = true;

            // The handler is attached before the request so that the reply reaches
            // ResSellOwnedItem.
            HttpClient.ResponseDelegate += ResSellOwnedItem;

            // The type sent comes from the inventory entry for ItemCode; when no entry is found,
            // the crest type is sent. This local hides the ItemType field.
            OwnedInventoryItemInfo Info = HHExtension.FindItem(NetworkPlayer.OwnedInventoryItems, ItemCode);
            int ItemType = (Info != null) ? Info.ItemType : (int)InventoryItemType.Crest;

			HttpClient.ReqSellOwnedItem( 
	            ItemType,
	            CurItemCnt,
	            OwnedItemIdx
	        );
        }

        private void ResSellOwnedItem(StringBuilder IncomingData)
        {
            // The flag is cleared before parsing, so the player can retry after an error response.
            isSellRequest = false;

            SellOwnedItemResponse SellOwnedData = JsonConvert.DeserializeObject<SellOwnedItemResponse>(IncomingData.ToString());
            if (HudCtrl.HttpResponseErrorCheck((APIResponse)SellOwnedData))
            {
                SuccessedSellOwnedItem(SellOwnedData);
            }
        }

        private void SuccessedSellOwnedItem(SellOwnedItemResponse response)
        {
            // The server's player info replaces the local copy, and the wealth display refreshes
            // if it is open.
            NetworkPlayer.PlayerInfo = response.PlayerInfo;
            if (HHWealthInfo.instance != null)
                HHWealthInfo.instance.SetWealthInfo();
            HHLocalizedTextArchetype Archetype = null;
            // A crest is removed by its owned index; other items are reduced by CurItemCnt.
            if(ItemType == HHInventoryScene.eInventoryType.Crest)
            {
                HHCrestItemInfo CrestInfo = HHExtension.FindByOwnedCrestItemInfo(NetworkPlayer.OwnedCrestItem, OwnedItemIdx);
                NetworkPlayer.OwnedCrestItem.Remove(CrestInfo);
            }
            else
            {
                NetworkPlayer.UsedOwnedInventoryItem(ItemCode, CurItemCnt);
            }
            Archetype = ArchetypeDataMgr.GetLocalizedText("ITEM_SELL_SUCCESS");
            if (Archetype != null)
            {
                // The reward amount fills {0}, then %VALUE% is replaced by the item name; for
                // example, a reward of 450 for "Potion" fills both parts of the text.
                Archetype.TextValue = string.Format(Archetype.TextValue, response.RewardAmount);
                Archetype.TextValue = Archetype.TextValue.Replace("%VALUE%", lblName.text);
            }

            // Without a message text the popup closes at once; otherwise it closes when the
            // message box is dismissed.
            if (Archetype == null)
            {
                SuccessedSell_ClosedPopup();
            }
            else
            {
                HHPopupMessage Popup = HudCtrl.NewMessageBox();
                if (Popup != null)
                {         
                    Popup.Init(Archetype,(int)HHPopupMessage.eButtonType.PopupClose);
                    Popup.AddDelegate(HHPopupMessage.eButtonType.PopupClose, SuccessedSell_ClosedPopup);
                }
            }
        }

        public void SuccessedSell_ClosedPopup()
        {
            // The delegate runs once and is then cleared before the popup is destroyed.
            if (ClosedItemSellPopupDelegate != null)
                ClosedItemSellPopupDelegate();
            ClosedItemSellPopupDelegate = null;
            Destroy(gameObject);
        }
    }
}
