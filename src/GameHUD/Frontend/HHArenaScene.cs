/*
 * Runs the arena lobby screen: it shows the player's arena squad slots and their summed battle
 * power, lets the player edit that squad through a pawn list, saves changes to the server, and
 * walks a chain of server requests to start an arena match. The squad being edited lives in
 * ReadyPawnsList; SetReadyPawn redraws the slots from it and recomputes battle power after every
 * change. Starting a match goes EnterGame, RequestNotifyEnterGame (after an optional session
 * refresh), NotifyEnterGameDelegate, a chain of notice popups, RequestEnterGame,
 * EnterGameDelegate, then LoadScene. Each request sets HttpClient.ResponseDelegate just before
 * sending, so the reply reaches the matching handler. The shared EnterPopup and the
 * isEnterGameProcess flag tie the popups and the entry chain together.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.UnityCommon;
using System;
using System.Text;
using CYRATIA.Unity.Client;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Helper.GameAnalytics;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHArenaScene : HHFrontendBase
    {
        public HHUILabel lblBattlePower;
        public UIButton btnSetSquad;
        public UIButton btnCompleteSetSquad;
        public HHGameHUDHelper.CharacterObject[] MyPawns;

        public GameObject DefaultRoot;
        public GameObject PawnListRoot;

        public HHArenaSceneRanking ArenaRanking;
        public HHArenaScenePawnList PawnList;

        /// <summary>
        /// Squad being edited, in slot order: element i is shown in MyPawns[i] and is sent with
        /// EquipSlotIdx i + 1 when the squad is saved.
        /// </summary>
        private List<ClientExpeditionInfo> ReadyPawnsList = new List<ClientExpeditionInfo>();

        public GameObject AremaRuleRoot;
        public GameObject AremaRewardRoot;

        public UIToggle tglReplay;
        public HHUILabel lblPlayTicketCount;

        /// <summary>
        /// Arena stage 1,1 read in Start; its TicketCount feeds the ticket label, the ticket check
        /// in EnterGame and the local deduction in EnterGameDelegate.
        /// </summary>
        cgt_StageInfo ArenaStageInfo;

        #region Option
        public TweenAlpha taPawnTooltip;
        public UILabel lblPawnTooltipName;
        public UILabel lblPawnTooltipLv;
        public UILabel lblPawnTooltipHP;
        public UILabel lblPawnTooltipATK;
        public UILabel lblPawnTooltipPDEF;
        public UILabel lblPawnTooltipMDEF;

        #endregion
        /// <summary>
        /// Set at the start of EnterGame and cleared only by OnClicked_ClosePopup, so
        /// OnClicked_GameStart ignores presses until some popup has been closed.
        /// </summary>
        bool isEnterGameProcess = false;

        /// <summary>
        /// Notice messages from the notify-enter reply; NotifyEnterGamePopup shows and removes them
        /// from the front, one per OK press.
        /// </summary>
        List<NotifyEnterGameInfoData> NotifyEnterGameInfoData;

        /// <summary>
        /// One message box shared by the entry, squad-save and error paths; some paths reuse an
        /// existing box, others assign a new one.
        /// </summary>
        HHPopupMessage EnterPopup = null;

        /// <summary>
        /// The stage info must be loaded before the ticket label is set, and the pawn list
        /// delegates are wired here so the list can add and remove pawns through InsertReadyPawn
        /// and ClearReadyPawn.
        /// </summary>
        void Start()
        {
            HHPlayerSetting.instance.UpdateRecordEveryplay(MatchType.MT_Arena);
            // Clears any current stage; EnterGameDelegate sets it again only after the server
            // accepts the entry.
            NetworkPlayer.SetCurrentStage(null);
            ArenaStageInfo = ArchetypeDataMgr.GetStageInfo(MatchType.MT_Arena, StageType.ST_Arena, 1, 1);
            lblPlayTicketCount.text = string.Format("x {0}", ArenaStageInfo.TicketCount);

            //MyPawn 정보 가지고 오기
            InitMyPawn();
            //전투력 계산 후 출력
            SetPawnBattlePower();

            DefaultRoot.SetActive(true);
            PawnListRoot.SetActive(false);
            btnSetSquad.gameObject.SetActive(true);
            btnCompleteSetSquad.gameObject.SetActive(false);

            if (tglReplay != null)
            {
                tglReplay.value = HHPlayerSetting.instance.bRecordEveryplay;
            }

            PawnList.InsertReadyPawnDelegate = new HHArenaScenePawnList.BoolDelegateInt64(InsertReadyPawn);
            PawnList.ClearReadyPawnDelegate = new HHArenaScenePawnList.BoolDelegateInt64(ClearReadyPawn);

            // Logs the screen under the runtime class name.
            HHGameAnalyticsHelper.LogScreen(GetType().Name);
        }

        /// <summary>
        /// The current stage is cleared only while EnterGameToken is 0, i.e. when EnterGameDelegate
        /// has not stored a token; after a successful entry the stage set there is left in place
        /// for the match scene.
        /// </summary>
        void OnDestroy()
        {
            if (NetworkPlayer != null && HHHttpClient.EnterGameToken == 0)
            {
                NetworkPlayer.SetCurrentStage(null);
            }
        }
        void InitMyPawn()
        {
            // Fills the working list from the arena expeditions; the stored expeditions are
            // replaced only in OrganizePunitiveExpeditionDelegate through MyExpeditions.
            ReadyPawnsList = NetworkPlayer.GetExpeditions(MatchType.MT_Arena).CloneEx();
            SetReadyPawn();
        }
        /// <summary>
        /// Slot i shows ReadyPawnsList[i] when it exists and is blanked otherwise. Each filled
        /// slot's root object is renamed to the pawn's owned index, and that name is what
        /// ClearReadyPawn(Transform) and OpenMyPawnTooltip parse back on click. Example: with 3
        /// slots and 2 ready pawns, slots 0 and 1 take the pawns' indices and slot 2 is named
        /// "Pawn02" with no portrait and grade 0.
        /// </summary>
        void SetReadyPawn()
        {
            for (int i = 0, max = MyPawns.Length; i < max; ++i)
            {
                if (ReadyPawnsList.Count > i)
                {
                    MyPawns[i].root.name = ReadyPawnsList[i].OwnedCharInfoIdx.ToString();
                    HHGameHUDHelper.instance.SetPortrait(ReadyPawnsList[i].CID, ref MyPawns[i].Portrait);
                    HHGameHUDHelper.SetGradeIcon(MyPawns[i].RankRoot, ReadyPawnsList[i].Grade, 0);
                }
                else
                {
                    MyPawns[i].root.name = string.Format("Pawn{0:00}", i);
                    MyPawns[i].Portrait.mainTexture = null;
                    HHGameHUDHelper.SetGradeIcon(MyPawns[i].RankRoot, 0, 0);
                }
            }
            // Every redraw also refreshes the battle power, so insert and remove keep both views
            // in step.
            SetPawnBattlePower();
        }
        /// <summary>
        /// Sums CalculateBattlePower over each ready pawn's owned index and shows it with thousands
        /// separators, e.g. 8200 + 4145 gives "12,345"; the same total goes to the ranking panel.
        /// An empty squad shows "0".
        /// </summary>
        void SetPawnBattlePower()
        {
            int iBattlePower = 0;

            for (int i = 0, max = ReadyPawnsList.Count; i < max; ++i)
            {
                iBattlePower += HHGameHUDHelper.CalculateBattlePower(ReadyPawnsList[i].OwnedCharInfoIdx);
            }

            lblBattlePower.text = string.Format("{0:#,##0}", iBattlePower);
            ArenaRanking.SetBattlePower(iBattlePower);
        }
        /// <summary>
        /// Slot click in edit mode: finds the pawn whose owned index matches the slot's name, tells
        /// the pawn list to unmark it, removes it and redraws. The loop stops right after the
        /// removal because the list has just changed; an unmatched name does nothing.
        /// </summary>
        public void ClearReadyPawn(Transform trRoot)
        {
            long OwnedIdx = trRoot.name.ToInt64Ex();

            for (int i = 0, max = ReadyPawnsList.Count; i < max; ++i)
            {
                if (ReadyPawnsList[i].OwnedCharInfoIdx == OwnedIdx)
                {
                    PawnList.ClearReadyPawn(OwnedIdx);
                    ReadyPawnsList.Remove(ReadyPawnsList[i]);
                    SetReadyPawn();
                    break;
                }
            }
        }
        /// <summary>
        /// Called by the pawn list through its delegate. It removes the first match, if any, and
        /// redraws; it always returns true, even when the index was not in the squad.
        /// </summary>
        public bool ClearReadyPawn(long OwnedIdx)
        {
            for (int i = 0, max = ReadyPawnsList.Count; i < max; ++i)
            {
                if (ReadyPawnsList[i].OwnedCharInfoIdx == OwnedIdx)
                {
                    ReadyPawnsList.Remove(ReadyPawnsList[i]);
                    break;
                }
            }
            SetReadyPawn();
            return true;
        }
        /// <summary>
        /// Called by the pawn list through its delegate; the list gets false when the squad already
        /// fills every slot (e.g. 3 ready pawns for 3 slots), when the pawn is already in the
        /// squad, or when the owned character cannot be found. Otherwise the pawn is appended to
        /// the next free slot.
        /// </summary>
        public bool InsertReadyPawn(long OwnedIdx)
        {
            if (ReadyPawnsList.Count >= MyPawns.Length)
                return false;

            for (int i = 0, max = ReadyPawnsList.Count; i < max; ++i)
            {
                if (ReadyPawnsList[i].OwnedCharInfoIdx == OwnedIdx)
                    return false;
            }

            OwnedCharInfo info = NetworkPlayer.GetOwnedCharacter(OwnedIdx);
            if (info == null)
                return false;

            var PawnSet = new ClientExpeditionInfo();
            PawnSet.Set(info);
            ReadyPawnsList.Add(PawnSet);
            SetReadyPawn();
            return true;
        }
        /// <summary>
        /// Slot click in view mode: fills the tooltip from the matching ready pawn, moves it to the
        /// slot's x position and replays its fade from the beginning. It returns silently when the
        /// character archetype is missing or the slot name matches no pawn.
        /// </summary>
        void OpenMyPawnTooltip(Transform trRoot)
        {
            long OwnedIdx = trRoot.name.ToInt64Ex();

            for (int i = 0, max = ReadyPawnsList.Count; i < max; ++i)
            {
                if (ReadyPawnsList[i].OwnedCharInfoIdx == OwnedIdx)
                {
                    var character_info = ArchetypeDataMgr.GetCharacterInfoArchetype(ReadyPawnsList[i].CID);
                    if (character_info == null)
                        return;

                    lblPawnTooltipName.text = ArchetypeDataMgr.LocalizedTextMgr.GetGameDataLocalizedTextCharacterName(ReadyPawnsList[i].CID);
                    lblPawnTooltipLv.text = string.Format("Lv.{0:#,##0}", ReadyPawnsList[i].Level);
                    lblPawnTooltipHP.text = string.Format("{0:#,##0}", ReadyPawnsList[i].HP);
                    lblPawnTooltipATK.text = string.Format("{0:#,##0}", ReadyPawnsList[i].ATK);
                    lblPawnTooltipPDEF.text = string.Format("{0:#,##0}", ReadyPawnsList[i].PDEF);
                    lblPawnTooltipMDEF.text = string.Format("{0:#,##0}", ReadyPawnsList[i].MDEF);

                    taPawnTooltip.transform.localPosition = Vector3.right * trRoot.localPosition.x;
                    taPawnTooltip.ResetToBeginning();
                    taPawnTooltip.PlayForward();
                    return;
                }
            }
        }

        #region BtnCallBack
        /// <summary>
        /// Checks run in this order: not enough arena tickets (Cancel or Shop), empty squad (OK
        /// only), partly filled squad (OK continues anyway, Cancel closes), and a full squad starts
        /// entry at once. Example: TicketCount 1 with 0 tickets shows the shop warning whatever the
        /// squad holds. The flag set first stays true until a popup is closed through
        /// OnClicked_ClosePopup.
        /// </summary>
        protected void EnterGame()
        {
            isEnterGameProcess = true;
            if (NetworkPlayer.PlayerInfo.MedalPlayTicket < ArenaStageInfo.TicketCount)
            {
                if (EnterPopup == null)
                    EnterPopup = HudCtrl.NewMessageBox();
                if (EnterPopup != null)
                {
                    EnterPopup.InitLocalizedText("GAMESTART_PLAYTICKET_WARNING_2", (int)(HHPopupMessage.eButtonType.Cancel | HHPopupMessage.eButtonType.Shop));
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.Cancel, OnClicked_ClosePopup);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.Shop, GoToShop);
                    // The Shop button has two delegates, opening the shop and then closing the
                    // popup, which also clears isEnterGameProcess.
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.Shop, OnClicked_ClosePopup);
                }
            }
            else if (ReadyPawnsList.Count == 0)
            {
                EnterPopup = HudCtrl.NewMessageBox();
                if (EnterPopup != null)
                {
                    EnterPopup.InitLocalizedText("SELECT_SQUADMEMBER", (int)(HHPopupMessage.eButtonType.OK));
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, OnClicked_ClosePopup);
                }
            }
            else if (MyPawns.Length > ReadyPawnsList.Count)
            {
                EnterPopup = HudCtrl.NewMessageBox();
                if (EnterPopup != null)
                {
                    EnterPopup.InitLocalizedText("LACK_NUM_OF_SQUADMEMBER", (int)(HHPopupMessage.eButtonType.OK | HHPopupMessage.eButtonType.Cancel));
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, EnterGameProcessStart);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.Cancel, OnClicked_ClosePopup);
                }
            }
            else
                EnterGameProcessStart();
        }
        /// <summary>
        /// Entry point of the server chain, called directly for a full squad and as the OK action
        /// of the partly-filled warning.
        /// </summary>
        public void EnterGameProcessStart()
        {
            RequestNotifyEnterGame();
        }
        /// <summary>
        /// Opens the shop on its arena category, only when the wealth info object exists.
        /// </summary>
        public void GoToShop()
        {
            if (HHWealthInfo.instance != null)
            { HHWealthInfo.instance.OpenShop(ViewCategory.eARENA); }
        }
        /// <summary>
        /// Shows the queued notices one at a time: each OK calls this method again, which shows the
        /// next notice and removes it, and once the queue is empty the loading indicator starts and
        /// the entry request is sent. Example: with two notices, the first call shows notice 0, the
        /// first OK shows notice 1, and the second OK sends RequestEnterGame. Cancel at any step
        /// closes the popup and stops the chain.
        /// </summary>
        protected void NotifyEnterGamePopup()
        {
            if (NotifyEnterGameInfoData == null || NotifyEnterGameInfoData.Count == 0)
            {
                FBLoadingIndicator.instance.Play();
                RequestEnterGame();
            }

            else
            {
                if (EnterPopup == null)
                    EnterPopup = HudCtrl.NewMessageBox();
                if (EnterPopup != null)
                {
                    EnterPopup.Init(NotifyEnterGameInfoData[0].NotifyEnterGameMessage, (int)(HHPopupMessage.eButtonType.OK | HHPopupMessage.eButtonType.Cancel));
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.Cancel, OnClicked_ClosePopup);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, NotifyEnterGamePopup);
                    NotifyEnterGameInfoData.RemoveAt(0);
                }
            }
        }
        #region EnvironmentTap
        /// <summary>
        /// DefaultRoot being active means view mode, where a slot click opens the tooltip; in edit
        /// mode the same click removes that pawn from the squad.
        /// </summary>
        public void OnClicked_MyPawn(Transform trRoot)
        {
            if (DefaultRoot.activeSelf)
                OpenMyPawnTooltip(trRoot);
            else
                ClearReadyPawn(trRoot);
        }
        /// <summary>
        /// Switches to edit mode and hides the pawn tooltip if its fade is running or it is still
        /// partly visible.
        /// </summary>
        public void OnClicked_SetSquad()
        {
            DefaultRoot.SetActive(false);
            PawnListRoot.SetActive(true);
            btnSetSquad.gameObject.SetActive(false);
            btnCompleteSetSquad.gameObject.SetActive(true);

            if ((taPawnTooltip.enabled == true) || (taPawnTooltip.value != 0f))
            {
                taPawnTooltip.value = 0f;
                taPawnTooltip.ResetToBeginning();
            }
        }
        /// <summary>
        /// An empty squad leaves the screen in edit mode. When nothing changed,
        /// RequestOrganizePunitiveExpedition returns false and view mode comes back at once; when a
        /// save is sent, view mode comes back only after the server confirms in
        /// OrganizePunitiveExpeditionDelegate.
        /// </summary>
        public void OnClicked_CompleteSquad()
        {
            if (ReadyPawnsList.Count == 0)
                return;

            if (RequestOrganizePunitiveExpedition() == false)
            {
                DefaultRoot.SetActive(true);
                PawnListRoot.SetActive(false);
                btnSetSquad.gameObject.SetActive(true);
                btnCompleteSetSquad.gameObject.SetActive(false);
            }
        }
        public void OnClicked_ArenaReward()
        {
            if (AremaRewardRoot != null)
                AremaRewardRoot.SetActive(true);
        }
        public void OnClicked_ArenaRule()
        {
            HHPopupMessage popup = HudCtrl.NewMessageBox();
            if (popup != null)
            {
                popup.InitLocalizedText("ARENA_RULE_FROM_FACEBOOK", (int)HHPopupMessage.eButtonType.RuleLink);
            }
        }
        public void OnClicked_ArenaShop()
        {
            HudCtrl.sceneChangeSideMenu(GAMEHUD_SCENE.ARENA_SHOP);
        }

        #endregion
        public void OnClicked_GameStart()
        {
            if (isEnterGameProcess)
                return;
            EnterGame();
        }
        /// <summary>
        /// The performance tooltip appears only when recording is switched from off to on; the
        /// stored setting follows the toggle in every case.
        /// </summary>
        public void onChangedRecordEveryplay(UIToggle toggle)
        {
            if (toggle.value && HHPlayerSetting.instance.bRecordEveryplay != toggle.value)
            {
                HHUITooltip.Show(toggle.gameObject, NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("EVERYPLAY_WARN_PERFORMANCE"), UICamera.lastEventPosition);
            }

            HHPlayerSetting.instance.bRecordEveryplay = toggle.value;
        }
        /// <summary>
        /// Destroys the shared popup and allows OnClicked_GameStart again. The reference is not
        /// reset, but Unity reports a destroyed object as equal to null, so later EnterPopup ==
        /// null checks create a new box.
        /// </summary>
        public void OnClicked_ClosePopup()
        {
            if (EnterPopup != null) { Destroy(EnterPopup.gameObject); }
            isEnterGameProcess = false;
        }
        #endregion

        #region OrganizePunitiveExpedition 유저의 원정 조직 Handler
        /// <summary>
        /// bIsSame ends up true when the squad differs from the stored expeditions, either in count
        /// or in the owned index at any slot, so a reorder of the same pawns also counts as a
        /// change. The loop runs only when the counts match, which keeps ReadyPawnsList[i] in
        /// range. A changed squad is sent with 1-based slot indices and true is returned; an
        /// unchanged one sends nothing and returns false.
        /// </summary>
        protected bool RequestOrganizePunitiveExpedition()
        {
            bool bIsSame = false;

            List<ClientExpeditionInfo> Expeditions = NetworkPlayer.GetExpeditions(MatchType.MT_Arena);
            if (ReadyPawnsList.Count != Expeditions.Count)
                bIsSame = true;

            for (int i = 0; i < Expeditions.Count && bIsSame == false; ++i)
            {
                if (Expeditions[i].OwnedCharInfoIdx != ReadyPawnsList[i].OwnedCharInfoIdx)
                    bIsSame = true;
            }

            if (bIsSame == true)
            {
                List<OrganizePunitiveExpeditionInfoData> arrInfo = new List<OrganizePunitiveExpeditionInfoData>();
                for (int i = 0; i < ReadyPawnsList.Count; ++i)
                {
                    OrganizePunitiveExpeditionInfoData data = new OrganizePunitiveExpeditionInfoData();
                    data.CID = ReadyPawnsList[i].CID;
                    data.EquipSlotIdx = i + 1;
                    data.OwnedCharInfoIdx = ReadyPawnsList[i].OwnedCharInfoIdx;
                    arrInfo.Add(data);
                }

                HttpClient.ResponseDelegate = OrganizePunitiveExpeditionDelegate;
                HttpClient.ReqOrganizePunitiveExpedition(MatchType.MT_Arena, arrInfo);

                return true;
            }
            return false;
        }
        /// <summary>
        /// A fault shows the server message. On success with IsEquiped, the expedition list is
        /// rebuilt from ReadyPawnsList with slot indices i + 1, stored through MyExpeditions, and
        /// the screen returns to view mode. Any other reply shows a localized failure message and
        /// keeps edit mode.
        /// </summary>
        protected void OrganizePunitiveExpeditionDelegate(StringBuilder IncomingData)
        {
            JSON rootJson = new JSON(IncomingData.ToString());

            var FaultJson = rootJson["Fault"] as JSON;

            if (HHGameHUDControllerBase.ResponseErrorCheck(FaultJson) == false)
            {
                if (EnterPopup == null)
                    EnterPopup = HudCtrl.NewMessageBox();
                if (EnterPopup != null)
                {
                    EnterPopup.Init(FaultJson.ToString("Message"), (int)HHPopupMessage.eButtonType.OK);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, OnClicked_ClosePopup);
                }
            }
            else
            {
                var Result = rootJson.DeserializeOrganizePunitiveExpeditionResponse();

                if (Result != null && Result.IsEquiped)
                {
                    List<ClientExpeditionInfo> ExpeditionInfos = new List<ClientExpeditionInfo>();

                    //원정 등록을 성공하면 원정 등록을 시도한 Pawn을 서버에 다시 불러오지 않는다.
                    for (int i = 0, max = ReadyPawnsList.Count; i < max; ++i)
                    {
                        var pawnInfo = new ClientExpeditionInfo();
                        pawnInfo = pawnInfo.Set(ReadyPawnsList[i]);
                        pawnInfo.EquipSlotIdx = i + 1;
                        ExpeditionInfos.Add(pawnInfo);
                    }
                    NetworkPlayer.MyExpeditions(MatchType.MT_Arena, ExpeditionInfos);
                    DefaultRoot.SetActive(true);
                    PawnListRoot.SetActive(false);
                    btnSetSquad.gameObject.SetActive(true);
                    btnCompleteSetSquad.gameObject.SetActive(false);
                }
                else
                {
                    if (EnterPopup == null)
                        EnterPopup = HudCtrl.NewMessageBox();
                    if (EnterPopup != null)
                    {
                        EnterPopup.InitLocalizedText("FAILED_OrganizePunitiveExpeditionRequest", (int)HHPopupMessage.eButtonType.OK);
                        EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, OnClicked_ClosePopup);
                    }
                }
            }
        }
        #endregion
        #region GameInitialize
        /// <summary>
        /// When the world holds an HHGame, the session is refreshed first and the notify request is
        /// sent from ForceUpdateSession; otherwise the request goes out at once.
        /// </summary>
        protected void RequestNotifyEnterGame()
        {
            var gameInfo = NxSingleton<NxWorldInfo>.instance.GameInfo as HHGame;
            if (gameInfo != null)
            {
                gameInfo.ForceUpdateSession(ForceUpdateSession);
            }
            else
            {
                HttpClient.ResponseDelegate = NotifyEnterGameDelegate;
                HttpClient.ReqNotifyEnterGame((int)MatchType.MT_Arena);
            }
        }
        /// <summary>
        /// When bSuccess is false no request is sent.
        /// </summary>
        void ForceUpdateSession(bool bSuccess)
        {
            if (bSuccess)
            {
                HttpClient.ResponseDelegate = NotifyEnterGameDelegate;
                HttpClient.ReqNotifyEnterGame((int)MatchType.MT_Arena);
            }
        }
        /// <summary>
        /// A fault shows the server message. Otherwise the notice list is stored (null when the
        /// reply cannot be deserialized) and NotifyEnterGamePopup either shows the first notice or,
        /// with none, goes straight to the entry request.
        /// </summary>
        protected void NotifyEnterGameDelegate(StringBuilder IncomingData)
        {
            JSON rootJson = new JSON(IncomingData.ToString());

            var FaultJson = rootJson["Fault"] as JSON;

            if (HHGameHUDControllerBase.ResponseErrorCheck(FaultJson) == false)
            {
                if (EnterPopup == null)
                    EnterPopup = HudCtrl.NewMessageBox();
                if (EnterPopup != null)
                {
                    EnterPopup.Init(FaultJson.ToString("Message"), (int)HHPopupMessage.eButtonType.OK);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, OnClicked_ClosePopup);
                }
            }
            else
            {
                var Result = rootJson.DeserializeNotifyEnterGameResponse();
                NotifyEnterGameInfoData = Result != null ? Result.NotifyEnterGameData : null;
                NotifyEnterGamePopup();
            }
        }
        protected void RequestEnterGame()
        {
            HttpClient.ResponseDelegate = EnterGameDelegate;
            // Requests arena entry for the stage read in Start, with null as the second argument.
            HttpClient.ReqEnterArenaGame(ArenaStageInfo, null);
        }
        /// <summary>
        /// On success the steps run in order: the current stage is set before GridMapData is
        /// written to NetworkPlayer.CurrentStage, the arena tickets are deducted locally by
        /// TicketCount, and the token from the reply is stored, which also changes what OnDestroy
        /// does. Both squads are filled before LoadScene.
        /// </summary>
        protected void EnterGameDelegate(StringBuilder IncomingData)
        {
            JSON rootJson = new JSON(IncomingData.ToString());

            var FaultJson = rootJson["Fault"] as JSON;

            if (HHGameHUDControllerBase.ResponseErrorCheck(FaultJson) == false)
            {
                if (EnterPopup == null)
                    EnterPopup = HudCtrl.NewMessageBox();
                if (EnterPopup != null)
                {
                    EnterPopup.Init(FaultJson.ToString("Message"), (int)HHPopupMessage.eButtonType.OK);
                    EnterPopup.AddDelegate(HHPopupMessage.eButtonType.OK, OnClicked_ClosePopup);
                }
            }
            else
            {
                // Falls back to loading stage 1,1 again when the field is null.
                ArenaStageInfo = ArenaStageInfo ?? ArchetypeDataMgr.GetStageInfo(MatchType.MT_Arena, StageType.ST_Arena, 1, 1);
                NetworkPlayer.SetCurrentStage(ArenaStageInfo);
                HHPlayerInfoMgr.instance.UsedPlayTicket(PlayTicketType.ARENA, ArenaStageInfo.TicketCount);

                var Result = rootJson.DeserializeEnterArenaGameResponse();
                HHHttpClient.EnterGameToken = Result.EnterGameToken;
                // GridMapData takes the serialized JSON of the reply's GridMapData entry, or an
                // empty string when that entry is not a JSON object; NextURL is updated only when
                // grid data was found.
                NetworkPlayer.CurrentStage.GridMapData = rootJson["GridMapData"] as JSON != null ? (rootJson["GridMapData"] as JSON).serialized : string.Empty;
                if (string.IsNullOrEmpty(NetworkPlayer.CurrentStage.GridMapData) == false)
                {
                    NxSingleton<NxWorldInfo>.instance.NextURL = Result.OpenendedVariable;

                }

                SetMainRumbleSquad(Result.ExpeditionCharData);
                // Throws when the reply has no opponent data; the exception comes before
                // LoadScene, so the scene is not changed.
                SetOpponentSquad(Result.FriendExpeditionUserData);

                LoadScene();
            }
        }

        /// <summary>
        /// Size of the opponent array built in SetOpponentSquad; only index 0 is ever filled.
        /// </summary>
        const int MAINSQUAD_TEAMCOUNT = 1;
        /// <summary>
        /// A null list returns before the squads are touched. Otherwise the arena main squads are
        /// cleared and each character fills the entry at its 1-based EquipSlotIdx, so slot 1 goes
        /// to index 0; slot indices of 0 or below, or above the squad count, are skipped. HPA and
        /// HPR are scaled by 1e-5, e.g. HPA 2500 gives an absorb rate of 0.025.
        /// </summary>
        protected void SetMainRumbleSquad(List<ExpeditionChar> ExpeditionCharData)
        {
            if (ExpeditionCharData == null)
                return;

            var MainSquads = NetworkPlayer.GetMainSquads(MatchType.MT_Arena);
            MainSquads.Clear();

            int MainSquadLength = MainSquads != null ? MainSquads.Length : 0;

            foreach (var charInfo in ExpeditionCharData)
            {
                if (charInfo.EquipSlotIdx <= 0 || charInfo.EquipSlotIdx > MainSquadLength)
                    continue;

                var SquadSet = MainSquads[charInfo.EquipSlotIdx - 1];

                SquadSet.UserUID = NetworkPlayer.UserUID;
                SquadSet.PlayerID = charInfo.OwnedCharInfoIdx;
                SquadSet.CID = charInfo.CID;
                SquadSet.SlotIndex = (byte)charInfo.EquipSlotIdx;
                SquadSet.PlayerLevel = charInfo.Level;
                SquadSet.Grade = charInfo.Grade;
                SquadSet.HealthPoint = charInfo.HP;
                SquadSet.Health = charInfo.HP;
                SquadSet.Strength = charInfo.STR;
                SquadSet.Dexterity = charInfo.DEX;
                SquadSet.Wisdom = charInfo.WIS;
                SquadSet.AttackPower = charInfo.ATK;
                SquadSet.PhysicsDefensePower = charInfo.PDEF;
                SquadSet.MagicDefensePower = charInfo.MDEF;
                SquadSet.CriticalChanceRate = charInfo.CRI;
                SquadSet.CriticalDamageMultiplier = charInfo.CDMG;
                SquadSet.EvasionRate = charInfo.AGI;
                SquadSet.PlayerExp = charInfo.EXP;
                SquadSet.AbsorbHealthRate = charInfo.HPA * (1.0f / 1e5f);
                SquadSet.HealthRecoveryRatePerSec = charInfo.HPR * (1.0f / 1e5f);
            }
        }
        /// <summary>
        /// The opponent array is reset to null first, so a throw leaves it null. Users with no
        /// characters are skipped, and only the first user with characters is used, placed at index
        /// 0; when none has characters, the stored array holds a single null entry. Team-level
        /// rates are zeroed, while per-character stats use the same 1e-5 scaling as
        /// SetMainRumbleSquad.
        /// </summary>
        protected void SetOpponentSquad(List<ExpeditionUser> OpponentExpeditionUserData)
        {
            NetworkPlayer.gameSuqadInfos = null;

            if (OpponentExpeditionUserData == null)
                throw new NullReferenceException("OpponentSquad CAN NOT BE NULL.");

            HHNetworkPlayer.GameSquadInfos[] fakeSquadInfos = new HHNetworkPlayer.GameSquadInfos[MAINSQUAD_TEAMCOUNT];

            foreach (var userInfo in OpponentExpeditionUserData)
            {
                var SquadSet = new HHNetworkPlayer.GameSquadInfos();
                SquadSet.UserUID = userInfo.UserInfoIdx;
                SquadSet.PlayerName = userInfo.NickName;
                SquadSet.AbsorbHealthRate = 0;
                SquadSet.SpeedUpRate = 0;
                SquadSet.ImmuneStunRate = 0;
                SquadSet.ImmuneKnockdownRate = 0;
                SquadSet.ImmuneKnockbackRate = 0;
                SquadSet.ImmuneCurious = 0;

                if (userInfo.ExpeditionChars == null ||
                    userInfo.ExpeditionChars.Count == 0)
                    continue;

                List<SquadMemberInfo> mainSquad = new List<SquadMemberInfo>();
                foreach (var charInfo in userInfo.ExpeditionChars)
                {
                    var squadInfo = new SquadMemberInfo();
                    squadInfo.UserUID = userInfo.UserInfoIdx;
                    squadInfo.PlayerID = charInfo.OwnedCharInfoIdx;
                    squadInfo.CID = charInfo.CID;
                    squadInfo.SlotIndex = (byte)charInfo.EquipSlotIdx;
                    squadInfo.PlayerLevel = charInfo.Level;
                    squadInfo.Grade = charInfo.Grade;
                    squadInfo.HealthPoint = charInfo.HP;
                    squadInfo.Health = charInfo.HP;
                    squadInfo.Strength = charInfo.STR;
                    squadInfo.Dexterity = charInfo.DEX;
                    squadInfo.Wisdom = charInfo.WIS;
                    squadInfo.AttackPower = charInfo.ATK;
                    squadInfo.PhysicsDefensePower = charInfo.PDEF;
                    squadInfo.MagicDefensePower = charInfo.MDEF;
                    squadInfo.CriticalChanceRate = charInfo.CRI;
                    squadInfo.CriticalDamageMultiplier = charInfo.CDMG;
                    squadInfo.EvasionRate = charInfo.AGI;
                    squadInfo.PlayerExp = charInfo.EXP;
                    squadInfo.AbsorbHealthRate = charInfo.HPA * (1.0f / 1e5f);
                    squadInfo.HealthRecoveryRatePerSec = charInfo.HPR * (1.0f / 1e5f);

                    mainSquad.Add(squadInfo);
                }
                SquadSet.MainSquad = mainSquad.ToArray();

                fakeSquadInfos[0] = SquadSet;
                break;
            }
            NetworkPlayer.gameSuqadInfos = fakeSquadInfos;
        }
        /// <summary>
        /// Without a load blind the scene changes at once. With one, the blind is shown and the
        /// change waits in UpdateSceneChangeDelay.
        /// </summary>
        protected void LoadScene()
        {
            if (EnterPopup != null)
                Destroy(EnterPopup.gameObject);

            if (SceneLoadBlind == null)
            {
                SceneChange();
            }
            else
            {
                SceneLoadBlind.SetActive(true);
                InGameLoadCount = 3;
                StartCoroutine(UpdateSceneChangeDelay());
            }
        }
        /// <summary>
        /// With InGameLoadCount set to 3, the pre-decrement gives 2 and 1, each yielding one frame,
        /// then 0 ends the loop, so SceneChange runs after two frames.
        /// </summary>
        IEnumerator UpdateSceneChangeDelay()
        {
            while (--InGameLoadCount > 0)
            {
                yield return null;
            }

            SceneChange();
        }
        public GameObject SceneLoadBlind;
        int InGameLoadCount;

        /// <summary>
        /// Loads the rumble game level with false as its second argument, then disables the loading
        /// object.
        /// </summary>
        protected void SceneChange()
        {
            NxSingleton<NxWorldInfo>.instance.LoadLevel(NxWorldInfo.GameLevel.ELVL_HHRUMBLEGAME, false);
            DisabledLoadingObject();
        }
        #endregion
    }
}
