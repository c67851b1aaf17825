/*
 * Shows a web page in a native web view laid over the HUD, with a bottom bar that holds an OK
 * button and an optional "do not show again" toggle. Each public Init overload stores the URL (and
 * optionally a link URL), then parents the object under HudCtrl, lays out the bottom bar and
 * creates a `WebViewObject` sized to the WebViewArea collider. Clicks inside the page come back as
 * "clicked" messages, which open the link URL in the external browser once per pause/resume cycle.
 * Closing restores the letterbox, tells the registered delegate the toggle state and destroys the
 * object. A second namespace adds bit-mask lookups of popup buttons.
 */
using Telnolor.Core;
using Telnolor.Helper;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHCommonWebView : HHFrontendBase
    {
        #region 하단 버튼관련 오브젝트 및 변수
        UIToggle toggleDoNotShowAgain=null;
        GameObject goLetterBox=null;
        #endregion

        #region 웹뷰관련 변수
        public delegate void VoidDelegateBool(bool isFlag);
        VoidDelegateBool WebViewObjectDestroyDelegate;
        WebViewObject WebviewObj;
        string strOpenUrl = string.Empty;
        string strLinkUrl = string.Empty;
        /// <summary>
        /// Seconds that must pass before onClicked_Exit is honored; Update counts it down from 0.5.
        /// </summary>
        float ClosedDelayTime = 0.5f;
        #endregion
        
        #region MonoEvent
        void Update()
        {
            if (ClosedDelayTime > 0)
            {
                ClosedDelayTime -= Time.deltaTime;
            }
        }
        #endregion

        #region HudInit
        /// <summary>
        /// openUrl에 대한 url주소를 호출 및 초기화, 하단바 포함
        /// </summary>
        /// <param name="openUrl"></param>
        public void Init(string openUrl)
        {
            // true keeps the bottom toggle visible; InitNoOption passes false to hide it.
            Init(openUrl, true);
        }

	    /// <summary>
	    /// openUrl에 대한 url주소를 호출 및 초기화
	    /// </summary>
	    /// <param name="openUrl"></param>
        public void InitNoOption(string openUrl)
        {
            Init(openUrl, false);
        }

        /// <summary>
        /// openUrl에 대한 url주소를 호출 및 초기화, 이미지를 클릭할 경우 linkUrl주소를 호출, 하단바 포함
        /// </summary>
        /// <param name="openUrl"></param>
        /// <param name="linkUrl"></param>
        public void Init(string openUrl, string linkUrl)
        {
            // The link is stored before delegating because the single-URL path never sets or
            // clears it.
            strLinkUrl = linkUrl;
            Init(openUrl);
        }

        /// <summary>
        /// openUrl에 대한 url주소를 호출 및 초기화, 이미지를 클릭할 경우 linkUrl주소를 호출
        /// </summary>
        /// <param name="openUrl"></param>
        /// <param name="linkUrl"></param>
        public void InitNoOption(string openUrl, string linkUrl)
        {
            strLinkUrl = linkUrl;
            InitNoOption(openUrl);
        }
        
        /// <summary>
        /// 초기화 끝
        /// </summary>
        /// <param name="url"></param>
        /// <param name="isDoNotShowAgain">
        /// false일 경우 우측버튼을 표시하지 않고, 
        /// true일 경우 우측버튼을 표시한다.
        /// </param>
        void Init(string url, bool isDoNotShowAgain)
        {
            strOpenUrl = url;

            // InitParent runs first so this object sits at HudCtrl's origin before InitBottom sets
            // the bottom bar's local y.
            InitParent();

            InitBottom(isDoNotShowAgain);

            InitWebView();
        }

        /// <summary>
        /// 웹뷰에 대한 부모인 HudRoot에 대한 부모 위치 선정
        /// </summary>
        void InitParent()
        {
            // NOTE: 좌우 블랙바를 Upper에 반복해서 그리는 경우를 Disable하기 위함
            var letterBox = NxActorBase.FindObjectByNameBFS(HudCtrl.transform, "LetterBox");
            if (letterBox != null)
            {
                // Kept so DestroyObject can turn the letterbox back on.
                goLetterBox = letterBox.gameObject;
                goLetterBox.SetActive(false);
            }

            // NOTE: HudController 하위에 두어서, 화면에 대한 표시가 HudRoot 설정을 따르도록 한다.
            transform.parent = HudCtrl.transform;
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// 웹뷰에 대한 하단 버튼 UI위치 선정
        /// </summary>
        void InitBottom(bool isVisibleToggle)
        {
            Transform Bottom = NxActorBase.FindObjectByNameBFS(transform, "Bottom");

            if (Bottom == null)
            {
                // With no Bottom child, the toggle stays null and no OK handler is added, so
                // DestroyObject later reports false.
                return;
            }

            // 토글 활성화 설정
            toggleDoNotShowAgain = Bottom.GetComponentInChildren<UIToggle>();
            if (!isVisibleToggle && toggleDoNotShowAgain != null)
            {
                toggleDoNotShowAgain.gameObject.SetActive(false);
            }

            // 확인 버튼에 대한 이벤트 콜백함수 등록
            UIButton btnOk = Bottom.GetComponentInChildren<UIButton>();
            if (btnOk != null)
            {
                // The handler is bound by method name, so onClicked_Exit must keep that name.
                btnOk.onClick.Add(new EventDelegate(this, "onClicked_Exit"));
            }

            // 하단 UI 위치 설정
            UIRoot mhudUIRoot = HudCtrl.GetComponent<UIRoot>();
            if (mhudUIRoot == null)
            {
                // Without a UIRoot the OK button is still wired, but the bar keeps its authored
                // position.
                return;
            }

            Vector3 v = Bottom.transform.localPosition;

            // This keeps the bar's distance from the bottom edge when the active height differs
            // from the design height. With activeHeight 800, manualHeight 640 and y -300, the bar
            // is 20 above the design bottom and moves to -380, still 20 above -400.
            v.y = -((mhudUIRoot.activeHeight * 0.5f) - (v.y + (mhudUIRoot.manualHeight * 0.5f)));
            Bottom.transform.localPosition = v;
        }

        /// <summary>
        /// 웹뷰에 대한 초기화 및 링크
        /// </summary>
        void InitWebView()
        {
            // HACK: 이 스크립트가 올라간 오브젝트에 대한 Panel의 Alpha값을 초기화 시킴
            UIPanel mpanel = GetComponent<UIPanel>();
            if (mpanel != null)
            {
                mpanel.alpha = 1.0f;
            }
            
            if (InitWebViewObj())
            {
                LoadUrl();
            }
            else
            {
                // A missing area, collider or UIRoot ends here: the letterbox comes back, the
                // delegate is told and the object is destroyed.
                DestroyObject();
            }
        }

        public void onClicked_Exit()
        {          
            if (ClosedDelayTime > 0)
            {
				// Clicks during the first half second after the object starts updating are
				// ignored.
				return;
            }

            DestroyObject();
        }

        void DestroyObject()
        {
            if (goLetterBox != null)
            {
                goLetterBox.SetActive(true);
            }

            if (WebViewObjectDestroyDelegate != null)
            {
                // Reports false when the toggle is missing or hidden, otherwise the toggle's
                // checked state.
                WebViewObjectDestroyDelegate(toggleDoNotShowAgain==null?false:
                                             !toggleDoNotShowAgain.gameObject.activeSelf?false:
                                              toggleDoNotShowAgain.value);
            }

            Destroy(gameObject);
        }

        public void AddWebViewObjectDestroyDelegate(VoidDelegateBool func)
        {
            // Replaces any earlier delegate; only one listener is kept.
            WebViewObjectDestroyDelegate = func;
        }
        #endregion

        #region WebView
        bool InitWebViewObj()
        {
            Transform WebViewArea = NxActorBase.FindObjectByNameBFS(transform, "WebViewArea");            
            if (WebViewArea == null)
            {
                return false;
            }

            BoxCollider webViewCollider = WebViewArea.GetComponent<BoxCollider>();            
            if (webViewCollider == null)
            {
                return false;
            }

            UIRoot hudRoot = HudCtrl.GetComponent<UIRoot>();            
            if (hudRoot == null)
            {
                return false;
            }
            
            // This converts the collider's height from HUD units to screen pixels. On a 1080-pixel
            // screen, a 540-unit collider in a 720-unit root gives 810 pixels, so the bottom
            // margin below is 270 pixels, left free for the button bar.
            float manualHeight = UnityEngine.Screen.height * (webViewCollider.size.y / hudRoot.manualHeight);
            
            WebviewObj = gameObject.AddComponent<WebViewObject>();
            WebviewObj.Init(
                msg =>
                {
                    // Every message the page sends comes back here on the Unity side.
                    CallFromJS(msg);
                }
            );
            WebviewObj.SetMargins(0, 0, 0, (int)(UnityEngine.Screen.height - manualHeight));// 크리티컬한 높이 값
            WebviewObj.SetVisibility(true);
            
            return true;
        }

        void LoadUrl()
        {
            // Platforms not listed below load no page, so the view stays empty.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.IPhonePlayer:
                    // On macOS and iOS the page is read as a local file under the data path's
                    // WebPlayerTemplates/unity-webview folder, with strOpenUrl as a relative path.
                    WebviewObj.LoadURL("file://" + Application.dataPath + "/WebPlayerTemplates/unity-webview/" + strOpenUrl);
                    // Defines window.Unity.call after load; it sends a message by briefly adding
                    // an iframe whose src uses the unity: scheme.
                    string js =
                        "window.addEventListener('load', function() {" +
                        "\twindow.Unity = {" +
                        "\t\tcall:function(msg) {" +
                        "\t\t\tvar iframe = document.createElement('IFRAME');" +
                        "\t\t\tiframe.setAttribute('src', 'unity:' + msg);" +
                        "\t\t\tdocument.documentElement.appendChild(iframe);" +
                        "\t\t\tiframe.parentNode.removeChild(iframe);" +
                        "\t\t\tiframe = null;" +
                        "\t\t}" +
                        "\t}}, false);";
                    WebviewObj.EvaluateJS(js);
                    // A second load handler makes any click in the page send "clicked" through
                    // that call.
                    js =
                        "window.addEventListener('load', function() {" +
                        "\twindow.addEventListener('click', function() {" +
                        "\t\tUnity.call('clicked');" +
                        "\t}, false);}, false);";
                    WebviewObj.EvaluateJS(js);
                    break;

                case RuntimePlatform.OSXWebPlayer:
                case RuntimePlatform.WindowsWebPlayer:
                    // Web player builds load the URL directly and route messages through the
                    // parent page's unityWebView.sendMessage, using the parent's jQuery.
                    WebviewObj.LoadURL(strOpenUrl);
                    WebviewObj.EvaluateJS(
                        "parent.$(function() {" +
                        "\twindow.Unity = {" +
                        "\t\tcall:function(msg) {" +
                        "\t\t\tparent.unityWebView.sendMessage('WebViewObject', msg)" +
                        "\t\t}" +
                        "\t};" +
                        "\tparent.$(window).click(function() {" +
                        "\t\twindow.Unity.call('clicked');" +
                        "\t});" +
                        "});");
                    break;

                case RuntimePlatform.Android:
                    // On Android only the click hook is injected; this code defines no
                    // window.Unity here.
                    WebviewObj.LoadURL(strOpenUrl);
                    WebviewObj.EvaluateJS(
                        "window.addEventListener('load', function() {" +
                        "\twindow.addEventListener('click', function() {" +
                        "\t\tUnity.call('clicked');" +
                        "\t}, false);}, false);");
                    break;
            }
        }

        void CallFromJS(string msg)
        {
            // Only the "clicked" message is acted on; any other message is ignored.
            if (msg.Equals("clicked"))
            {
                OnClickedWebView();
            }
        }

        void OnClickedWebView()
        {
            // Without a link URL clicks do nothing; otherwise the link opens at most once until
            // the app is paused and resumed.
            if (string.IsNullOrEmpty(strLinkUrl) || isOpendLinkUrl)
            {
                return;
            }

            isOpendLinkUrl = true;
            Application.OpenURL(strLinkUrl);
        }

        // NOTE: 링크 오픈 후 돌아올 때에 대한 중복 호출부 차단을 위한 flag
        bool isOpendLinkUrl = false;
        void OnApplicationPause(bool status)
        {
            // Leaving the app sets the flag and returning clears it, so the first click after
            // coming back can open the link again.
            isOpendLinkUrl = status;
        }
        #endregion
    }
}

