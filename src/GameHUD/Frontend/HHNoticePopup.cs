/*
 * Shows a paged popup of text notices fetched from the server, and remembers for the current day
 * whether the player chose to hide it. Start sends the request, and ResNotice keeps the entries
 * that have both a title and a description. InitNotice then loads the saved hide list before
 * InitTextNotice builds the page toggles and item slots from the scene hierarchy. Page toggles
 * call PageChanged, which refills the fixed slots through SetNoticeItem, and Update restacks the
 * slots a few frames later. Closing ends in Destroy of the popup object, so OnDestroy is where the
 * hide choice is saved and the close callbacks fire.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using CYRATIA.Unity.Client;
using Telnolor.UnityCommon;
using Telnolor.Core;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.Helper.GameAnalytics;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.HiddenHeart.Networks;


namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHNoticePopup : HHHUDBase
    {
        ///////////////////////////////////////////////////////////////////////////////
        /// ## Definition
        ///////////////////////////////////////////////////////////////////////////////
        private const string TextNotice = "DoNoShowTextNotice";

        ///////////////////////////////////////////////////////////////////////////////
        /// ## Attributes
        ///////////////////////////////////////////////////////////////////////////////
        private GameObject TextNoticeRoot = null;
        private List<NoticeInfo> TextNoticeList = new List<NoticeInfo>();
        /// <summary>
        /// Holds today's short date string followed by any " // marker" entries; it stays empty
        /// until InitNotice sets it, so closing before then saves nothing.
        /// </summary>
        private string DoNotShowAgainNoticeList = string.Empty;
        /// <summary>
        /// Number of item slots already placed under ScrollList, used as the page size.
        /// </summary>
        private int _numberPerPage = 0;
        private UIToggle DoNotShowAgainToggle = null;

        public delegate void NoticeObjectDelegate();
        public static NoticeObjectDelegate delegateDestroyNoticeObject = null;
        public static NoticeObjectDelegate delegateLoadComplete = null;

        /// <summary>
        /// When set, the saved hide flag is ignored on open, the toggle is hidden, and nothing new
        /// is appended on close.
        /// </summary>
        public bool isForcedView = false;
        private static HHNoticePopup _instance = null;
        public static HHNoticePopup instance
        {
            get { return _instance; }
        }

        private List<GameObject> _noticeObj = new List<GameObject>();

        /// <summary>
        /// Frames left before TextNoticeReposition runs; SetNoticeItem resets it to 3.
        /// </summary>
        protected int TextNoticeRepositionCount = 3;
        private int pageToggleGroup = 0;
        /// <summary>
        /// Set to the marker only once the popup is actually shown, so OnDestroy appends it only
        /// then.
        /// </summary>
        private string currentNotice = string.Empty;

        private void Awake()
        {
            // Only one popup lives at a time; a second copy destroys itself here, which still runs
            // its own OnDestroy.
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            if (HudCtrl as HHFrontendController != null)
            {
                (HudCtrl as HHFrontendController).OpenedPopupList.Add(this.gameObject, true);
            }

            HHGameAnalyticsHelper.LogScreen(GetType().Name);
        }

        void Start()
        {
            // The response handler is set before the request so the reply is routed to ResNotice.
            HttpClient.IEnumeratorResponseDelegate = ResNotice;
            HttpClient.ReqNotice();
        }

        private void OnDestroy()
        {
            if (!isForcedView && DoNotShowAgainToggle != null )
            {
                // The appended entry reads as today's date followed by " // DoNoShowTextNotice",
                // which InitTextNotice later finds with Contains.
                if(DoNotShowAgainToggle.value)
                    DoNotShowAgainNoticeList = string.Format("{0} // {1}", DoNotShowAgainNoticeList, currentNotice);
            }
            
            // The list is written back on every close after InitNotice has set it, including on a
            // day change with no hide chosen, so the stored date moves on to today.
            if (HHPlayerSetting.instance != null && !string.IsNullOrEmpty(DoNotShowAgainNoticeList))
            {
                HHPlayerSetting.instance.ToggleNotice = DoNotShowAgainNoticeList;
            }

            if (delegateDestroyNoticeObject != null)
            {
                delegateDestroyNoticeObject();
            }

            if (HudCtrl as HHFrontendController != null)
            {
                (HudCtrl as HHFrontendController).OpenedPopupList.Closed(this.gameObject);
            }
        }

        private IEnumerator ResNotice(System.Text.StringBuilder IncomingData)
        {
            // Cleared first so later responses on the shared client are not routed here again.
            HttpClient.IEnumeratorResponseDelegate = null;

            JSON response = new JSON(IncomingData.ToString());

            // On a fault the popup closes without showing anything.
            if (!HudCtrl.HttpResponseErrorCheck(response["Fault"] as JSON))
            {
                DestroyNotice();
                yield break;
            }

            JSON NoticeInfoData = response["NoticeInfoData"] as JSON;

            // Every field of NoticeInfoData is read as a list of notices, whatever its key; a
            // value that is not a list counts as empty.
            foreach (KeyValuePair<string, object> Info in NoticeInfoData.fields)
            {
                List<object> NoticeInfos = Info.Value as List<object>;
                var counter = 0;
                while (counter < (NoticeInfos != null ? NoticeInfos.Count : 0))
                {
                    JSON item = NoticeInfos[counter] as JSON;

                    string Title = item.ToString("Title");
                    string Descriptions = item.ToString("Descriptions");

                    // Entries missing a title or description are dropped.
                    if (!string.IsNullOrEmpty(Title)  && !string.IsNullOrEmpty(Descriptions))
                    {
                        NoticeInfo newItem = new NoticeInfo()
                        {
                            Idx = item.ToLong("Idx"),
                            NoticeType = item.ToInt("NoticeType"),
                            Title = Title,
                            Descriptions = Descriptions,
                            URL = item.ToString("URL")
                        };

                        try
                        {
                            // A missing or unparsable RegDate falls back to the current local time
                            // instead of discarding the notice.
                            newItem.RegDate = item.ToString("RegDate").FromTimestamp();
                        }
                        catch
                        {
                            newItem.RegDate = System.DateTime.Now;
                        }

                        TextNoticeList.Add(newItem);
                    }

                    counter++;
                }
            }

            // No usable notice means there is nothing to show, so the popup closes.
            if (TextNoticeList.Count == 0)
            {
                DestroyNotice();
            }
            else
            {
                InitNotice();
            }
        }

        void Update()
        {
            // Counts down only while the notice root is active; on the third such frame the slots
            // are restacked, once per reset.
            if (TextNoticeRoot != null && TextNoticeRoot.activeSelf && TextNoticeRepositionCount > 0)
            {
                --TextNoticeRepositionCount;

                if (TextNoticeRepositionCount == 0 && TextNoticeList != null && TextNoticeList.Count != 0)
                {
                    TextNoticeReposition();
                }
            }
        }

        protected void InitNotice()
        {

            // The saved list is kept only if it carries today's date; otherwise it restarts as
            // just today's date, so a hide choice lasts for the day it was made.
            if (HHPlayerSetting.instance.ToggleNotice.Contains(DateTime.Now.ToShortDateString()))
            {
                DoNotShowAgainNoticeList = HHPlayerSetting.instance.ToggleNotice;
            }
            else 
            {
                DoNotShowAgainNoticeList = DateTime.Now.ToShortDateString();
            } 

            InitTextNotice();

            OpenNotice();
        }

        private void InitTextNotice()
        {
            // Returning here leaves TextNoticeRoot null, which makes OpenNotice destroy the popup.
            if (!isForcedView && DoNotShowAgainNoticeList.Contains(TextNotice) == true)
            {
                return;
            }

            UnityEngine.Transform CachedTransform = NxActorBase.FindObjectByNameBFS(transform, "ScrollList");

            if (CachedTransform == null)
            {
                return;
            }

            // The visible root is two levels above ScrollList, and the slots already under
            // ScrollList set the page size.
            TextNoticeRoot = CachedTransform.parent.parent.gameObject;
            _numberPerPage = CachedTransform.childCount;

            TextNoticeList.Sort(new NoticeComparer());

            // Must run after the sort and after _numberPerPage is set, since the page count
            // divides by it.
            InitPageBtn();

            for (int i = 0; i < _numberPerPage; i++)
            {
                _noticeObj.Add(CachedTransform.GetChild(i).gameObject);
            }

            CachedTransform = NxActorBase.FindObjectByNameBFS(transform, "DoNotShowAgain");
            if (CachedTransform != null)
            {
                DoNotShowAgainToggle = CachedTransform.GetComponent<UIToggle>();
                // In forced view the toggle is hidden, and OnDestroy ignores its value.
                CachedTransform.gameObject.SetActive(!isForcedView);
            }

            CachedTransform = NxActorBase.FindObjectByNameBFS(transform, "btnExit");
            if (CachedTransform != null)
            {
                UIButton btn = CachedTransform.GetComponent<UIButton>();
                // The handler is bound by method name, so the string must match btnClicked_Exit
                // exactly.
                if( btn != null)
                    btn.onClick.Add(new EventDelegate(this, "btnClicked_Exit"));
            }

            SetNoticeItem(0);
        }

        private void InitPageBtn()
        {
            UnityEngine.Transform PageRoot = NxActorBase.FindObjectByNameBFS(transform, "PageArea");
            if (PageRoot == null || PageRoot.childCount == 0)
            {
                return;
            }

            // The page count is the ceiling of notices over slots: 7 notices with 3 slots give 2 +
            // 1 = 3 pages.
            int i = TextNoticeList.Count / _numberPerPage;
            int j = TextNoticeList.Count % _numberPerPage != 0 ? 1 : 0;
            int totalPage = i + j;

            if (totalPage == 0)
            {
                PageRoot.gameObject.SetActive(false);
                return;
            }

            int margin = 20;

            float width = PageRoot.GetChild(0).gameObject.GetComponent<UISprite>().width;
            // Half the spread between the first and last button, used to center the row: width 30
            // gives a step of 50, and 3 pages give space 50, so the buttons sit at -50, 0 and 50.
            float space = (width + margin) * (totalPage - 1) * 0.5f;

            for (int k = 0; k < totalPage; k++)
            {
                // The first child is the template; page 0 reuses it and later pages are clones of
                // it.
                GameObject item = PageRoot.GetChild(0).gameObject;

                if (k != 0)
                {
                    item = NGUITools.AddChild(PageRoot.gameObject, item);
                }
                // The name is the page index that PageChanged parses back.
                item.name = k.ToString();

                item.transform.localPosition = Vector3.right * ((width + margin) * k - space);

                UIToggle toggle = item.GetComponent<UIToggle>();

                if (toggle != null)
                {
                    // Cleared so each toggle ends up with a single PageChanged handler.
                    toggle.onChange.Clear();
                    toggle.onChange.Add(new EventDelegate(this, "PageChanged"));
                    toggle.value = (k == 0);

                    // All page toggles are expected to share one group; the last one's group is
                    // the one PageChanged queries.
                    pageToggleGroup = toggle.group;
                }
            }
        }

        private void SetNoticeItem(int curPage)
        {
            foreach(var obj in _noticeObj)
            {
                // All slots are hidden first so a short last page leaves no stale items from the
                // previous page.
                obj.SetActive(false);
            }

            var counter = 0;

            // Toggle names start at 0, while the page passed here is curPage + 1; each yielded
            // notice fills the next slot in order.
            foreach(var notice in TextNoticeList.Paging(curPage + 1, _numberPerPage))
            {
                _noticeObj[counter].SetActive(true);

                var temp = _noticeObj[counter].GetComponentsInChildren<UILabel>();
                foreach(var label in temp)
                {
                    if (label.name.Equals("Title"))
                    {
                        label.text = notice.Title;
                    }
                    else if(label.name.Equals("Description"))
                    {
                        label.text = notice.Descriptions;
                    }
                    else if (label.name.Equals("Date"))
                    {
                        label.text = notice.RegDate.ToString("yyyy.MM.dd HH:mm");
                    }
                }

                counter++;
            }

            // Restarts the countdown so Update restacks the slots for the new contents.
            TextNoticeRepositionCount = 3;
        }

        protected void TextNoticeReposition()
        {
            // Slot 0 keeps its position; each later active slot sits 5 units below the bottom of
            // the one before, so a previous slot at y 0 with height 120 puts the next at -125.
            for (int i = 1; i < _numberPerPage; i++)
            {
                // Skip the item that has not been activated.
                if (!_noticeObj[i].activeSelf)
                {
                    continue;
                }

                UISprite prevItem = _noticeObj[i - 1].GetComponent<UISprite>();

                _noticeObj[i].transform.localPosition = Vector3.up * (prevItem.transform.localPosition.y - prevItem.height - 5f);
            }            
        }

        public void btnClicked_Exit()
        {
            DestroyNotice();
        }

        /// <summary>
        /// Called by name from every page toggle's onChange, including when one turns off, so it
        /// asks the group for the active toggle instead of using the caller.
        /// </summary>
        void PageChanged()
        {
            UIToggle toggle = UIToggle.GetActiveToggle(pageToggleGroup);
            if (toggle == null)
            {
                return;
            }

            int curPage = 0;
            if (int.TryParse(toggle.name, out curPage))
            {
                SetNoticeItem(curPage);
            }
        }

        private void OpenNotice()
        {
            if (TextNoticeRoot != null && TextNoticeList != null && TextNoticeList.Count > 0)
            {
                TextNoticeRoot.SetActive(true);
                // Marking the notice as shown lets OnDestroy record the hide choice for it.
                currentNotice = TextNotice;

                if (delegateLoadComplete != null)
                { 
                    delegateLoadComplete();
                }
            }
            else
            {
                DestroyNotice();
            }
        }

        private void DestroyNotice()
        {            
            // Destroying triggers OnDestroy, which saves the hide list and runs the close
            // callbacks.
            Destroy(gameObject);
        }
    }
}
