/*
 * Acts as the root controller of the game HUD. At startup it loads a shared default font, spawns
 * configured helper objects, starts the speed-hack and tamper detectors, preloads sounds and
 * clears stored crash reports. A scene switch is requested by setting NextScene. Update then
 * builds the next scene's objects from the inline _scenePrefabs table or, if the scene is not in
 * that table, from asset-bundle lists. It then destroys the old objects and activates the new ones
 * before updating _curScene. The controller also turns server error responses into popups and
 * opens web views. It handles re-login and session refresh, which end in a switch to the login
 * scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telnolor.Core;
using System.Text;
using CYRATIA.Unity.Client;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.HiddenHeart.Common;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Frontend;
using Telnolor.HiddenHeart.Networks;
using Telnolor.AssetBundleHelper;
using Telnolor.UnityCommon;

namespace Telnolor.HiddenHeart.GameHUD
{
    /// <summary>
    /// scene 변경시 사용
    /// </summary>
    public class HHGameHUDControllerBase : MonoBehaviour
    {
        /// <summary>
        /// 추가적인 필수 오브젝트를 제어하기 위해 준비함
        /// </summary>
        [Serializable]
        public class EssentialObject
        {
            /// <summary>
            /// Becomes the spawned object's name and the key for the existing-object check; when
            /// empty, LoadEssentialObject uses the prefab's name, or _className if there is no
            /// prefab.
            /// </summary>
            public string _objectName;
            /// <summary>
            /// The prefab that gets cloned; when null, LoadEssentialObject creates a blank
            /// GameObject instead.
            /// </summary>
            public GameObject _gameObject;
            /// <summary>
            /// A type name that AttributeExtensions.GetTypeClass resolves and that is added as a
            /// component to the clone or the blank object.
            /// </summary>
            public string _className;
        }
        /// <summary>
        /// The prefab NewMessageBox instantiates; if it is null, NewMessageBox returns null and the
        /// error checks throw NotSupportedException instead of showing a box.
        /// </summary>
        public GameObject _popupMessagePrefab;
		public GameObject GradeSymbolPrefab = null;

		/// <summary>
		/// Read once by LoadEssentialObject, one frame after Start.
		/// </summary>
		[SerializeField]
        public HHGameHUDControllerBase.EssentialObject[] _essentialObjects;

        /// <summary>
        /// game scene 별 필요한 리소스를 정의해서 사용한다.
        /// </summary>
        [SerializeField]
        public GameHudSceneInfo[] _scenePrefabs;

        /// <summary>
        /// The most recent box from HttpResponseErrorCheck; ResponseErrorOKDelegate destroys
        /// whatever this holds when OK is pressed.
        /// </summary>
        private HHPopupMessage _reqErrPopup;

        /// <summary>
        /// When left unassigned, popupRoot fills it in lazily on first use.
        /// </summary>
        [SerializeField]
        private GameObject _popupRoot;

        /// <summary>
        /// Cloned anew by GetWebViewObject for every OpenWebView call; it must carry an
        /// HHCommonWebView component.
        /// </summary>
        public GameObject WebViewPrefab;

        /// <summary>
        /// Returned by the virtual PreLoadSoundLists, which PreLoadAssets reads one frame after
        /// Start.
        /// </summary>
        protected string[] _PreLoadSoundLists;

#region 인스턴스
        private static HHGameHUDControllerBase _instance = null;
        /// <summary>
        /// Returns the cached controller; when the cache is empty it finds the object tagged
        /// HHUIRoot and takes its component, so the result is still null if no such object or
        /// component exists.
        /// </summary>
        public static HHGameHUDControllerBase instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject _instanceObj = GameObject.FindGameObjectWithTag("HHUIRoot");

                    if (_instanceObj != null)
                    {
                        _instance = _instanceObj.GetComponent<HHGameHUDControllerBase>();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Static, so it outlives any one controller; Start fills it only while it is empty or
        /// DefaultFont is unset.
        /// </summary>
        public static Dictionary<string, UnityEngine.Object> FontList = new Dictionary<string, UnityEngine.Object>();
        public static UnityEngine.Object DefaultFont;
#endregion

        /// <summary>
        /// Changes only when a transition finishes, not when it is requested.
        /// </summary>
        protected GAMEHUD_SCENE _curScene;
        public GAMEHUD_SCENE CUR_SCENE { get { return _curScene; } }

        /// <summary>
        /// NONE means idle; any other value makes Update call UpdateSceneChange each frame, makes
        /// sceneChange ignore new requests, and turns off Escape handling until the switch ends.
        /// </summary>
        protected GAMEHUD_SCENE NextScene;
        public GAMEHUD_SCENE NEXT_SCENE { get { return NextScene; } }

        /// <summary>
        /// Seconds of cooldown: GameExitPopup sets it to 1 and Update counts it down, and
        /// OnEscapeButton does nothing while it is above zero.
        /// </summary>
        protected float GameExitPopupDelay = 0f;

        public string EndGameReason { get; set; }

        /// <summary>
        /// The last controller enabled takes the static instance, even over one found earlier by
        /// tag.
        /// </summary>
        void OnEnable()
        {
            _instance = this;
        }

        /// <summary>
        /// Order matters: fonts come first, then two coroutines that start their real work a frame
        /// later, then the detectors, and finally crash reports are cleared at once.
        /// </summary>
        protected virtual void Start()
        {
            if (FontList.Count == 0 || DefaultFont == null)
            {
                // The asset may be a plain Font or a prefab that carries an NGUI UIFont, so both
                // forms are accepted and stored as a UnityEngine.Object.
                UnityEngine.Object font = Resources.Load("Fonts/GodoM");
                if (font != null)
                {
                    if ((font as UnityEngine.Font) != null)
                    {
                        DefaultFont = font;
                    }
                    else
                    {
                        DefaultFont = (font as GameObject).GetComponent<UIFont>();
                    }

                    // Stored under "GodoM" so that a lookup by that name returns the same object
                    // as DefaultFont.
                    FontList["GodoM"] = DefaultFont;
                }
            }

            // Clears any hide flags on the root itself, unlike the essential objects, which are
            // hidden on purpose.
            gameObject.hideFlags = HideFlags.None;

            StartCoroutine(LoadEssentialObject());

            // Speed hack checker 초기화를 시작한다.
            Singleton<HHSpeedHackDetector>.instance.StartSpeedHackDetector();

            // 게임값(골드, 부활티켓 등의 값)들을 위변조 여부를 판별하여 위변조 되어있는 경우 게임을 종료시켜주는 Checker 를 초기화한다.
            Singleton<HHObscuredCheatingDetector>.instance.StartObscuredCheatingDetector();

            StartCoroutine(PreLoadAssets());

            CrashReportCheck();
        }

        /// <summary>
        /// A pending scene change takes priority over Escape, but the exit-popup cooldown counts
        /// down in both cases.
        /// </summary>
        protected virtual void Update()
        {
            if (NextScene != GAMEHUD_SCENE.NONE)
            {
                UpdateSceneChange();
            }
            else
            {
                // In Unity, Escape is also the key the Android back button sends.
                if (Input.GetKeyUp(KeyCode.Escape))
                {
                    OnEscapeButton();
                }
            }

            if (GameExitPopupDelay > 0f)
            {
                // For example, at 60 fps a delay of 1.0 reaches zero after about 60 frames.
                GameExitPopupDelay -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Clears the static only when this is the cached controller, so destroying a second
        /// controller does not clear the first one's slot.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Waits one frame, then handles one entry per frame. It skips entries whose name, prefab
        /// and class are all blank, and entries whose resolved name already matches an active
        /// object. Each object it creates is hidden from the hierarchy and inspector.
        /// </summary>
        IEnumerator LoadEssentialObject()
        {
            yield return null;
            if (_essentialObjects == null)
            {
                yield break;
            }

            for (int i = 0, n = _essentialObjects.Length; i < n; ++i)
            {
                if (_essentialObjects[i]._objectName == string.Empty && _essentialObjects[i]._gameObject == null && string.IsNullOrEmpty(_essentialObjects[i]._className))
                {
                    continue;
                }
                yield return null;

                // Works out the name: for example, {"" , prefab "Audio", "X"} gives "Audio", {"",
                // null, "Mgr"} gives "Mgr", and {"Net", any, any} gives "Net".
                string objName = _essentialObjects[i]._objectName != string.Empty ? _essentialObjects[i]._objectName : (_essentialObjects[i]._gameObject == null ? _essentialObjects[i]._className : _essentialObjects[i]._gameObject.name);
                // GameObject.Find sees only active objects, and this check keeps a second Start,
                // such as one in a later scene, from creating a duplicate.
                if (GameObject.Find(objName) != null)
                {
                    continue;
                }

                GameObject go = null;
                if (_essentialObjects[i]._gameObject != null)
                {
                    go = Instantiate(_essentialObjects[i]._gameObject) as GameObject;
                }
                else
                {
                    go = new GameObject();
                }
                go.name = objName;

                if (!string.IsNullOrEmpty(_essentialObjects[i]._className))
                {
                    // The component type comes from a string, so renaming the class breaks this
                    // lookup without a compile error.
                    go.AddComponent(AttributeExtensions.GetTypeClass(_essentialObjects[i]._className));
                }

                // Hides the object from the hierarchy and inspector and blocks editing there, so
                // it never shows up in editor views.
                go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable;
            }
        }

        /// <summary>
        /// Does nothing during the cooldown or while the loading indicator is active.
        /// </summary>
        protected virtual void OnEscapeButton()
        {
            if (GameExitPopupDelay > 0f || FBLoadingIndicator.instance.isActive)
            { return; }
            GameExitPopup();
        }

        /// <summary>
        /// Works like a toggle: if a quit popup with its close button enabled already exists, this
        /// call destroys it; otherwise it loads and instantiates the FBAppQuitPopup resource. It
        /// reads FBAppQuitPopup.instance right after Instantiate, so that instance must already be
        /// set by then.
        /// </summary>
        public virtual void GameExitPopup(bool isCloseBtn)
        {
            // The cooldown is set first, so it also applies when this call only closes the popup.
            GameExitPopupDelay = 1.0f;
            // Only a popup whose close button is enabled is dismissed here; the server-forced quit
            // popup is built with it disabled.
            if (FBAppQuitPopup.instance != null && FBAppQuitPopup.instance.isEnabledCloseButton)
            {
                Destroy(FBAppQuitPopup.instance.gameObject);
                return;
            }
            var fbAppQuitPopup = Resources.Load("FBAppQuitPopup") as GameObject;
            if (fbAppQuitPopup != null)
            {
                Instantiate(fbAppQuitPopup);
                FBAppQuitPopup.instance.isEnabledCloseButton = isCloseBtn;
                // Each localized string replaces the popup's default text only when the lookup
                // returns a non-empty value.
                string localizedText = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("APP_QUIT_MSG");

                if (!string.IsNullOrEmpty(localizedText))
                {
                    FBAppQuitPopup.instance.LocalText_AppQuitDescription = localizedText;
                }

                localizedText = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("APP_QUIT");
                if (!string.IsNullOrEmpty(localizedText))
                {
                    FBAppQuitPopup.instance.LocalText_AppQuitButton = localizedText;
                }

                localizedText = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("SHOW_TELNOLOR_APPS");
                if (!string.IsNullOrEmpty(localizedText))
                {
                    FBAppQuitPopup.instance.LocalText_OtherAppButton = localizedText;
                }
            }
        }
        /// <summary>
        /// Used by OnEscapeButton; the popup it opens can be closed by pressing Escape again.
        /// </summary>
        public virtual void GameExitPopup()
        {
            GameExitPopup(true);
        }

        /// <summary>
        /// scene이 바뀌기 전의 scene을 가지고 있는다.
        /// </summary>
        private GAMEHUD_SCENE _BeforeScene = GAMEHUD_SCENE.NONE;
        /// <summary>
        /// Only subclasses can write this; it has no effect on the transition logic here.
        /// </summary>
        public GAMEHUD_SCENE BeforeScene {
            get { return _BeforeScene; }
            protected set { _BeforeScene = value; }
        }
        // 사이드 메뉴에서 scene 전환 관련, scene 전환 시 초기화가 필요한 경우 (로비일때는 무조건 초기화)
        protected GAMEHUD_SCENE _BeforeScene_SideMenu = GAMEHUD_SCENE.NONE;
        /// <summary>
        /// An empty virtual hook for subclasses.
        /// </summary>
        public virtual void BeforeSceneChange() { }

        /// <summary>
        /// scene 변동 때 한번만 불리는 함수
        /// </summary>
        HHHUDBase.VoidDelegateVoid CallFuncToSceneChangeBefore = null;
        /// <summary>
        /// Replaces, not appends: a second registration before the next switch discards the first.
        /// The callback runs once, at the start of the next UpdateSceneChange, and is then cleared.
        /// </summary>
        public void AddCallFuncToSceneChangeBefore(HHHUDBase.VoidDelegateVoid func)
        {
            CallFuncToSceneChangeBefore = func;
        }

        /// <summary>
        /// True while UpdateSceneChange_AssetBundle is running; it stops UpdateSceneChange from
        /// starting a second load in the meantime.
        /// </summary>
        bool isAssetBundleLoad = false;
        /// <summary>
        /// Tries the inline _scenePrefabs table first. That path finishes in this frame, so the
        /// current and next scene are updated here. If the scene has no entry, it starts the bundle
        /// coroutine, which updates them when it finishes.
        /// </summary>
        protected virtual void UpdateSceneChange()
        {
            if (isAssetBundleLoad)
            { return; }

            if (CallFuncToSceneChangeBefore != null)
            {
                CallFuncToSceneChangeBefore();
            }
            // Cleared even when it was null, so a callback registered mid-transition is not lost,
            // and one that has already run never runs twice.
            CallFuncToSceneChangeBefore = null;

            bool isLoadDirectory = false;
            isLoadDirectory = UpdateSceneChange_RootLinkPrefab();

            if (!isLoadDirectory)
            {
                // StartCoroutine runs the coroutine up to its first yield at once, so
                // isAssetBundleLoad is already true before the next Update.
                StartCoroutine(UpdateSceneChange_AssetBundle());
            }
            else
            {
                _curScene = NextScene;
                NextScene = GAMEHUD_SCENE.NONE;
            }
        }

        /// <summary>
        /// Takes a map from slot key to asset name for NextScene. It preloads all the asset names
        /// and polls each frame until loading completes. It then builds the objects, destroys the
        /// old ones, waits a frame and activates the new set.
        /// </summary>
        IEnumerator UpdateSceneChange_AssetBundle()
        {
            isAssetBundleLoad = true;
            Dictionary<string, string> SceneAssetInfos = Singleton<HHGameHUDInfo>.instance.GetSceneAssetList(NextScene);
            // With no asset list, the request is dropped: NextScene goes back to NONE and
            // _curScene stays as it was.
            if (SceneAssetInfos == null)
            {
                isAssetBundleLoad = false;
                NextScene = GAMEHUD_SCENE.NONE;
                yield break;
            }
            var loadAssets = new List<string>();
            foreach (var SceneAssetList in SceneAssetInfos.Values)
            {
                loadAssets.Add(SceneAssetList);
            }
            var assetMgr = NxMonoSingleton<HHGameHUDAssetManager>.instance;
            assetMgr.LoadGameHudAssetsPreload(loadAssets);
            // Polls once per frame; until loading reports completion, new scene requests and
            // Escape stay blocked.
            while (!assetMgr.IsLoadCompleted)
            {
                yield return null;
            }

            var nextObjects = new List<GameObject>();
            foreach (var SceneAsset in SceneAssetInfos)
            {
                // The key chooses the align type through HHGameHUDInfo, and the value names the
                // loaded asset.
                var go = LoadSceneObject(assetMgr.asset(SceneAsset.Value), Singleton<HHGameHUDInfo>.instance.GetAlignType(SceneAsset.Key));
                if (go != null)
                {
                    nextObjects.Add(go);
                }
            }

            // 이전 씬 오브젝트 제거
            for (int i = 0, n = _CurSceneObjects.Count; i < n; ++i)
            {
                // Objects reused by LoadSceneObject were already taken out of this list, so they
                // are not destroyed here.
                GameObject.Destroy(_CurSceneObjects[i]);
            }
            _CurSceneObjects.Clear();
            // Destroy takes effect at the end of the frame, so the old objects are gone before the
            // new ones become active.
            yield return null;

            // 다음 씬 오브젝트 활성화
            for (int i = 0, n = nextObjects.Count; i < n; ++i)
            {
                nextObjects[i].SetActive(true);
                _CurSceneObjects.Add(nextObjects[i]);
            }

            _curScene = NextScene;
            NextScene = GAMEHUD_SCENE.NONE;
            isAssetBundleLoad = false;
        }

        #region 씬 전환
        /// <summary>
        /// Uses the first _scenePrefabs entry whose _scene matches NextScene. It returns false when
        /// there is none, which hands the switch to the asset-bundle path. Otherwise it swaps the
        /// objects in the same frame and returns true, even if no prefab produced an object.
        /// </summary>
        protected virtual bool UpdateSceneChange_RootLinkPrefab()
        {
            GameHudSceneInfo nextSceneData = null;
            for (int i = 0, n = _scenePrefabs.Length; i < n; ++i)
            {
                if (_scenePrefabs[i]._scene == NextScene)
                {
                    nextSceneData = _scenePrefabs[i];
                    break;
                }
            }

            if (nextSceneData == null)
            {
                return false;
            }

            List<GameObject> nextObjects = new List<GameObject>();
            for (int i = 0, n = nextSceneData._prefabs.Length; i < n; ++i)
            {
                GameObject go = LoadSceneObject(nextSceneData._prefabs[i]._prefabObject, nextSceneData._prefabs[i]._alignType);
                if (go != null)
                {
                    nextObjects.Add(go);
                }
            }

            // 이전 씬 오브젝트 제거
            for (int i = 0, n = _CurSceneObjects.Count; i < n; ++i)
            {
                GameObject.Destroy(_CurSceneObjects[i]);
            }
            _CurSceneObjects.Clear();

            // 다음 씬 오브젝트 활성화
            for (int i = 0, n = nextObjects.Count; i < n; ++i)
            {
                nextObjects[i].SetActive(true);
                _CurSceneObjects.Add(nextObjects[i]);
            }

            return true;
        }

        /// <summary>
        /// Objects the current HUD scene owns; each is a child of this controller, made or reused
        /// by LoadSceneObject.
        /// </summary>
        protected List<GameObject> _CurSceneObjects = new List<GameObject>();
        /// <summary>
        /// If a current-scene object has the prefab's name, it is taken out of _CurSceneObjects and
        /// returned as it is, keeping its position. Otherwise the prefab is added as an inactive
        /// child placed at AlignPosition plus the prefab's own position. A null prefab gives null.
        /// </summary>
        protected GameObject LoadSceneObject(GameObject Prefab, ALIGN_TYPE alignType)
        {
            if (Prefab == null)
            {
                return null;
            }

            foreach (GameObject go in _CurSceneObjects)
            {
                if (go.name.Equals(Prefab.name))
                {
                    // Changing the list inside the foreach is fine here because the method returns
                    // straight after.
                    _CurSceneObjects.Remove(go);
                    return go;
                }
            }

            Vector3 v = AlignPosition(alignType);

            GameObject newGameObject = NGUITools.AddChild(gameObject, Prefab);
            newGameObject.name = Prefab.name;
            // For example, a prefab at (0,-50,0) with TOP on a 1280x720 root and an orthographic
            // size of 1 ends up at (0,310,0).
            newGameObject.transform.localPosition = v + Prefab.transform.position;

            // Left inactive so that it does not appear until the caller has removed the old
            // scene's objects.
            newGameObject.SetActive(false);

            return newGameObject;
        }


        /// <summary>
        /// The first request wins: later calls are ignored until the current switch ends. Asking
        /// for the current scene still runs a switch, which mostly reuses objects by name.
        /// </summary>
        public virtual void sceneChange(GAMEHUD_SCENE nextScene)
        {
            // 다음 scene으로 넘어가는 동안 UI 입력 제한.
            if (NextScene != GAMEHUD_SCENE.NONE)
                return;

            NextScene = nextScene;
        }
        /// <summary>
        /// Records the scene the side menu was first opened from, and resets it on LOBBY. For
        /// example, LOBBY to A to B keeps LOBBY, and going back to LOBBY clears it to NONE. It
        /// records even if sceneChange then ignores the request.
        /// </summary>
        public virtual void sceneChangeSideMenu(GAMEHUD_SCENE nextScene)
        {
            if (_BeforeScene_SideMenu == GAMEHUD_SCENE.NONE) _BeforeScene_SideMenu = CUR_SCENE;
            if (nextScene == GAMEHUD_SCENE.LOBBY) _BeforeScene_SideMenu = GAMEHUD_SCENE.NONE;
            sceneChange(nextScene);
        }
        #endregion

        #region response

        /// <summary>
        /// 응답패킷에 에러가 있는지 체크함
        /// </summary>
        /// <param name="response"></param>
        /// <returns>true : 에러없음, false : ErrorPopup</returns>
        public bool HttpResponseErrorCheck(APIResponse response)
        {
            return HttpResponseErrorCheck(response, true);
        }
        /// <summary>
        /// Returns true when there is no error or when the fault code is zero or above. A null
        /// response returns false with no popup, as does popup set to false. Code -999 opens a quit
        /// popup with no close button, or falls back to a message-only box. Any other negative code
        /// opens a one-button box whose OK calls ResponseErrorOKDelegate. If no box can be made, it
        /// throws NotSupportedException.
        /// </summary>
        public bool HttpResponseErrorCheck(APIResponse response, bool popup)
        {
            if (response == null) { return false; }

            if (response.Fault.HasError)
            {
                if (response.Fault.Code < 0)
                {
                    if (!popup)
                    {
                        return false;
                    }

                    if (response.Fault.Code == -999)
                    {
                        var fbAppQuitPopup = Resources.Load("FBAppQuitPopup") as GameObject;
                        if (fbAppQuitPopup != null)
                        {
                            Instantiate(fbAppQuitPopup);
                                FBAppQuitPopup fbAPQPopup = FBAppQuitPopup.instance;
                                fbAPQPopup.LocalText_AppQuitDescription = response.Fault.Message;
                                // With the close button off, GameExitPopup will not destroy this
                                // popup, so Escape cannot dismiss it.
                                fbAPQPopup.isEnabledCloseButton = false;

                                string localizedText = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("APP_QUIT");
                                if (!string.IsNullOrEmpty(localizedText))
                                {
                                    FBAppQuitPopup.instance.LocalText_AppQuitButton = localizedText;
                                }

                                localizedText = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("SHOW_TELNOLOR_APPS");
                                if (!string.IsNullOrEmpty(localizedText))
                                {
                                    FBAppQuitPopup.instance.LocalText_OtherAppButton = localizedText;
                                } 
                        }
                        else
                        {
                            _reqErrPopup = NewMessageBox();
                            if (_reqErrPopup != null)
                            {
                                // A message-only box has no OK handler, so the redirect and
                                // re-login logic in ResponseErrorOKDelegate never runs for this
                                // case.
                                _reqErrPopup.Init(response.Fault.Message, (int)HHPopupMessage.eType.ONLYMESSAGE);
                            }
                            else
                            {
                                throw new NotSupportedException(response.Fault.Message);
                            }
                        }
                    }
                    else
                    {
                        _reqErrPopup = NewMessageBox();
                        if (_reqErrPopup != null)
                        {
                            _reqErrPopup.Init(response.Fault.Message, (int)HHPopupMessage.eType.ONEBUTTON);
                            // The handler is bound by its method name as a string, so renaming
                            // ResponseErrorOKDelegate breaks it without a compile error. The code
                            // goes in as a string because the handler parses it back with
                            // int.TryParse.
                            _reqErrPopup.AddDelegate(HHPopupMessage.eButtonType.OK, this, "ResponseErrorOKDelegate", response.Fault.Code.ToString(), response.Fault.RedirectURL);
                        }
                        else
                        {
                            throw new NotSupportedException(response.Fault.Message);
                        }
                    }
                    // Every branch with a negative code ends here with false, whether or not a box
                    // was shown.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 응답패킷에 에러가 있는지 체크함
        /// </summary>
        /// <param name="response"></param>
        /// <returns>true : 에러없음, false : ErrorPopup</returns>
        public bool HttpResponseErrorCheck(JSON response)
        {
            return HttpResponseErrorCheck(response, true);
        }
        /// <summary>
        /// Same branching as the APIResponse overload, but it reads the top-level keys Code,
        /// HasError, Message and RedirectURL, and a null response throws InvalidCastException
        /// instead of returning false.
        /// </summary>
        public bool HttpResponseErrorCheck(JSON response, bool popup)
        {
            if (response == null)
            {
                throw new InvalidCastException();
            }

            int Code = response.ToInt("Code");
            if (response.ToBoolean("HasError") && Code < 0)
            {
                if (!popup)
                {
                    return false;
                }

                if (Code == -999)
                {
                    var fbAppQuitPopup = Resources.Load("FBAppQuitPopup") as GameObject;
                    if (fbAppQuitPopup != null)
                    {
                        Instantiate(fbAppQuitPopup);
                            FBAppQuitPopup fbAPQPopup = FBAppQuitPopup.instance;
                            fbAPQPopup.LocalText_AppQuitDescription = response.ToString("Message");
                            fbAPQPopup.isEnabledCloseButton = false;

                            string localizedText = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("APP_QUIT");
                            if (!string.IsNullOrEmpty(localizedText))
                            {
                                FBAppQuitPopup.instance.LocalText_AppQuitButton = localizedText;
                            }

                            localizedText = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("SHOW_TELNOLOR_APPS");
                            if (!string.IsNullOrEmpty(localizedText))
                            {
                                FBAppQuitPopup.instance.LocalText_OtherAppButton = localizedText;
                            }
                    }
                    else
                    {
                        _reqErrPopup = NewMessageBox();
                        if (_reqErrPopup != null)
                        {
                            _reqErrPopup.Init(response.ToString("Message"), (int)HHPopupMessage.eType.ONLYMESSAGE);
                        }
                        else
                        {
                            throw new NotSupportedException(response.ToString("Message"));
                        }
                    }

                }
                else
                {
                    _reqErrPopup = NewMessageBox();
                    if (_reqErrPopup != null)
                    {
                        _reqErrPopup.Init(response.ToString("Message"), (int)HHPopupMessage.eType.ONEBUTTON);
                        _reqErrPopup.AddDelegate(HHPopupMessage.eButtonType.OK, this, "ResponseErrorOKDelegate", Code.ToString(), response.ToString("RedirectURL"));
                    }
                    else
                    {
                        throw new NotSupportedException(response.ToString("Message"));
                    }
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// A static form that needs no controller instance. For -999 it shows the quit popup; every
        /// other negative code returns false with no message box, and a missing resource also shows
        /// nothing.
        /// </summary>
        public static bool ResponseErrorCheck(JSON response)
        {
            if (response == null)
            {
                throw new System.InvalidCastException();
            }

            int Code = response.ToInt("Code");
            if (response.ToBoolean("HasError") && Code < 0)
            {
                if (Code == -999)
                {
                    var fbAppQuitPopup = Resources.Load("FBAppQuitPopup") as GameObject;

                    if (fbAppQuitPopup != null)
                    {
                        Instantiate(fbAppQuitPopup);

                            FBAppQuitPopup fbAPQPopup = FBAppQuitPopup.instance;
                            fbAPQPopup.LocalText_AppQuitDescription = response.ToString("Message");
                            fbAPQPopup.isEnabledCloseButton = false;

                            string localizedText = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("APP_QUIT");
                            if (!string.IsNullOrEmpty(localizedText))
                            {
                                FBAppQuitPopup.instance.LocalText_AppQuitButton = localizedText;
                            }

                            localizedText = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("SHOW_TELNOLOR_APPS");
                            if (!string.IsNullOrEmpty(localizedText))
                            {
                                FBAppQuitPopup.instance.LocalText_OtherAppButton = localizedText;
                            }
                    }
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// ErrorCode 의 수치에 따라 덮개로서 새로운 행동을함. 어차피 필수 동작.
        /// </summary>
        /// <param name="ErrorCode">파라미터가 delegate 에 종속되어있기 때문에 어쩔수없이 object 상태로 처리.</param>
        /// <param name="RedirectURL"></param>
        public void ResponseErrorOKDelegate(object ErrorCode, object RedirectURL)
        {
            // Code -998 calls ReLogin and -997 calls RefreshSession; any other code takes no
            // action. The redirect is opened whatever the code is, and the box is then destroyed.
            int Code = 0;
            
            // A value that is not a string turns into null, so TryParse fails, Code stays 0 and no
            // action is taken.
            if (int.TryParse(ErrorCode as string, out Code))
            {
                if (Code == -998)
                {
                    ReLogin();
                }
                else if (Code == -997)
                {
                    RefreshSession();
                }
            }

            string RedirectUrl = RedirectURL as string;
            if (!string.IsNullOrEmpty(RedirectUrl))
            {
                Application.OpenURL(RedirectUrl);
            }

            // Destroys whatever _reqErrPopup holds at this moment, which is the last box the error
            // checks created.
            if (_reqErrPopup != null && _reqErrPopup.gameObject != null)
            {
                Destroy(_reqErrPopup.gameObject);
            }
        }
        #endregion

        /// <summary>
        /// Scene 전환 오브젝트의 위치 지정
        /// </summary>
        /// <param name="align"></param>
        /// <returns></returns>
        public Vector3 AlignPosition(ALIGN_TYPE align)
        {
            // Returns the offset from this root to the chosen edge or corner. It uses the UIRoot's
            // manual size, or 1280x720 when there is no UIRoot, and scales by the orthographic
            // size of the first child camera. For example, RIGHT_TOP at 1280x720 with size 1 gives
            // (640,360,0).
            UIRoot root = GetComponent<UIRoot>();
            float screenHeight = root != null ? root.manualHeight : 720;
            float screenWidth = root != null ? root.manualWidth : 1280;
            float camSize = GetComponentInChildren<Camera>().orthographicSize;

            Vector3 v = Vector3.zero;
            switch (align)
            {
                case ALIGN_TYPE.TOP:
                case ALIGN_TYPE.LEFT_TOP:
                case ALIGN_TYPE.RIGHT_TOP:
                    v.y = screenHeight / 2;
                    break;

                case ALIGN_TYPE.BOTTOM:
                case ALIGN_TYPE.LEFT_BOTTOM:
                case ALIGN_TYPE.RIGHT_BOTTOM:
                    v.y = -(screenHeight / 2);
                    break;
            }
            // Scaling comes after the switch, so an axis the align value does not mention stays at
            // zero.
            v.y *= camSize;

            switch (align)
            {
                case ALIGN_TYPE.LEFT:
                case ALIGN_TYPE.LEFT_TOP:
                case ALIGN_TYPE.LEFT_BOTTOM:
                    v.x = -(screenWidth / 2);
                    break;

                case ALIGN_TYPE.RIGHT:
                case ALIGN_TYPE.RIGHT_TOP:
                case ALIGN_TYPE.RIGHT_BOTTOM:
                    v.x = screenWidth / 2;
                    break;
            }
            v.x *= camSize;

            return v;
        }

        /// <summary>
        /// Reads the crash reports Unity has stored, collects their text keyed by time, then
        /// removes them all so they are not read again.
        /// </summary>
        public void CrashReportCheck()
        {
            CrashReport[] reports = CrashReport.reports;
            // A null array is treated the same as no reports.
            int reportCount = reports != null ? reports.Length : 0;
            if (reportCount == 0)
            {
                return;
            }

            Dictionary<string, string> reportTexts = new Dictionary<string, string>();
            for (int i = 0; i < reportCount; i++)
            {
                DateTime reportTime = reports[i].time;
                reportTexts.Add(reportTime.ToString(), reports[i].text);
            }
            CrashReport.RemoveAll();
        }

        /// <summary>
        /// Application.Quit has no effect in the editor, so this does nothing there.
        /// </summary>
        public void CheatDetectedProcess()
        {
            Application.Quit();
        }

        /// <summary>
        /// A serialized value is used directly. Otherwise it defaults to this object, then scans
        /// the direct children for one named PopupRoot, where the last match wins, and caches the
        /// result.
        /// </summary>
        public GameObject popupRoot
        {
            get
            {
                if (_popupRoot == null)
                {
                    _popupRoot = gameObject;
                    for (int i = 0; i < transform.childCount; i++)
                    {
                        if (string.Equals(transform.GetChild(i).name, "PopupRoot"))
                        {
                            _popupRoot = transform.GetChild(i).gameObject;
                        }
                    }
                }
                return _popupRoot;
            }
        }

        /// <summary>
        /// Keeps one message box at a time: an existing HHPopupMessage.instance is reused.
        /// Otherwise the prefab is added under popupRoot, and if that does not set the instance,
        /// the new object is destroyed and null is returned.
        /// </summary>
        public HHPopupMessage NewMessageBox()
        {
            if (_popupMessagePrefab == null)
            {
                return null;
            }

            if (HHPopupMessage.instance == null)
            {
                GameObject popupObject = NGUITools.AddChild(popupRoot, _popupMessagePrefab);
                if (popupObject != null && HHPopupMessage.instance == null)
                {
                    Destroy(popupObject);
                }
            }
            return HHPopupMessage.instance;
        }

        /// <summary>
        /// Creates a new object each call, with no parent. If the prefab has no HHCommonWebView,
        /// the clone is destroyed and null is returned, so the OpenWebView calls do nothing.
        /// </summary>
        public HHCommonWebView GetWebViewObject()
        {
            if (WebViewPrefab == null)
            {
                return null;
            }

            GameObject webViewObject = Instantiate(WebViewPrefab) as GameObject;
            HHCommonWebView webView = webViewObject.GetComponent<HHCommonWebView>();
            if (webView == null)
            {
                Destroy(webViewObject);
            }
            return webView;
        }

        /// <summary>
        /// The OpenWebView overloads call InitNoOption, while the OpenWebViewShowAgainOption
        /// overloads call Init. The close callback is attached after init in both families.
        /// </summary>
        public void OpenWebView(string openUrl)
        {
            HHCommonWebView webView = GetWebViewObject();
            if (webView != null)
            {
                webView.InitNoOption(openUrl);
            }
        }

        public void OpenWebView(string openUrl, string linkUrl)
        {
            HHCommonWebView webView = GetWebViewObject();
            if (webView != null)
            {
                webView.InitNoOption(openUrl, linkUrl);
            }
        }

        public void OpenWebView(string openUrl, HHCommonWebView.VoidDelegateBool closedDelegate)
        {
            HHCommonWebView webView = GetWebViewObject();
            if (webView != null)
            {
                webView.InitNoOption(openUrl);
                webView.AddWebViewObjectDestroyDelegate(closedDelegate);
            }
        }

        public void OpenWebView(string openUrl, string linkUrl, HHCommonWebView.VoidDelegateBool closedDelegate)
        {
            HHCommonWebView webView = GetWebViewObject();
            if (webView != null)
            {
                webView.InitNoOption(openUrl, linkUrl);
                webView.AddWebViewObjectDestroyDelegate(closedDelegate);
            }
        }

        public void OpenWebViewShowAgainOption(string openUrl)
        {
            HHCommonWebView webView = GetWebViewObject();
            if (webView != null)
            {
                webView.Init(openUrl);
            }
        }

        public void OpenWebViewShowAgainOption(string openUrl, string linkUrl)
        {
            HHCommonWebView webView = GetWebViewObject();
            if (webView != null)
            {
                webView.Init(openUrl, linkUrl);
            }
        }

        public void OpenWebViewShowAgainOption(string openUrl, HHCommonWebView.VoidDelegateBool closedDelegate)
        {
            HHCommonWebView webView = GetWebViewObject();
            if (webView != null)
            {
                webView.Init(openUrl);
                webView.AddWebViewObjectDestroyDelegate(closedDelegate);
            }
        }

        public void OpenWebViewShowAgainOption(string openUrl, string linkUrl, HHCommonWebView.VoidDelegateBool closedDelegate)
        {
            HHCommonWebView webView = GetWebViewObject();
            if (webView != null)
            {
                webView.Init(openUrl, linkUrl);
                webView.AddWebViewObjectDestroyDelegate(closedDelegate);
            }
        }

        /// <summary>
        /// Subclasses can override this to supply their own startup sound list; the base returns
        /// _PreLoadSoundLists.
        /// </summary>
        protected virtual string[] PreLoadSoundLists
        {
            get { return _PreLoadSoundLists; }
        }

        /// <summary>
        /// Reads the list one frame after Start, so a value set later in that same frame is still
        /// used; null or empty skips loading.
        /// </summary>
        IEnumerator PreLoadAssets()
        {
            yield return null;
            if (PreLoadSoundLists == null || PreLoadSoundLists.Length == 0)
            {
                yield break;
            }
            NxSingleton<NxSoundAssetManager>.instance.LoadSoundAssetsStartup(PreLoadSoundLists);
        }

        /// <summary>
        /// Subclasses can override this; the base version goes straight to the login scene.
        /// </summary>
        public virtual void ReLogin()
        {
            ChangeSceneToLogin();
        }

        /// <summary>
        /// With no session ID (0), it goes straight to login; otherwise it asks the shared HTTP
        /// client for a new session.
        /// </summary>
        public void RefreshSession()
        {
            if (HHHttpClient.SessionID == 0L)
            {
                ChangeSceneToLogin();
            }
            else
            {
                // Set before the request so that the reply reaches RefreshSessionDelegate; this
                // replaces any delegate the shared client held before.
                NxSingleton<HHHttpClient>.instance.ResponseDelegate = RefreshSessionDelegate;
                NxSingleton<HHHttpClient>.instance.ReqRefreshSessionExternal();
            }
        }

        /// <summary>
        /// A reply with HasError set in Fault, or with a SessionID of 0, counts as a failure and
        /// leads to login. Otherwise the new session ID is stored and the refresh time is stamped
        /// in UTC.
        /// </summary>
        private void RefreshSessionDelegate(StringBuilder IncomingData)
        {
            JSON response = new JSON(IncomingData.ToString());
            JSON fault = response["Fault"] as JSON;
            long sessionID = response.ToLong("SessionID");
            if (fault.ToBoolean("HasError") || sessionID == 0L)
            {
                // Tests the type of the static instance, not of this object, to choose between the
                // overridable ReLogin and a direct login switch.
                if ((instance as HHFrontendController) != null)
                {
                    ReLogin();
                }
                else
                {
                    ChangeSceneToLogin();
                }
            }
            else
            {
                HHHttpClient.SessionID = sessionID;
                NxSingleton<HHNetworkPlayer>.instance.RefreshSessionTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Shows the loading indicator and clears the network player first. If the current scene's
        /// enum value is below 6, it switches the HUD to LOGIN through sceneChange, which is
        /// ignored while another switch is pending. Otherwise it records LOGIN as the return scene
        /// and loads level 2.
        /// </summary>
        public void ChangeSceneToLogin()
        {
            FBLoadingIndicator.instance.Play();
            NxSingleton<HHNetworkPlayer>.instance.Clear();
            if ((int)CUR_SCENE < 6)
            {
                sceneChange(GAMEHUD_SCENE.LOGIN);
            }
            else
            {
                NxSingleton<HHNetworkPlayer>.instance.FrontendReturnScene = GAMEHUD_SCENE.LOGIN;
                NxSingleton<NxWorldInfo>.instance.LoadLevel(2, false);
            }
        }
	}
}
