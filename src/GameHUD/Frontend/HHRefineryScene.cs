/*
 * Runs the refinery screen, where crests are reinforced, combined or changed in form, by wiring a
 * shared list panel to three work panels and switching between them by tab. On Start the coroutine
 * finds the four child panels by name, reads the starting tab from the toggles under "MenuTap",
 * and hands each panel callbacks that mostly forward to the list panel, spreading this work over
 * several frames. Clicks on list items are routed to whichever work panel matches the current tab,
 * and tab changes enable exactly that panel. It also fetches form-change progress when none is
 * cached and plays the help video once.
 */
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Common;
using Telnolor.HiddenHeart.Networks;
using static CYRATIA.Unity.Client.HHProtocol;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using VoxelBusters.NativePlugins;
using VoxelBusters.Utility;


namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    /// <summary>
    /// Keeps a static pointer to the live scene so other code can reach it through instance; it is
    /// null before Awake and after OnDestroy.
    /// </summary>
    public class HHRefineryScene : HHFrontendBase
    {
        /// <summary>
        /// Member names are matched with ToString against toggle object names in InitTap and
        /// OnChangedTap, so renaming a member changes which toggles are recognised; None means no
        /// tab was recognised.
        /// </summary>
        public enum eRefineryTap
        {
            None,
            Reinforce,
            Combine,
            FormChange,
        };
        /// <summary>
        /// Delegate types whose signatures match this class's handlers; for example
        /// BoolDelegateCrestInfo fits OnClickedListCrestItem and VoidDelegateCrestInfo fits the
        /// crest forwarders.
        /// </summary>
        public delegate bool BoolDelegateCrestInfo(HHCrestItemInfo CrestInfo);
        public delegate bool BoolDelegatePlayEtcItemInfo(OwnedShapeChangeItem PlayEtcItemInfo);
        public delegate void VoidDelegateCrestInfo(HHCrestItemInfo CrestInfo);
        public delegate void VoidDelegatePlayEtcItemInfo(OwnedShapeChangeItem PlayEtcItemInfo);
        public delegate void VoidDelegatePlayEtcItemInfoInt(OwnedShapeChangeItem PlayEtcItemInfo, int IntValue);
        public delegate void VoidDelegateOwnedCharInfo(OwnedCharInfo OwnedCharInfo);
        public delegate int IntDelegateVoid();

        protected HHRefineryReinforce RefineryReinforce = null;
        protected HHRefineryCombine RefineryCombine = null;
        protected HHRefineryFormChange RefineryFormChange = null;
        protected HHRefineryList RefineryList = null;
        private static HHRefineryScene _instance;

        /// <summary>
        /// Set true only after all panels are wired and CurrentTap is set, so the wiring block in
        /// Start runs once per component.
        /// </summary>
        bool isInitialized = false;

        public GameObject CrestPopupPrefab;

        public static HHRefineryScene instance
        {
            get
            {
                return HHRefineryScene._instance;
            }
        }

        void Awake()
        {
            HHRefineryScene._instance = this;
        }

        void OnDestroy()
        {
            HHRefineryScene._instance = null;
        }

        /// <summary>
        /// Panels already assigned are kept; otherwise each is looked up by child name with a
        /// breadth-first search and left null if missing, so every later use checks for null.
        /// </summary>
        IEnumerator Start()
        {
            Transform trHelper = null;
            if (RefineryReinforce == null)
            {
                trHelper = NxActorBase.FindObjectByNameBFS(transform, "Reinforce");
                if (trHelper != null)
                    RefineryReinforce = trHelper.GetComponent<HHRefineryReinforce>();
            }
            if (RefineryCombine == null)
            {
                trHelper = NxActorBase.FindObjectByNameBFS(transform, "Combine");
                if (trHelper != null)
                    RefineryCombine = trHelper.GetComponent<HHRefineryCombine>();
            }
            if (RefineryFormChange == null)
            {
                trHelper = NxActorBase.FindObjectByNameBFS(transform, "FormChange");
                if (trHelper != null)
                    RefineryFormChange = trHelper.GetComponent<HHRefineryFormChange>();
            }
            if (RefineryList == null)
            {
                trHelper = NxActorBase.FindObjectByNameBFS(transform, "List");
                if (trHelper != null)
                    RefineryList = trHelper.GetComponent<HHRefineryList>();
            }

            if (isInitialized == false)
            {
                // InitTap must run before wiring because each panel's initial isEnabled and the
                // list's ChangeMenuTap depend on the starting tab it returns.
                eRefineryTap StartTap = InitTap();
                // Each yield return null defers the next setup step to the following frame.
                yield return null;

                if (RefineryList != null)
                {
                    RefineryList.OnClickedListCrestItem = OnClickedListCrestItem;
                    RefineryList.OnClickedListPlayEtcItem = OnClickedListPlayEtcItemInfo;
                    RefineryList.ChangeMenuTap = StartTap;
                    yield return null;
                }
                if (RefineryReinforce != null)
                {
                    RefineryReinforce.AllClearSelectCrest = AllClearSelectCrest;
                    RefineryReinforce.ClearSelectCrest = ClearSelectCrest;
                    RefineryReinforce.DestReinforceCrestInfo = UsedCrestInfo;
                    RefineryReinforce.ReinforceCrestInfo = UpdateCrestInfo;
                    if (StartTap != eRefineryTap.Reinforce)
                        RefineryReinforce.isEnabled = false;
                    else
                        RefineryReinforce.isEnabled = true;
                    yield return null;
                }
                if (RefineryCombine != null)
                {
                    RefineryCombine.ClearSelectCrest = ClearSelectCrest;
                    RefineryCombine.UsedCrestInfo = UsedCrestInfo;
                    RefineryCombine.NewCrestInfo = NewCrestInfo;
                    if (StartTap != eRefineryTap.Combine)
                        RefineryCombine.isEnabled = false;
                    else
                        RefineryCombine.isEnabled = true;
                    yield return null;
                }
                if (RefineryFormChange != null)
                {
                    RefineryFormChange.ClearCrestInfo = ClearSelectCrest;
                    RefineryFormChange.ClearShapeChangeItemInfo = WithdrawSelectEtcItem;
                    RefineryFormChange.NewCrestInfo = NewCrestInfo;
                    RefineryFormChange.RemoveCrestItem = RefineryList.RemoveCrestItemInfo;

                    RefineryFormChange.UsedShapeChangeItem = RefineryList.UsedOwnedShapeChangeItem;
                    if (StartTap != eRefineryTap.FormChange)
                        RefineryFormChange.isEnabled = false;
                    else
                        RefineryFormChange.isEnabled = true;
                    yield return null;
                }
                // CurrentTap is assigned only after wiring, so InitTap saw None and could read the
                // toggles' startsActive flags.
                CurrentTap = StartTap;
                isInitialized = true;

                //형상류 퀘스트 진행도 갱신 요청
                if (NetworkPlayer.FormChangeProgressInfo == null || NetworkPlayer.FormChangeProgressInfo.Count == 0)
                {
                    //퀘스트 진행도 갱신요청
                    HttpClient.ResponseDelegate = ProgressFormChangeOwnedCrestItemDelegate;
                    // The response handler is set before the request is sent so
                    // ProgressFormChangeOwnedCrestItemDelegate receives the reply.
                    HttpClient.ReqProgressFormChangeOwnedCrestItem();
                }
            }
        
            #region 도움말 영상보기 체크
            if (HHPlayerSetting.instance.bWatchHelpVideo_RefineryScene == false)
            {
                // The flag is set before playing, so the video is opened automatically only the
                // first time this scene starts.
                HHPlayerSetting.instance.bWatchHelpVideo_RefineryScene = true;
                OnClicked_WatchHelpVideo();
            }
            #endregion
        }

        /// <summary>
        /// Parses the JSON reply, stops if HudCtrl.HttpResponseErrorCheck rejects it, stores the
        /// progress list on NetworkPlayer, and raises the form-change notification only when that
        /// alert setting is on.
        /// </summary>
        public void ProgressFormChangeOwnedCrestItemDelegate(StringBuilder IncomingData)
        {
            ProgressFormChangeOwnedCrestItemResponse Result = JsonConvert.DeserializeObject<ProgressFormChangeOwnedCrestItemResponse>(IncomingData.ToString());
            if (!HudCtrl.HttpResponseErrorCheck(Result))
                return;

            NetworkPlayer.FormChangeProgressInfo = Result.FormChangeProgressInfo;
            
            if (HHPlayerSetting.instance.AlertSetting_CrestFormChange)
            {
                HHLocalNotification.Receive_CrestFormChangeComplete();
            }
        }

        /// <summary>
        /// Subscribes OnChangedTap to every toggle under "MenuTap" and returns the tab of a toggle
        /// that starts active; for example a startsActive toggle named "Tab_Combine" yields
        /// Combine. Returns None when "MenuTap" is absent or no starting toggle name matches.
        /// </summary>
        private eRefineryTap InitTap()
        {
            Transform trTap = NxActorBase.FindObjectByNameBFS(transform, "MenuTap");
            if (trTap == null) return eRefineryTap.None;
            eRefineryTap ret = eRefineryTap.None;
            UIToggle[] Tabs = trTap.GetComponentsInChildren<UIToggle>();
            for (int i = 0; i < Tabs.Length; ++i)
            {
                MenuTapGroupIdx = Tabs[i].group;
                Tabs[i].onChange.AddDelegate(this, "OnChangedTap");
                if (CurrentTap == eRefineryTap.None && Tabs[i].startsActive == true)
                {
                    // The checks run in the order Reinforce, Combine, FormChange, so a name
                    // containing more than one of these resolves to the first.
                    if (Tabs[i].name.Contains(eRefineryTap.Reinforce.ToString()))
                    {
                        ret = eRefineryTap.Reinforce;
                    }
                    else if (Tabs[i].name.Contains(eRefineryTap.Combine.ToString()))
                    {
                        ret = eRefineryTap.Combine;
                    }
                    else if (Tabs[i].name.Contains(eRefineryTap.FormChange.ToString()))
                    {
                        ret = eRefineryTap.FormChange;
                    }
                }
                    
            }
            return ret;
        }
        /// <summary>
        /// Holds the toggle group read in InitTap; each toggle overwrites it, so the last toggle's
        /// group is the one OnChangedTap queries.
        /// </summary>
        int MenuTapGroupIdx = 0;
        /// <summary>
        /// Stays None until Start finishes wiring, then always holds the tab whose panel is
        /// enabled.
        /// </summary>
        eRefineryTap CurrentTap = eRefineryTap.None;
        /// <summary>
        /// Called by every toggle change; reads the active toggle of the group and maps its name to
        /// a tab the same way InitTap does. Returning early when the tab is unchanged avoids
        /// re-toggling panels; an unmatched name gives None and disables all three panels.
        /// </summary>
        public void OnChangedTap()
        {
            UIToggle Toggle = UIToggle.GetActiveToggle(MenuTapGroupIdx);
            if (Toggle == null) return;
            eRefineryTap tap = eRefineryTap.None;
            if (Toggle.name.Contains(eRefineryTap.Reinforce.ToString()))
            {
                tap = eRefineryTap.Reinforce;
            }
            else if (Toggle.name.Contains(eRefineryTap.Combine.ToString()))
            {
                tap = eRefineryTap.Combine;
            }
            else if (Toggle.name.Contains(eRefineryTap.FormChange.ToString()))
            {
                tap = eRefineryTap.FormChange;
            }
            if (CurrentTap == tap) return;
            else
            {
                CurrentTap = tap;
                if (RefineryReinforce != null)
                {
                    if (CurrentTap == eRefineryTap.Reinforce)
                        RefineryReinforce.isEnabled = true;
                    else
                        RefineryReinforce.isEnabled = false;
                }
                if (RefineryCombine != null)
                {
                    if (CurrentTap == eRefineryTap.Combine)
                        RefineryCombine.isEnabled = true;
                    else
                        RefineryCombine.isEnabled = false;
                }
                if (RefineryFormChange != null)
                {
                    if (CurrentTap == eRefineryTap.FormChange)
                        RefineryFormChange.isEnabled = true;
                    else
                        RefineryFormChange.isEnabled = false;
                }
                // Tells the list panel the new tab so it can follow the active work panel.
                if (RefineryList != null) RefineryList.ChangeMenuTap = CurrentTap;
            }
        }

        /// <summary>
        /// This and the following private methods forward panel events to the list panel and do
        /// nothing when it was not found.
        /// </summary>
        private void UsedCrestInfo(HHCrestItemInfo CrestInfo)
        {
            if (RefineryList != null)
            {
                RefineryList.UsedCrestInfo(CrestInfo);
            }
        }

        private void UpdateCrestInfo(HHCrestItemInfo CrestInfo)
        {
            if (RefineryList != null)
            {
                RefineryList.UpdateCrestInfo(CrestInfo);
            }
        }

        private void NewCrestInfo(HHCrestItemInfo CrestInfo)
        {
            if (RefineryList != null)
            {
                RefineryList.NewCrestInfo(CrestInfo);
            }
        }

        private void AllClearSelectCrest()
        {
            if (RefineryList != null)
            {
                RefineryList.AllClearSelectCrestList();
            }
        }

        private void ClearSelectCrest(HHCrestItemInfo CrestInfo)
        {
            if (RefineryList != null)
            {
                RefineryList.ClearSelectCrestList(CrestInfo);
            }
        }


        /// <summary>
        /// Hands a crest clicked in the list to the panel of the current tab and returns that
        /// panel's result; returns false when the tab is None or its panel is missing.
        /// </summary>
        private bool OnClickedListCrestItem(HHCrestItemInfo CrestItem)
        {
            if (CurrentTap == eRefineryTap.Reinforce && RefineryReinforce != null)
            {
                return RefineryReinforce.InsertCrest(CrestItem);
            }
            if (CurrentTap == eRefineryTap.Combine && RefineryCombine != null)
            {
                return RefineryCombine.InsertCrest(CrestItem);
            }
            if (CurrentTap == eRefineryTap.FormChange && RefineryFormChange != null)
            {
                return RefineryFormChange.InsertCrest(CrestItem);
            }

            return false;
        }

        /// <summary>
        /// Shape-change items go to the form-change panel whatever the current tab.
        /// </summary>
        private bool OnClickedListPlayEtcItemInfo(OwnedShapeChangeItem PlayEtcItemInfo)
        {
            return RefineryFormChange.InsertEtcItem(PlayEtcItemInfo);
        }

        private void SaveSelectCrestInfo(HHCrestItemInfo CrestInfo)
        {
            if (RefineryList != null)
            {
                RefineryList.SaveSelectCrestInfo(CrestInfo);
            }
        }

        private void WithdrawSelectCrestInfo(HHCrestItemInfo CrestInfo)
        {
            if (RefineryList != null)
            {
                RefineryList.WithdrawSelectCrestInfo(CrestInfo);
            }
        }

        private void SellSelectCrestInfo(HHCrestItemInfo CrestInfo)
        {
            if (RefineryList != null)
            {
                RefineryList.SellSelectCrestInfo(CrestInfo);
            }
        }

        private void WithdrawSelectEtcItem(OwnedShapeChangeItem EtcItemInfo)
        {
            if (RefineryList != null)
            {
                RefineryList.ClearSelectEtcItemInfo(EtcItemInfo);
            }
        }

        /// <summary>
        /// Opens the popup with no original crest by passing null for it.
        /// </summary>
        public void OpenCrestPopup(HHCrestItemInfo CrestItemInfo, HHCrestPopup.eCrestPopupType type)
        {
            OpenCrestPopup(CrestItemInfo, null, type); 
        }
        /// <summary>
        /// 크레스트 정보를 찾아 팝업으로 출력한다
        /// </summary>
        public void OpenCrestPopup(HHCrestItemInfo CrestItemInfo, HHCrestItemInfo originalCrestItemInfo, HHCrestPopup.eCrestPopupType type)
        {
            if (CrestPopupPrefab == null) return;
            // The prefab is instantiated as a child of this scene, and its data is handed over
            // through static members of HHCrestPopup rather than through the new instance.
            NGUITools.AddChild(this.gameObject, CrestPopupPrefab);
            HHCrestPopup.CrestItemInfo = CrestItemInfo;
            HHCrestPopup.originalCrestItemInfo = originalCrestItemInfo;
            HHCrestPopup.PopupType = type;
        }

        #region 튜토리얼

        /// <summary>
        /// Plays the help video only when the native media library binding exists;
        /// PlayVideoFinished receives the finish reason.
        /// </summary>
        public void OnClicked_WatchHelpVideo()
        {
            if (NPBinding.MediaLibrary != null)
            {
                NPBinding.MediaLibrary.PlayVideoFromURL(new URL("https://youtu.be/ztkzYcse0Hg"), PlayVideoFinished);
            }
        }

        /// <summary>
        /// Empty here; a derived scene can override it to react when the help video ends.
        /// </summary>
        protected virtual void PlayVideoFinished(ePlayVideoFinishReason _reason)
        {

        }

        #endregion
    }//::class
}//::namespace
