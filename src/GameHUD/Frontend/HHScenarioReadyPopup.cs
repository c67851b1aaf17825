/*
 * Drives the ready screen for a scenario stage. It sets the difficulty and shows the stage name,
 * boss portrait, try count and clear grade. It lets the player pick consumable in-game items and
 * sends the enter request. Init fills the screen from StageInfo through the base ready popup, and
 * the difficulty toggles call OnChanged_Difficulty, which swaps StageInfo and refreshes the labels
 * that depend on it. Item choices are kept in memory and saved to player settings as JSON on every
 * change. EnterGame checks play tickets, RequestEnterGame sends the chosen items, and
 * EnterGameDelegate applies the server reply before loading the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYRATIA.Unity.Client;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.GameHUD.Frontend;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHScenarioReadyPopup : HHReadyPopup
    {
        /// <summary>
        /// One difficulty choice in the scene. Its locked object stays as placed in the scene
        /// unless InitDifficulty finds that difficulty open.
        /// </summary>
        [Serializable]
        public class DifficultyObject
        {
            public UIToggle toggle;
            public GameObject locked;
        }
        /// <summary>
        /// One consumable item slot. Its item code comes from the name of the icon's parent object.
        /// </summary>
        [Serializable]
        public class InGameItemObject
        {
            public UITexture icon;
            public UILabel count;
            public UIToggle toggle;
        }

        public UILabel lblDescription;
        public UILabel StageName;
        public GameObject[] ClearGrade;
        public DifficultyObject[] DifficultyObjs;
        public GameObject CommonStageDescRoot;            //일반 스테이지 보상 + 입장조건 등 표시

        //내가 선택한 DifficultyToggle의 group을 저장
        private int DifficultyToggleGroup;

        public HHUILabel lblTryCount;
        public UIButton btnEnter;  //입장

        public UITexture BossTexture;

        //인게임 아이템 리스트
        public InGameItemObject[] InGameItemObjs;
        
        //활성화 인게임 아이템, 미활성화 인게임 아이템
        private List<string> ActivePersistItems = new List<string>();
        /// <summary>
        /// Selections read back from player settings. They only supply each item's starting toggle
        /// value.
        /// </summary>
        private Dictionary<string, bool> UsedPersistItems = new Dictionary<string, bool>();
        /// <summary>
        /// Selections for the items currently owned. This is written to player settings whenever it
        /// changes, so items no longer owned drop out of the saved data.
        /// </summary>
        private Dictionary<string, bool> NewUsedPersistItems = new Dictionary<string, bool>();

        protected override void Init()
        {
            // Set before base.Init runs. InitDefaultReadyPawn and every stage lookup in this class
            // read CurrentMatchType.
            CurrentMatchType = MatchType.EasyMatch;

            base.Init();

            SetDescription();

            StageName.text = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(StageInfo.StageName);
            InitDifficulty();

            NxSingleton<HHGameHUDHelper>.instance.SetPortrait(StageInfo.BossCID, ref BossTexture);

            //완전정복던인 경우 자동 등록이므로 Description을 띄우지 않는다.
            if(StageInfo.StageDivision == (int)StageDivisionType.InfinityMap)
            {
                CommonStageDescRoot.SetActive(false);
            }

            InitInGameItem();
            SetClearGrade();

            // Plays the help video automatically on the first Normal stage of the expedition map.
            if (StageInfo != null && StageInfo.StageType == (int)StageType.ExpeditionMap && StageInfo.StageSeq == 1 && StageInfo.GameDifficulty == (int)StageDifficultyType.Normal)
            {
                OnClicked_WatchHelpVideo();
            }
        }

        protected override void InitDefaultReadyPawn()
        {
            // Rebuilds the ready list from the saved expedition for this match type, with one
            // owned character per expedition entry, in the stored order.
            List<ClientExpeditionInfo> Expeditions = NetworkPlayer.GetExpeditions(CurrentMatchType);
            ReadyPawnsList.Clear();

            for (int n = 0; n < Expeditions.Count; ++n)
            {
                ReadyPawnsList.Add(NetworkPlayer.GetOwnedCharacter(Expeditions[n].OwnedCharInfoIdx));
            }
        }

        protected override void InsertMyPawn(long OwnedCharInfoIdx)
        {
            base.InsertMyPawn(OwnedCharInfoIdx);
            // SetDescription only clears the label, so inserting a pawn leaves the description
            // empty.
            SetDescription();
        }

        protected void SetDescription()
        {
            lblDescription.text = string.Empty;
        }

        private void SetClearGrade()
        {
            if(StageInfo.StageDivision == (int)StageDivisionType.InfinityMap)
            {
                // Shows the first n grade marks and hides the rest. A grade of 2 with three marks
                // turns on marks 0 and 1 and hides mark 2.
                int n2ClearGrade = HHGameHUDHelper.GetStageClearGrade(StageInfo);

                for (int i = 0; i < ClearGrade.Length; ++i)
                {
                    if(i < n2ClearGrade)
                    {
                        ClearGrade[i].SetActive(true);
                    }
                    else
                    {
                        ClearGrade[i].SetActive(false);
                    }
                }
            }
            else
            {
                // Outside the infinity map, the whole grade row is hidden through the parent of
                // the first mark.
                ClearGrade[0].transform.parent.gameObject.SetActive(false);
            }
        }

        private void InitDifficulty()
        {
            if (StageInfo.StageDivision != (int)StageDivisionType.InfinityMap)
            {
                // Non-infinity stages hide the whole difficulty row and keep the StageInfo they
                // opened with.
                DifficultyObjs[0].toggle.transform.parent.gameObject.SetActive(false);
                return;
            }
            for (int i = 0; i < DifficultyObjs.Length; i++)
            {
                if (DifficultyToggleGroup == 0)
                {
                    DifficultyToggleGroup = DifficultyObjs[i].toggle.group;
                }

                // Toggle index i stands for difficulty i + 1, so a stage with GameDifficulty 2
                // turns on the second toggle.
                if (StageInfo.GameDifficulty == i + 1)
                {
                    DifficultyObjs[i].toggle.value = true;
                }

                // Indices 0, 1 and 2 map to Normal, Hard and Hell. A toggle is unlocked only when
                // stage data exists for that difficulty and the difficulty is opened. Toggles past
                // index 2 are never unlocked here.
                if (i == 0 && ArchetypeDataMgr.GetStageInfo(CurrentMatchType, (StageType)StageInfo.StageType, StageInfo.StageSeq, (int)StageDifficultyType.Normal) != null &&
                    GetOpenedDifficulty(StageDifficultyType.Normal))
                    DifficultyObjs[i].locked.SetActive(false);
                else if (i == 1 && ArchetypeDataMgr.GetStageInfo(CurrentMatchType, (StageType)StageInfo.StageType, StageInfo.StageSeq, (int)StageDifficultyType.Hard) != null &&
                    GetOpenedDifficulty(StageDifficultyType.Hard))
                    DifficultyObjs[i].locked.SetActive(false);
                else if (i == 2 && ArchetypeDataMgr.GetStageInfo(CurrentMatchType, (StageType)StageInfo.StageType, StageInfo.StageSeq, (int)StageDifficultyType.Hell) != null &&
                    GetOpenedDifficulty(StageDifficultyType.Hell))
                    DifficultyObjs[i].locked.SetActive(false);
            }
        }

        private bool GetOpenedDifficulty(StageDifficultyType DifficultyType)
        {
            // Checks the given difficulty against the current stage's type, sequence and division.
            return HHGameHUDHelper.IsOpenedScenarioStage(StageInfo.StageType, StageInfo.StageSeq, (int)DifficultyType, StageInfo.StageDivision);
        }

        public void OnChanged_Difficulty()
        {
            UIToggle ativeToggle = UIToggle.GetActiveToggle(DifficultyToggleGroup);

            if (ativeToggle == null)
                return;

            // Toggles are matched by comparing their object name with the enum name. A name that
            // matches none leaves StageInfo unchanged, but the labels below are still refreshed.
            if (string.Equals(ativeToggle.name, StageDifficultyType.Normal.ToString()))
                StageInfo = ArchetypeDataMgr.GetStageInfo(CurrentMatchType, (StageType)StageInfo.StageType, StageInfo.StageSeq, (int)StageDifficultyType.Normal);
            else if (string.Equals(ativeToggle.name, StageDifficultyType.Hard.ToString()))
                StageInfo = ArchetypeDataMgr.GetStageInfo(CurrentMatchType, (StageType)StageInfo.StageType, StageInfo.StageSeq, (int)StageDifficultyType.Hard);
            else if (string.Equals(ativeToggle.name, StageDifficultyType.Hell.ToString()))
                StageInfo = ArchetypeDataMgr.GetStageInfo(CurrentMatchType, (StageType)StageInfo.StageType, StageInfo.StageSeq, (int)StageDifficultyType.Hell);

            // The chosen stage is pushed to the network player first, so later code that reads the
            // current stage, such as EnterGameDelegate, sees the new difficulty.
            NetworkPlayer.SetCurrentStage(StageInfo);

            if (lblUsePlayTicketCount != null)
                lblUsePlayTicketCount.text = string.Format("x {0}", StageInfo.TicketCount);

            StageName.text = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(StageInfo.StageName);
            int PossiblePlayCount = HHGameHUDHelper.GetStagePossiblePlayCount(StageInfo);

            // A PlayLimit of 0, or a count of int.MaxValue, means unlimited tries.
            if (StageInfo.PlayLimit == 0 || PossiblePlayCount == int.MaxValue)
            {
                lblTryCount.SetLocalizedText("UNLIMIT_TRY_COUNT");
                btnEnter.isEnabled = true;
            }
            else
            {
                HHLocalizedTextArchetype LocalText = ArchetypeDataMgr.GetLocalizedText("TRY_COUNT");
                // int.MinValue is shown as the full limit. For example, PlayLimit 5 with 2 tries
                // left reads "TRY_COUNT text : 2 / 5", and with int.MinValue it reads "5 / 5".
                if (LocalText != null)
                    lblTryCount.text = string.Format("{0} : {1} / {2}", LocalText.TextValue, PossiblePlayCount == int.MinValue ? StageInfo.PlayLimit : PossiblePlayCount, StageInfo.PlayLimit);

                // Entry is blocked only when the count is 0 or below; int.MinValue still allows
                // it. With unlimited tries the button is always enabled.
                if (PossiblePlayCount <= 0 && PossiblePlayCount != int.MinValue)
                    btnEnter.isEnabled = false;
                else
                    btnEnter.isEnabled = true;
            }

            // Clear grade and rewards both depend on StageInfo, so both are redone after the
            // switch.
            SetClearGrade();
            InitReward();
        }

        public void InitInGameItem()
        {
            // Saved JSON map of item code to a selected flag. A null result is replaced by an
            // empty map.
            UsedPersistItems = JsonConvert.DeserializeObject<Dictionary<string, bool>>(HHPlayerSetting.instance.UsedPersistItems);

            if (UsedPersistItems == null)
            {
                UsedPersistItems = new Dictionary<string, bool>();
            }

            for (int i = 0, n = InGameItemObjs.Length; i < n; ++i)
            {
                string sItemCode = InGameItemObjs[i].icon.transform.parent.name;

                NxSingleton<HHGameHUDHelper>.instance.SetItemIcon(sItemCode, ref InGameItemObjs[i].icon);

                // The toggle is renamed to the item code because OnChanged_InGameItem identifies
                // the item by the toggle's name.
                InGameItemObjs[i].toggle.name = sItemCode;
                // Every slot starts at zero and disabled. Only an owned item with a positive count
                // re-enables it.
                InGameItemObjs[i].count.text = "0";
                InGameItemObjs[i].toggle.enabled = false;

                for (int j = 0, k = NetworkPlayer.OwnedInventoryItems.Count; j < k; ++j)
                {
                    if(string.Equals(sItemCode, NetworkPlayer.OwnedInventoryItems[j].ItemCode))
                    {
                        int nCount = NetworkPlayer.OwnedInventoryItems[j].Count;

                        if(0 < nCount)
                        {
                            InGameItemObjs[i].count.text = nCount.ToString();
                            InGameItemObjs[i].toggle.enabled = true;

                            bool bIsSelected = false;
                            // Items with no saved choice start selected; items with a saved choice
                            // keep their last value.
                            if (!UsedPersistItems.TryGetValue(sItemCode, out bIsSelected))
                            {
                                bIsSelected = true;   //최초로 한번 선택하게 한다.
                            }

                            InGameItemObjs[i].toggle.value = bIsSelected;
                            NewUsedPersistItems.Add(sItemCode, bIsSelected);
                        }
                        // Only the first inventory entry with this code is considered, even if its
                        // count is zero.
                        break;
                    }
                }
            }

            // Writing NewUsedPersistItems back replaces the saved map, which drops codes that are
            // not owned now.
            HHPlayerSetting.instance.UsedPersistItems = JsonConvert.SerializeObject(NewUsedPersistItems);
        }

        public void OnChanged_InGameItem(UIToggle toggle)
        {
            bool bIsActive = toggle.value;
            string sItemCode = toggle.name;

            // Keeps ActivePersistItems free of duplicates. This list is filled only here, so
            // RequestEnterGame sends only items this handler has seen switched on.
            if(bIsActive && !ActivePersistItems.Contains(sItemCode))
            {
                ActivePersistItems.Add(sItemCode);
            }
            else if(!bIsActive && ActivePersistItems.Contains(sItemCode))
            {
                ActivePersistItems.Remove(sItemCode);
            }

            // The choice is saved immediately, so it carries over to the next time this popup
            // opens.
            NewUsedPersistItems[sItemCode] = bIsActive;
            HHPlayerSetting.instance.UsedPersistItems = JsonConvert.SerializeObject(NewUsedPersistItems);
        }

        protected override void EnterGame()
        {
            // Without enough play tickets, the warning box is shown and base.EnterGame is not
            // called.
            if(NetworkPlayer.PlayerInfo.ShoesPlayTicket < StageInfo.TicketCount)
            {
                // The box is created once and reused on later attempts.
                if (EnterPopup == null)
                    EnterPopup = HudCtrl.NewMessageBox();

                if (EnterPopup != null)
                {
                    //플레이 티켓 부족 창 띄우기
                    EnterPopup.InitLocalizedText("GAMESTART_PLAYTICKET_WARNING", 18);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.Cancel, OnClickedClosePopup);
                    // The Shop button gets both GoToShop and OnClickedClosePopup, so it opens the
                    // crystal shop and also closes the box.
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.Shop, GoToShop);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.Shop, OnClickedClosePopup);
                }

                return;
            }

            base.EnterGame();
        }

        public void GoToShop()
        {
            if(HHWealthInfo.instance != null)
            {
                HHWealthInfo.instance.OpenShop(ViewCategory.Crystal);
            }
        }

        protected override void RequestEnterGame()
        {
            List<EnterPurchaseItemData> listEnter = new List<EnterPurchaseItemData>();
            for(int i = 0, n = ActivePersistItems.Count; i < n; ++i)
            {
                // Codes with no consumable item data are skipped rather than sent.
                cgt_PlayConsumableItemInfo targetItemInfo = ArchetypeDataMgr.GetPlayConsumableItemInfo(ActivePersistItems[i]);
                if (targetItemInfo == null)
                    continue;

                EnterPurchaseItemData targetData = new EnterPurchaseItemData();
                targetData.ItemCode = targetItemInfo.ItemCode;
                targetData.ItemIdx = targetItemInfo.Idx;
                listEnter.Add(targetData);
            }

            // The delegate is set before the request is sent so that the reply reaches
            // EnterGameDelegate.
            HttpClient.ResponseDelegate = EnterGameDelegate;
            HttpClient.ReqEnterScenarioGame(StageInfo, listEnter);
        }

        protected override void EnterGameDelegate(System.Text.StringBuilder IncomingData)
        {
            JSON _fault_obj = new JSON(IncomingData.ToString());
            JSON _faultValue = _fault_obj["Fault"] as JSON;

            // Uses the controller's error check when a controller exists, and the static check
            // otherwise. A failed check shows the Message from the Fault object and stops.
            if ((HudCtrl == null && !HHGameHUDControllerBase.ResponseErrorCheck(_faultValue)) || (HudCtrl != null && !HudCtrl.HttpResponseErrorCheck(_faultValue)))
            {
                DisabledLoadingObject();
                if (EnterPopup == null)
                    EnterPopup = HudCtrl != null ? HudCtrl.NewMessageBox() : null;

                if (EnterPopup != null)
                {
                    EnterPopup.Init(_faultValue.ToString("Message"), 1);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, OnClickedClosePopup);
                }

                return;
            }

            OnClickedClosePopup();
            // On success, tickets are deducted locally by the stage's ticket count before the
            // response body is read.
            HHPlayerInfoMgr.instance.UsedPlayTicket((PlayTicketType)StageInfo.PlayTicketType, StageInfo.TicketCount);
            EnterScenarioGameResponse Response = _fault_obj.DeserializeEnterScenarioGameResponse();
            HHHttpClient.EnterGameToken = Response.EnterGameToken;
            // apply map data
            JSON GridMapData = _fault_obj["GridMapData"] as JSON;
            // When GridMapData is absent, an empty string is stored and NextURL is left as it was.
            NetworkPlayer.CurrentStage.GridMapData = GridMapData != null ? GridMapData.serialized : string.Empty;

            if (!string.IsNullOrEmpty(NetworkPlayer.CurrentStage.GridMapData))
            {
                NxSingleton<NxWorldInfo>.instance.NextURL = Response.OpenendedVariable;
            }

            //소비 아이템 사용
            UsedConsumableItem(Response.EnterPurchaseItem);

            //서버에서 내려준 출전확정 캐릭터 설정
            SetMainSquad(Response.ExpeditionCharData);

            // The scene loads only after the token, map data, used items and squad have all been
            // stored.
            LoadScene();
        }

        private void UsedConsumableItem(List<string> UsedItems)
        {
            // Stores the server's list on the current stage, then removes one of each listed item
            // from the inventory. A code listed twice is removed twice, and a null list removes
            // nothing.
            NetworkPlayer.CurrentStage.EnterConsumableItem = UsedItems;

            for(int i = 0, n = UsedItems == null || UsedItems == null ? 0 : UsedItems.Count; i < n; ++i)
            {
                NetworkPlayer.UsedOwnedInventoryItem(UsedItems[i], 1);
            }
        }

        public override void OnClicked_WatchHelpVideo()
        {
            // Plays the help video only when the native media library binding is available.
            // PlayVideoFinished is passed as the callback for when it ends.
            if (NPBinding.MediaLibrary != null)
                NPBinding.MediaLibrary.PlayVideoFromURL(new VoxelBusters.Utility.URL("https://youtu.be/7O1SKYoYZBM"), PlayVideoFinished);            
        }
    }
}