namespace Telnolor.HiddenHeart.GameHUD
{
    /// <summary>
    /// These extensions look up popup buttons by a bit mask of eButtonType values rather than by
    /// exact type.
    /// </summary>
    public static class ButtonObjectHelper
    {
        public static bool TryGetValue(this List<HHPopupMessage.ButtonObject> objs, HHPopupMessage.eButtonType Type, out UIButton button)
        {
            button = null;
            // The enum is cast to its int value and goes through the same mask test.
            return TryGetValue(objs, (int)Type, out button);
        }

        public static bool TryGetValue(this List<HHPopupMessage.ButtonObject> objs, int Type, out UIButton button)
        {
            button = null;
            for (int i = 0, iCount = objs.Count; i < iCount; i++)
            {
                // An entry matches if its type shares any bit with the mask: mask 6 matches types
                // 2 and 4 but not 1. The first match in list order wins.
                if (((int)objs[i].Type & Type) != 0)
                {
                    button = objs[i].Button;
                    return true;
                }
            }

            return false;
        }

        public static bool TryGetValue(this List<HHPopupMessage.ButtonObject> objs, int Type, out List<UIButton> buttons)
        {
            // Always returns a list, empty when nothing matches; the result is true only if the
            // list has entries.
            buttons = new List<UIButton>();
            for (int i = 0, iCount = objs.Count; i < iCount; i++)
            {
                if (((int)objs[i].Type & Type) != 0)
                {
                    buttons.Add(objs[i].Button);
                }
            }

            return buttons.Count != 0 ? true : false;
        }
    }
}
