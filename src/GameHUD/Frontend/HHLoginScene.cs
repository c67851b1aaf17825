/*
 * Runs the login screen as a state machine polled every frame. Button handlers and SDK callbacks
 * set CurState, and Update sends it to a step method. Most step methods park the state at None,
 * send an HttpClient request, and leave the next state to the response delegate. Facebook login
 * goes Auth then LoginExternal. Guest login goes Auth, then JoinGuest (skipped when a guest ID is
 * stored), then LoginExternalGuest. Auth asks for a key only when HttpClient has none. After
 * login, tutorial status zero opens the nickname form, which must pass the server check before the
 * gate scene loads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Facebook;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Helper.MiniJson;
using Telnolor.Social.Facebook;
using Telnolor.Helper.GameAnalytics;
using Telnolor.UnityCommon;

using CYRATIA.Unity.Client;
using static CYRATIA.Unity.Client.HHProtocol;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHLoginScene : HHPreFrontendBase
    {

        /// <summary>
        /// Step of the login flow that Update dispatches on. None means a request is in flight, and
        /// nothing happens until a delegate sets a new state. Idle waits for input and is the only
        /// state that hides the curtain.
        /// </summary>
        enum eLoginState
        {
            None,
            Auth,
            Login,
            LoginExternal,
            JoinGuest,
            LoginExternalGuest,
            Success,
            ConnectError,
            Idle,
            Nickname,
            FacebookProcess,
        }

        /// <summary>
        /// Chooses the branch that UpdateAuth and AuthDelegate take once a key exists. None and
        /// Internal both fall to the Login state, which only returns to Idle.
        /// </summary>
        enum eLoginType
        {
            None,
            Internal,
            Facebook,
            Guest,
        }

        /// <summary>
        /// Documents for the terms web views. They are picked by system language (Korean or any
        /// other) and by whether the widget name contains Terms.
        /// </summary>
        private const string TermsKR = "http://downloads.example/Terms/Terms.txt";
        private const string PrivacyKR = "http://downloads.example/Terms/Privacy.txt";
        private const string TermsEN = "http://downloads.example/Terms/TermsEN.txt";
        private const string PrivacyEN = "http://downloads.example/Terms/PrivacyEN.txt";

        eLoginState CurState;
        eLoginType LoginType= eLoginType.None;
        
        DeviceInfoData DeviceInfoData;

        public GameObject LocalLoginRoot;

        public UIButton btnLocalLoginOpen;
        public UIButton btnGuestLogin;
        public UIButton btnFacebookLogin;

        public GameObject TermsRoot;

        /// <summary>
        /// Web views created by InitWebView. onChangedToggle destroys and clears them, and
        /// Update_QuitPopupCheck hides them while a quit popup exists.
        /// </summary>
        List<WebViewObject> WebviewList = new List<WebViewObject>();
        /// <summary>
        /// Last visibility pushed to the web views, so SetVisibility runs only when a quit popup
        /// appears or goes away.
        /// </summary>
        bool isWebviewEnabled = true;

        public GameObject NicknameRoot;

        /// <summary>
        /// ID used by the guest login request. It comes from settings or from the join response,
        /// and is written back to settings only after guest login succeeds.
        /// </summary>
        string GuestID;

        /// <summary>
        /// Active whenever CurState is not Idle; Update switches it on each change between Idle and
        /// any other state.
        /// </summary>
        public GameObject Curtain;

        int AgreeTermsCount = 0;

        UIInput NicknameInput;
        string InputNickname = string.Empty;
        /// <summary>
        /// Client-side minimum checked in onClickedNickname before any request is sent; the server
        /// still returns its own length status.
        /// </summary>
        int NicknameLengthMin = 2;

        /// <summary>
        /// Holds a non-Idle state during setup and ends at Idle, so the buttons respond only once
        /// setup is done; it starts from a cleared HTTP request context.
        /// </summary>
        void Start()
        {
            CurState = eLoginState.FacebookProcess;

            HttpClient.ClearRequestContext();

            InitTerms();

            InitLoginButton();

            DeviceInfoData = HHHelper.GetDeviceInfo();

            NxSingleton<HHNetworkPlayer>.instance.FrontendReturnScene = GAMEHUD_SCENE.NONE;
            Telnolor.UnityCommon.FBLoadingIndicator.instance.Stop();

            HHGameAnalyticsHelper.LogScreen(GetType().Name);

            CurState = eLoginState.Idle;
        }

        /// <summary>
        /// Wires the Facebook button every time. The guest button is wired only when no external ID
        /// is stored; otherwise it is destroyed and the Facebook button takes its place. The local
        /// login controls are always destroyed, which is why InitNickname null-checks
        /// LocalLoginRoot.
        /// </summary>
        void InitLoginButton()
        {
            btnFacebookLogin.onClick.Add( new EventDelegate( OnClicked_FacebookLogin));

            if (string.IsNullOrEmpty(Singleton<HHPlayerSetting>.instance.ExternalID))
            {
                btnGuestLogin.onClick.Add(new EventDelegate(OnClicked_GuestLogin));
            }
            else
            {
                btnFacebookLogin.transform.localPosition = btnGuestLogin.transform.localPosition;
                Destroy(btnGuestLogin.gameObject);
            }
            
            Destroy(btnLocalLoginOpen.gameObject);
            Destroy(LocalLoginRoot);
        }

        /// <summary>
        /// Callback from FB.Init. If init failed, the button is disabled and the init-failure popup
        /// shown. With an existing session, the token goes straight into FBLoginInfo and Auth
        /// starts. Otherwise the SDK login opens with LoginCallback, and FacebookProcess keeps the
        /// curtain up.
        /// </summary>
        void OnInitComplete()
        {
            CurState = eLoginState.Idle;

            if (!FB.IsInitialized)
            {
                btnFacebookLogin.isEnabled = false;
                FailedFBLoginPopup(true);
            }
            else
            {
                if (FB.IsLoggedIn)
                {
                    NetworkPlayer.FBLoginInfo = new LoginInfo();
                    NetworkPlayer.FBLoginInfo.UserId = FB.UserId;
                    NetworkPlayer.FBLoginInfo.AccessToken = FB.AccessToken;
                    NetworkPlayer.FBLoginInfo.AccessTokenExpiresAt = FB.AccessTokenExpiresAt;

                    CurState = eLoginState.Auth;
                }
                else
                {
                    FB.Login("public_profile,email,user_friends", LoginCallback);
                    CurState = eLoginState.FacebookProcess;
                }

                LoginType = eLoginType.Facebook;
            }
        }

        void OnHideUnity(bool isGameShown)
        {
        }

        /// <summary>
        /// Fails on an SDK error or when there is no session. On success it stores the user ID as
        /// ExternalID, so later starts of this scene skip the terms and drop the guest button, and
        /// moves to Auth.
        /// </summary>
        void LoginCallback(FBResult result)
        {
            CurState = eLoginState.Idle;

            if (result.Error != null || !FB.IsLoggedIn)
            {
                FailedFBLoginPopup(false);
            }
            else
            {
                NetworkPlayer.FBLoginInfo = new LoginInfo();
                NetworkPlayer.FBLoginInfo.UserId = FB.UserId;
                NetworkPlayer.FBLoginInfo.AccessToken = FB.AccessToken;
                NetworkPlayer.FBLoginInfo.AccessTokenExpiresAt = FB.AccessTokenExpiresAt;

                Singleton<HHPlayerSetting>.instance.ExternalID = FB.UserId;
                CurState = eLoginState.Auth;
                LoginType = eLoginType.Facebook;
            }                
        }

        /// <summary>
        /// Fills FBProfileInfo from the profile JSON. It moves to Auth with the Facebook type even
        /// if the JSON check leaves the profile unset.
        /// </summary>
        void MyProfileCallback(FBResult result)
        {
            CurState = eLoginState.Idle;

            if (result.Error != null)
            {
                FailedFBLoginPopup(false);
            }
            else
            {
                JSON json = new JSON(result.Text);

                if (json != null)
                {
                    NetworkPlayer.FBProfileInfo = new ProfileInfo
                    {
                        name = json.ToString("name"),
                        id = json.ToString("id"),
                        email = json.ToString("email"),
                        first_name = json.ToString("first_name"),
                        gender = json.ToString("gender"),
                        last_name = json.ToString("last_name"),
                        link = json.ToString("link"),
                        locale = json.ToString("locale"),
                        verified = json.ToBoolean("verified")
                    };
                }

                CurState = eLoginState.Auth;
                LoginType = eLoginType.Facebook;
            }
        }

        /// <summary>
        /// The state returns to Idle even when no message box could be created, so the buttons work
        /// again either way.
        /// </summary>
        void FailedFBLoginPopup(bool isFailedInit)
        {
            HHPopupMessage HudCtrlWindow = HudCtrl.NewMessageBox();

            if (HudCtrlWindow != null)
            {
                if(isFailedInit)
                    HudCtrlWindow.InitLocalizedText("FAILED_FACEBOOK_INIT", 8);
                else
                    HudCtrlWindow.InitLocalizedText("FAILED_FACEBOOK_LOGIN", 8);
            }

            CurState = eLoginState.Idle;
        }

        /// <summary>
        /// Only Auth, the login steps, Success and ConnectError do work here. None, Idle, Nickname
        /// and FacebookProcess wait for a callback or for input.
        /// </summary>
        void Update()
        {
            switch(CurState)
            {
                case eLoginState.Auth:
                    UpdateAuth();
                    break;

                case eLoginState.Login:
                    UpadteLogin();
                    break;

                case eLoginState.LoginExternal:
                    UpadteLoginExternal();
                    break;

                case eLoginState.JoinGuest:
                    UpadteJoinGuest();
                    break;

                case eLoginState.LoginExternalGuest:
                    UpadteLoginExternalGuest();
                    break;

                case eLoginState.Success:
                    UpdateSuccess();
                    break;

                case eLoginState.ConnectError:
                    UpdateConnectError();
                    break;
            }

            // SetActive is called only when the Idle state and the curtain disagree, not every
            // frame.
            if(CurState == eLoginState.Idle && Curtain.activeSelf)
            {
                Curtain.SetActive(false);
            }
            else if(CurState != eLoginState.Idle && Curtain.activeSelf == false)
            {
                Curtain.SetActive(true);
            }

            Update_QuitPopupCheck();
        }

        /// <summary>
        /// Without a key, asks for one and waits in None for AuthDelegate. With a key, it jumps
        /// straight to the step for LoginType, the same choice AuthDelegate makes.
        /// </summary>
        void UpdateAuth()
        {
            Telnolor.UnityCommon.FBLoadingIndicator.instance.Play();

            if (!HttpClient.isGenerateKey)
            {
                // None stops Update from sending ReqAuth again on the next frame.
                CurState = eLoginState.None;
                HttpClient.ResponseDelegate = AuthDelegate;
                HttpClient.ReqAuth();
            }
            else
            {
                if (LoginType == eLoginType.Facebook)
                {
                    CurState = eLoginState.LoginExternal;
                }
                else if (LoginType == eLoginType.Guest)
                {
                    CurState = eLoginState.JoinGuest;
                }
                else
                {
                    CurState = eLoginState.Login;
                }
            }
        }

        void UpadteLogin()
        {
            CurState = eLoginState.Idle;
        }

        /// <summary>
        /// Needs FBLoginInfo, which OnInitComplete or LoginCallback sets. The reply goes to
        /// ExternalLoginDelegate.
        /// </summary>
        void UpadteLoginExternal()
        {
            CurState = eLoginState.None;
            HttpClient.IEnumeratorResponseDelegate = ExternalLoginDelegate;
            HttpClient.ReqExternalLogin(DeviceInfoData, 1, NetworkPlayer.FBLoginInfo.UserId);
        }

        /// <summary>
        /// A stored guest ID skips the join request. Otherwise a new guest is joined, and
        /// JoinGuestDelegate supplies the ID.
        /// </summary>
        void UpadteJoinGuest()
        {
            CurState = eLoginState.None;

            GuestID = Singleton<HHPlayerSetting>.instance.GuestID;

            if (string.IsNullOrEmpty(GuestID) == false)
            {
                CurState = eLoginState.LoginExternalGuest;
            }
            else
            {
                HttpClient.IEnumeratorResponseDelegate = JoinGuestDelegate;
                HttpClient.ReqJoinGuest(DeviceInfoData);
            }
        }

        void UpadteLoginExternalGuest()
        {
            CurState = eLoginState.None;
            HttpClient.IEnumeratorResponseDelegate = GuestLoginDelegate;
            HttpClient.ReqGuestLogin(DeviceInfoData, GuestID);
        }

        /// <summary>
        /// None keeps the scene change from being requested again on later frames.
        /// </summary>
        void UpdateSuccess()
        {
            CurState = eLoginState.None;
            PreFrontend.sceneChange(GAMEHUD_SCENE.GATE);
        }

        /// <summary>
        /// Clears the request context and returns to Idle so the user can try again.
        /// </summary>
        void UpdateConnectError()
        {
            Telnolor.UnityCommon.FBLoadingIndicator.instance.Stop();
            HttpClient.ClearRequestContext();
            CurState = eLoginState.Idle;
        }
        
        /// <summary>
        /// Any fault leads to ConnectError. On success, the server's ServerExp value seeds the
        /// client key, and the patch host and versions go to PreFrontend before the same branch as
        /// UpdateAuth.
        /// </summary>
        void AuthDelegate(StringBuilder IncomingData)
        {
            JSON FaultJson = new JSON(IncomingData.ToString());

            if (!PreFrontend.HttpResponseErrorCheck(FaultJson["Fault"] as JSON))
            {
                CurState = eLoginState.ConnectError;
                return;
            }

            HHHttpClient.GenerateKey(FaultJson.ToLong("ServerExp"));
            PreFrontend.BundleHost = FaultJson.ToString("PatchURL");
            PreFrontend.ClientVer = FaultJson.ToString("ClientVer");
            PreFrontend.PatchVer = FaultJson.ToString("PatchVer");

            if (LoginType == eLoginType.Facebook)
            {
                CurState = eLoginState.LoginExternal;
            }
            else if (LoginType == eLoginType.Guest)
            {
                CurState = eLoginState.JoinGuest;
            }
            else
            {
                CurState = eLoginState.Login;
            }
        }

        /// <summary>
        /// Keeps the new guest ID only in the field. GuestLoginDelegate saves it to settings after
        /// a successful login, so it is not saved if login fails.
        /// </summary>
        IEnumerator JoinGuestDelegate(StringBuilder IncomingData)
        {
            JSON ResponseJson = new JSON(IncomingData.ToString());

            if (!PreFrontend.HttpResponseErrorCheck(ResponseJson["Fault"] as JSON))
            {
                CurState = eLoginState.ConnectError;
                yield break;
            }

            GuestID = ResponseJson.ToString("GuestID");

            CurState = eLoginState.LoginExternalGuest;
            yield break;
        }

        IEnumerator LoginDelegate(StringBuilder IncomingData)
        {
            yield break;
        }

        /// <summary>
        /// Clears the delegate first so it is not called for a later request. A fault empties the
        /// stored ExternalID, so the guest button is back on the next start. On success it records
        /// the session ID and the refresh time.
        /// </summary>
        IEnumerator ExternalLoginDelegate(StringBuilder IncomingData)
        {
            HttpClient.IEnumeratorResponseDelegate = null;

            JSON ResponseJson = new JSON(IncomingData.ToString());

            if (!PreFrontend.HttpResponseErrorCheck(ResponseJson["Fault"] as JSON))
            {
                CurState = eLoginState.ConnectError;
                Singleton<HHPlayerSetting>.instance.ExternalID = string.Empty;
                yield break;
            }

            HHHttpClient.SessionID = ResponseJson.ToLong("SessionID");
            NetworkPlayer.RefreshSessionTime = DateTime.UtcNow;

            int tutorialStatus = ResponseJson.ToInt("TutorialStatus");

            // Yields one frame, so the next state is set a frame after the session fields.
            yield return null;

            // Tutorial status 0 sends the player to the nickname form; any other value goes to
            // Success.
            if (tutorialStatus == 0)
            {
                InitNickname();
            }
            else
            {
                CurState = eLoginState.Success;
            }

            yield break;
        }

        /// <summary>
        /// A fault erases the stored GuestID, so the next guest attempt joins as a new guest. On
        /// success the guest ID is saved and ExternalID is emptied.
        /// </summary>
        IEnumerator GuestLoginDelegate(StringBuilder IncomingData)
        {
            HttpClient.IEnumeratorResponseDelegate = null;

            JSON ResponseJson = new JSON(IncomingData.ToString());

            if (!PreFrontend.HttpResponseErrorCheck(ResponseJson["Fault"] as JSON))
            {
                CurState = eLoginState.ConnectError;
                Singleton<HHPlayerSetting>.instance.GuestID = string.Empty;
                yield break;
            }

            HHHttpClient.SessionID = ResponseJson.ToLong("SessionID");
            NetworkPlayer.RefreshSessionTime = DateTime.UtcNow;

            int tutorialStatus = ResponseJson.ToInt("TutorialStatus");

            Singleton<HHPlayerSetting>.instance.GuestID = GuestID;
            Singleton<HHPlayerSetting>.instance.ExternalID = string.Empty;

            yield return null;
            if (tutorialStatus == 0)
            {
                InitNickname();
            }
            else
            {
                CurState = eLoginState.Success;
            }

            yield break;
        }

        /// <summary>
        /// Ignored unless Idle, so a click during a request cannot restart the flow.
        /// </summary>
        public void OnClicked_GuestLogin()
        {
            if (CurState != eLoginState.Idle)
                return;

            CurState = eLoginState.Auth;
            LoginType = eLoginType.Guest;
        }

        /// <summary>
        /// With a guest ID stored, the first click shows a warning tooltip instead. A second click
        /// while the tooltip is visible fails the visibility check and goes on to FB.Init.
        /// </summary>
        public void OnClicked_FacebookLogin()
        {

            if(!string.IsNullOrEmpty(Singleton<HHPlayerSetting>.instance.GuestID) && !HHUITooltip.isVisible)
            {
                HHUITooltip.Show(btnFacebookLogin.gameObject, NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("FACEBOOK_LOGIN_WARNING"), UICamera.lastEventPosition);
                return;
            }
            FB.Init(OnInitComplete, OnHideUnity, null);
                
        }

        /// <summary>
        /// Terms appear only when neither an external ID nor a guest ID is stored.
        /// </summary>
        protected void InitTerms()
        {
            if (string.IsNullOrEmpty(Singleton<HHPlayerSetting>.instance.ExternalID) == false ||
                string.IsNullOrEmpty(Singleton<HHPlayerSetting>.instance.GuestID) == false)
            {
                return;
            }

            InitWebView();
        }

        /// <summary>
        /// Each child widget whose name contains WebView gets a web view sized by its LeftTop and
        /// RightBottom markers. A zero margin means failure: the terms panel is hidden and the
        /// method returns.
        /// </summary>
        private void InitWebView()
        {
            TermsRoot.SetActive(true);

            UIToggle[] _Toggles = TermsRoot.GetComponentsInChildren<UIToggle>();
            for (int i = 0; i < _Toggles.Length; ++i)
            {
                // Each toggle passes itself to onChangedToggle as the argument.
                _Toggles[i].onChange.AddDelegateExt(onChangedToggle, _Toggles[i]);
            }


            // Records the screen size on first use; GetWebViewMargin uses it to turn UI units into
            // pixels.
            if(Singleton<HHPlayerSetting>.instance.ScreenOriginalSize == Vector2.zero)
            {
                Singleton<HHPlayerSetting>.instance.ScreenOriginalSize = new Vector2(Screen.width, Screen.height);
            }


            UIWidget[] _Webs = TermsRoot.GetComponentsInChildren<UIWidget>();
            foreach (UIWidget _Web in _Webs)
            {
                if (_Web.name.Contains("WebView") == false)
                    continue;

                var margins = GetWebViewMargin(_Web);

                if (margins == Vector4.zero)
                {
                    if (WebviewList.Count != 0)
                    {
                        WebviewList[0].SetVisibility(false);
                        Destroy(WebviewList[0]);
                    }

                    TermsRoot.SetActive(false);
                    return;
                }


                // The web view is added as a component on this scene object, and Destroy removes
                // that component.
                WebViewObject _TermsWebViewObject = this.gameObject.AddComponent<WebViewObject>();
                _TermsWebViewObject.Init((msg) => {

                });

                _TermsWebViewObject.SetMargins((int)margins.x, (int)margins.y, (int)margins.z, (int)margins.w);
                _TermsWebViewObject.SetVisibility(true);

                if(Application.systemLanguage == SystemLanguage.Korean)
                {
                    if (_Web.name.Contains("Terms"))
                    {
                        _TermsWebViewObject.LoadURL(TermsKR);
                    }
                    else
                    {
                        _TermsWebViewObject.LoadURL(PrivacyKR);
                    }
                }
                else
                {
                    if (_Web.name.Contains("Terms"))
                    {
                        _TermsWebViewObject.LoadURL(TermsEN);
                    }
                    else
                    {
                        _TermsWebViewObject.LoadURL(PrivacyEN);
                    }
                }

                WebviewList.Add(_TermsWebViewObject);
            }
        }

        // 스케일 반영된 상대적인 값 리턴 ( LeftTop(x,y), RightBottom(z,w) )
        protected Vector4 GetWebViewMargin(UIWidget WebViewRoot)
        {
            // Marker positions are UI coordinates centred on the screen; they become distances
            // from each screen edge. With manualWidth 1280, activeHeight 720 and LeftTop at (-540,
            // 300): x = -540 + 640 = 100 and y = 360 - 300 = 60. With RightBottom at (540, -300):
            // z = 1280 - 1180 = 100 and w = 720 - 660 = 60. A recorded screen of 2560x1440 doubles
            // each value. Any missing camera, root or marker returns zero.
            if (WebViewRoot == null)
                return Vector4.zero;

            Camera Cam = HudCtrl.GetComponentInChildren<Camera>();

            UIRoot UIRootScript = HudCtrl.GetComponent<UIRoot>();

            Transform LeftTopTrans = NxActorBase.FindObjectByNameBFS(WebViewRoot.transform, "LeftTop");
            Transform RightBottomTrans = NxActorBase.FindObjectByNameBFS(WebViewRoot.transform, "RightBottom");

            if (Cam == null || UIRootScript == null || LeftTopTrans == null || RightBottomTrans == null)
            {
                return Vector4.zero;
            }

            float manualWidth = UIRootScript.manualWidth;

            float activeHeight = UIRootScript.activeHeight;

            Vector4 Result = Vector4.zero;

            Vector3 vTrans = LeftTopTrans.localPosition;
            Result.x = vTrans.x + (float)manualWidth * 0.5f;
            Result.y = activeHeight * 0.5f - vTrans.y;

            vTrans = RightBottomTrans.localPosition;
            // Right and bottom are measured from the far edges, so a marker on the screen edge
            // gives zero.
            Result.z = manualWidth - ( vTrans.x + (float)manualWidth * 0.5f );
            Result.w = activeHeight - ( activeHeight * 0.5f - vTrans.y );

            // Horizontal values scale by screen width over manualWidth, and vertical values by
            // screen height over activeHeight.
            Result.x *= Singleton<HHPlayerSetting>.instance.ScreenOriginalSize.x / manualWidth;
            Result.z *= Singleton<HHPlayerSetting>.instance.ScreenOriginalSize.x / manualWidth;

            Result.y *= Singleton<HHPlayerSetting>.instance.ScreenOriginalSize.y / activeHeight;
            Result.w *= Singleton<HHPlayerSetting>.instance.ScreenOriginalSize.y / activeHeight;

            return Result;
        }

        /// <summary>
        /// Counts checked toggles and never goes below zero. Once the count reaches two, every web
        /// view is destroyed and the terms panel hidden. This method never shows the panel again.
        /// </summary>
        public void onChangedToggle(object arg)
        {
            UIToggle _Toggle = (UIToggle)arg;

            if( _Toggle.value)
            {
                AgreeTermsCount++;
            }
            else
            {
                AgreeTermsCount = Mathf.Max(0, AgreeTermsCount - 1);
            }

            if(AgreeTermsCount >= 2)
            {
                foreach(WebViewObject _wvo in WebviewList)
                {
                    _wvo.SetVisibility(false);
                    Destroy(_wvo);
                }

                WebviewList.Clear();

                TermsRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Runs only while the terms panel is shown. The web views hide while a quit popup instance
        /// exists and return when it is gone.
        /// </summary>
        private void Update_QuitPopupCheck()
        {
            if (TermsRoot.activeSelf == false)
                return;

            if(isWebviewEnabled != (FBAppQuitPopup.instance == null))
            {
                isWebviewEnabled = (FBAppQuitPopup.instance == null);

                foreach(WebViewObject _wvo in WebviewList)
                {
                    _wvo.SetVisibility(isWebviewEnabled);
                }

            }

        }

        /// <summary>
        /// Finds the panel named Nickname if none is assigned; if there is none, the nickname step
        /// is skipped and login goes to Success. The Nickname state is not Idle, so the curtain
        /// stays up.
        /// </summary>
        protected void InitNickname()
        {
            if (NicknameRoot == null)
            {
                Transform findResult = NxActorBase.FindObjectByNameBFS(transform, "Nickname");
                if (findResult == null)
                {
                    CurState = eLoginState.Success;
                    return;
                }

                NicknameRoot = findResult.gameObject;
            }

            if(LocalLoginRoot != null && LocalLoginRoot.activeSelf)
                LocalLoginRoot.SetActive(false);

            NicknameRoot.SetActive(true);

            NicknameInput = NicknameRoot.GetComponentInChildren<UIInput>();

            if(NicknameInput != null)
            {
                NicknameInput.onSubmit.AddDelegateExt(OnSubmit_Nickname);
            }

            UIButton CompleteBtn = NicknameRoot.GetComponentInChildren<UIButton>();

            if(CompleteBtn != null)
            {
                // Bound by method name, so renaming onClickedNickname silently breaks this button.
                CompleteBtn.onClick.Add(new EventDelegate(this, "onClickedNickname"));
            }

            CurState = eLoginState.Nickname;
            Telnolor.UnityCommon.FBLoadingIndicator.instance.Stop();
        }

        /// <summary>
        /// Removes only a space at index 0, so two leading spaces before "ab" leave " ab".
        /// InputNickname changes only here, so the button sends the last submitted text.
        /// </summary>
        protected void OnSubmit_Nickname()
        {
            InputNickname = NicknameInput.value;

            string str = string.Empty;

            for(int i=0; i<InputNickname.Length; ++i)
            {
                if (InputNickname[i] == ' ' && i == 0)
                    continue;

                str += InputNickname[i];
            }

            InputNickname = str;

            NicknameInput.value = InputNickname;
        }

        /// <summary>
        /// Below NicknameLengthMin (one character, for example), a warning shows and nothing is
        /// sent. Otherwise the request goes out with CreateNickNameDelegate as its handler.
        /// </summary>
        protected void onClickedNickname()
        {
            if (InputNickname.Length < NicknameLengthMin)
            {
                HHPopupMessage HudCtrlWindow = HudCtrl.NewMessageBox();
                if (HudCtrlWindow != null)
                {
                    HudCtrlWindow.InitLocalizedText("NICKNAME_LIMIT_WARNING", 1);

                    HudCtrlWindow.AddDelegate(HHPopupMessage.eButtonType.OK, new EventDelegate.Callback(HudCtrlWindow.onClickedPopupClose));
                }

                return;
            }

            Telnolor.UnityCommon.FBLoadingIndicator.instance.Play();

            HttpClient.ResponseDelegate = CreateNickNameDelegate;
            HttpClient.ReqCreateNickName(InputNickname);
        }

        /// <summary>
        /// A fault with a negative code is a general failure. A fault with code zero or above still
        /// goes through the status switch, where VALID gives no warning.
        /// </summary>
        void CreateNickNameDelegate(StringBuilder IncomingData)
        {
            CreateNickNameResponse response = Newtonsoft.Json.JsonConvert.DeserializeObject<CreateNickNameResponse>(IncomingData.ToString());

            string warningMessage = string.Empty;

            if (response.Fault.HasError && response.Fault.Code < 0)
            {
                warningMessage = "NICKNAME_CREATE_FAILED_WARNING";
            }
            else
            {
                switch ((ValidateNickNameStatus)response.ValidateNickNameStatus)
                {
                    case ValidateNickNameStatus.VALID:
                        break;
                    case ValidateNickNameStatus.TOO_SHORT:
                    case ValidateNickNameStatus.TOO_LONG:
                        warningMessage = "NICKNAME_LENGTH_WARNING";
                        break;
                    case ValidateNickNameStatus.BANNED_WORD:
                        warningMessage = "NICKNAME_BANNED_WORD_WARNING";
                        break;
                    case ValidateNickNameStatus.SPECIAL_WORD:
                        warningMessage = "NICKNAME_SPECIAL_WORD_WARNING";
                        break;
                    case ValidateNickNameStatus.OVERLAPPED:
                        warningMessage = "NICKNAME_OVERLAP_WARNING";
                        break;
                    default:
                        warningMessage = "NICKNAME_CREATE_FAILED_WARNING";
                        break;
                }
            }

            // Any warning keeps the Nickname state for another try. No warning marks the tutorial
            // as past the first connect and moves to Success.
            if (string.IsNullOrEmpty(warningMessage) == false)
            {
                HHPopupMessage HudCtrlWindow = HudCtrl.NewMessageBox();
                if (HudCtrlWindow != null)
                {
                    HudCtrlWindow.InitLocalizedText(warningMessage, 1);

                    HudCtrlWindow.AddDelegate(HHPopupMessage.eButtonType.OK, new EventDelegate.Callback(HudCtrlWindow.onClickedPopupClose));
                }

                Telnolor.UnityCommon.FBLoadingIndicator.instance.Stop();
                CurState = eLoginState.Nickname;
                return;
            }
            else
            {
                NetworkPlayer.PlayerTutorialStatus = TutorialStatus.AFTER_FIRST_CONNECT;
                CurState = eLoginState.Success;
            }
        }
    }
}
