/*
 * Runs the lobby screen. Start wires every click trigger and button to a scene-change handler,
 * locks modes the player's level can't open, and then does one-time setup spread over several
 * frames. Update drives a shared blur timer: it fades the blur out when the lobby opens and fades
 * it in before handing off to the chosen scene. A separate daily-ad flow goes through three steps.
 * It requests a preview token, shows the ad, and on completion claims the reward with that token,
 * then shows a popup matching the reward's item type.
 */
namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    using Telnolor.Helper;
    using Telnolor.Helper.GameAnalytics;
    using Telnolor.HiddenHeart.Archetype;
    using Telnolor.HiddenHeart.Common;
    using Telnolor.HiddenHeart.CustomUI;
    using Telnolor.HiddenHeart.Networks;
    using static CYRATIA.Unity.Client.HHProtocol;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Text;
    using UnityEngine;
    public class HHLobbyScene : HHFrontendBase
    {
        /// <summary>
        /// Total length of a blur fade in seconds. The alpha ramps over the first 0.2 s and the
        /// remaining 0.1 s holds the end value before the fade completes.
        /// </summary>
        private const float BlurTime = 0.3f;
        public ModeObject[] ModeObjects;
        public GameObject CharacterAlertObj;
        public GameObject MailAlertObj;
        public GameObject RefineryAlertObj;
        /// <summary>
        /// Elapsed fade time, or -1 when no fade is running. ChangedScene treats any other value as
        /// busy and ignores new requests.
        /// </summary>
        private float blurUpdate = -1f;
        /// <summary>
        /// True while fading the blur out on entry, false while fading it in before a scene change.
        /// </summary>
        private bool isBlurOff = false;
        public UISprite sprBackgroundBlur;
        /// <summary>
        /// Target scene stored by ChangedScene and applied by Update once the fade-in finishes.
        /// </summary>
        private GAMEHUD_SCENE changedScene;

        // UnityAds 관련 UI
        public TweenPosition tpAdTooltip;
        public HHUILabel lblAdTooltip;
        private long AdsUID;
        public GameObject ItemPopupPrefab;
        /// <summary>
        /// Cache for DailyADCount, where 0 means not yet loaded.
        /// </summary>
        private int _DailyADCount = 0;

        [Serializable]
        public class ModeObject
        {
            public MatchType Type;
            public GameObject Root;
            public GameObject LockObj;
        }

        /// <summary>
        /// Runs as a coroutine, so each yield spreads the setup below over separate frames.
        /// </summary>
        private IEnumerator Start()
        {
            Init();

            yield return null;

            #region HHViewPort
            var cam = HudCtrl.GetComponentInChildren<Camera>();
            var HHViewPorts = this.GetComponentsInChildren<UIViewport>();
            for (int i = 0; i < HHViewPorts.Length; ++i)
            {
                HHViewPorts[i].sourceCamera = cam;

                // backup
                if (HHViewPorts[i].transform.parent.name.Equals("Layer2_Top"))
                {
                    Vector3 pos = HHWealthInfo.instance.transform.localPosition;
                    Vector3 scale = HHWealthInfo.instance.transform.localScale;
                    HHWealthInfo.instance.transform.parent = HHViewPorts[i].transform.parent;
                    HHWealthInfo.instance.transform.localPosition = pos;
                    HHWealthInfo.instance.transform.localScale = scale;
                }
            }
            #endregion

            yield return null;

            #region UnityAdsHelper
            // Sets the gamer ID only before the first initialization, so returning to the lobby
            // doesn't initialize the ad helper again.
            if (UnityAdsHelper.isInitialized == false)
            {
                UnityAdsHelper.SetGamerSID(NetworkPlayer.UserUID.ToString());
                UnityAdsHelper.Initialize();
            }
            #endregion

            if (CharacterAlertObj != null)
            {
                CharacterAlertObj.SetActive(HHGameHUDHelper.CheckForUpgradeCharacter());
            }

            HHGameAnalyticsHelper.LogScreen(GetType().Name);

            yield return null;

            DisabledLoadingObject();

            // Clears any stage selected earlier, since the player is back in the lobby.
            if (NetworkPlayer.CurrentStage != null)
                NetworkPlayer.CurrentStage.StageInfo = null;

            #region PreFrontendBG
            if (HHPreFrontendBG.instance)
            {
                HHPreFrontendBG.FadeOutBG();

                #region HHPlayerSetting
                if (HHPlayerSetting.instance.AlertSetting_ScenarioPlayTicket == true)
                    HHLocalNotification.Receive_ScenarioPlayTicketFullCharge();

                if (HHPlayerSetting.instance.AlertSetting_RefreshShop == true)
                    HHLocalNotification.Receive_ItemShopRefresh();

                if (HHPlayerSetting.instance.AlertSetting_CrestFormChange == true)
                    HHLocalNotification.Receive_CrestFormChangeComplete();
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Advances the blur timer. On the fade-out path the alpha is 1 - t/0.2: at t = 0.1 it is
        /// 0.5 and at t = 0.2 it reaches 0. The fade-in path uses t/0.2 the same way, upward.
        /// </summary>
        void Update()
        {
            if (blurUpdate < 0f)
                return;

            blurUpdate += Time.deltaTime;

            var color = sprBackgroundBlur.color;
            if (isBlurOff)
                color.a = Mathf.Clamp(1f - blurUpdate / (BlurTime - 0.1f), 0f, 1f);
            else
                color.a = Mathf.Clamp(blurUpdate / (BlurTime - 0.1f), 0f, 1f);

            sprBackgroundBlur.color = color;

            // At 0.3 s the fade ends. A fade-in switches the scene and hides every child of the
            // lobby, while a fade-out only resets the direction so the next fade is a fade-in.
            if (blurUpdate >= BlurTime)
            {
                blurUpdate = -1f;
                if (!isBlurOff)
                {
                    HudCtrl.sceneChange(changedScene);

                    for (int i = 0, j = transform.childCount; i < j; i++)
                        transform.GetChild(i).gameObject.SetActive(false);
                }
                else
                    isBlurOff = false;
            }
        }

        void Init()
        {
            #region UI Input
            // Every click trigger routes to OnClicked, which reads the target scene from the
            // object's name.
            var evtcomps = transform.GetComponentsInChildren<UIEventTrigger>();
            for (int i = 0, j = evtcomps.Length; i < j; i++)
            {
                evtcomps[i].onClick.AddDelegateExt(OnClicked, evtcomps[i]);
            }

            var btncomps = transform.GetComponentsInChildren<UIButton>();
            // Buttons whose name contains "UnityAds" are skipped so the ad button isn't treated as
            // a scene change.
            for (int i = 0, j = btncomps.Length; i < j; i++)
                if (!btncomps[i].name.Contains("UnityAds"))
                    btncomps[i].onClick.AddDelegateExt(OnClickedButton, btncomps[i]);

            // Starting the timer here fades the blur out on entry. Until it finishes, after 0.3 s,
            // ChangedScene ignores clicks.
            if (sprBackgroundBlur != null)
            {
                blurUpdate = 0f;
                isBlurOff = true;
            }
            #endregion

            #region Mode Info
            // A mode opens only when a constraint exists and its minimum level is at or below the
            // player's level. For example, with a minimum of 10 and a player at level 9, the
            // mode's colliders are disabled and its lock object is shown.
            for (int i = 0, j = ModeObjects.Length; i < j; i++)
            {
                var constraint = ArchetypeDataMgr.GetOpenGameTypeConstraint((int)ModeObjects[i].Type);
                bool isOpenable = (constraint == null || constraint.MinUserLevel > NetworkPlayer.PlayerLevel) ? false : true;

                var comps = ModeObjects[i].Root.GetComponents<BoxCollider>();
                for (int a = 0, b = comps.Length; a < b; a++)
                    comps[a].enabled = isOpenable;

                ModeObjects[i].LockObj.SetActive(!isOpenable);
            }
            #endregion
        }

        /// <summary>
        /// Casts the argument and converts the trigger's name to a scene value. Any exception from
        /// either step is logged and the click is dropped.
        /// </summary>
        public void OnClicked(object arg)
        {
            try
            {
                var evtcomp = (UIEventTrigger)arg;
                ChangedScene(evtcomp.name.ToEnum<GAMEHUD_SCENE>());
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        public void OnClickedButton(object arg)
        {
            try
            {
                var button = (UIButton)arg;
                ChangedScene(button.name.ToEnum<GAMEHUD_SCENE>());
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Ignores the request while a fade is running, and ignores any scene at or below EXIT in
        /// the enum order. Without a blur sprite the switch happens at once; otherwise Update
        /// performs it after the fade-in.
        /// </summary>
        void ChangedScene(GAMEHUD_SCENE scene)
        {
            if (blurUpdate != -1f)
                return;

            if (scene <= GAMEHUD_SCENE.EXIT)
                return;

            if (sprBackgroundBlur == null)
                HudCtrl.sceneChange(scene);
            else
            {
                blurUpdate = 0f;
                changedScene = scene;
            }
        }

        /// <summary>
        /// The first tap shows the tooltip. A tap while the tooltip tween is enabled asks the
        /// server for an ad token, but only if views remain and the ad helper is initialized and
        /// ready.
        /// </summary>
        public void OnClicked_UnityAds()
        {
            if (tpAdTooltip.enabled == true)
            {
                if (NetworkPlayer.RemainingDailyADCount <= 0)
                    return;

                if (UnityAdsHelper.isInitialized == false)
                    return;

                if (UnityAdsHelper.IsReady() == false)
                    return;

                // The response handler is a single slot on the HTTP client, so it must be set
                // before each request for the reply to reach this scene.
                HttpClient.ResponseDelegate = PreviewAdsDelegate;
                HttpClient.ReqPreviewAds();
            }
            else
                OnAdTooltip();
        }

        /// <summary>
        /// Loaded lazily from fixed game data. A missing entry or a value of 0 leaves the cache at
        /// 0, so the lookup repeats on every read.
        /// </summary>
        private int DailyADCount
        {
            get
            {
                if (_DailyADCount == 0)
                {
                    var dataArc = ArchetypeDataMgr.GetGameFixedData("DailyADCount");
                    if (dataArc != null)
                        _DailyADCount = dataArc.IntValue;
                }
                return _DailyADCount;
            }
        }

        /// <summary>
        /// Chooses one of three messages. It shows the end message when no views remain, the wait
        /// message while the next allowed playback time, plus 1 s, is still ahead, and otherwise
        /// the views-left message.
        /// </summary>
        private void OnAdTooltip()
        {
            HHLocalizedTextArchetype data = null;
            if(NetworkPlayer.RemainingDailyADCount <= 0)
            {
                data = ArchetypeDataMgr.GetLocalizedText("DAILY_AD_END");
            }
            else if (NetworkPlayer.RemainingDailyADTime.AddSeconds(1d) >= DateTime.UtcNow)
            {                
                // Only the minutes component is shown. For example, 90 s remaining gives 1, and
                // any whole hours are not included.
                var timeSpan = NetworkPlayer.RemainingDailyADTime.AddSeconds(1d) - DateTime.UtcNow;

                data = ArchetypeDataMgr.GetLocalizedText("DAILY_AD_REMAIN_TIME");
                data.TextValue = string.Format(data.TextValue, timeSpan.Minutes, NetworkPlayer.RemainingDailyADCount, DailyADCount);
            }
            else
            {
                data = ArchetypeDataMgr.GetLocalizedText("DAILY_AD_VIEW");
                data.TextValue = string.Format(data.TextValue, NetworkPlayer.RemainingDailyADCount, DailyADCount);
            }

            if (data == null)
            {
                lblAdTooltip.gameObject.SetActive(false);
            }
            else
            {
                lblAdTooltip.gameObject.SetActive(true);
                lblAdTooltip.text = data.TextValue;
            }

            tpAdTooltip.ResetToBeginning();
            tpAdTooltip.PlayForward();
        }

        /// <summary>
        /// Stores the token the reward claim must send back, updates the remaining count and next
        /// playback time, then subscribes the three outcome handlers before showing the ad.
        /// </summary>
        void PreviewAdsDelegate(StringBuilder IncomingData)
        {
            var retparam = JsonConvert.DeserializeObject<PreviewAdsResponse>(IncomingData.ToString());
            if (!HudCtrl.HttpResponseErrorCheck(retparam)) return;

            AdsUID = retparam.PreviewAdsToken;
            NetworkPlayer.RemainingDailyADCount = retparam.RemainingCount;
            NetworkPlayer.RemainingDailyADTime = retparam.NextPlaybackTime;

            #region 광고 시청
            UnityAdsHelper.onFinished += ADView_Finished;
            UnityAdsHelper.onSkipped += ADView_Skipped;
            UnityAdsHelper.onFailed += ADView_Failed;

            HHGameAnalyticsHelper.LogEvent("UnityAds", "ShowAd", "DAILY_AD_VIEW");

            UnityAdsHelper.ShowAd("dailyAd");
            #endregion
        }

        void ReceiptAdsItemDelegate(StringBuilder IncomingData)
        {
            var retparam = JsonConvert.DeserializeObject<ReceiptAdsItemResponse>(IncomingData.ToString());
            if(!HudCtrl.HttpResponseErrorCheck(retparam)) return;

            // Replaces the local player info with the server's copy, so the wealth display is
            // refreshed from it.
            NetworkPlayer.PlayerInfo = retparam.PlayerInfo;

            if (HHWealthInfo.instance != null)
                HHWealthInfo.instance.SetWealthInfo();

            AdRewardSuccessPopup(retparam);
        }

        /// <summary>
        /// Each outcome handler unsubscribes all three. This keeps a later ad from adding duplicate
        /// handlers and stops a second outcome from firing here.
        /// </summary>
        void ADView_Finished()
        {
            UnityAdsHelper.onFinished -= ADView_Finished;
            UnityAdsHelper.onSkipped -= ADView_Skipped;
            UnityAdsHelper.onFailed -= ADView_Failed;

            // Claims the reward with the token received from the preview step.
            HttpClient.ResponseDelegate = ReceiptAdsItemDelegate;
            HttpClient.ReqReceiptAdsItem(AdsUID);

            HHGameAnalyticsHelper.LogEvent("UnityAds", "ADView_Finished", GetType().Name);
        }

        void ADView_Skipped()
        {
            UnityAdsHelper.onFinished -= ADView_Finished;
            UnityAdsHelper.onSkipped -= ADView_Skipped;
            UnityAdsHelper.onFailed -= ADView_Failed;

            HHGameAnalyticsHelper.LogEvent("UnityAds", "ADView_Skipped", GetType().Name);
        }

        void ADView_Failed()
        {
            UnityAdsHelper.onFinished -= ADView_Finished;
            UnityAdsHelper.onSkipped -= ADView_Skipped;
            UnityAdsHelper.onFailed -= ADView_Failed;

            HHGameAnalyticsHelper.LogEvent("UnityAds", "ADView_Failed", GetType().Name);
        }

        #region Daily ADs Reward
        /// <summary>
        /// Dispatches on the reward type. Crest templates use the crest popup. Inventory-style
        /// types use the item popup. Carriers use the crest popup when crest info is present and
        /// the item popup otherwise. Every other type is treated as a currency amount.
        /// </summary>
        protected void AdRewardSuccessPopup(ReceiptAdsItemResponse response)
        {
            int itemType = response.ItemType;

            if (itemType == (int)ItemType.CrestTemplate)
            {
                AdReward_Crest(new HHCrestItemInfo(response.OwnedCrestItemInfo));
            }
            else if (itemType == (int)ItemType.LimitBreakItem || itemType == (int)ItemType.NormalItem || itemType == (int)ItemType.Card || itemType == (int)ItemType.Material || itemType == (int)ItemType.EnchantItem)
            {
                AdReward_Item(itemType, response.ItemCode, response.OwnedInfoIdx, response.Amount);
            }
            else if (itemType == (int)ItemType.NormalAniCarrier || itemType == (int)ItemType.PremiumAniCarrier)
            {
                if (response.OwnedCrestItemInfo != null)
                {
                    AdReward_Crest(new HHCrestItemInfo(response.OwnedCrestItemInfo));
                }
                else
                {
                    AdReward_Item(itemType, response.ItemCode, response.OwnedInfoIdx, response.Amount);
                }
            }
            else
            {
                AdReward_Wealth((ItemType)itemType, response.Amount);
            }

            HHGameAnalyticsHelper.LogEvent("UnityAds", "ReceiptAdsItem", string.Format("{0} {1}, {2} {3} x {4}", response.ItemCode, ((ItemType)response.ItemType).ToString(), ItemCurrencyType.DungeonGem.ToString(), 0, response.Amount));
        }

        /// <summary>
        /// Adds the crest to the owned list before opening the popup. Both steps are skipped when
        /// the info or the popup prefab is missing.
        /// </summary>
        void AdReward_Crest(HHCrestItemInfo CrestItemInfo)
        {
            if (CrestItemInfo == null)
                return;

            if (ItemPopupPrefab == null)
                return;

            NetworkPlayer.OwnedCrestItem.Add(CrestItemInfo);

            // Instantiates the popup under the popup root, then fills in the popup singleton's
            // fields if one exists.
            NGUITools.AddChild(HudCtrl.popupRoot, ItemPopupPrefab);
            if (HHItemPopup.instance != null)
            {
                HHItemPopup.instance.ShopItemName = HHLocalizedTextDataManager.instance.GetGameDataLocalizedText("DAILY_ADS_REWARD");
                HHItemPopup.instance.CrestItemInfo = CrestItemInfo;
                HHItemPopup.instance.ItemCode = CrestItemInfo.ItemCode;
            }
        }

        void AdReward_Item(int itemType, string ItemCode, long ItemIdx, int Count)
        {
            // Updates the owned inventory entry from the server's item code, index, type and
            // amount before showing the popup.
            NetworkPlayer.UpdateOwnedInventoryItem(ItemCode, ItemIdx, itemType, Count);

            NGUITools.AddChild(HudCtrl.popupRoot, ItemPopupPrefab);
            if (HHItemPopup.instance != null)
            {
                HHItemPopup.instance.ShopItemName = HHLocalizedTextDataManager.instance.GetGameDataLocalizedText("DAILY_ADS_REWARD");
                HHItemPopup.instance.ItemCode = ItemCode;
                HHItemPopup.instance.ItemCount = Count;
            }
        }

        void AdReward_Wealth(ItemType itemType, int Amount)
        {
            // Looks up a message keyed by the currency type's name and formats the amount into it.
            // If that key is missing, it falls back to a generic text that gets no amount.
            var arc = ArchetypeDataMgr.GetLocalizedText("DAILY_ADS_REWARD_" + ((ItemType)itemType).ToString());
            if (arc == null)
            {
                arc = ArchetypeDataMgr.GetLocalizedText("DAILY_ADS_REWARD_2");
            }
            else
            {
                arc.TextValue = string.Format(arc.TextValue, Amount);
            }

            if (arc != null)
            {
                var comp = HudCtrl.NewMessageBox();
                if (comp != null) comp.Init(arc, PopupType.EFFECT);
            }

        }
        #endregion
    }
}
