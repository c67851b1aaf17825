/*
 * Shows the player's arena standing and a scrolling ranking list fetched from the server. Start
 * marks the scene initialized, builds a pool of row objects from the children of ScrollRoot's
 * first child, and requests standby arena data with StandbyArenaGameDelegate as the response
 * handler. The response fills PlayerRanking and the league and total lists. SetArenaInfo then
 * writes the header labels and ResetScrollItem lays out the rows. Only rows whose index lies in
 * the visible range take a pooled object, and Update recycles rows as the view scrolls. The tab
 * toggle switches ActiveRanking between the two lists and rebuilds the rows.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using static CYRATIA.Unity.Client.HHProtocol;
using Newtonsoft.Json;
using System.Collections.Generic;
using Telnolor.HiddenHeart;
using Telnolor.Core;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.UnityCommon;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHArenaSceneRanking : HHFrontendBase
    {
        public enum RankingType
        {
            League,
            Total,
        }

        private RankingType CurRankingType;
        protected List<OwnedCharInfo> ReadyPawnsList = new List<OwnedCharInfo>();
        
        // Ranking
        private PlayerRankInfo PlayerRanking;
        private List<RankInfo> LeagueRanking = new List<RankInfo>();
        private List<RankInfo> TotalRanking = new List<RankInfo>();
        /// <summary>
        /// The list every row, count and container height is drawn from, chosen by the current tab.
        /// </summary>
        private List<RankInfo> ActiveRanking { get { return (CurRankingType == RankingType.League) ? LeagueRanking : TotalRanking; } }

        // UI
        private bool isInitialized;
        public HHUILabel lblArenaScore;
        public HHUILabel lblLeague;
        public HHUILabel lblLeagueRanking;
        public HHUILabel lblTotalRanking;
        public HHUILabel lblWinningStreak;
        public HHUILabel lblArenaPoint;
        public UILabel lblCurRanking;
        public UITexture texUserPortrait;
        public UILabel lblUserInfo;
        public UILabel lblArenaScore_List;
        public UILabel lblBattlePower;
        /// <summary>
        /// Row height, and the unit for turning positions into row indexes. It stays 0 until
        /// InitScrollItem sets it, and the index divisions need it to be non-zero.
        /// </summary>
        private float ScrollItemGap = 0f;
        private float ScrollSizeHeight = 0f;
        private Texture texEmpty;
        public Transform ScrollRoot;
        /// <summary>
        /// Last scroll top seen by UpdateScroll, so frames where the list has not moved do no work.
        /// </summary>
        private float OldScrollRectTop;
        /// <summary>
        /// Rows being shown, each with the data index it displays. DisableObject is the pool of
        /// hidden rows, and rows move between the two lists rather than being created or destroyed.
        /// </summary>
        private List<RankingOjbect> EnableObject = new List<RankingOjbect>();
        private List<RankingOjbect> DisableObject = new List<RankingOjbect>();
        public class RankingOjbect
        {
            public GameObject root;
            public HHUILabel lblRanking;
            public UITexture texIcon;
            public HHUILabel lblUserInfo;
            public UILabel lblArenaScore;
            public HHUILabel lblBattlePower;
            public int index;
            public Vector3 Location { get { if (root == null) { return Vector3.zero; } return root.transform.localPosition; } set { if (root == null) { return; } root.transform.localPosition = value; } }
        }
        private HHLocalizedTextArchetype LocalData_ArenaScore;
        private UIWidget widgetScrollRoot;
        private UIScrollView scrollView;
        private UIPanel scrollPanel;

        private void OnEnable()
        {
            // On the first enable this runs before Start, while isInitialized is still false. Only
            // later re-enables with data already received refresh the display.
            if (isInitialized && PlayerRanking != null)
            {
                ResetScrollItem();
                SetArenaInfo();
            }
        }

        void Start()
        {
            isInitialized = true;
            InitScrollList();
            // The handler is registered before the request is sent so the reply has somewhere to
            // go.
            HttpClient.IEnumeratorResponseDelegate = StandbyArenaGameDelegate;
            HttpClient.ReqStandbyArenaGame();
        }

        void Update()
        {
            if (isInitialized)
            {
                UpdateScroll();
            }
        }
        private IEnumerator StandbyArenaGameDelegate(StringBuilder IncomingData)
        {
            // Clearing the handler first makes it run once per request.
            HttpClient.IEnumeratorResponseDelegate = null;

            StandbyArenaGameResponse response = JsonConvert.DeserializeObject<StandbyArenaGameResponse>(IncomingData.ToString());
            // If the HUD controller is missing or the response fails the error check, nothing is
            // stored and the previous ranking data stays.
            if (HudCtrl == null || HudCtrl.HttpResponseErrorCheck(response) == false) { yield break; }
            
            PlayerRanking = response.PlayerRank;
            LeagueRanking = response.LeageRank;
            TotalRanking = response.TotalRank;

            // Data is stored even while hidden, so OnEnable can display it when the scene is shown
            // again.
            if (gameObject.activeSelf == false) { yield break; }
            ResetScrollItem();
            SetArenaInfo();
            yield break;
        }

        public void OnClickedTap(UIToggle tgl)
        {
            RankingType Type = RankingType.League;
            // Only a toggle that is turning on and whose name lacks "League" selects Total. A
            // toggle named "TabTotal" turning on gives Total, and any toggle turning off gives
            // League.
            if (tgl.value == true && tgl.name.Contains(RankingType.League.ToString()) == false) { Type = RankingType.Total; }
            if (CurRankingType == Type) { return; }
            CurRankingType = Type;

            if (isInitialized)
            {
                ResetScrollItem();
                SetRanking();
            }
        }

        private void SetArenaInfo()
        {
            // A league value of 0 is replaced by 10 before being cast to ArenaLeague. The enum
            // name then forms the text key "ARENA_LEAGUE_<name>".
            HHLocalizedTextArchetype data = ArchetypeDataMgr.GetLocalizedText(string.Format("ARENA_LEAGUE_{0}", ((ArenaLeague)((PlayerRanking.Leage == 0) ? 10 : PlayerRanking.Leage)).ToString()));
            if (data != null)
            {
                lblLeague.text = data.TextValue;
            }

            if (LocalData_ArenaScore == null)
            {
                LocalData_ArenaScore = ArchetypeDataMgr.GetLocalizedText("NUM_SCORE");
            }

            if (LocalData_ArenaScore != null)
            {
                lblArenaScore.text = string.Format(LocalData_ArenaScore.TextValue, PlayerRanking.RankPoint);
                // The list header repeats the same formatted score text.
                lblArenaScore_List.text = lblArenaScore.text;
            }

            data = ArchetypeDataMgr.GetLocalizedText("RANKING_AND_PERCENT");
            if (data != null)
            {
                lblLeagueRanking.text = string.Format(data.TextValue, PlayerRanking.LeageRanking, PlayerRanking.LeageHigherPercentage);
                lblTotalRanking.text = string.Format(data.TextValue, PlayerRanking.TotalRanking, PlayerRanking.TotalHigherPercentage);
            }

            data = ArchetypeDataMgr.GetLocalizedText("NUM_WIN");
            if (data != null)
            {
                lblWinningStreak.text = string.Format(data.TextValue, PlayerRanking.WinningStreak);
            }

            UserInfoData TempUserInfo = NetworkPlayer.UserInfo;
            cgt_UserPortraitInfo TempUserPortrait = ArchetypeDataMgr.GetUserPortraitInfo(TempUserInfo.Portrait);
            // With no portrait record, the raw portrait id goes to SetPortrait. Otherwise
            // SetUserPortrait gets the thumbnail name, or the record's UID as text when the
            // thumbnail is empty.
            if (TempUserPortrait == null)
            {
                NxSingleton<HHGameHUDHelper>.instance.SetPortrait(TempUserInfo.Portrait, ref texUserPortrait);
            }
            else
            {
                NxSingleton<HHGameHUDHelper>.instance.SetUserPortrait(string.IsNullOrEmpty(TempUserPortrait.ThumbImg) ? TempUserPortrait.UID.ToString() : TempUserPortrait.ThumbImg, ref texUserPortrait);
            }

            // "#,##0" adds group separators, so level 1234 shows as "Lv.1,234".
            lblUserInfo.text = string.Format("Lv.{0:#,##0} {1}", NetworkPlayer.PlayerLevel, TempUserInfo.NickName);
            
            lblArenaPoint.text = NetworkPlayer.PlayerInfo.ArenaPoint.ToString("#,##0");
           
            SetRanking();
            ResetScrollItem();
            
            // The loading object is hidden only after the header and list have been filled.
            DisabledLoadingObject();
        }

        public void SetBattlePower(int BattlePower)
        {
            lblBattlePower.text = BattlePower.ToString("#,##0");
        }

        public void SetRanking()
        {
            if (PlayerRanking != null)
            {
                // Shows the player's own rank for whichever tab is selected.
                lblCurRanking.text = (CurRankingType == RankingType.League) ? PlayerRanking.LeageRanking.ToString("#,##0") : PlayerRanking.TotalRanking.ToString("#,##0");
            }
        }

        #region Scroll 
        protected virtual void InitScrollList()
        {
            if (scrollPanel == null)
            {
                scrollPanel = ScrollRoot.GetComponent<UIPanel>();
            }

            if( LocalData_ArenaScore == null)
            {
                LocalData_ArenaScore = ArchetypeDataMgr.GetLocalizedText("NUM_SCORE");
            }

            // The visible height of the clipped panel, used to size the container and the visible
            // index range.
            ScrollSizeHeight = scrollPanel.GetViewSize().y;
            // The row templates are the children of ScrollRoot's first child. That same child is
            // the container widget whose height ResetScrollItem sets.
            InitScrollItem(ScrollRoot.GetChild(0));
        }

        private Vector3 ScrollRootLocation { get { return ScrollRoot.localPosition; } set { ScrollRoot.localPosition = value; } }
        /// <summary>
        /// Each edge is padded by half a row. With the root at y 0, a gap of 100 and a view of 450,
        /// the top is -50 and the bottom is 450. That gives indexes 0 to 4, since (int)(-0.5) is 0
        /// and (int)4.5 is 4.
        /// </summary>
        private float ScrollRectTop { get { return ScrollRootLocation.y - (ScrollItemGap*0.5f); } }
        private float ScrollRectBottom { get { return ScrollRectTop + ScrollSizeHeight + (ScrollItemGap * 0.5f); } }
        
        protected void InitScrollItem(Transform root)
        {
            // The gap is taken from the container widget's height only while it is still 0. This
            // captures it before ResetScrollItem resizes that same widget.
            if (ScrollItemGap == 0) { ScrollItemGap = root.GetComponent<UIWidget>().height; }
            for (int i = 0, imax = root.childCount; i < imax; i++)
            {
                Transform child = root.GetChild(i);
                RankingOjbect Ranking = new RankingOjbect();
                Ranking.root = child.gameObject;
                HHUILabel[] labels = Ranking.root.GetComponentsInChildren<HHUILabel>();
                for (int j = 0, jmax = labels.Length; j < jmax; j++)
                {
                    // Labels are matched by exact object name. A row without one of these names
                    // leaves that field null.
                    if (labels[j].name.Equals("Ranking"))
                    {
                        Ranking.lblRanking = labels[j];
                    }
                    else if (labels[j].name.Equals("UserInfo"))
                    {
                        Ranking.lblUserInfo = labels[j];
                    }
                    else if (labels[j].name.Equals("lblBattlePower"))
                    {
                        Ranking.lblBattlePower = labels[j];
                    }
                    else if (labels[j].name.Equals("ArenaScore"))
                    {
                        Ranking.lblArenaScore = labels[j];
                    }
                }
               

                // The first UITexture under the row becomes its portrait.
                Ranking.texIcon = Ranking.root.GetComponentInChildren<UITexture>();
                Ranking.root.SetActive(false);
                DisableObject.Add(Ranking);
            }
        }
        protected void SetScrollObject(int index)
        {
            // When the pool is empty the index is skipped, so the number of template rows caps how
            // many rows can show at once.
            if (DisableObject.Count == 0) { return; }
            if (ActiveRanking.Count <= index) { return; }
            // An index already on screen is not filled twice.
            for (int j = 0; j < EnableObject.Count; j++)
            {
                if (EnableObject[j].index == index) { return; }
            }
            RankingOjbect TempRanking = DisableObject[0];
            if (TempRanking == null) { return; }
            DisableObject.RemoveAt(0);
            EnableObject.Add(TempRanking);

            TempRanking.index = index;
            TempRanking.root.SetActive(true);
            // Rows stack downward one gap apart. Index 3 with a gap of 100 sits at y -300.
            TempRanking.Location = Vector3.down * (index * ScrollItemGap);
            TempRanking.lblRanking.text = ActiveRanking[index].Ranking.ToString("#,##0");
            TempRanking.lblUserInfo.text = string.Format("Lv.{0:#,##0} {1}", ActiveRanking[index].Level, ActiveRanking[index].NickName);
            if (LocalData_ArenaScore != null)
            {
                TempRanking.lblArenaScore.text =  string.Format(LocalData_ArenaScore.TextValue, ActiveRanking[index].RankPoint);
            }

            cgt_UserPortraitInfo TempUserPortrait = ArchetypeDataMgr.GetUserPortraitInfo(ActiveRanking[index].Portrait);
            if (TempUserPortrait == null)
            {
                NxSingleton<HHGameHUDHelper>.instance.SetPortrait(ActiveRanking[index].Portrait, ref TempRanking.texIcon);
            }
            else
            {
                NxSingleton<HHGameHUDHelper>.instance.SetUserPortrait(string.IsNullOrEmpty(TempUserPortrait.ThumbImg) ? TempUserPortrait.UID.ToString() : TempUserPortrait.ThumbImg, ref TempRanking.texIcon);
            }
            TempRanking.lblBattlePower.text = ActiveRanking[index].CombatPower.ToString("#,##0");
        }

        protected void UpdateScroll()
        {
            float ScrollTop = ScrollRectTop;
            // The comparison is exact, and OldScrollRectTop starts at 0.
            if (OldScrollRectTop == ScrollTop) { return; }
            OldScrollRectTop = ScrollTop;

            int ScrollBottomIndex = (int)(ScrollRectBottom / ScrollItemGap);
            int ScrollTopIndex = Mathf.Max(0, (int)(ScrollTop / ScrollItemGap));
            int EnableFirstIndex = int.MaxValue;
            int EnableLastIndex = int.MinValue;

            for (int i = 0; i < EnableObject.Count; i++)
            {
                int EnableIndex = EnableObject[i].index;
                // Rows outside the visible range go back to the pool. The loop index steps back
                // because the removal shifts the later rows down.
                if (ScrollTopIndex > EnableIndex || EnableIndex > ScrollBottomIndex)
                {
                    DisableScrollObject(i);
                    i--;
                }
                else
                {
                    if (EnableFirstIndex > EnableIndex) { EnableFirstIndex = EnableIndex; }
                    if (EnableLastIndex < EnableIndex) { EnableLastIndex = EnableIndex; }
                }
            }

            // A refill is needed when the shown rows do not span both ends of the range. With no
            // rows shown, EnableFirstIndex is still int.MaxValue, so the refill always runs.
            // SetScrollObject skips indexes already shown.
            if (ScrollTopIndex != EnableFirstIndex || EnableLastIndex != ScrollBottomIndex)
            {
                for (int i = ScrollTopIndex; i <= ScrollBottomIndex; i++)
                {
                    SetScrollObject(i);
                }
            }
        }

        protected void ResetScrollItem()
        {
            ClearScrollObject();
            // Rows are cleared and the position is reset before the container is resized and
            // refilled, so the visible range is computed from the top.
            ResetScrollPosition();
            
            if (widgetScrollRoot == null) { widgetScrollRoot = ScrollRoot.GetChild(0).GetComponent<UIWidget>(); }
            // The container height is one gap per entry, but never less than the view. Three
            // entries at a gap of 100 give 300, which is raised to a view height of 450.
            if (widgetScrollRoot != null) { widgetScrollRoot.height = (int)(ScrollItemGap * ActiveRanking.Count); }
            if (widgetScrollRoot.height < ScrollSizeHeight) { widgetScrollRoot.height = (int)ScrollSizeHeight; }

            int ScrollBottomIndex = (int)(ScrollRectBottom / ScrollItemGap);
            int ScrollTopIndex = Mathf.Max(0, (int)(ScrollRectTop / ScrollItemGap));
            for (int i = ScrollTopIndex; i <= ScrollBottomIndex; i++)
            {
                SetScrollObject(i);
            }
        }

        protected void DisableScrollObject(int index)
        {
            EnableObject[index].root.SetActive(false);
            DisableObject.Add(EnableObject[index]);
            // This index is the position in EnableObject, not the row's data index.
            EnableObject.RemoveAt(index);
        }

        protected void ResetScrollPosition()
        {
            if (scrollView == null)
            {
                scrollView = GetComponentInChildren<UIScrollView>();
            }
            if (scrollView != null)
            {
                // Drag amount 0,0 moves the scroll view back to its start.
                scrollView.SetDragAmount(0.0f, 0.0f, false);
            }

            if (scrollPanel == null)
            {
                scrollPanel = ScrollRoot.GetComponent<UIPanel>();
            }

            // The panel's clip offset is folded into the root position and then zeroed. A clip
            // offset y of -120 with the root at y 120 leaves the root at 0 and the offset at 0.
            Vector3 Position = ScrollRootLocation;
            float value = scrollPanel.clipOffset.y;
            Position.y += value;
            scrollPanel.clipOffset -= Vector2.up * value;
            ScrollRootLocation = Position;
        }

        protected void ClearScrollObject()
        {
            for (int i = 0 ; i < EnableObject.Count; i++)
            {
                EnableObject[i].root.SetActive(false);
                DisableObject.Add(EnableObject[i]);
            }
            // Every shown row has been hidden and pooled before the list is emptied.
            EnableObject.Clear();
        }
        #endregion
    }
}
