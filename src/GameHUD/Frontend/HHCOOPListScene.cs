/*
 * Shows cooperative adventure stages as horizontally spaced cards, and fetches expedition partner
 * candidates page by page. Start remembers the network player's current stage before clearing it,
 * then loads the Adventure_COOP stage infos. It clones the card template to at least four cards,
 * and cards beyond the stage list show a coming-soon lock. Clicking a card, or returning to the
 * scene with a remembered stage, opens the ready popup for that stage. The expedition members are
 * static: RequestMatchExpedition works through the instance set in Awake, and its response appends
 * sorted partners to FriendInfos, notifies ResMatchExpeditionDelegate and advances the page index.
 */
using UnityEngine;
using System.Collections.Generic;
using Telnolor.HiddenHeart.Archetype;
using CYRATIA.Unity.Client;
using System.Text;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Helper;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.Helper.MiniJson;
using Telnolor.Core;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHCOOPListScene : HHFrontendBase
    {
        public GameObject ItemObjRoot;
        public float ScrollItemGap = 300.0f;
        public GameObject COOPReadyPopupPrefab;
        /// <summary>
        /// Set in Awake and nulled in OnDestroy. RequestMatchExpedition dereferences it, so it can
        /// run only while this scene exists.
        /// </summary>
        private static HHCOOPListScene instance;
        
        private List<cgt_StageInfo> StageInfos = new List<cgt_StageInfo>();

        #region Expedition
        public delegate void ResMatchExpedition();
        public static List<HHClientExpeditionUser> FriendInfos = new List<HHClientExpeditionUser>();
        public static int FriendInfoTotalCount = 0;
        /// <summary>
        /// Set when a request is sent and cleared after a response passes the error check. A failed
        /// response returns before clearing it.
        /// </summary>
        public static bool bRequestMathExpedition = false;
        public static ResMatchExpedition ResMatchExpeditionDelegate = null;
        private int ReqPageIndex = 0;
        #endregion

        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            FriendInfos.Clear();
            FriendInfoTotalCount = 0;
            instance = null;
        }

        void Start()
        {
            // Read before SetCurrentStage(null) clears it, so the ready popup can be reopened
            // below.
            cgt_StageInfo CurrentStage = (NetworkPlayer != null && NetworkPlayer.CurrentStage != null) ? NetworkPlayer.CurrentStage.StageInfo : null;
            if (NetworkPlayer != null)
            {
                NetworkPlayer.SetCurrentStage(null);
            }

            StageInfos = ArchetypeDataMgr.GetStageInfo(MatchType.Adventure_COOP);
            if (ItemObjRoot == null)
            {
                // With no template assigned, the object holding the first UIDragScrollView becomes
                // the card template.
                UIDragScrollView Scroll = GetComponentInChildren<UIDragScrollView>();
                if (Scroll != null)
                {
                    ItemObjRoot = Scroll.gameObject;
                }
            }

            InitInfoObject();
            DisabledLoadingObject();

            if (CurrentStage != null)
            {
                NGUITools.AddChild(gameObject, COOPReadyPopupPrefab);
                HHReadyPopup.StageInfo = CurrentStage;
            }
            DisabledLoadingObject();
        }

        protected void InitInfoObject()
        {
            if (ItemObjRoot == null) { return; }
            GameObject Parent = ItemObjRoot.transform.parent.gameObject;
            // At least four cards are built. Two stages give cards 0 to 3 with 2 and 3 locked, and
            // six stages give six cards.
            int InfoObjectCountMax = Mathf.Max(4, StageInfos.Count);
            // The template itself becomes card 0, and clones are added under its parent.
            InitScrollItem(ItemObjRoot, 0);
            for (int i = 1; i < InfoObjectCountMax; i++)
            {
                InitScrollItem(NGUITools.AddChild(Parent, ItemObjRoot), i);
            }
        }

        protected void InitScrollItem(GameObject obj, int index)
        {
            cgt_StageInfo CurrentInfo = null;
            int StageInfoCount = StageInfos.Count;
            if (StageInfoCount > index)
            {
                CurrentInfo = StageInfos[index];
            }

            // Cards sit one gap apart to the right of the template. Index 2 with a gap of 300
            // lands 600 to the right, and card 0 keeps the template's own position.
            obj.transform.localPosition = ItemObjRoot.transform.localPosition + Vector3.right * (ScrollItemGap * index);
            // The card's name is its index, and btnClickedEnter parses it back into one.
            obj.name = index.ToString();

            UIButton BtnModeEnter = obj.GetComponentInChildren<UIButton>();
            if (BtnModeEnter != null)
            {
                if (index == -1 || CurrentInfo == null)
                {
                    BtnModeEnter.isEnabled = false;
                }
                else
                {
                    // The click is registered with the card object and its "name" member, and
                    // btnClickedEnter takes a string argument.
                    BtnModeEnter.onClick.AddDelegateExt(btnClickedEnter, obj, typeof(string), "name");
                }
            }

            for (int i = 0, max = obj.transform.childCount; i < max; i++)
            {
                Transform child = obj.transform.GetChild(i);
                if (string.Equals(child.name, "Title"))
                {
                    HHUILabel Title = child.GetComponent<HHUILabel>();
                    if (Title != null)
                    {
                        if (CurrentInfo == null)
                        {
                            Title.text = string.Empty;
                        }
                        else
                        {
                            Title.text = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(StageInfos[index].StageName);
                        }
                    }
                }
                else if (string.Equals(child.name, "Lock"))
                {
                    if (CurrentInfo != null)
                    {
                        child.gameObject.SetActive(false);
                    }
                    else
                    {
                        child.gameObject.SetActive(true);
                        HHUILabel LockLabel = child.GetComponentInChildren<HHUILabel>();
                        if (LockLabel != null)
                        {
                            // Cards without a stage show the "COMING_SOON" localized text on their
                            // lock.
                            LockLabel.SetLocalizedText("COMING_SOON");
                        }
                        
                    }
                }
                else if (string.Equals(child.name, "StageImage"))
                {
                    if (CurrentInfo == null)
                    {
                        child.gameObject.SetActive(false);
                    }
                    else
                    {
                        UISprite StageImg = child.GetComponent<UISprite>();
                        if (StageImg != null)
                        {
                            // The sprite name uses a two-digit stage sequence, so StageSeq 3 gives
                            // "Door_Raid_03".
                            StageImg.spriteName = string.Format("Door_Raid_{0:00}", StageInfos[index].StageSeq); ;
                        }
                    }
                }
            }
        }

        public void btnClickedEnter(object arg)
        {
            string name = (string)arg;
            int index = name.ToIntegerEx();
            
            // A popup opens only when no stage is already set on HHReadyPopup, so clicks while one
            // is pending do nothing.
            if (index >= 0 && HHReadyPopup.StageInfo == null)
            {
                NGUITools.AddChild(gameObject, COOPReadyPopupPrefab);
                HHReadyPopup.StageInfo = StageInfos[index];
            }
        }

        #region Expedition
        public static void RequestMatchExpedition()
        {
            bRequestMathExpedition = true;
            NxSingleton<HHHttpClient>.instance.ResponseDelegate = instance.ResponseMatchExpedition;
            // Pages are requested one past the last received, so the first request asks for page
            // 1.
            NxSingleton<HHHttpClient>.instance.ReqMatchExpedition((int)MatchType.Adventure_COOP, instance.ReqPageIndex + 1);
        }

        private void ResponseMatchExpedition(StringBuilder IncomingData)
        {
            JSON ResponseJson = new JSON(IncomingData.ToString());
            MatchExpeditionResponse TempReponse = HHProtocolExtensions.DeserializeMatchExpeditionResponse(ResponseJson);
            // The error check runs after deserializing. On failure nothing is added and the page
            // index stays.
            if (HHGameHUDControllerBase.instance.HttpResponseErrorCheck(ResponseJson["Fault"] as JSON) == false) { return; }

            for (int i = 0, imax = TempReponse.MatchSet.Count; i < imax; i++)
            {
                ExpeditionUser TempUser = TempReponse.MatchSet[i];
                for (int j = 0; j < TempUser.ExpeditionChars.Count; j++)
                {
                    // Each character gets an equip slot numbered from 1 in list order.
                    TempUser.ExpeditionChars[j].EquipSlotIdx = j + 1;
                }
                FriendInfos.Add(HHClientExpeditionUser.GetHHOwnedCrestItemInfo(TempUser));
            }
            // The whole list is re-sorted, including entries from earlier pages.
            FriendInfos.Sort(new ClientExpeditionUserComparer());
            if (ResMatchExpeditionDelegate != null)
            {
                // The listener runs before the total count and page index are updated, so it still
                // sees their previous values.
                ResMatchExpeditionDelegate();
            }
            FriendInfoTotalCount = TempReponse.TotalCount;
            ReqPageIndex++;
            bRequestMathExpedition = false;
        }
        #endregion
    }
}
