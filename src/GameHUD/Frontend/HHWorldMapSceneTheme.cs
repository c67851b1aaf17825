/*
 * Runs one theme panel of the world map. Start loads the theme's stage lists for difficulties 1, 2
 * and 3, matches numbered child objects to stages, records which stages are open, sets the star
 * sprites and sums the clear scores. It then reports that score and its completion to
 * HHWorldMapScene.instance, and the theme chosen to open first enables itself. Setting isEnabled
 * plays ActiveTweeners forward or in reverse, and OnFinishedTweeners then raises the static
 * delegate the scene assigned for that direction. OnClickedStage maps a clicked child's numeric
 * name to an opened stage and asks the scene for its ready popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Telnolor.Core;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHWorldMapSceneTheme : HHFrontendBase
    {
        #region Values

        private const string DeactivespriteName = "Point03";
        private const string ClearSprite_Cooper = "StarCoper";
        private const string ClearSprite_Silver = "StarSilver";
        private const string ClearSprite_Gold = "StarGold";
        private const string ClearSprite_Empty = "StarEmpty";

        public StageType type;

        public UITweener[] ActiveTweeners;

        /// <summary>
        /// Sum of clear scores from stronghold stages of all three difficulties; common stages add
        /// nothing.
        /// </summary>
        public int ThemeTotalScore { get; protected set; }

        public delegate void FinishedTween();

        public static FinishedTween DelegateFinishedDeactive;

        private bool _isEnabled;

        public static FinishedTween DelegateFinishedActive = null;

        /// <summary>
        /// Sequences of stages the player may enter, per difficulty. They are filled during Start
        /// and checked by OnClickedStage.
        /// </summary>
        private List<int> OpenedStage_Normal = new List<int>();
        private List<int> OpenedStage_Hard = new List<int>();
        private List<int> OpenedStage_Master = new List<int>();

        private List<cgt_StageInfo> StageInfos_Normal;
        private List<cgt_StageInfo> StageInfos_Hard;
        private List<cgt_StageInfo> StageInfos_Master;
        #endregion

        public bool isEnabled
        {
            get { return _isEnabled; }
            // Every assignment replays the tweeners, even when the value does not change.
            set { _isEnabled = value;
                if (value)
                {
                    ActiveMap();
                }
                else
                {
                    DeactiveMap();
                }
            }
        }

        //
        // Methods
        //

        IEnumerator Start()
        {
            //Init
            StageInfos_Normal = ArchetypeDataMgr.GetStageInfo(type, 1);
            StageInfos_Hard = ArchetypeDataMgr.GetStageInfo(type, 2);
            StageInfos_Master = ArchetypeDataMgr.GetStageInfo(type, 3);

            // Read before the first yield, from the scene's FirstOpenStageType at that moment.
            bool isStartScene = this.type == HHWorldMapScene.instance.FirstOpenStageType;
            
            yield return null;

            Dictionary<int, Transform> StrongholdObjs = new Dictionary<int, Transform>();

            for (int i = 0, icount = this.transform.childCount; i < icount; ++i)
            {
                Transform child = transform.GetChild(i);
                // Children are matched by name: a child named "5" maps to index 4 of the Normal
                // list, and names yielding 0 or less are skipped.
                Int32 index = child.name.ToIntegerEx() - 1;
                if (index >= 0)
                {
                    // Children with more than two children count as strongholds, keyed by sequence
                    // number for the Hard and Master passes.
                    if (child.childCount > 2)
                    {
                        StrongholdObjs.Add(index + 1, child);
                    }

                    // The Normal list is indexed by position, so a child past the list's end gets
                    // no stage.
                    if (StageInfos_Normal.Count > index)
                    {
                        // StageDivision 1 selects the common layout; any other value uses the
                        // stronghold layout.
                        if (StageInfos_Normal[index].StageDivision == 1)
                        {
                            SetStage_Common(child, StageInfos_Normal[index]);
                        }
                        else
                        {
                            SetStage_Stronghold(child, StageInfos_Normal[index]);
                        }
                    }
                }
            }

            Dictionary<int, Transform>.Enumerator itor = StrongholdObjs.GetEnumerator();
            while (itor.MoveNext())
            {
                // Hard and Master stages are looked up by sequence, and each call sets only that
                // difficulty's grade marker on the same stronghold.
                cgt_StageInfo StageInfo = StageInfos_Hard.FindStageSeq(itor.Current.Key);
                if (StageInfo != null)
                {
                    SetStage_Stronghold(itor.Current.Value, StageInfo);
                }
            }
            
            itor = StrongholdObjs.GetEnumerator();
            while (itor.MoveNext())
            {
                cgt_StageInfo StageInfo = StageInfos_Master.FindStageSeq(itor.Current.Key);
                if (StageInfo != null)
                {
                    SetStage_Stronghold(itor.Current.Value, StageInfo);
                }
            }

            // Reported once, after all three passes have added their scores.
            HHWorldMapScene.instance.AddScore(this.ThemeTotalScore);

            yield return null;
            
            // The first map is enabled here, which plays its enter tweeners.
            if (isStartScene)
            {
                isEnabled = true;
            }

            HHWorldMapScene.instance.ThemeInitComplete();
            yield break;
        }

        private void SetStage_Common(Transform root, cgt_StageInfo StageInfo)
        {
            UILabel textLabel = root.GetComponentInChildren<UILabel>();
            if (textLabel != null)
            {
                // The stage number is blanked once progress has reached it: an earlier stage type,
                // or the same type with seq at or below ProgressStageSeq. Progress 2-3 blanks 2-3
                // and 1-9 but shows 2-4.
                if (NetworkPlayer.GamePlayInfo.ScenarioNormalStageInfo.ProgressStageType > StageInfo.StageType ||
                    (NetworkPlayer.GamePlayInfo.ScenarioNormalStageInfo.ProgressStageType == StageInfo.StageType &&
                     NetworkPlayer.GamePlayInfo.ScenarioNormalStageInfo.ProgressStageSeq >= StageInfo.StageSeq))
                {
                    textLabel.text = string.Empty;
                }
                else
                {
                    textLabel.text = string.Format("{0}-{1}", StageInfo.StageType, StageInfo.StageSeq);
                }
            }

            // Open common stages hide their "Deactive" child and become clickable through
            // OpenedStage_Normal.
            if (HHGameHUDHelper.IsOpenedScenarioStage(StageInfo))
            {
                OpenedStage_Normal.Add(StageInfo.StageSeq);
                Transform DeactiveTr = NxActorBase.FindObjectByNameBFS(root, "Deactive");
                DeactiveTr.gameObject.SetActive(false);
            }
        }

        private void SetStage_Stronghold(Transform root, cgt_StageInfo StageInfo)
        {
            bool isOpened = false;
            int Score = 0;
            string SpriteName = string.Empty;
            GetStageClearInfo(StageInfo, out isOpened, out Score, out SpriteName);

            // An ungraded stage reports -1 and adds 0.
            ThemeTotalScore += (Score < 0 ? 0 : Score);

            if (isOpened)
            {
                switch ((StageDifficultyType)StageInfo.GameDifficulty)
                {
                    case StageDifficultyType.Normal:
                        OpenedStage_Normal.Add(StageInfo.StageSeq);
                        break;
                    case StageDifficultyType.Hard:
                        OpenedStage_Hard.Add(StageInfo.StageSeq);
                        break;
                    case StageDifficultyType.Master:
                        OpenedStage_Master.Add(StageInfo.StageSeq);
                        break;
                }
            }
            //Normal
            if (StageInfo.GameDifficulty == (int)StageDifficultyType.Normal)
            {
                UILabel textLabel = root.GetComponentInChildren<UILabel>();
                if (textLabel != null)
                {
                    textLabel.text = string.Format("{0}-{1}", StageInfo.StageType, StageInfo.StageSeq);
                }

                if (isOpened)
                {
                    Transform DeactiveTr = NxActorBase.FindObjectByNameBFS(root, "Deactive");
                    DeactiveTr.gameObject.SetActive(false);
                }
                else
                {
                    UIButton btn = root.GetComponent<UIButton>();
                    if (btn != null)
                    {
                        // Locked strongholds show DeactivespriteName on both the button and the
                        // sprite.
                        btn.normalSprite = DeactivespriteName;
                    }
                    UISprite sprite = root.GetComponent<UISprite>();
                    if (sprite != null)
                    {
                        sprite.spriteName = DeactivespriteName;
                    }
                }
            }

            // The marker is the descendant named after the difficulty, such as "Hard". Its sprite
            // shows the star only when the stage is open, and its first child shows only when
            // locked.
            Transform ClearGrade = NxActorBase.FindObjectByNameBFS(root, ((StageDifficultyType)StageInfo.GameDifficulty).ToString());
            if (ClearGrade != null)
            {
                UISprite localSprite = ClearGrade.GetComponent<UISprite>();
                if (localSprite != null)
                {
                    localSprite.spriteName = SpriteName;
                    localSprite.enabled = isOpened;
                    
                }
                ClearGrade.GetChild(0).gameObject.SetActive(!isOpened);
            }

        }

        private void GetStageClearInfo(cgt_StageInfo StageInfo, out bool isOpened, out int Score, out string SpriteName)
        {
            // Score -1 and the empty star are kept for any grade outside 1-3.
            Score = -1;
            SpriteName = ClearSprite_Empty;
            isOpened = HHGameHUDHelper.IsOpenedScenarioStage(StageInfo);
            int ClearPercent = HHGameHUDHelper.GetStageClearGrade(StageInfo);
            // Grade 3 maps to gold, 2 to silver and 1 to copper; the scores come from
            // HHWorldMapScene's fixed-data values.
            switch (ClearPercent)
            {
                case 3:
                    Score = HHWorldMapScene.ClearScore_Gold;
                    SpriteName = ClearSprite_Gold;
                    break;
                case 2:
                    Score = HHWorldMapScene.ClearScore_Silver;
                    SpriteName = ClearSprite_Silver;
                    break;
                case 1:
                    Score = HHWorldMapScene.ClearScore_Copper;
                    SpriteName = ClearSprite_Cooper;
                    break;
            }
        }

        private void ActiveMap()
        {
            for (int i = 0; i < ActiveTweeners.Length; ++i)
            {
                ActiveTweeners[i].PlayForward();
            }
        }

        private void DeactiveMap()
        {
            for (int i = 0; i < ActiveTweeners.Length; ++i)
            {
                ActiveTweeners[i].PlayReverse();
            }
        }

        public void OnFinishedTweeners()
        {
            // The direction comes from isEnabled when the tweeners finish, so a toggle mid-tween
            // reports the latest direction.
            if (isEnabled)
            {
                if (DelegateFinishedActive != null)
                {
                    DelegateFinishedActive();
                }
            }
            else
            {
                if (DelegateFinishedDeactive != null)
                {
                    DelegateFinishedDeactive();
                }
            }
        }

        public void OnClickedStage(GameObject obj)
        {
            // Lists are checked Normal, then Hard, then Master, so a sequence open in more than
            // one opens the Normal stage. Clicks on stages that are not open do nothing.
            Int32 StageID = obj.name.ToIntegerEx();
            if (OpenedStage_Normal.Contains(StageID))
            {
                HHWorldMapScene.instance.OpenReadyPopup(StageInfos_Normal.FindStageSeq(StageID));
            }
            else if (OpenedStage_Hard.Contains(StageID))
            {
                HHWorldMapScene.instance.OpenReadyPopup(StageInfos_Hard.FindStageSeq(StageID));
            }
            else if (OpenedStage_Master.Contains(StageID))
            {
                HHWorldMapScene.instance.OpenReadyPopup(StageInfos_Master.FindStageSeq(StageID));
            }
        }
    }
}
