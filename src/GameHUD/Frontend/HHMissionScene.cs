/*
 * Shows a scrolling list of message rows by reusing a fixed pool of row objects rather than
 * creating one per entry. InitScrollList must run first: it reads the view height and row gap, and
 * it builds the pool from the children of ScrollRoot's first child. RefreshScroll and
 * ResetScrollItem resize the content to fit MsgBoxList and fill the visible rows.
 * UpdateScrollItem, called as the view moves, returns rows that scroll out of sight to the pool
 * and shows rows that come into view. The code works out visible rows from ScrollRoot's local y
 * divided by the row gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telnolor;
using Telnolor.Core;
using Telnolor.Helper;
using Newtonsoft.Json;
using UnityEngine;
using Telnolor.HiddenHeart.CustomUI;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHMissionScene : HHFrontendBase
    {
        private MailCategory curPostType;
        public UIToggle TapAll;
        public UIToggle TapWealth;
        public UIToggle TapPlayTicket;
        public UIToggle TapItem;

        /// <summary>
        /// One pooled row view with the widgets found inside it. index is the row number the view
        /// currently shows.
        /// </summary>
        public class MsgObject
        {
            public GameObject root;
            public UITexture texIcon;
            public UILabel lblCount;
            public UISprite sprRank;
            public HHUILabel lblName;
            public HHUILabel lblDescription;
            public HHUILabel lblRetainPeriod;
            public int index;

            public Vector3 Location
            {
                get
                {
                    // Location returns zero when root is missing, and its setter ignores that
                    // case. The name property has no such check.
                    if (root == null) return Vector3.zero;
                    return root.transform.localPosition;
                }
                set
                {
                    if (root == null) return;
                    root.transform.localPosition = value;
                }
            }

            public string name
            {
                get { return root.name; }
                set { root.name = value; }
            }
        }

        /// <summary>
        /// Each row covers ChildCount entries of this list, so the row count is its count divided
        /// by ChildCount, rounded up.
        /// </summary>
        private List<int> MsgBoxList = new List<int>();
        /// <summary>
        /// Row objects move between EnableObject (rows shown now) and DisableObject (the idle
        /// pool), and nothing else creates or destroys them.
        /// </summary>
        private List<MsgObject> EnableObject = new List<MsgObject>();
        private List<MsgObject> DisableObject = new List<MsgObject>();

        private float ScrollItemGap;
        private float ScrollSizeHeight;
        private int ChildCount;
        private Texture texEmpty;
        public Transform ScrollRoot;
        /// <summary>
        /// Holds the last top value UpdateScrollItem handled, so the method can return at once when
        /// the view has not moved.
        /// </summary>
        private float OldScrollRectTop;

        private UIScrollView scrollView;
        private UIPanel scrollPanel;
       
        protected void InitScrollList()
        {
            if (ScrollRoot == null) return;
            if (scrollPanel == null)
            {
                scrollPanel = ScrollRoot.GetComponent<UIPanel>();
            }

            ScrollSizeHeight = scrollPanel.GetViewSize().y;

            InitScrollItem(ScrollRoot.transform.GetChild(0));

            // The gap is read once, from the height of the first child's widget. RefreshScroll and
            // ResetScrollItem later resize that same widget, which does not change ScrollItemGap.
            ScrollItemGap = ScrollRoot.transform.GetChild(0).GetComponent<UIWidget>().height;
        }

        private Vector3 ScrollRootLocation
        {
            get { return ScrollRoot.localPosition; }
            set { ScrollRoot.localPosition = value; }
        }

        private float ScrollRectTop
        {
            get { return ScrollRootLocation.y; }
        }

        private float ScrollRectBottom
        {
            get { return ScrollRectTop + ScrollSizeHeight; }
        }

        protected void InitScrollItem(Transform root)
        {
            var rootChildCount = root.childCount;
            for (int i = 0; i < rootChildCount; i++)
            {
                var child = root.GetChild(i);

                // This value is overwritten for each child, so it ends as the last child's child
                // count. It serves as the number of entries per row.
                ChildCount = child.childCount;

                var obj = new MsgObject();
                obj.root = child.gameObject;
                obj.texIcon = child.GetComponentInChildren<UITexture>();
                var transformObj = NxActorBase.FindObjectByNameBFS(child, "lblCount");
                if (transformObj != null)
                {
                    obj.lblCount = transformObj.GetComponent<UILabel>();
                }
                transformObj = NxActorBase.FindObjectByNameBFS(child, "Rank");
                if (transformObj != null)
                {
                    obj.sprRank = transformObj.GetComponent<UISprite>();
                }
                var childLabelList = child.GetComponentsInChildren<HHUILabel>();
                for (int j = 0, childLabelCount = childLabelList.Length; j < childLabelCount; j++)
                {
                    // A label is matched by a substring of its name. If several labels match, the
                    // later one overwrites the earlier one.
                    if (childLabelList[j].name.Contains("Name"))
                    {
                        obj.lblName = childLabelList[j];
                    }
                    else if (childLabelList[j].name.Contains("Description"))
                    {
                        obj.lblDescription = childLabelList[j];
                    }
                    else if (childLabelList[j].name.Contains("RetainPeriod"))
                    {
                        obj.lblRetainPeriod = childLabelList[j];
                    }
                }
                DisableObject.Add(obj);
            }
        }

        protected void SetScrollObject(int index)
        {
            // For example, row 2 with ChildCount 3 gives dataIndex 6, so the row is skipped unless
            // MsgBoxList has at least 7 entries.
            var dataIndex = index * ChildCount;

            if (MsgBoxList.Count <= dataIndex)
            {
                return;
            }

            // Rows already shown are skipped, which makes it harmless to call this again over the
            // same range.
            var enableCount = EnableObject.Count;
            for (int i = 0; i < enableCount; i++)
            {
                if (EnableObject[i].index == index) return;
            }
            var msgObject = DisableObject.FirstOrDefaultExt();
            // When the pool is empty, the row is not shown. The number of rows visible at once is
            // therefore limited by how many children InitScrollItem found.
            if (msgObject == null) return;
            msgObject.index = index;
            msgObject.root.SetActive(true);
            DisableObject.Remove(msgObject);
            EnableObject.Add(msgObject);
            // Rows stack downward from ScrollRoot's origin, with row n placed at y = -n * gap.
            msgObject.Location = Vector3.down * (index * ScrollItemGap);
            msgObject.name = index.ToString();
        }

        protected void UpdateScrollItem()
        {
            //현재 스크롤 뷰의 위치
            var ScrollCurrentRectTop = ScrollRectTop;
            if (OldScrollRectTop == ScrollCurrentRectTop) return;
            OldScrollRectTop = ScrollCurrentRectTop;

            // For example, with gap 100, view height 400 and top 250, start is 2 and end is 650 /
            // 100 = 6, so rows 2 to 6 are wanted.
            var start = Mathf.Max(0, (int)(ScrollCurrentRectTop / ScrollItemGap));
            var end = (int)(ScrollRectBottom / ScrollItemGap);

            int oldStart = int.MaxValue;
            int oldEnd = int.MinValue;

            if (EnableObject.Count == 0)
            {
                for (int i = start; i <= end; i++)
                {
                    SetScrollObject(i);
                }
            }
            else
            {
                for (int i = 0; i < EnableObject.Count; i++)
                {
                    int index = EnableObject[i].index;
                    if (start > index || index > end)
                    {
                        DisableScrollObject(i);
                        // DisableScrollObject removes entry i and shifts the list down, so the
                        // same position is checked again.
                        i--;
                        continue;
                    }
                    else
                    {
                        if (oldStart > index) oldStart = index;
                        if (oldEnd < index) oldEnd = index;
                    }
                }

                // Rows are refilled unless the rows left on screen already span exactly start to
                // end. If every row was disabled, oldStart stays at int.MaxValue, which forces a
                // refill.
                if (start != oldStart || oldEnd != end)
                {
                    for (int i = start; i <= end; i++)
                    {
                        SetScrollObject(i);
                    }
                }
            }

        }

        protected void RefreshScroll()
        {
            ClearScrollObject();
            // For example, 7 entries with ChildCount 3 give 2 + 1 = 3 rows.
            int length = MsgBoxList.Count / ChildCount + (MsgBoxList.Count % ChildCount == 0 ? 0 : 1);

            var widget = ScrollRoot.GetChild(0).GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.height = (int)(ScrollItemGap * length);
            }

            // The content is kept at least as tall as the view.
            if (widget.height < ScrollSizeHeight)
            {
                widget.height = (int)ScrollSizeHeight;
            }

            // The current scroll position is kept, and it is stored so that the next
            // UpdateScrollItem does not repeat this work.
            OldScrollRectTop = ScrollRectTop;
            var start = Mathf.Max(0, (int)(OldScrollRectTop / ScrollItemGap));
            var end = (int)(ScrollRectBottom / ScrollItemGap);

            for (int i = start; i <= end; i++)
            {
                SetScrollObject(i);
            }
        }
            
            
        /// <summary>
        /// Works like RefreshScroll, but first moves the view back to the top.
        /// </summary>
        protected void ResetScrollItem()
        {
            ClearScrollObject();
            ResetScrollPosition();

            int length = MsgBoxList.Count / ChildCount + (MsgBoxList.Count % ChildCount == 0 ? 0 : 1);

            var widget = ScrollRoot.GetChild(0).GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.height = (int)(ScrollItemGap * length);
            }

            if (widget.height < ScrollSizeHeight)
            {
                widget.height = (int)ScrollSizeHeight;
            }

            var start = Mathf.Max(0, (int)(ScrollRectTop / ScrollItemGap));
            var end = (int)(ScrollRectBottom / ScrollItemGap);

            for (int i = start; i <= end; i++)
            {
                SetScrollObject(i);
            }
        }

        /// <summary>
        /// index is a position in EnableObject, not a row number.
        /// </summary>
        protected void DisableScrollObject(int index)
        {
            EnableObject[index].root.SetActive(false);
            DisableObject.Add(EnableObject[index]);
            EnableObject.RemoveAt(index);
        }

        /// <summary>
        /// Zeroes the drag, then moves the panel's clip offset y into the root's local y. For
        /// example, pos.y 50 with clipOffset.y -120 becomes pos.y -70 with clipOffset.y 0.
        /// </summary>
        protected void ResetScrollPosition()
        {
            if (scrollView == null)
            {
                scrollView = GetComponentInChildren<UIScrollView>();
            }

            if (scrollView != null)
            {
                scrollView.SetDragAmount(0, 0, false);
            }

            if (scrollPanel == null)
            {
                scrollPanel = ScrollRoot.GetComponent<UIPanel>();
            }

            var pos = ScrollRootLocation;

            var y = scrollPanel.clipOffset.y;

            pos.y += y;

            scrollPanel.clipOffset -= Vector2.up * y;

            ScrollRootLocation = pos;           
        }

        /// <summary>
        /// Returns every shown row to the pool without moving it. SetScrollObject sets each row's
        /// position again when the row is reused.
        /// </summary>
        protected void ClearScrollObject()
        {
            var enableCount = EnableObject.Count;
            for (int i = 0; i < enableCount; i++)
            {
                EnableObject[i].root.SetActive(false);
                DisableObject.Add(EnableObject[i]);
            }

            EnableObject.Clear();
        }
    }
}
