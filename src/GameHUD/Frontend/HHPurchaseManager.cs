/*
 * Runs the shop purchase flow as a per-frame state machine: Update dispatches on _PurchaseState,
 * and each step method switches the state to PURCHASING before it starts work, so it runs once and
 * then waits for a callback. PurchaseItem checks slots and wealth, then shows a confirm popup. Its
 * OK button picks one of three paths by currency: in-app billing (server token, store purchase,
 * server verify, store consume), watching an ad followed by a server purchase, or a direct server
 * purchase. Server responses, OpenIAB events and UnityAds callbacks move the state forward, and
 * every path ends in END_PURCHASE, which resets the shared purchase fields and returns to IDLE.
 */
using UnityEngine;
using System.Collections.Generic;

using OnePF;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Encryption;
using System.Text;
using Telnolor.Helper.GameAnalytics;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    /// <summary>
    /// 상점 구매 관련 담당 매니저
    /// </summary>
    public class HHPurchaseManager : HHFrontendBase
    {
        /// <summary>
        /// Steps of the purchase flow; Update calls a step method only for INIT, the request and
        /// purchase steps, AD_VIEW and END_PURCHASE, while NONE, IDLE and PURCHASING do nothing
        /// each frame.
        /// </summary>
        public enum eSTATE
        {
            NONE,

            INIT,
            IDLE,

            IAP_REQUEST_PURCHASE,
            IAP_PURCHASE,
            IAP_VERIFY_PURCHASE,
            IAP_CONSUME_PURCHASE,
            ITEM_PURCHASE,

            AD_VIEW,
            REQUEST_AD_PURCHASE,

            PURCHASING,

            END_PURCHASE,
        }

        /// <summary>
        /// Current step; PurchaseItem accepts a new purchase only while this is IDLE.
        /// </summary>
        protected eSTATE                                        _PurchaseState                  = eSTATE.NONE;
        
        /// <summary>
        /// Store purchase received in purchaseSucceededEvent; the verify request and the consume
        /// calls read it, and END_PURCHASE clears it.
        /// </summary>
        private OnePF.Purchase                                  PurchaseData                    = null;
        /// <summary>
        /// Most recent popup; the popup delegates destroy its game object, so it must point to the
        /// popup whose button fired.
        /// </summary>
        private HHPopupMessage                                  _popupObject;
        
        /// <summary>
        /// Token the server returns for an IAP request; it is sent to the store as the purchase
        /// payload and later back to the server for verification.
        /// </summary>
        protected long                                          _purchaseToken                  = 0L;

        /// <summary>
        /// Shop entry being bought; set by PurchaseItem and read until END_PURCHASE clears it,
        /// including by the success popup and the analytics.
        /// </summary>
        protected cgt_ShopItemInfo                              PurchasingItemInfo              = null;
        /// <summary>
        /// Per-player limit record for the entry, or null when it has none; its PurchasingLimit is
        /// decremented after a direct or ad purchase succeeds.
        /// </summary>
        protected LimitedShopItemInfoData                       _LimitedShopItemInfo            = null;

        /// <summary>
        /// Verified IAP result kept between the verify response and the consume success, so rewards
        /// are applied only after the store consumes the purchase.
        /// </summary>
        protected ShopItemPurchaseResponse                      ShopIAPItemVerifyResponseData   = null;
        /// <summary>
        /// Cache for the Unlimited property; it stays empty until the localized lookup succeeds.
        /// </summary>
        private string                                          _Unlimited = string.Empty;

        /// <summary>
        /// Prefab that AddGachaPopup creates under this object when no gacha popup exists yet.
        /// </summary>
        public GameObject                                       GachaPopupPrefab;
        /// <summary>
        /// Every enabled manager, added in OnEnable and removed in OnDisable; the list is created
        /// by the first OnEnable.
        /// </summary>
        public static List<HHPurchaseManager>                   instances { get; private set; }
        /// <summary>
        /// True when any enabled manager is not IDLE, so NONE and INIT also count as busy; false
        /// when the list is null or empty.
        /// </summary>
        public static bool                                      isPurchasing
        {
            get
            {
                // The null check in the loop bound lets this run before any manager has been
                // enabled.
                for (int i = 0; i < (instances == null ? 0 : instances.Count); ++i)
                {
                    if (instances[i]._PurchaseState != eSTATE.IDLE)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Builds a ShopItemPurchaseResponse from the verify response field by field, so the IAP
        /// result can go through the same PurchaseSuccessPopup and SetPlayerInfo calls as the
        /// direct purchase path.
        /// </summary>
        protected ShopItemPurchaseResponse DeepCopy(ShopIAPItemVerifyResponse origin)
        {
            return
            new ShopItemPurchaseResponse()
            {
                Fault           = origin.Fault,
                ItemType        = origin.ItemType,
                ItemCode        = origin.ItemCode,
                Amount          = origin.Amount,
                OwnedInfoIdx    = origin.OwnedInfoIdx,

                OwnedCrestItemInfo  = origin.OwnedCrestItemInfo,
                PlayerInfo          = origin.PlayerInfo
            };
        }

        #region Private Methods

        /// <summary>
        /// Puts the machine into INIT so the first Update sets up the billing service.
        /// </summary>
        protected virtual void Start()
        {
            _PurchaseState = eSTATE.INIT;
        }

        /// <summary>
        /// Subscribes to the billing events before registering in instances, so isPurchasing sees
        /// this manager from the moment it is enabled.
        /// </summary>
        private void OnEnable()
        {
            EnableIABEvent();

            if (instances == null)
                instances = new List<HHPurchaseManager>();
            instances.Add(this);
        }

        /// <summary>
        /// Unsubscribes the same handlers that OnEnable added, so a disabled manager no longer
        /// reacts to store events.
        /// </summary>
        private void OnDisable()
        {
            DisableIABEvent();

            instances.Remove(this);
        }

        /// <summary>
        /// Unbinds the billing service when the manager is destroyed.
        /// </summary>
        protected virtual void OnDestroy()
        {
            OpenIAB.unbindService();
        }

        // Update is called once per frame
        protected virtual void Update()
        {
            switch( _PurchaseState )
            {
                // The request and purchase steps listed below each set PURCHASING at their start,
                // so none of them runs twice while its reply is pending.
                case eSTATE.INIT:                   UpdateInit();                   break;
                case eSTATE.IAP_REQUEST_PURCHASE:   UpdateIapRequestPurchase();     break;
                case eSTATE.IAP_PURCHASE:           UpdateIapPurchase();            break;
                case eSTATE.IAP_VERIFY_PURCHASE:    UpdateIapVerifyPurchase();      break;
                case eSTATE.IAP_CONSUME_PURCHASE:   UpdateIapConsumePurchase();     break;
                case eSTATE.ITEM_PURCHASE:          UpdateItemPurchase();           break;
                case eSTATE.AD_VIEW:                UpdateAdView();                 break;
                case eSTATE.REQUEST_AD_PURCHASE:    UpdateRequestAdPurchase();      break;
                case eSTATE.END_PURCHASE:           UpdateEndPurchase();            break;
            };
        }

        /// <summary>
        /// Localized UNLIMITED text, loaded on first use; while the lookup fails the property
        /// returns the empty cache and tries again on the next call.
        /// </summary>
        protected string Unlimited
        {
            get
            {
                if (string.IsNullOrEmpty(_Unlimited))
                {
					// Looked up only while the cache is empty, so a successful read is reused
					// afterwards.
					HHLocalizedTextArchetype Text = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText("UNLIMITED");
					if (Text != null)
					    _Unlimited = Text.TextValue;
                }

                return _Unlimited;
            }
        }

        /// <summary>
        /// Starts a purchase for shop item IID: it returns false when the machine is busy, the item
        /// is unknown, a slot or wealth check fails (an OK-only popup shows the reason), or no
        /// popup can be created. It returns true once the confirm popup is shown; nothing is bought
        /// until that popup's OK runs PopupDelegateBuy.
        /// </summary>
        protected virtual bool PurchaseItem( string IID )
        {
            if( _PurchaseState != eSTATE.IDLE )
                return false;

            PurchasingItemInfo                      = ArchetypeDataMgr.GetShopItemInfo( IID );      // 구매할 상품을 찾는다
            // The limit record may be null; this only means the item has no limit tracked here.
            _LimitedShopItemInfo                    = NetworkPlayer.GetShopItemInfo( IID );

            // Checked after both lookups, so a failed lookup still leaves _LimitedShopItemInfo set
            // until END_PURCHASE.
            if(PurchasingItemInfo == null)
				return false;

			// Holds the first failure text from the checks; later it is reused for the confirm
			// prompt.
			HHLocalizedTextArchetype Text = null;

            // 1. 보유수 보유량 체크
            Text = PurchaseSlotCheck();

            // 2. 보유량 체크
            if (Text == null)
                Text = PurchaseWealthCheck();
            

            // Clears both item fields on failure without changing the state, so the machine stays
            // IDLE.
            if (Text != null)
            {
                _popupObject = HudCtrl.NewMessageBox();
                if (_popupObject != null)
                    _popupObject.Init(Text, HHPopupMessage.MessageBoxType.OK); 

                PurchasingItemInfo = null;
                _LimitedShopItemInfo = null;
                return false;
            }

            // Chooses the confirm text by currency, for example GAME_CASH uses
            // PURCHASE_CONFIRM_CRYSTAL.
            int CurrencyType = PurchasingItemInfo.CurrencyType;
            if (CurrencyType == (int)ItemCurrencyType.GAME_MONEY)
            {
                Text = ArchetypeDataMgr.GetLocalizedText("PURCHASE_CONFIRM_GOLD");
            }
            else if (CurrencyType == (int)ItemCurrencyType.GAME_CASH)
            {
                Text = ArchetypeDataMgr.GetLocalizedText("PURCHASE_CONFIRM_CRYSTAL");
            }
            else if (CurrencyType == (int)ItemCurrencyType.FRIENDSHIP)
            {
                Text = ArchetypeDataMgr.GetLocalizedText("PURCHASE_CONFIRM_HEART");
            }
            else if (CurrencyType == (int)ItemCurrencyType.IAP)
            {
                Text = ArchetypeDataMgr.GetLocalizedText("PURCHASE_CONFIRM_CASH");
            }
            else if (CurrencyType == (int)ItemCurrencyType.AD)
            {
				Text = ArchetypeDataMgr.GetLocalizedText("PURCHASE_CONFIRM_AD");
            }
            else if (CurrencyType == (int)ItemCurrencyType.ArenaPoint)
            {
				Text = ArchetypeDataMgr.GetLocalizedText("PURCHASE_CONFIRM_ARENAPOINT");
            }
            // Fills the confirm text with the item's localized name as {0}, with line breaks
            // replaced by spaces, and the price as {1}, then runs ReplacePPWord on the result.
            Text.TextValue = HHExtension.ReplacePPWord( string.Format(Text.TextValue,
                NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(PurchasingItemInfo.ItemCode).Replace("\n", " "),
                PurchasingItemInfo.Price) );
            
            // The OK button goes to PopupDelegateBuy and Cancel goes to PopupDelegateCancel; both
            // delegates destroy this popup.
            _popupObject = HudCtrl.NewMessageBox();
            if (_popupObject != null)
            {
                _popupObject.Init(Text, HHPopupMessage.MessageBoxType.OKCancel);
                _popupObject.AddDelegate(HHPopupMessage.eButtonType.OK, PopupDelegateBuy);
                _popupObject.AddDelegate(HHPopupMessage.eButtonType.Cancel, PopupDelegateCancel);
            }
            else
                return false;
                
            return true;
        }
        
        /// <summary>
        /// Returns an error text when the purchase would overflow storage, or null when it fits.
        /// Crest rewards fail when owned crests are already at the slot count, for example 30 owned
        /// with 30 slots. Other items fail when the owned count plus the reward amount passes
        /// HHInventoryScene.MaxEtcItemCount.
        /// </summary>
        protected HHLocalizedTextArchetype PurchaseSlotCheck()
        {
            HHLocalizedTextArchetype ErrorText = null;

            // 십자문양 보유수
            if( PurchasingItemInfo.PurchaseRewardItemType == (int)ItemType.CrestSkill || PurchasingItemInfo.PurchaseRewardItemType == (int)ItemType.CrestStat)
            {
                // 보유수 체크
                if( NetworkPlayer.OwnedCrestItem.Count >= NetworkPlayer.PlayerInfo.CrestItemInventorySlots)
                {
                    // The message is formatted with the owned count as {0} and the slot count as
                    // {1}.
                    ErrorText = ArchetypeDataMgr.GetLocalizedText("MSG_NOT_PURCHASE_CREST_FULL");
                    if (ErrorText != null)
                        ErrorText.TextValue = string.Format(ErrorText.TextValue, NetworkPlayer.OwnedCrestItem.Count, NetworkPlayer.PlayerInfo.CrestItemInventorySlots);
                    // Returns at once, so the inventory stack check runs only when the crest check
                    // passes.
                    return ErrorText;
                }
            }

            // No stack check is made when the player does not own the item yet.
            OwnedInventoryItemInfo ownedItem = NetworkPlayer.OwnedInventoryItems.FindItem(PurchasingItemInfo.RefCode);
            if( ownedItem != null && ownedItem.Count + PurchasingItemInfo.RewardAmount > HHInventoryScene.MaxEtcItemCount)
            {
                // Here the same key is formatted only with the owned item's localized name.
                ErrorText = ArchetypeDataMgr.GetLocalizedText("MSG_NOT_PURCHASE_CREST_FULL");
                if (ErrorText != null)
                    ErrorText.TextValue = HHExtension.ReplacePPWord( string.Format(ErrorText.TextValue,
                        NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(ownedItem.ItemCode)) );
            }
            return ErrorText;
        }

        /// <summary>
        /// Checks that the player can pay the price and that the reward stays within the wealth
        /// caps, and returns the localized failure text. It returns null without checking when
        /// WealthCtrl is null.
        /// </summary>
        protected HHLocalizedTextArchetype PurchaseWealthCheck()
        {
            string msgErr = string.Empty;
            if (WealthCtrl == null)
                return null;

            // 구매할 때 차감
            PlayerInfoData PlayerInfo = NetworkPlayer.PlayerInfo;
            // Only these four currencies are checked against a balance; IAP and AD purchases skip
            // the price check.
            switch (PurchasingItemInfo.CurrencyType)
            {
                case (int)ItemCurrencyType.GAME_MONEY:
                    if (PlayerInfo.GameMoney < PurchasingItemInfo.Price)
                        msgErr = "PURCHASE_FAILED_GOLD_SHORTAGE";
                    break;
                case (int)ItemCurrencyType.GAME_CASH:
                    if (PlayerInfo.GameCash < PurchasingItemInfo.Price)
                        msgErr = "PURCHASE_FAILED_CRYSTAL_SHORTAGE";
                    break;
                case (int)ItemCurrencyType.FRIENDSHIP:
                    if (PlayerInfo.Friendship < PurchasingItemInfo.Price)
                        msgErr = "PURCHASE_FAILED_FRIENDSHIP_SHORTAGE";
                    break;
                case (int)ItemCurrencyType.ArenaPoint:
                    if (PlayerInfo.ArenaPoint < PurchasingItemInfo.Price)
                        msgErr = "PURCHASE_FAILED_ARENAPOINT_SHORTAGE";
                    break;
            }

            // The cap checks run after the price checks, so when both fail the cap key replaces
            // the shortage key; for example, too little gold together with a gold reward over
            // MaxGold reports PURCHASE_FAILED_GOLD_MAX.
            switch ((ItemType)PurchasingItemInfo.PurchaseRewardItemType)
            {
                case ItemType.Gold:
                    if (HHWealthInfo.MaxGold < (PlayerInfo.GameMoney + PurchasingItemInfo.RewardAmount))
                        msgErr = "PURCHASE_FAILED_GOLD_MAX";
                    break;
                case ItemType.Crystal:
                    if (HHWealthInfo.MaxCrystal < (PlayerInfo.GameCash + PurchasingItemInfo.RewardAmount))
                        msgErr = "PURCHASE_FAILED_CRYSTAL_MAX";
                    break;
                case ItemType.Ticket_Quest:
                    if (HHWealthInfo.MaxScenarioPlayTicket < (PlayerInfo.ShoesPlayTicket + PurchasingItemInfo.RewardAmount))
                        msgErr = "PURCHASE_FAILED_SINGLE_PLAYTICKET_MAX";
                    break;
                case ItemType.Ticket_Arena:
                    if (HHWealthInfo.MaxArenaPlayTicket < (PlayerInfo.MedalPlayTicket + PurchasingItemInfo.RewardAmount))
                        msgErr = "PURCHASE_FAILED_ARENA_PLAYTICKET_MAX";
                    break;
            }

            // The chosen key is looked up as a localized text; PurchaseItem treats any non-null
            // result as a failure.
            return ArchetypeDataMgr.GetLocalizedText(msgErr);
        }

        #endregion
        
        #region State Update
        
        /// <summary>
        /// Sets up OpenIAB for Android or iOS and then moves to NONE. The billing-supported and
        /// inventory events move the machine on to IDLE.
        /// </summary>
        private void UpdateInit()
        {
            // 초기화
            if (UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                // Client-side verification is skipped here; the receipt and signature go to the
                // server later in UpdateIapVerifyPurchase.
                OnePF.Options options = new OnePF.Options()
            	{
                    verifyMode = OptionsVerifyMode.VERIFY_SKIP,
                    storeKeys = new Dictionary<string, string>() { { OpenIAB_Android.STORE_GOOGLE, CryptorEngine.Decrypt("ENCRYPTED_IAB_KEY_PLACEHOLDER", true) } }
            	};
                OpenIAB.init(options);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                OnePF.Options options = new OnePF.Options();
                OpenIAB.init(options);
            }

            // NONE is not IDLE, so PurchaseItem refuses purchases until a billing event arrives.
            _PurchaseState = eSTATE.NONE;

        }

        /// <summary>
        /// Final step of every path: it clears the token, the store purchase and both item fields,
        /// then accepts new purchases. Code that needs PurchasingItemInfo must run before the next
        /// Update reaches this step.
        /// </summary>
        protected virtual void UpdateEndPurchase()
        {
            _PurchaseState                  = eSTATE.IDLE;
            _purchaseToken                  = 0;
            PurchaseData                    = null;
            _LimitedShopItemInfo            = null;
            PurchasingItemInfo              = null;
        }

        #endregion

        #region IAP 구매
        
        /// <summary>
        /// First IAP step: asks the server for a purchase token; ShopIAPItemPurchaseDelegate
        /// handles the reply.
        /// </summary>
        private void UpdateIapRequestPurchase()
        {
            // 요청 시간이 좀 걸려서 대기 상태로.
            _PurchaseState = eSTATE.PURCHASING;

            // The response delegate is set before the request is sent, so the reply reaches this
            // handler.
            HttpClient.ResponseDelegate = ShopIAPItemPurchaseDelegate;
            HttpClient.ReqShopIAPItemPurchase(PurchasingItemInfo.ItemIdx, PurchasingItemInfo.ItemCode);
        }
        
        /// <summary>
        /// Second IAP step: logs the attempt and opens the store purchase; purchaseSucceededEvent
        /// or purchaseFailedEvent continues the flow.
        /// </summary>
        private void UpdateIapPurchase()
        {
            HHGameAnalyticsHelper.LogEvent("UpdateIapPurchase", PurchasingItemInfo.ItemCode, PurchasingItemInfo.IAPProductIDs);

            _PurchaseState = eSTATE.PURCHASING;

            // The server token is passed as the purchase payload, converted to a decimal string.
            OpenIAB.purchaseProduct(PurchasingItemInfo.IAPProductIDs, _purchaseToken.ToString());
        }
        
        /// <summary>
        /// Third IAP step: sends the token, the store's original JSON and its signature to the
        /// server; ShopIAPItemVerifyDelegate handles the reply.
        /// </summary>
        private void UpdateIapVerifyPurchase()
        {
            _PurchaseState                      = eSTATE.PURCHASING;

            HttpClient.ResponseDelegate = ShopIAPItemVerifyDelegate;
            HttpClient.ReqShopIAPItemVerify(_purchaseToken, PurchaseData.OriginalJson, PurchaseData.Signature);
        }
        
        /// <summary>
        /// Fourth IAP step: consumes the verified purchase in the store; the consume success
        /// handler then applies the stored reward.
        /// </summary>
        private void UpdateIapConsumePurchase()
        {
            _PurchaseState = eSTATE.PURCHASING;

            OpenIAB.consumeProduct(PurchaseData);
        }
        
        #endregion

        /// <summary>
        /// Direct purchase with an in-game currency; the server reply goes to
        /// ShopItemPurchaseDelegate, which always ends the flow.
        /// </summary>
        private void UpdateItemPurchase()
        {
            _PurchaseState                      = eSTATE.PURCHASING;

            HttpClient.ResponseDelegate         = ShopItemPurchaseDelegate;
            HttpClient.ReqShopItemPurchase(PurchasingItemInfo.ItemIdx, PurchasingItemInfo.ItemCode, PurchasingItemInfo.ViewCategory);
        }

        #region AD 구매

        /// <summary>
        /// When no ad is ready, the flow ends with a notice popup. Otherwise it subscribes the
        /// three ad handlers and shows the ad, and each handler removes all three when it fires.
        /// </summary>
        private void UpdateAdView()
        {
            if (!UnityAdsHelper.IsReady())
            {
                _PurchaseState = eSTATE.END_PURCHASE;

                HHPopupMessage popup = HudCtrl.NewMessageBox();
                if (popup != null)
                {
					popup.InitLocalizedText("UNITY_ADS_NOT_READY", HHPopupMessage.MessageBoxType.OK);
                }
            }
            else
            {
                _PurchaseState = eSTATE.PURCHASING;

                UnityAdsHelper.onFinished += ADView_Finished;
                UnityAdsHelper.onSkipped += ADView_Skipped;
                UnityAdsHelper.onFailed += ADView_Failed;

                HHGameAnalyticsHelper.LogEvent("UnityAds", "ShowAd", "Shop Purcahse AD");

                UnityAdsHelper.ShowAd("shopPurchaseAD");
            }
        }

        /// <summary>
        /// Runs after a finished ad; it sends the same server purchase request as a direct
        /// purchase.
        /// </summary>
        private void UpdateRequestAdPurchase()
        {
            _PurchaseState = eSTATE.PURCHASING;

            HttpClient.ResponseDelegate = ShopItemPurchaseDelegate;
            HttpClient.ReqShopItemPurchase(PurchasingItemInfo.ItemIdx, PurchasingItemInfo.ItemCode, PurchasingItemInfo.ViewCategory);
        }
        #endregion
        
        #region IAP EVENT

        /// <summary>
        /// Subscribes every billing handler; DisableIABEvent removes the same list.
        /// </summary>
        private void EnableIABEvent()
        {
            // IAP EVENT 등록
            OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
            OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
            OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
            OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
            OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
        }

        private void DisableIABEvent()
        {
            // IAP EVENT 해제
            OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
            OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
            OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
            OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
            OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
            OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
            OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
            OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
        }

        /// <summary>
        /// Turns off debug logging, queries the inventory and marks the manager ready; the
        /// inventory events also set IDLE.
        /// </summary>
        private void billingSupportedEvent()
        {
            OpenIAB.enableDebugLogging(false);
            OpenIAB.queryInventory();
            _PurchaseState = eSTATE.IDLE;
        }

        /// <summary>
        /// The state is left as it is here; the popup's OK button goes to PopupDelegateClose, which
        /// ends the flow.
        /// </summary>
        private void billingNotSupportedEvent(string error)
        {
            _popupObject = HudCtrl.NewMessageBox();
            if (_popupObject != null)
            {
                _popupObject.InitLocalizedText("FAILED_IAP_MODULE_INIT", HHPopupMessage.MessageBoxType.OK);
                _popupObject.AddDelegate(HHPopupMessage.eButtonType.OK, PopupDelegateClose);
            }
            
            HHGameAnalyticsHelper.LogEvent("billingNotSupportedEvent", error, error);
        }

        /// <summary>
        /// Virtual so derived managers can handle the inventory result; the base version only marks
        /// the manager ready.
        /// </summary>
        virtual protected void queryInventorySucceededEvent(Inventory inventory)
        {
            _PurchaseState = eSTATE.IDLE;
        }

        private void queryInventoryFailedEvent(string error)
        {
            _PurchaseState = eSTATE.IDLE;
            
            HHGameAnalyticsHelper.LogEvent("queryInventoryFailedEvent", error, error);
        }

        /// <summary>
        /// Stores the store purchase and moves to server verification.
        /// </summary>
        private void purchaseSucceededEvent(Purchase purchase)
        {
            PurchaseData = purchase;

            _PurchaseState = eSTATE.IAP_VERIFY_PURCHASE;
        }

        /// <summary>
        /// Error code -1005 ends the flow without a popup; any other error shows a failure popup,
        /// and its OK button ends the flow. Both cases are logged.
        /// </summary>
        private void purchaseFailedEvent(int errorCode, string errorMsg)
        {
            if (errorCode == -1005)
            {
                _PurchaseState = eSTATE.END_PURCHASE;
            }
            else
            {
                _popupObject = HudCtrl.NewMessageBox();
                if (_popupObject != null)
                {
                    _popupObject.InitLocalizedText("FAILED_PURCHASE", HHPopupMessage.MessageBoxType.OK);
                    _popupObject.AddDelegate(HHPopupMessage.eButtonType.OK, PopupDelegatePurchase);
                }
            }

            HHGameAnalyticsHelper.LogEvent("purchaseFailedEvent", errorCode.ToString(), errorMsg);
        }

        /// <summary>
        /// When a verified response is stored, it shows the reward, applies the new player info and
        /// ends the flow. Without one, it shows a generic success popup, and the popup's OK button
        /// ends the flow.
        /// </summary>
        private void consumePurchaseSucceededEvent(Purchase purchase)
        {
            // The stored response is cleared after use, so a later consume event does not grant
            // the same reward again.
            if (ShopIAPItemVerifyResponseData != null)
            {
                PurchaseSuccessPopup(ShopIAPItemVerifyResponseData);
                SetPlayerInfo(ShopIAPItemVerifyResponseData);

                ShopIAPItemVerifyResponseData = null;
                _PurchaseState = eSTATE.END_PURCHASE;
            }
            else
            {
                // IAP 소모 후 재 구매 했을 경우 연출이 나오지 않음
                // 하지만 여기에서는 ITEM_PURCHASE 를 요청할 필요가 없다
                _popupObject = HudCtrl.NewMessageBox();
                if (_popupObject != null)
                {
                    _popupObject.InitLocalizedText("PURCHASE_SUCCESS", HHPopupMessage.MessageBoxType.OK);
                    _popupObject.AddDelegate(HHPopupMessage.eButtonType.OK, PopupDelegateConsumeSuccess);
                }
                HHGameAnalyticsHelper.LogEvent("consumePurchaseSucceededEvent", string.Format("[{0}] {1}", purchase.AppstoreName, purchase.PackageName), string.Format("{0} / {1}", purchase.Sku, purchase.ItemType));
            }
        }

        /// <summary>
        /// The retry popup's OK button calls consume again through PopupDelegateConsumeRetry, so
        /// these consume events fire again.
        /// </summary>
        private void consumePurchaseFailedEvent(string error)
        {
            _popupObject = HudCtrl.NewMessageBox();
            if (_popupObject != null)
            {
                _popupObject.InitLocalizedText("FAILED_PURCHASE_RETRY", HHPopupMessage.MessageBoxType.OK);
                _popupObject.AddDelegate(HHPopupMessage.eButtonType.OK, PopupDelegateConsumeRetry);
            }

            HHGameAnalyticsHelper.LogEvent("consumePurchaseFailedEvent", error, error);
        }

        #endregion

        #region DELEGATE

        /// <summary>
        /// Handles the token reply. On error it stays in PURCHASING until the failure popup's OK
        /// ends the flow; on success it keeps the token and moves to the store purchase.
        /// </summary>
        private void ShopIAPItemPurchaseDelegate(StringBuilder IncomingData)
        {
            ShopIAPItemPurchaseResponse response = JsonConvert.DeserializeObject<ShopIAPItemPurchaseResponse>(IncomingData.ToString());

            if (!HudCtrl.HttpResponseErrorCheck(response))
            {
                _PurchaseState = eSTATE.PURCHASING;

                _popupObject = HudCtrl.NewMessageBox();
                if (_popupObject != null)
                {
                    _popupObject.InitLocalizedText("FAILED_PURCHASE", HHPopupMessage.MessageBoxType.OK);
                    _popupObject.AddDelegate(HHPopupMessage.eButtonType.OK, PopupDelegatePurchase);
                }
                return;
            }
            _purchaseToken = response.RequestPurchaseToken;

            _PurchaseState = eSTATE.IAP_PURCHASE;
        }

        /// <summary>
        /// Handles the server verification. On success it stores a converted copy of the response
        /// and moves to the consume step, and the reward is applied only after the consume
        /// succeeds.
        /// </summary>
        private void ShopIAPItemVerifyDelegate(StringBuilder IncomingData)
        {
            ShopIAPItemVerifyResponse response = JsonConvert.DeserializeObject<ShopIAPItemVerifyResponse>(IncomingData.ToString());

            if (!HudCtrl.HttpResponseErrorCheck(response))
            {
                _PurchaseState = eSTATE.PURCHASING;

                _popupObject = HudCtrl.NewMessageBox();
                if (_popupObject != null)
                {
                    _popupObject.InitLocalizedText("FAILED_PURCHASE", HHPopupMessage.MessageBoxType.OK);
                    _popupObject.AddDelegate(HHPopupMessage.eButtonType.OK, PopupDelegatePurchase);
                }
                return;
            }

            _PurchaseState = eSTATE.IAP_CONSUME_PURCHASE;

            ShopIAPItemVerifyResponseData = DeepCopy(response);
        }

        /// <summary>
        /// Handles the reply for both direct and ad purchases. END_PURCHASE is set first, so every
        /// outcome ends the flow, and the reset happens on the next Update, after this method has
        /// used PurchasingItemInfo.
        /// </summary>
        private void ShopItemPurchaseDelegate(StringBuilder IncomingData)
        {
            ShopItemPurchaseResponse response = JsonConvert.DeserializeObject<ShopItemPurchaseResponse>(IncomingData.ToString());
            _PurchaseState = eSTATE.END_PURCHASE;

            if (!HudCtrl.HttpResponseErrorCheck(response))
            {
                // 실패시 가차포퍼가 켜져있다면 끈다
                if (HHGachaPopup.instance != null)
                    GameObject.Destroy(HHGachaPopup.instance.gameObject);
                return;
            }
            
            // 구매 제한 개수를 줄인다.
            if (_LimitedShopItemInfo != null)
            {
                // Lowers the remaining count by one, for example from 1 to 0; at zero the entry is
                // no longer purchasable, and the updated record is passed to NetworkPlayer.
                if (_LimitedShopItemInfo.PurchasingLimit.HasValue)
                {
                    int? Limit = _LimitedShopItemInfo.PurchasingLimit;

                    if (Limit.HasValue)
                        _LimitedShopItemInfo.PurchasingLimit = Limit.Value - 1;

                    Limit = _LimitedShopItemInfo.PurchasingLimit;

                    if( Limit.GetValueOrDefault() == 0 && Limit.HasValue)
                        _LimitedShopItemInfo.IsPurchasable = false;

                    NetworkPlayer.UpdateShopItemInfo(_LimitedShopItemInfo);
                }
            }
            
            // The reward popup is shown before the player info is replaced with the server's copy.
            PurchaseSuccessPopup(response);
            SetPlayerInfo(response);
        }
        
        #region UnityAds

        /// <summary>
        /// A finished ad moves on to the server purchase; the handlers are removed so the next ad
        /// does not call them twice.
        /// </summary>
        private void ADView_Finished()
        {
            _PurchaseState = eSTATE.REQUEST_AD_PURCHASE;

            UnityAdsHelper.onFinished -= ADView_Finished;
            UnityAdsHelper.onSkipped -= ADView_Skipped;
            UnityAdsHelper.onFailed -= ADView_Failed;
        }

        /// <summary>
        /// A skipped ad ends the flow with a notice and sends no purchase request.
        /// </summary>
        private void ADView_Skipped()
        {
            _PurchaseState = eSTATE.END_PURCHASE;

            UnityAdsHelper.onFinished -= ADView_Finished;
            UnityAdsHelper.onSkipped -= ADView_Skipped;
            UnityAdsHelper.onFailed -= ADView_Failed;

            HHPopupMessage popup = HudCtrl.NewMessageBox();
            if (popup != null)
            {
                popup.InitLocalizedText("AD_PURCHASE_SKIPPED", HHPopupMessage.MessageBoxType.OK);
            }
        }

        /// <summary>
        /// A failed ad ends the flow the same way as a skip, with its own message.
        /// </summary>
        private void ADView_Failed()
        {
            _PurchaseState = eSTATE.END_PURCHASE;

            UnityAdsHelper.onFinished -= ADView_Finished;
            UnityAdsHelper.onSkipped -= ADView_Skipped;
            UnityAdsHelper.onFailed -= ADView_Failed;

            HHPopupMessage popup = HudCtrl.NewMessageBox();
            if (popup != null)
            {
                popup.InitLocalizedText("AD_PURCHASE_FAILED", HHPopupMessage.MessageBoxType.OK);
            }
        }

        #endregion

        #endregion
        
        #region Etc Methods
        
        /// <summary>
        /// Replaces the local player info with the server's copy and refreshes the wealth display
        /// when one exists.
        /// </summary>
        protected void SetPlayerInfo(ShopItemPurchaseResponse response)
        {
            NetworkPlayer.PlayerInfo = response.PlayerInfo;

            if (WealthCtrl != null)
                WealthCtrl.SetWealthInfo();
        }

        /// <summary>
        /// Shows the result by reward type. CrestStat goes to the crest popup; the listed
        /// consumable types go to the item popup; Equipment and CrestSkill use the crest popup only
        /// when crest info came back. Any other type gets a plain success message. It always logs
        /// analytics from PurchasingItemInfo, so it must run before END_PURCHASE clears that field.
        /// </summary>
        protected void PurchaseSuccessPopup(ShopItemPurchaseResponse response)
        {
            int itemType = response.ItemType;
            if( itemType == (int)ItemType.CrestStat )
            {
                Purchase_Crest(new HHCrestItemInfo(response.OwnedCrestItemInfo));
            }
            else if (itemType == (int)ItemType.CrestStatUI
                || itemType == (int)ItemType.PetItem
                || itemType == (int)ItemType.Scroll
                || itemType == (int)ItemType.Ticket_Guild
                || itemType == (int)ItemType.Ticket_Event)
            {
                Purchase_Item(itemType, response.ItemCode, response.OwnedInfoIdx, response.Amount);
            }
            else if (itemType == (int)ItemType.Equipment || itemType == (int)ItemType.CrestSkill)
            {
                if( response.OwnedCrestItemInfo != null)
                {
                    Purchase_Crest(new HHCrestItemInfo(response.OwnedCrestItemInfo));   // 블러드 리포지토리
                }
                else
                {
                    Purchase_Item(itemType, response.ItemCode, response.OwnedInfoIdx, response.Amount);
                }
            }
            else
            {
                //그 외의 경우 
                HHLocalizedTextArchetype localizedTextArchetype = ArchetypeDataMgr.GetLocalizedText("PURCHASE_SUCCESS");
                if (localizedTextArchetype != null)
                {
                    string tmpMsg = HHExtension.ReplacePPWord(string.Format(localizedTextArchetype.TextValue,
                    NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(PurchasingItemInfo.ItemCode)));

                    _popupObject = HudCtrl.NewMessageBox();
                    if (_popupObject != null)
                        _popupObject.Init(tmpMsg, HHPopupMessage.MessageBoxType.OK);
                }

                // The ad purchase count is lowered only in this fallback branch, not when the
                // reward is shown in a gacha popup.
                if (PurchasingItemInfo.CurrencyType == (int)ItemCurrencyType.AD)
                {
                    NetworkPlayer.RemainingPurchaseADCount--;
                }
            }
            
            HHGameAnalyticsHelper.LogEvent("PurchaseSuccess", string.Format("{0}[{1}]", (SellCategory)PurchasingItemInfo.SellCategory, response.ItemCode),
                string.Format("{0} {1}, {2} {3} x {4}", response.ItemCode, (ItemType)response.ItemType, (ItemCurrencyType)PurchasingItemInfo.CurrencyType, PurchasingItemInfo.Price, response.Amount));
            HHGameAnalyticsHelper.LogItem(string.Format("{0}[{1}]", (SellCategory)PurchasingItemInfo.SellCategory, response.ItemCode),
                NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(PurchasingItemInfo.ItemCode), response.ItemCode,
                ((ItemType)response.ItemType).ToString(), PurchasingItemInfo.Price, response.Amount, ((ItemCurrencyType)PurchasingItemInfo.CurrencyType).ToString());
        }


        /// <summary>
        /// Adds the crest to the owned list, creates the gacha popup if none exists and passes the
        /// crest to it. A null crest is ignored.
        /// </summary>
        private void Purchase_Crest(HHCrestItemInfo CrestItemInfo)
        {
            if (CrestItemInfo == null)
                return;

            NetworkPlayer.OwnedCrestItem.Add(CrestItemInfo);

            if (HHGachaPopup.instance == null)
                AddGachaPopup();

            if (HHGachaPopup.instance != null)
            {
                // Repurchase is offered when the item has no limit record or has a remaining limit
                // above zero; a limit of null compares as false, so a record without a limit turns
                // repurchase off.
                HHGachaPopup.instance.isRepurchase = ( _LimitedShopItemInfo == null || (_LimitedShopItemInfo != null && _LimitedShopItemInfo.PurchasingLimit > 0) ) ? true : false;
                HHGachaPopup.instance.GachaItemInfo(CrestItemInfo);
            }
        }
        
        /// <summary>
        /// Adds the purchased count to the inventory, then shows a temporary inventory record in
        /// the gacha popup.
        /// </summary>
        private void Purchase_Item(int itemType, string ItemCode, long ItemIdx, int Count )
        {
            // 구매되면, 아이템 갯수를 더해줘야한다.
            NetworkPlayer.UpdateOwnedInventoryItem(ItemCode, ItemIdx, itemType, Count);

            if (HHGachaPopup.instance == null)
                AddGachaPopup();
            
            if (HHGachaPopup.instance != null)
            {
                OwnedInventoryItemInfo ownedItem = new OwnedInventoryItemInfo()
                {
                    OwnedItemInfoIdx = ItemIdx,
                    ItemType        = itemType,
                    ItemCode        = ItemCode,
                    AccumulateCount = Count,
                };

                HHGachaPopup.instance.isRepurchase = (_LimitedShopItemInfo == null || (_LimitedShopItemInfo != null && _LimitedShopItemInfo.PurchasingLimit > 0)) ? true : false;
                HHGachaPopup.instance.GachaItemInfo(ownedItem);
            }
        }

        /// <summary>
        /// Creates the gacha popup from the prefab under this object. The later check sees it only
        /// if creating it sets HHGachaPopup.instance. When repurchase is allowed, the popup is
        /// given the item code, price, currency and PurchaseItem, so it can start a new purchase
        /// once the machine is IDLE again.
        /// </summary>
        private void AddGachaPopup()
        {
            if (HHGachaPopup.instance == null && GachaPopupPrefab != null)
                NGUITools.AddChild(gameObject, GachaPopupPrefab);
            
            if (HHGachaPopup.instance != null)
            {
                HHGachaPopup.instance.isRepurchase = (_LimitedShopItemInfo == null || (_LimitedShopItemInfo != null && _LimitedShopItemInfo.PurchasingLimit > 0)) ? true : false;
                if( HHGachaPopup.instance.isRepurchase )
                {
                    // The limit record's item code is preferred; otherwise the shop entry's code
                    // is used.
                    HHGachaPopup.instance.IID                                       = ( _LimitedShopItemInfo != null ) ? _LimitedShopItemInfo.ItemCode : PurchasingItemInfo.ItemCode;
                    HHGachaPopup.instance.RePurchaseItemDelegate                    = PurchaseItem;

                    HHGachaPopup.instance.ShopItemPrice                             = PurchasingItemInfo.Price;
                    HHGachaPopup.instance.ShopItemCurrencyType                      = PurchasingItemInfo.CurrencyType;
                }
            }
        }

        #endregion

        #region PopupDelegate

        /// <summary>
        /// OK on the billing-not-supported popup: it closes the popup and ends the flow.
        /// </summary>
        public void PopupDelegateClose() // 팝업 X
        {
            GameObject.Destroy(_popupObject.gameObject);
            _PurchaseState = eSTATE.END_PURCHASE;
        }

        /// <summary>
        /// OK on a purchase failure popup: it closes the popup and ends the flow.
        /// </summary>
        public void PopupDelegatePurchase() // 구매 실패 팝업 재구매
        {
            GameObject.Destroy(_popupObject.gameObject);
            _PurchaseState = eSTATE.END_PURCHASE;
        }

        /// <summary>
        /// Applies any stored verified reward right away; END_PURCHASE only resets on the next
        /// Update, so PurchasingItemInfo is still available here.
        /// </summary>
        public void PopupDelegateConsumeSuccess() // 재화 중복 소비 OK
        {
            GameObject.Destroy(_popupObject.gameObject);
            _PurchaseState = eSTATE.END_PURCHASE;
            
            if (ShopIAPItemVerifyResponseData != null)
            {
                PurchaseSuccessPopup(ShopIAPItemVerifyResponseData);
                SetPlayerInfo(ShopIAPItemVerifyResponseData);

                ShopIAPItemVerifyResponseData = null;
            }
        }

        /// <summary>
        /// Consumes the stored purchase again and waits in PURCHASING for the consume events.
        /// </summary>
        public void PopupDelegateConsumeRetry() // 재화 중복 소비 팝업 재시도
        {
            OpenIAB.consumeProduct(PurchaseData);

            GameObject.Destroy(_popupObject.gameObject);
            _PurchaseState = eSTATE.PURCHASING;
        }

        /// <summary>
        /// Picks the path by currency: IAP starts with a server token request, AD starts with the
        /// ad, and every other currency buys directly from the server.
        /// </summary>
        public virtual void PopupDelegateBuy() // 구매 팝업 구매
        {
            if (PurchasingItemInfo.CurrencyType == (int)ItemCurrencyType.IAP)
            {
                _PurchaseState = eSTATE.IAP_REQUEST_PURCHASE;       // IAP
            }
            else if (PurchasingItemInfo.CurrencyType == (int)ItemCurrencyType.AD)
            {
                _PurchaseState = eSTATE.AD_VIEW;                    // 광고
            }
            else
            {
                _PurchaseState = eSTATE.ITEM_PURCHASE;              // 그 외 경우
            }
            
            GameObject.Destroy(_popupObject.gameObject);
            _popupObject = null;
        }

        // 구매 팝업 취소
        public void PopupDelegateCancel() 
        {
            // Cancel also closes any open gacha popup, since a repurchase from that popup leads to
            // this confirm popup.
            if (HHGachaPopup.instance != null)
                GameObject.Destroy(HHGachaPopup.instance.gameObject);
            
            GameObject.Destroy(_popupObject.gameObject);
            _popupObject = null;
            _PurchaseState = eSTATE.END_PURCHASE;
        }

        #endregion
    }    
}
