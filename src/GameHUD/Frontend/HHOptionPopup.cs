using UnityEngine;
using System;
using Telnolor.UnityCommon;
using Telnolor.Helper;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Common;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Core;
using Telnolor.Helper.MiniJson;
using Telnolor.Social.Facebook;
using CYRATIA.Unity.Client;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHOptionPopup : HHPopupBase
    {
        public enum TAB_PANEL
        {
            GAME_SETTING = 0,
            GAME_INFO,
            LANGUAGE_SETTING,
        }

        public GameObject GameSetting;
        public GameObject GameInfo;
        public GameObject LanguageSetting;

        public HHUILabel lblVersion;
        public HHUILabel lblUserInfo;

        public UIButton btnLinkageAccount;
        public UIButton btnLogout;
        public UIButton btnWithdrawal;

        private HHPlayerSetting PlayerSetting = HHPlayerSetting.instance;
        private string AppVersion = string.Empty;

        void Start()
        {
            InitGameSetting();
            InitGameInfo();
            InitLanguageSetting();

            if (HudCtrl as HHFrontendController != null)
            {
                (HudCtrl as HHFrontendController).OpenedPopupList.Add(this.gameObject, true);
            }
        }

        private void OnDestroy()
        {
            if (HudCtrl as HHFrontendController != null)
            {
                (HudCtrl as HHFrontendController).OpenedPopupList.Closed(this.gameObject);
            }
        }

        public void onClickedExit()
        {
            Destroy(gameObject);
        }

        public void onChangedTab(UIToggle toggle)
        {
            if (!toggle.value)
                return;

            string name = toggle.name;

            if (name.Contains("GameSetting"))
            {
                GameSetting.SetActive(true);
                LanguageSetting.SetActive(false);
                GameInfo.SetActive(false);
            }
            else if (name.Contains("Language"))
            {
                GameSetting.SetActive(false);
                LanguageSetting.SetActive(true);
                GameInfo.SetActive(false);
            }
            else
            {
                GameSetting.SetActive(false);
                LanguageSetting.SetActive(false);
                GameInfo.SetActive(true);
            }
        }


        /// ///////////////////////////////////////////////////////////////////////////////
        /// GameSetting Tab
        /// ///////////////////////////////////////////////////////////////////////////////
        #region GameSetting
        protected void InitGameSetting()
        {
            UIToggle[] toggles = GameSetting.GetComponentsInChildren<UIToggle>();

            for (int i = 0, imax = toggles.Length; i < imax; ++i)
            {
                if (toggles[i].transform.parent.name.Contains("BGM"))
                {
                    if (PlayerSetting.ToggleBGM && toggles[i].name.Contains("On"))
                    {
                        toggles[i].value = true;
                    }
                    else if (!PlayerSetting.ToggleBGM && toggles[i].name.Contains("Off"))
                    {
                        toggles[i].value = true;
                    }
                }
                else if (toggles[i].transform.parent.name.Contains("SFX"))
                {
                    if (PlayerSetting.ToggleSFX && toggles[i].name.Contains("On"))
                    {
                        toggles[i].value = true;
                    }
                    else if (!PlayerSetting.ToggleSFX && toggles[i].name.Contains("Off"))
                    {
                        toggles[i].value = true;
                    }
                }
                else if (toggles[i].transform.parent.name.Contains("Bloom"))
                {
                    if (PlayerSetting.ToggleBloom && toggles[i].name.Contains("On"))
                    {
                        toggles[i].value = true;
                    }
                    else if (!PlayerSetting.ToggleBloom && toggles[i].name.Contains("Off"))
                    {
                        toggles[i].value = true;
                    }
                }
                else if (toggles[i].transform.parent.name.Contains("ManualSkillEffect"))
                {
                    if (PlayerSetting.ToggleManualSkillEffect && toggles[i].name.Contains("On"))
                    {
                        toggles[i].value = true;
                    }
                    else if (!PlayerSetting.ToggleManualSkillEffect && toggles[i].name.Contains("Off"))
                    {
                        toggles[i].value = true;
                    }
                }
                else if (toggles[i].transform.parent.name.Contains("SleepTimeout"))
                {
                    toggles[i].value = PlayerSetting.ToggleSleepTimeout;
                }
                else if (toggles[i].transform.parent.name.Contains("SinglePlayTicket"))
                {
                    toggles[i].value = PlayerSetting.AlertSetting_ScenarioPlayTicket;
                }
                else if (toggles[i].transform.parent.name.Contains("RefreshShop"))
                {
                    toggles[i].value = PlayerSetting.AlertSetting_RefreshShop;
                }
                else if (toggles[i].transform.parent.name.Contains("CrestFormChange"))
                {
                    toggles[i].value = PlayerSetting.AlertSetting_CrestFormChange;
                }
            }

            GameSetting.SetActive(true);
        }

        public void onChangedBGM(UIToggle toggle)
        {
            if (toggle.value)
            {
                PlayerSetting.ToggleBGM = toggle.name.Contains("On");
            }
        }

        public void onChangedSFX(UIToggle toggle)
        {
            if (toggle.value)
            {
                PlayerSetting.ToggleSFX = toggle.name.Contains("On");

                HHUIPlaySound.SetVolumes();
            }
        }

        public void onChangedBloom(UIToggle toggle)
        {
            if (toggle.value)
            {
                PlayerSetting.ToggleBloom = toggle.name.Contains("On");
            }
        }

        public void onChangedManualSkillEffect(UIToggle toggle)
        {
            if (toggle.value)
            {
                PlayerSetting.ToggleManualSkillEffect = toggle.name.Contains("On");
            }
        }

        public void onChangedSleepTimeout(UIToggle toggle)
        {
            PlayerSetting.ToggleSleepTimeout = toggle.value;
        }

        public void onChangedAlert_SinglePlayTicket(UIToggle toggle)
        {
            PlayerSetting.AlertSetting_ScenarioPlayTicket = toggle.value;

            if (toggle.value)
            {
                HHLocalNotification.Receive_ScenarioPlayTicketFullCharge();
            }
            else
            {
                HHLocalNotification.ResetLocalNotify();
            }
        }

        public void onChangedAlert_RefreshShop(UIToggle toggle)
        {
            PlayerSetting.AlertSetting_RefreshShop = toggle.value;
            if (toggle.value)
            {
                HHLocalNotification.Receive_ItemShopRefresh();
            }
            else
            {
                HHLocalNotification.ResetLocalNotify();
            }
        }

        public void onChangedAlert_CrestFormChange(UIToggle toggle)
        {
            PlayerSetting.AlertSetting_CrestFormChange = toggle.value;
            if (toggle.value)
            {
                HHLocalNotification.Receive_CrestFormChangeComplete();
            }
            else
            {
                HHLocalNotification.ResetLocalNotify();
            }
        }

        #endregion


        /// ///////////////////////////////////////////////////////////////////////////////
        /// GameInfo Tab
        /// ///////////////////////////////////////////////////////////////////////////////
        #region GameInfo
        private void SetBundleVersion()
        {
            if (!string.IsNullOrEmpty(AppVersion))
            {
                return;
            }

#if UNITY_ANDROID
        using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject curActivity = pluginClass.GetStatic<AndroidJavaObject>("currentActivity");
            string bundleID = curActivity.Call<string>("getPackageName");
            AndroidJavaObject obj = curActivity.Call<AndroidJavaObject>("getPackageManager").Call<AndroidJavaObject>("getPackageInfo", bundleID, 0);

            string strVersionName = obj.Get<string>("versionName");
            int versionCode = obj.Get<int>("versionCode");

            AndroidJavaClass os = new AndroidJavaClass("android.os.Build$VERSION");
            int osVersion = os.GetStatic<int>("SDK_INT");

            AppVersion = string.Format("{0}.{1}.{2}", strVersionName, versionCode, osVersion);
        }
#elif UNITY_IPHONE
            AppVersion = Application.version;
#else

#endif
        }

        protected void InitGameInfo()
        {
            SetBundleVersion();

            if (lblVersion != null)
            {
                lblVersion.text = AppVersion;
            }

            if (lblUserInfo != null)
            {
                lblUserInfo.text = NetworkPlayer.PlayerName;
            }

            GameInfo.SetActive(false);

            bool isGuest = !string.IsNullOrEmpty(HHPlayerSetting.instance.GuestID);

            btnLinkageAccount.isEnabled = isGuest;
            btnLogout.isEnabled = !isGuest;
            btnWithdrawal.isEnabled = !isGuest;
        }

        public void onClickedHelp()
        {
            Application.OpenURL("https://www.facebook.com/examplegamepage");
        }

        public void onClickedService()
        {
            string subject = WWW.EscapeURL("[BattleCrasher][Support] ").Replace("+", "%20");

            string body = WWW.EscapeURL(string.Format(
                "Platform : {0}\nPlayerName(ID) : {1}({2})\nVersion : {3}\n\nContents : \n",
                Application.platform.ToString(),
                NetworkPlayer.PlayerName,
                NetworkPlayer.UserUID,
                AppVersion)).Replace("+", "%20");
            Application.OpenURL("mailto:support@gamestudio.example?subject=" + subject + "&body=" + body);
        }

        public void onClickedCoupon()
        {
        }

        private void ClosedCouponWebpage(bool isFlag)
        {
        }

        public void onClickedCredit()
        {

        }

        public void onClickedLinkageAccount()
        {
            LinkageAccount();
        }

        public void onClickedLogout()
        {
            if (string.IsNullOrEmpty(PlayerSetting.ExternalID))
            {
                FB.Logout();
            }
            HttpClient.ReqLogout();

            HHPlayerSetting.instance.Reset();

            (NxSingleton<NxWorldInfo>.instance.GameInfo as HHGame).ChangeSceneToLogin();
        }

        public void onClickedWithdrawal()
        {
            HHPopupMessage popup = HudCtrl.NewMessageBox();
            if (popup != null)
            {
                popup.InitLocalizedText("WITHDRAWAL_WARNING", HHPopupMessage.LocalizedCategory.Message.Popup);

                popup.AddDelegate(HHPopupMessage.eButtonType.OK, ReqWithdrawal);
                popup.AddDelegate(HHPopupMessage.eButtonType.Cancel, popup.onClickedPopupClose);
            }
        }

        public void ReqWithdrawal()
        {
            HttpClient.ResponseDelegate = UnsuspendAccountDelegate;
            HttpClient.ReqUnsuspendAccount(!string.IsNullOrEmpty(PlayerSetting.ExternalID));
        }

        private void UnsuspendAccountDelegate(System.Text.StringBuilder IncomingData)
        {
            bool isTouramentAccessAvailable = false;

            if (string.IsNullOrEmpty(PlayerSetting.ExternalID))
            {
                CYRATIA.Unity.Client.HHProtocol.UnsuspendAccountInternalResponse response = Newtonsoft.Json.JsonConvert.DeserializeObject<CYRATIA.Unity.Client.HHProtocol.UnsuspendAccountInternalResponse>(IncomingData.ToString());
                if (HudCtrl.HttpResponseErrorCheck(response))
                {
                    isTouramentAccessAvailable = response.Unsuspended;
                }
            }
            else
            {
                CYRATIA.Unity.Client.HHProtocol.UnsuspendAccountExternalResponse response = Newtonsoft.Json.JsonConvert.DeserializeObject<CYRATIA.Unity.Client.HHProtocol.UnsuspendAccountExternalResponse>(IncomingData.ToString());
                if (HudCtrl.HttpResponseErrorCheck(response))
                {
                    isTouramentAccessAvailable = response.Unsuspended;
                }
            }

            if (isTouramentAccessAvailable)
            {
                HHHttpClient.SessionID = 0;
                HHPlayerSetting.instance.Reset();
                
                (NxSingleton<NxWorldInfo>.instance.GameInfo as HHGame).ChangeSceneToLogin();

                if (string.IsNullOrEmpty(PlayerSetting.ExternalID))
                {
                    FB.Logout();
                }
            }
            else
            {
                HHPopupMessage popup = HudCtrl.NewMessageBox();
                if (popup != null)
                {
                    popup.InitLocalizedText("WITHDRAWAL_FAILED", HHPopupMessage.LocalizedCategory.Message.Error);
                    popup.AddDelegate(HHPopupMessage.eButtonType.OK, popup.onClickedPopupClose);
                }
            }
        }
        #endregion


        /// ///////////////////////////////////////////////////////////////////////////////
        /// LanguageSetting Tab
        /// ///////////////////////////////////////////////////////////////////////////////
        #region LanguageSetting
        private void InitLanguageSetting()
        {
            int selectedLanguage = PlayerSetting.ToggleSelectedLanguage == 0 ? (int)Application.systemLanguage : PlayerSetting.ToggleSelectedLanguage;
            string language = ((SystemLanguage)selectedLanguage).ToString();

            UIToggle[] toggles = LanguageSetting.GetComponentsInChildren<UIToggle>();

            for (int i = 0, imax = toggles.Length; i < imax; ++i)
            {
                if (toggles[i].name.Contains(language))
                {
                    toggles[i].value = true;
                    break;
                }
            }

            LanguageSetting.SetActive(false);
        }

        public void onChangedLanguage(UIToggle toggle)
        {
            if (toggle.value)
            {
                int curLangIdx = toggle.name.ToIntegerEx();

                PlayerSetting.ToggleSelectedLanguage = curLangIdx;

                HHLocalizedTextDataManager.SelectLanguage = (SystemLanguage)curLangIdx;

                if (PlayerSetting.AlertSetting_ScenarioPlayTicket)
                {
                    HHLocalNotification.Receive_ScenarioPlayTicketFullCharge();
                }
                if (PlayerSetting.AlertSetting_RefreshShop)
                {
                    HHLocalNotification.Receive_ItemShopRefresh();
                }
                if (PlayerSetting.AlertSetting_CrestFormChange)
                {
                    HHLocalNotification.Receive_CrestFormChangeComplete();
                }
            }
        }
        #endregion

        #region LinkageAccount
        void LinkageAccount()
        {
            FBLoadingIndicator.instance.Play();

            if (!FB.IsInitialized)
                FB.Init(OnInitComplete, OnHideUnity);
            else
                FB.Login("public_profile,email,user_friends", LoginCallback);
        }

        void OnInitComplete()
        {
            if (!FB.IsInitialized)
            {
                FailedFBLoginPopup(true);
                return;
            }

            if (FB.IsLoggedIn)
            {
                NetworkPlayer.FBLoginInfo = new LoginInfo();
                NetworkPlayer.FBLoginInfo.UserId = FB.UserId;
                NetworkPlayer.FBLoginInfo.AccessToken = FB.AccessToken;

                NetworkPlayer.FBLoginInfo.AccessTokenExpiresAt = FB.AccessTokenExpiresAt;

                ReqDivertAccount();

            }
            else
            {
                FB.Login("public_profile,email,user_friends", LoginCallback);
            }
        }

        void OnHideUnity(bool isGameShown) { }

        void LoginCallback(FBResult result)
        {
            if (result.Error != null || !FB.IsLoggedIn)
            {
                FailedFBLoginPopup(false);
                return;
            }

            NetworkPlayer.FBLoginInfo = new LoginInfo();
            NetworkPlayer.FBLoginInfo.UserId = FB.UserId;
            NetworkPlayer.FBLoginInfo.AccessToken = FB.AccessToken;
            NetworkPlayer.FBLoginInfo.AccessTokenExpiresAt = FB.AccessTokenExpiresAt;

            ReqDivertAccount();
        }

        private void FailedFBLoginPopup(bool isFailedInit)
        {
            FBLoadingIndicator.instance.Stop();

            HHPopupMessage popup = HudCtrl.NewMessageBox();

            if (popup != null)
            {
                if (isFailedInit)
                {
                    popup.Init("FAILED_FACEBOOK_INIT", HHPopupMessage.LocalizedCategory.Message.Common);
                }
                else
                {
                    popup.Init("FAILED_FACEBOOK_LOGIN", HHPopupMessage.LocalizedCategory.Message.Common);
                }
            }
        }
        #endregion        

        /// ///////////////////////////////////////////////////////////////////////////////
        /// ## Logic
        /// ///////////////////////////////////////////////////////////////////////////////
        #region DivertAccount
        private void ReqDivertAccount()
        {
            HttpClient.ResponseDelegate = DivertAccountDelegate;
            HttpClient.ReqDivertAccount(HHPlayerSetting.instance.GuestID, FB.UserId, 1);
        }

        private void DivertAccountDelegate(System.Text.StringBuilder IncomingData)
        {
            FBLoadingIndicator.instance.Stop();

            JSON response = new JSON(IncomingData.ToString());

            if (!HudCtrl.HttpResponseErrorCheck(response["Fault"] as JSON))
            {
                return;
            }

            HHPlayerSetting.instance.ExternalID = FB.UserId;
            HHPlayerSetting.instance.GuestID = string.Empty;

            HHPopupMessage popup = HudCtrl.NewMessageBox();
            if (popup != null)
            {
                popup.InitLocalizedText("LINKAGE_ACCOUNT_SUCCESS", HHPopupMessage.LocalizedCategory.Message.Common);
            }

            if (lblUserInfo != null)
            {
                lblUserInfo.text = string.Format("{0}({1})", NetworkPlayer.PlayerName, HHPlayerSetting.instance.ExternalID);
            }

            btnLinkageAccount.isEnabled = false;
            btnLogout.isEnabled = true;
            btnWithdrawal.isEnabled = true;
        }
        #endregion
    }
}
