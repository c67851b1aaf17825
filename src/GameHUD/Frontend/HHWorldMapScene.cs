/*
 * Drives the world map screen: a horizontal strip of theme panels (ThemeObjects), each MapWidth
 * wide, which ThemeMovingTween slides under trMapObjRoot, plus a running total of clear scores.
 * Start lays out the panels, picks the theme to open first, fills the score labels and may show a
 * rate-the-app dialog. Each HHWorldMapSceneTheme reports through AddScore and ThemeInitComplete,
 * and paging is refused until every theme has reported. A page change runs in stages: the old
 * theme's tweeners reverse, DelegateFinishedDeactive starts the slide, OnFinished_TweenMove
 * enables the new theme, and DelegateFinishedActive clears the busy flag.
 */
using UnityEngine;
using System.Collections.Generic;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Helper.GameAnalytics;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHWorldMapScene : HHFrontendBase
    {
        #region public members
        #region private members
        /// <summary>
        /// Set in Awake and cleared in OnDestroy. Themes reach the scene through instance, so it is
        /// null outside this scene's lifetime.
        /// </summary>
        private static HHWorldMapScene _instance = null;
        #endregion private members
        
        /// <summary>
        /// Read-only access to MapWidth, which InitWorldMap replaces with the tween widget's width.
        /// </summary>
        public float _MapWidth
        {
            get
            {
                return MapWidth;
            }
        }

        public static HHWorldMapScene instance
        {
            get{return _instance;}
        }
        
        #region Unity Methods
        // Use this for initialization
        void Awake()
        {
            _instance = this;
            HHGameAnalyticsHelper.LogScreen(this.GetType().Name);
        }

        void OnDestroy()
        {
            // The player's current stage is cleared on leaving the map only while EnterGameToken
            // is 0; otherwise it is kept.
            if (NetworkPlayer != null && CYRATIA.Unity.Client.HHHttpClient.EnterGameToken == 0)
            {
                NetworkPlayer.SetCurrentStage(null);
            }
            _instance = null;
        }
        
        // Use this for initialization
        void Start()
        {
            // InitWorldMap sets CurThemeIndex, so ButtonEnabled has to run after it to disable the
            // right paging buttons.
            InitWorldMap();

            // Ends with AddScore(0). Because AddScore accumulates, scores that themes have already
            // added stay in the total.
            InitScore();
            
            ButtonEnabled();

            DisabledLoadingObject();

            // The dialog appears only when the stored state is View and all five texts exist. If
            // any text is missing, nothing is shown and the state stays View.
            if (Singleton<HHPlayerSetting>.instance.RateMyApp == HHPlayerSetting.RateMyAppState.View)
            {
                HHLocalizedTextArchetype Title = ArchetypeDataMgr.GetLocalizedText("RATE_APP_TITLE");
                HHLocalizedTextArchetype Message = ArchetypeDataMgr.GetLocalizedText("RATE_APP_DESCRIPTION");
                HHLocalizedTextArchetype BtnLater = ArchetypeDataMgr.GetLocalizedText("RATE_APP_LATER");
                HHLocalizedTextArchetype BtnNo = ArchetypeDataMgr.GetLocalizedText("RATE_APP_NO");
                HHLocalizedTextArchetype BtnOk = ArchetypeDataMgr.GetLocalizedText("RATE_APP_OK");

                if (Title != null && Message != null && BtnLater != null && BtnNo != null && BtnOk != null)
                {
                    // The captions are kept so OnClickedRateMyApp can map the clicked caption back
                    // to its position: 0 later, 1 no, 2 ok.
                    RateMyAppButtons = new string[] { BtnLater.TextValue, BtnNo.TextValue, BtnOk.TextValue };
                    NPBinding.UI.ShowAlertDialogWithMultipleButtons(Title.TextValue,
                        Message.TextValue, RateMyAppButtons, OnClickedRateMyApp);
                }
            }
        }
        
        // Update is called once per frame
        void Update()
        {
            // Visibility is recomputed every frame only during a slide; otherwise it is set once,
            // when all themes finish init.
            if (isChangingMap)
            {
                SetActiveMapObject();
            }
        }

        private string[] RateMyAppButtons;
        void OnClickedRateMyApp(string ClickedButton)
        {
            // Matching is by caption text, so with two equal captions the first wins, and an
            // unmatched caption changes nothing.
            for (int i = 0; i < RateMyAppButtons.Length; ++i)
            {
                if (RateMyAppButtons[i].Equals(ClickedButton))
                {
                    switch (i)
                    {
                        case 0:
                            Singleton<HHPlayerSetting>.instance.RateMyApp = HHPlayerSetting.RateMyAppState.Later;
                            break;
                        case 1:
                            Singleton<HHPlayerSetting>.instance.RateMyApp = HHPlayerSetting.RateMyAppState.Cancel;
                            break;
                        case 2:
                            Singleton<HHPlayerSetting>.instance.RateMyApp = HHPlayerSetting.RateMyAppState.Complete;
                            // Only the OK choice opens the store page, using the store identifier
                            // from the native plugin settings.
                            NPBinding.Utility.OpenStoreLink(VoxelBusters.NativePlugins.NPSettings.Application.StoreIdentifier);
                            break;
                    }
                    break;
                }
            }
        }
        #endregion
        #endregion public members

        #region HH_MapMovingEvent
        // init method
        private void InitWorldMap()
        {
            //mapWidth 
            UIWidget localwidget = ThemeMovingTween.gameObject.GetComponent<UIWidget>();
            // MapWidth keeps its 1044 default if the tween object has no UIWidget.
            if (localwidget != null)
            {
                MapWidth = localwidget.width;
            }
            
            FirstOpenStageType = StageType.Normal;

            // A pending stage on the network player takes precedence: its theme opens first and
            // its ready popup is shown at once.
            if (NetworkPlayer.CurrentStage != null && NetworkPlayer.CurrentStage.StageInfo != null)
            {
                FirstOpenStageType = (StageType)NetworkPlayer.CurrentStage.StageInfo.StageType;
                OpenReadyPopup(NetworkPlayer.CurrentStage.StageInfo);
            }
            else if (NetworkPlayer.CurrentStage != null &&
                     NetworkPlayer.CurrentStage.CurrentStageType >= StageType.Normal &&
                     NetworkPlayer.CurrentStage.CurrentStageType <= StageType.Theme10)
            {
                FirstOpenStageType = NetworkPlayer.CurrentStage.CurrentStageType;
                // A stored type in the Normal..Theme10 range is used once, then reset to Unknown.
                NetworkPlayer.CurrentStage.CurrentStageType = StageType.Unknown;
            }
            else
            {
                // Otherwise the theme of the stage after the player's normal-scenario progress
                // opens, falling back to the progress stage's own theme when GetNextStageInfo
                // returns null.
                cgt_StageInfo NextStageInfo = HHGameHUDHelper.GetNextStageInfo(
                    NetworkPlayer.GamePlayInfo.ScenarioNormalStageInfo.ProgressStageType,
                    NetworkPlayer.GamePlayInfo.ScenarioNormalStageInfo.ProgressStageSeq, 1);
                if (NextStageInfo != null)
                {
                    FirstOpenStageType = (StageType)NextStageInfo.StageType;
                }
                else
                {
                    FirstOpenStageType = (StageType)NetworkPlayer.GamePlayInfo.ScenarioNormalStageInfo.ProgressStageType;
                }
            }

            //Set Location
            for (int i = 0; i < ThemeObjects.Count; ++i)
            {
                // Falls back to the component on root when no theme was assigned in the inspector.
                if (ThemeObjects[i].theme == null)
                {
                    ThemeObjects[i].theme = ThemeObjects[i].root.GetComponent<HHWorldMapSceneTheme>();
                }
                // Panel i sits at x = MapWidth * i; with 1044-wide panels, index 2 is at 2088.
                Vector3 KeepRigans = Vector3.right * (this.MapWidth * i);
                ThemeObjects[i].Location = KeepRigans;
                // Cached for SetActiveMapObject's range test.
                ThemeObjects[i].LocationX = KeepRigans.x;
                bool isOpenLocation = ThemeObjects[i].type == FirstOpenStageType;
                
                UITweener[] Tweeners = ThemeObjects[i].theme.ActiveTweeners;
                for (int j = 0; j < Tweeners.Length; ++j)
                {
                    // On the opening theme every tweener jumps to its end (factor 1) so the theme
                    // shows as already entered. Position tweens get the slot as their end, with
                    // from keeping only its own y.
                    if (isOpenLocation)
                    {
                        Tweeners[j].tweenFactor = 1;
                        if (Tweeners[j] is TweenPosition)
                        {
                            ThemeObjects[i].root.transform.localPosition = KeepRigans;
                            (Tweeners[j] as TweenPosition).to = KeepRigans;
                            // Only y of from is kept while x and z come from the slot, so the
                            // enter motion is purely vertical.
                            KeepRigans.y = (Tweeners[j] as TweenPosition).from.y;
                            (Tweeners[j] as TweenPosition).from = KeepRigans;
                        }
                    }
                    else
                    {
                        // Other themes are put at their tweeners' start state (position at the
                        // slot x with from.y, scale and alpha at from) so PlayForward can animate
                        // them in.
                        if (Tweeners[j] is TweenPosition)
                        {
                            (Tweeners[j] as TweenPosition).to = KeepRigans;
                            KeepRigans.y = (Tweeners[j] as TweenPosition).from.y;
                            (Tweeners[j] as TweenPosition).from = KeepRigans;
                            ThemeObjects[i].root.transform.localPosition = KeepRigans;
                        }
                        else if (Tweeners[j] is TweenScale)
                        {
                            ThemeObjects[i].root.transform.localScale = (Tweeners[j] as TweenScale).from;
                        }
                        else if (Tweeners[j] is TweenAlpha)
                        {
                            localwidget = ThemeObjects[i].root.GetComponent<UIWidget>();
                            if (localwidget != null)
                            {
                                localwidget.alpha = (Tweeners[j] as TweenAlpha).from;
                            }
                        }
                    }
                }

                if (isOpenLocation)
                {
                    this.CurThemeIndex = i;
                    // Shifts the root left so the opening panel fills the view; index 2 gives x =
                    // -2088.
                    this.trMapObjRoot.localPosition = Vector3.left * (this.MapWidth * i);
                }
            }

            //설정해주기
            HHWorldMapSceneTheme.DelegateFinishedDeactive = Delegate_FinishedDeactive;
            // These delegates are static, so the scene that ran InitWorldMap last receives every
            // theme's tween callbacks.
            HHWorldMapSceneTheme.DelegateFinishedActive = Delegate_FinishedAactive;
        }

        public void ThemeInitComplete()
        {
            ++InitCompleteCount;
            // Each theme calls this once at the end of its Start. When the count reaches
            // ThemeObjects.Count, panels are shown by view range and paging is unlocked.
            if (InitCompleteCount >= ThemeObjects.Count)
            {
                SetActiveMapObject();
            }
        }
        #endregion
        #region HH_Score

        #region HH_ScoreData
        /// <summary>
        /// Clear-grade scores are read lazily from fixed game data and cached statically. If a key
        /// is missing, the fallbacks 3, 2 and 1 apply and the lookup is retried on the next read.
        /// </summary>
        private static cgt_GameFixedData ClearScoreData_Gold = null;
        public static int ClearScore_Gold
        {
            get
            {
                if (ClearScoreData_Gold == null)
                {
                    ClearScoreData_Gold = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("ClearGradeScore_Gold");
                }
                return ClearScoreData_Gold == null ? 3 : ClearScoreData_Gold.IntValue;
            }
        }

        private static cgt_GameFixedData ClearScoreData_Silver = null;
        public static int ClearScore_Silver
        {
            get
            {
                if (ClearScoreData_Silver == null)
                {
                    ClearScoreData_Silver = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("ClearGradeScore_Silver");
                }
                return ClearScoreData_Silver == null ? 2 : ClearScoreData_Silver.IntValue;
            }
        }

        private static cgt_GameFixedData ClearScoreData_Copper = null;
        public static int ClearScore_Copper
        {
            get
            {
                if (ClearScoreData_Copper == null)
                {
                    ClearScoreData_Copper = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("ClearGradeScore_Copper");
                }
                return ClearScoreData_Copper == null ? 1 : ClearScoreData_Copper.IntValue;
            }
        }
        #endregion
        #region Reference

        public HHUILabel lblScore = null;

        public HHUILabel lblScore_Gold = null;

        public HHUILabel lblScore_Silver = null;

        public HHUILabel lblScore_Copper = null;
        #endregion

        private string _strTotalScoreText = string.Empty;
        /// <summary>
        /// The format is cached after the first successful lookup. When the text is missing, "{0}"
        /// is returned without caching, so the label shows only the number and later reads retry.
        /// </summary>
        private string strTotalScoreText
        {
            get
            {
                if (string.IsNullOrEmpty(_strTotalScoreText))
                {
                    HHLocalizedTextArchetype Text = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText("CLEAR_GRADE_TOTAL_SCORE");
                    if (Text == null)
                    {
                        return "{0}";
                    }
                    _strTotalScoreText = Text.TextValue;
                }
                return _strTotalScoreText;
            }
        }

        private int TotalScore = 0;

        private void InitScore()
        {
            // Each grade label shows its score through CLEAR_GRADE_SCORE, or as the bare number
            // when that text is missing.
            HHLocalizedTextArchetype Format = ArchetypeDataMgr.GetLocalizedText("CLEAR_GRADE_SCORE");
            if (Format != null)
            {
                lblScore_Gold.text = string.Format(Format.TextValue, ClearScore_Gold);
                lblScore_Silver.text = string.Format(Format.TextValue, ClearScore_Silver);
                lblScore_Copper.text = string.Format(Format.TextValue, ClearScore_Copper);
            }
            else
            {
                lblScore_Gold.text = ClearScore_Gold.ToString();
                lblScore_Silver.text = ClearScore_Silver.ToString();
                lblScore_Copper.text = ClearScore_Copper.ToString();
            }
            
            // Refreshes the total label without changing TotalScore.
            AddScore(0);
        }
        
        public void AddScore(int AddScore)
        {
            // Only grows; each theme adds its ThemeTotalScore once from its Start.
            TotalScore += AddScore;
            lblScore.text = string.Format(strTotalScoreText, TotalScore);
        }
        #endregion
        
        #region Values
        /// <summary>
        /// True from StartMapChanging until OnFinished_TweenMove. While it is set, clicks retarget
        /// the running slide and Update keeps refreshing panel visibility.
        /// </summary>
        private bool isChangingMap = false;

        /// <summary>
        /// True while the new theme's enter tweeners play, from OnFinished_TweenMove until
        /// DelegateFinishedActive; paging is refused meanwhile.
        /// </summary>
        private bool isActivating = false;

        /// <summary>
        /// True while the old theme's exit tweeners play, so further clicks only move the index
        /// instead of disabling a theme again.
        /// </summary>
        private bool isDeactivating = false;

        private int InitCompleteCount = 0;

        /// <summary>
        /// Inspector entry pairing a panel root with its theme. Setting isActive calls SetActive
        /// only when the value changes.
        /// </summary>
        [System.Serializable]
        public class ThemeObject
        {
            public Transform root;
            public HHWorldMapSceneTheme theme;
            [System.NonSerialized]public float LocationX;
            /// <summary>
            /// Starts true, so a first assignment of true does not call SetActive.
            /// </summary>
            private bool _isActive = true;

            public StageType type
            {
                get
                {
                    // Needs theme to be set; InitWorldMap fills it before reading type.
                    return theme.type;
                }
            }

            public Vector3 Location
            {
                get
                {
                    return root.localPosition;
                }
                set
                {
                    root.localPosition = value;
                }
            }

            public bool isActive
            {
                get { return _isActive; }
                set
                {
                    if (_isActive != value)
                    {
                        _isActive = value;
                        root.gameObject.SetActive(value);
                    }
                }
            }
        }
        public List<ThemeObject> ThemeObjects;
        private int CurThemeIndex = 0;
        public UIButton btnBefore;
        public UIButton btnNext;
        public Transform trMapObjRoot;
        public TweenPosition ThemeMovingTween;
        public GameObject ReadyPopupPrefab;
        #endregion
        /// <summary>
        /// Base slide time; StartMapChanging lengthens it when it interrupts a slide.
        /// </summary>
        public float defaultMovingDuration = 0.2f;

        /// <summary>
        /// Default panel width, replaced in InitWorldMap when the tween object has a UIWidget.
        /// </summary>
        private float MapWidth = 1044;
        [System.NonSerialized]
        public StageType FirstOpenStageType = StageType.Normal;

        #region HH_MapMovingMethods

        public void OnClicked_BeforeStage()
        {
            if (InitCompleteCount < ThemeObjects.Count)
                return;
            // Refused while the new theme is still entering, or when already at the first theme.
            if (isActivating || CurThemeIndex <= 0)
                return;

            // Only the first click of a sequence starts the exit tweeners; during an exit or a
            // slide, clicks just move the index.
            if (!isChangingMap && !isDeactivating)
            {
                isDeactivating = true;
                ThemeObjects[CurThemeIndex].theme.isEnabled = false;
            }

            --this.CurThemeIndex;
            ButtonEnabled();
            
            // A running slide is restarted toward the new index. Otherwise the slide starts in
            // Delegate_FinishedDeactive once the exit tweeners end.
            if (isChangingMap)
            {
                StartMapChanging();
            }
        }

        public void OnClicked_NextStage()
        {
            if (InitCompleteCount < ThemeObjects.Count)
                return;

            if (isActivating || CurThemeIndex >= ThemeObjects.Count)
                return;

            if (!isChangingMap && !isDeactivating)
            {
                isDeactivating = true;
                ThemeObjects[CurThemeIndex].theme.isEnabled = false;
            }

            ++this.CurThemeIndex;
            ButtonEnabled();
            
            if (isChangingMap)
            {
                StartMapChanging();
            }
        }

        public void OnFinished_TweenMove()
        {
            // When the slide ends, the theme at CurThemeIndex plays its enter tweeners, and
            // isActivating blocks paging until they finish.
            ThemeObjects[CurThemeIndex].theme.isEnabled = true;
            isActivating = true;
            isChangingMap = false;
        }

        public void Delegate_FinishedDeactive()
        {
            isDeactivating = false;
            // The exit tweeners have ended, so the slide toward CurThemeIndex begins.
            StartMapChanging();
        }

        public void Delegate_FinishedAactive()
        {
            isActivating = false;
        }
        #endregion HH_MapMovingMethods

        #region HH_MapMovingPrivateMethods
        private void ButtonEnabled()
        {
            if (CurThemeIndex == 0)
            {
                btnBefore.isEnabled = false;
            }
            else
            {
                btnBefore.isEnabled = true;
            }

            // Next is disabled on the last theme; with 3 themes, that is index 2.
            if (ThemeObjects.Count - 1 == CurThemeIndex)
            {
                btnNext.isEnabled = false;
            }
            else
            {
                btnNext.isEnabled = true;
            }
        }
        
        private void StartMapChanging()
        {
            isChangingMap = true;
            // The slide starts from the root's current position, so a restarted slide continues
            // from where the last one stopped.
            ThemeMovingTween.from = ThemeMovingTween.transform.localPosition;
            ThemeMovingTween.to = Vector3.left * (this.MapWidth * CurThemeIndex) ;
            // Uses the previous run's factor: factor 1 gives 0.2 s with the default, and factor
            // 0.25 gives 0.2 * 1.75 = 0.35 s.
            ThemeMovingTween.duration = defaultMovingDuration * (2 - ThemeMovingTween.tweenFactor);
            // Reset so PlayForward covers the whole from-to range.
            ThemeMovingTween.tweenFactor = 0;
            ThemeMovingTween.PlayForward();
        }

        public void OpenReadyPopup(cgt_StageInfo StageInfo)
        {
            // Does nothing without a prefab or a stage. The popup gets its stage through the
            // static HHReadyPopup.StageInfo, assigned right after the popup object is added.
            if (ReadyPopupPrefab == null || StageInfo == null)
            {
                return;
            }
            NGUITools.AddChild(gameObject,ReadyPopupPrefab);
            HHReadyPopup.StageInfo = StageInfo;
        }

        private void SetActiveMapObject()
        {
            // The view centre is the negated root x, and panels within one width minus a 20-unit
            // margin stay active. With root x -1044 and width 1044 the range is (20, 2068), so
            // only the panel at 1044 stays active and those at 0 and 2088 do not.
            float CurMapPos = -1 * trMapObjRoot.localPosition.x;
            float MinX = CurMapPos - this.MapWidth + 20;
            float MaxX = CurMapPos + this.MapWidth - 20;
            for (int i = 0, icount = ThemeObjects.Count; i < icount; ++i)
            {
                ThemeObjects[i].isActive = (ThemeObjects[i].LocationX > MinX && ThemeObjects[i].LocationX < MaxX);
            }
        }
        #endregion
    }
}
