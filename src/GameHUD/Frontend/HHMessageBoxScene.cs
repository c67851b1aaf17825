/*
 * Shows the player's mailbox as a category-filtered, pooled scroll list, and lets the player open,
 * claim or delete mail through HTTP requests. Start builds a pool of row objects from the scroll
 * template, then requests the mailbox; the response fills four lists (All plus three categories)
 * and lays out the visible rows. Update polls the scroll position each frame and recycles rows
 * between EnableObject and DisableObject as rows enter or leave view. Claim and delete requests
 * store the chosen mail in TargetData and install a single response callback on HttpClient. Each
 * response clears that callback, updates the lists and player data, then rebuilds the rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Helper.GameAnalytics;
using Telnolor.Helper.MiniJson;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Networks;
using UnityEngine;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
public class HHMessageBoxScene : HHFrontendBase
{
	/// <summary>
	/// Mail entry as shown in the list, adding display helpers for the thumbnail and the time left
	/// before expiry.
	/// </summary>
	public class PostData : MailMessageInfoData
    {
        /// <summary>
        /// Cached localized format strings, shared by every PostData; an empty string means the
        /// text has not been loaded yet.
        /// </summary>
        private static string _PostRemainTimeSoon = "";

        private static string _PostRemainTimeHours = "";

        private static string _PostRemainTimeDays = "";

        /// <summary>
        /// Falls back to the item code as the icon name when the mail has no thumbnail of its own.
        /// </summary>
        public string ThumbnailImg => string.IsNullOrEmpty(ThumbImgName) ? ItemCode : ThumbImgName;

        private static string PostRemainTimeSoon
        {
            get
            {
                // Loads lazily; if the lookup returns null the cache stays empty, so the lookup is
                // tried again on the next access.
                if (string.IsNullOrEmpty(_PostRemainTimeSoon))
                {
                    HHLocalizedTextArchetype localizedText = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText("POST_REMAIN_TIME_SOON");
                    if (localizedText != null)
                    {
                        _PostRemainTimeSoon = localizedText.TextValue;
                    }
                }
                return _PostRemainTimeSoon;
            }
        }

        private static string PostRemainTimeHours
        {
            get
            {
                if (string.IsNullOrEmpty(_PostRemainTimeHours))
                {
                    HHLocalizedTextArchetype localizedText = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText("POST_REMAIN_TIME_HOURS");
                    if (localizedText != null)
                    {
                        _PostRemainTimeHours = localizedText.TextValue;
                    }
                }
                return _PostRemainTimeHours;
            }
        }

        private static string PostRemainTimeDays
        {
            get
            {
                if (string.IsNullOrEmpty(_PostRemainTimeDays))
                {
                    HHLocalizedTextArchetype localizedText = NxSingleton<HHArchetypeDataManager>.instance.GetLocalizedText("POST_REMAIN_TIME_DAYS");
                    if (localizedText != null)
                    {
                        _PostRemainTimeDays = localizedText.TextValue;
                    }
                }
                return _PostRemainTimeDays;
            }
        }

        public string RemainTimeString
        {
            get
            {
                // Recomputed on every read against the current UTC time, so the text changes as
                // the mail ages. A mail that has already expired gives a negative span and also
                // lands in the under-one-hour case.
                TimeSpan timeSpan = base.ExpDate - DateTime.UtcNow;
                if (timeSpan.TotalHours < 1.0)
                {
                    return PostRemainTimeSoon;
                }
                if (timeSpan.TotalHours < 24.0)
                {
                    // The span is truncated, not rounded: 5.9 hours left formats the hours text
                    // with 5.
                    return string.Format(PostRemainTimeHours, (int)timeSpan.TotalHours);
                }
                // 50 hours left gives TotalDays of about 2.08, which is formatted as 2.
                return string.Format(PostRemainTimeDays, (int)timeSpan.TotalDays);
            }
        }

        public PostData()
            : base()
        {
        }

        /// <summary>
        /// Copies each field from the network data one by one; the implicit base constructor runs
        /// first.
        /// </summary>
        public PostData(MailMessageInfoData Data)
        {
            base.MailBoxIdx = Data.MailBoxIdx;
            base.SenderNickName = Data.SenderNickName;
            base.MailCategory = Data.MailCategory;
            base.Title = Data.Title;
            base.Message = Data.Message;
            base.ItemCode = Data.ItemCode;
            base.ItemCount = Data.ItemCount;
            base.ThumbImgName = Data.ThumbImgName;
            base.ExpDate = Data.ExpDate;
        }

        public PostData(JSON Data)
        {
            base.MailBoxIdx = Data.ToLong("MailBoxIdx");
            base.SenderNickName = Data.ToString("SenderNickName");
            base.MailCategory = Data.ToInt("MailCategory");
            base.Title = Data.ToString("Title");
            base.Message = Data.ToString("Message");
            base.ItemCode = Data.ToString("ItemCode");
            base.ItemCount = Data.ToInt("ItemCount");
            base.ThumbImgName = Data.ToString("ThumbImgName");
            // If ExpDate is missing or cannot be parsed, the exception is swallowed and ExpDate
            // keeps whatever value the base constructor gave it.
            try
            {
                base.ExpDate = StringBuilderExtensions.FromTimestamp(Data.ToString("ExpDate"));
            }
            catch
            {
            }
        }

        public PostData(PostData Data)
        {
            base.MailBoxIdx = Data.MailBoxIdx;
            base.SenderNickName = Data.SenderNickName;
            base.MailCategory = Data.MailCategory;
            base.Title = Data.Title;
            base.Message = Data.Message;
            base.ItemCode = Data.ItemCode;
            base.ItemCount = Data.ItemCount;
            base.ExpDate = Data.ExpDate;
            base.ThumbImgName = Data.ThumbImgName;
        }

        /// <summary>
        /// Clears all three cached texts, so the next RemainTimeString read looks them up again;
        /// Start calls this before any row is drawn.
        /// </summary>
        public static void ResetTimeString()
        {
            _PostRemainTimeDays = "";
            _PostRemainTimeHours = "";
            _PostRemainTimeSoon = "";
        }
    }

    /// <summary>
    /// References to the parts of one pooled row, found once by InitScrollItem and reused for
    /// whatever mail index the row shows.
    /// </summary>
    public class MsgObject
    {
        public GameObject root;

        public UITexture texIcon;

        public UILabel lblCount;

        public UISprite sprRank;

        public GameObject SystemMsgIcon;

        public HHUILabel lblName;

        public HHUILabel lblDescription;

        public HHUILabel lblRetainPeriod;

        public GameObject DeleteButtonObj;

        public GameObject PickupButtonObj;

        /// <summary>
        /// Index into ActiveList of the mail this row shows; it is valid only while the row sits in
        /// EnableObject.
        /// </summary>
        public int index;

        public Vector3 Location
        {
            get
            {
                // Returns zero instead of reading a transform when there is no root; the setter
                // likewise does nothing without a root.
                if (root == null)
                {
                    return Vector3.zero;
                }
                return root.transform.localPosition;
            }
            set
            {
                if (!(root == null))
                {
                    root.transform.localPosition = value;
                }
            }
        }

        public bool isActive
        {
            get
            {
                return root.activeSelf;
            }
            set
            {
                root.SetActive(value);
            }
        }

        public string name
        {
            get
            {
                return root.name;
            }
            set
            {
                root.name = value;
            }
        }
    }

    public GameObject ItemPopupPrefab;

    /// <summary>
    /// Selected tab; it picks which list ActiveList returns and changes only through OnChanged_Tap.
    /// </summary>
    private MailCategory curPostType;

    public UIToggle TapAll;

    public UIToggle TapWealth;

    public UIToggle TapPlayTicket;

    public UIToggle TapItem;

    /// <summary>
    /// Vertical spacing of one row, read once from the template container's height in
    /// InitScrollList.
    /// </summary>
    private float ScrollItemGap;

    /// <summary>
    /// Height of the panel's visible area, used with ScrollItemGap to work out how many rows fit in
    /// view.
    /// </summary>
    private float ScrollSizeHeight;

    public Transform ScrollRoot;

    /// <summary>
    /// Scroll top seen on the last UpdateScrollItem pass; the row recycling work runs only when
    /// this value changes.
    /// </summary>
    private float OldScrollRectTop;

    /// <summary>
    /// Found lazily by ResetScrollPosition; the public ScrollView field is the one OnChanged_Tap
    /// resets.
    /// </summary>
    private UIScrollView scrollView;

    private UIPanel scrollPanel;

    public GameObject MessagePopupRoot;

    public UITexture texIcon;

    public UISprite sprFrame;

    public UISprite Rank;

    public HHUILabel lblSenderName;

    public HHUILabel lblTitle;

    public HHUILabel lblDescription;

    public UIScrollView ScrollView;

    public UIButton btnPopup_Delete;

    public UIButton btnPopup_Pickup;

    /// <summary>
    /// Mail waiting on a claim or delete response; the matching response method reads it and then
    /// sets it back to null.
    /// </summary>
    private PostData TargetData;

    /// <summary>
    /// The same PostData instance sits in PostData_All and in at most one category list, so removal
    /// goes through DeleteList, which updates both.
    /// </summary>
    private List<PostData> PostData_All = new List<PostData>();

    private List<PostData> PostData_Wealth = new List<PostData>();

    private List<PostData> PostData_PlayTicket = new List<PostData>();

    private List<PostData> PostData_Item = new List<PostData>();

    /// <summary>
    /// Row pool: EnableObject holds rows showing a mail, DisableObject holds hidden rows ready for
    /// reuse. Every row built by InitScrollItem is in exactly one of the two lists.
    /// </summary>
    private List<MsgObject> EnableObject = new List<MsgObject>();

    private List<MsgObject> DisableObject = new List<MsgObject>();

    private List<PostData> ActiveList
    {
        get
        {
            // Any value other than the first three categories falls through to the item list.
            if (curPostType == MailCategory.MAIL_CATEGORY_ALL)
            {
                return PostData_All;
            }
            if (curPostType == MailCategory.MAIL_CATEGORY_WEALTH)
            {
                return PostData_Wealth;
            }
            if (curPostType == MailCategory.MAIL_CATEGORY_PLAY_TICKET)
            {
                return PostData_PlayTicket;
            }
            return PostData_Item;
        }
    }

    /// <summary>
    /// The pool must exist before the mailbox request goes out, because the response lays out rows
    /// from it; the request is sent one frame after the pool is built.
    /// </summary>
    private IEnumerator Start()
    {
        PostData.ResetTimeString();
        InitScrollList();
        yield return null;
        RequestMailBox();
    }

    /// <summary>
    /// UpdateScrollItem returns early unless the list has moved since the last frame, so this
    /// polling does little while the list is still.
    /// </summary>
    private void Update()
    {
        UpdateScrollItem();
    }

    public void OnChanged_Tap(UIToggle tgl)
    {
        // Toggles in a group report both the one turning off and the one turning on; only the one
        // that became on is handled.
        if (!tgl.value)
        {
            return;
        }
        // The category comes from the toggle's name containing the enum member's name; a toggle
        // that matches none of the three selects All.
        MailCategory mailCategory = MailCategory.MAIL_CATEGORY_ALL;
        if (tgl.name.Contains(MailCategory.MAIL_CATEGORY_WEALTH.ToString()))
        {
            mailCategory = MailCategory.MAIL_CATEGORY_WEALTH;
        }
        else if (tgl.name.Contains(MailCategory.MAIL_CATEGORY_PLAY_TICKET.ToString()))
        {
            mailCategory = MailCategory.MAIL_CATEGORY_PLAY_TICKET;
        }
        else if (tgl.name.Contains(MailCategory.MAIL_CATEGORY_ITEM.ToString()))
        {
            mailCategory = MailCategory.MAIL_CATEGORY_ITEM;
        }
        // Picking the tab that is already selected leaves the scroll position and rows as they
        // are.
        if (curPostType != mailCategory)
        {
            curPostType = mailCategory;
            ScrollView.ResetPosition();
            ResetScrollItem();
        }
    }

    protected void InitScrollList()
    {
        // Does nothing without ScrollRoot, leaving ScrollSizeHeight and ScrollItemGap at zero.
        if (!(ScrollRoot == null))
        {
            if (scrollPanel == null)
            {
                scrollPanel = ScrollRoot.GetComponent<UIPanel>();
            }
            ScrollSizeHeight = scrollPanel.GetViewSize().y;
            // The first child of ScrollRoot is the container whose children are the row templates,
            // each of which becomes a pooled row.
            InitScrollItem(ScrollRoot.transform.GetChild(0));
            // Must be read here, before any rebuild: RefreshScrollItem and ResetScrollItem later
            // overwrite this widget's height with the full content height.
            ScrollItemGap = ScrollRoot.transform.GetChild(0).GetComponent<UIWidget>().height;
        }
    }

    private Vector3 ScrollRootLocation
    {
        get
        {
            return ScrollRoot.localPosition;
        }
        set
        {
            ScrollRoot.localPosition = value;
        }
    }

    /// <summary>
    /// The root's local y grows as the content is dragged upward, so it serves as the scroll
    /// distance from the top.
    /// </summary>
    private float ScrollRectTop => ScrollRootLocation.y;

    /// <summary>
    /// Example: top 250 with a 600-high view gives a bottom of 850; with a gap of 100 that covers
    /// rows 2 to 8.
    /// </summary>
    private float ScrollRectBottom => ScrollRectTop + ScrollSizeHeight;

    /// <summary>
    /// Builds one MsgObject for every child of root, finding its parts by name. All rows start
    /// hidden in DisableObject, so the pool size equals the number of template children.
    /// </summary>
    protected void InitScrollItem(Transform root)
    {
        int childCount = root.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = root.GetChild(i);
            MsgObject msgObject = new MsgObject();
            msgObject.root = child.gameObject;
            msgObject.texIcon = child.GetComponentInChildren<UITexture>();
            Transform part = NxActorBase.FindObjectByNameBFS(child, "lblCount");
            if (part != null)
            {
                msgObject.lblCount = part.GetComponent<UILabel>();
            }
            part = NxActorBase.FindObjectByNameBFS(child, "Rank");
            if (part != null)
            {
                msgObject.sprRank = part.GetComponent<UISprite>();
                // The rank badge is hidden once here, and the row code never shows it again.
                msgObject.sprRank.gameObject.SetActive(false);
            }
            part = NxActorBase.FindObjectByNameBFS(child, "System");
            if (part != null)
            {
                msgObject.SystemMsgIcon = part.gameObject;
            }
            // Labels are matched by substring; if several labels match the same part, the last one
            // found is kept.
            HHUILabel[] labels = child.GetComponentsInChildren<HHUILabel>();
            for (int j = 0; j < labels.Length; j++)
            {
                if (labels[j].name.Contains("Name"))
                {
                    msgObject.lblName = labels[j];
                }
                else if (labels[j].name.Contains("Description"))
                {
                    msgObject.lblDescription = labels[j];
                }
                else if (labels[j].name.Contains("RetainPeriod"))
                {
                    msgObject.lblRetainPeriod = labels[j];
                }
            }
            UIButton[] buttons = child.GetComponentsInChildren<UIButton>();
            for (int j = 0; j < buttons.Length; j++)
            {
                if (buttons[j].name.Contains("Delete"))
                {
                    msgObject.DeleteButtonObj = buttons[j].gameObject;
                }
                else if (buttons[j].name.Contains("Pickup"))
                {
                    msgObject.PickupButtonObj = buttons[j].gameObject;
                }
            }
            msgObject.isActive = false;
            DisableObject.Add(msgObject);
        }
    }

    /// <summary>
    /// Shows mail index in a free pooled row. It does nothing when the index is past the end of
    /// ActiveList, when a row already shows that index, or when the pool is empty, so calling it
    /// again over a range only fills the missing rows.
    /// </summary>
    protected void SetScrollObject(int index)
    {
        if (ActiveList.Count <= index)
        {
            return;
        }
        for (int i = 0; i < EnableObject.Count; i++)
        {
            if (EnableObject[i].index == index)
            {
                return;
            }
        }
        MsgObject msgObject = DisableObject.FirstOrDefaultExt();
        if (msgObject == null)
        {
            return;
        }
        msgObject.index = index;
        msgObject.isActive = true;
        DisableObject.Remove(msgObject);
        EnableObject.Add(msgObject);
        // Rows are stacked downward from the container's origin: with a gap of 100, row 3 sits at
        // y = -300.
        msgObject.Location = Vector3.down * (index * ScrollItemGap);
        // The row's GameObject name is set to its index, the same form the OnClicked handlers
        // parse back with ToIntegerEx.
        msgObject.name = index.ToString();
        PostData postData = ActiveList[index];
        NxSingleton<HHGameHUDHelper>.instance.SetItemIcon(postData.ThumbnailImg, ref msgObject.texIcon);
        msgObject.lblName.text = postData.Title;
        msgObject.lblDescription.text = postData.Message;
        // A count of 1 shows no number; any other count, including 0, is shown.
        msgObject.lblCount.text = ((postData.ItemCount != 1) ? postData.ItemCount.ToString() : string.Empty);
        // MailBoxIdx 0 marks a system message. Its row shows the system icon with no item texture,
        // expiry text or claim and delete buttons.
        if (postData.MailBoxIdx == 0)
        {
            msgObject.texIcon.mainTexture = null;
            msgObject.lblRetainPeriod.text = string.Empty;
            msgObject.SystemMsgIcon.SetActive(true);
            msgObject.DeleteButtonObj.SetActive(false);
            msgObject.PickupButtonObj.SetActive(false);
        }
        else
        {
            msgObject.lblRetainPeriod.text = postData.RemainTimeString;
            msgObject.SystemMsgIcon.SetActive(false);
            msgObject.DeleteButtonObj.SetActive(true);
            msgObject.PickupButtonObj.SetActive(true);
        }
    }

    /// <summary>
    /// Recycles rows as the list scrolls. Rows that have left the visible range return to the pool,
    /// and the range is filled again unless the remaining rows already start at the first visible
    /// row and end at the last.
    /// </summary>
    protected void UpdateScrollItem()
    {
        float scrollRectTop = ScrollRectTop;
        if (!(OldScrollRectTop == scrollRectTop))
        {
            OldScrollRectTop = scrollRectTop;
            // Example: top 250, gap 100 and view 600 give first row 2 and last row 8. Before
            // scrolling, a negative top is clamped to row 0.
            int firstVisibleRow = Mathf.Max(0, (int)(scrollRectTop / ScrollItemGap));
            int lastVisibleRow = (int)(ScrollRectBottom / ScrollItemGap);
            // These start at the opposite extremes, so if every row is removed the bounds cannot
            // equal the range and a full refill runs.
            int lowestBoundRow = int.MaxValue;
            int highestBoundRow = int.MinValue;
            // With no rows shown, every row in the visible range firstVisibleRow..lastVisibleRow is
            // filled.
            if (EnableObject.Count == 0)
            {
                for (int i = firstVisibleRow; i <= lastVisibleRow; i++)
                {
                    SetScrollObject(i);
                }
                return;
            }
            int j = 0;
            while (j < EnableObject.Count)
            {
                int rowIndex = EnableObject[j].index;
                if (firstVisibleRow > rowIndex || rowIndex > lastVisibleRow)
                {
                    // DisableScrollObject takes a position in EnableObject, not a mail index; the
                    // list shrinks, so j is stepped back to visit the item that moved into slot j.
                    DisableScrollObject(j);
                    j--;
                }
                else
                {
                    if (lowestBoundRow > rowIndex)
                    {
                        lowestBoundRow = rowIndex;
                    }
                    if (highestBoundRow < rowIndex)
                    {
                        highestBoundRow = rowIndex;
                    }
                }
                j++;
            }
            if (firstVisibleRow != lowestBoundRow || highestBoundRow != lastVisibleRow)
            {
                for (int k = firstVisibleRow; k <= lastVisibleRow; k++)
                {
                    SetScrollObject(k);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the rows for the current list while keeping the scroll position; the claim and
    /// delete responses use it after removing one mail.
    /// </summary>
    protected void RefreshScrollItem()
    {
        ClearScrollObject();
        int count = ActiveList.Count;
        UIWidget scrollWidget = ScrollRoot.GetChild(0).GetComponent<UIWidget>();
        if (scrollWidget != null)
        {
            // The container's height is set to the content size so the scroll view knows how far
            // it can drag. Example: gap 100 and 5 mails give 500 - 50 = 450.
            scrollWidget.height = (int)(ScrollItemGap * count - ScrollItemGap * 0.5f);
        }
        // The content is never shorter than the view: with a view of 600, that 450 becomes 600.
        if (scrollWidget.height < ScrollSizeHeight)
        {
            scrollWidget.height = (int)ScrollSizeHeight;
        }
        // Storing the current top keeps the next Update from treating this position as a new
        // scroll.
        OldScrollRectTop = ScrollRectTop;
        int firstVisibleRow = Mathf.Max(0, (int)(OldScrollRectTop / ScrollItemGap));
        int lastVisibleRow = (int)(ScrollRectBottom / ScrollItemGap);
        for (int i = firstVisibleRow; i <= lastVisibleRow; i++)
        {
            SetScrollObject(i);
        }
    }

    /// <summary>
    /// Same rebuild as RefreshScrollItem, but it first moves the list back to the top; used on tab
    /// changes and after the mailbox and claim-all responses.
    /// </summary>
    protected void ResetScrollItem()
    {
        ClearScrollObject();
        ResetScrollPosition();
        int count = ActiveList.Count;
        UIWidget scrollWidget = ScrollRoot.GetChild(0).GetComponent<UIWidget>();
        if (scrollWidget != null)
        {
            scrollWidget.height = (int)(ScrollItemGap * count - ScrollItemGap * 0.5f);
        }
        if (scrollWidget.height < ScrollSizeHeight)
        {
            scrollWidget.height = (int)ScrollSizeHeight;
        }
        // OldScrollRectTop is not updated here, so the next Update may run one recycling pass;
        // SetScrollObject skips rows already shown.
        int firstVisibleRow = Mathf.Max(0, (int)(ScrollRectTop / ScrollItemGap));
        int lastVisibleRow = (int)(ScrollRectBottom / ScrollItemGap);
        for (int i = firstVisibleRow; i <= lastVisibleRow; i++)
        {
            SetScrollObject(i);
        }
    }

    /// <summary>
    /// index is a position in EnableObject; the row is hidden and moved back to the pool.
    /// </summary>
    protected void DisableScrollObject(int index)
    {
        EnableObject[index].isActive = false;
        DisableObject.Add(EnableObject[index]);
        EnableObject.RemoveAt(index);
    }

    /// <summary>
    /// Stops any drag, then folds the panel's vertical clip offset into the root's position.
    /// Example: root y 40 with clip offset y -40 becomes root y 0 and clip offset 0.
    /// </summary>
    protected void ResetScrollPosition()
    {
        if (scrollView == null)
        {
            scrollView = GetComponentInChildren<UIScrollView>();
        }
        if (scrollView != null)
        {
            scrollView.SetDragAmount(0f, 0f, updateScrollbars: false);
        }
        if (scrollPanel == null)
        {
            scrollPanel = ScrollRoot.GetComponent<UIPanel>();
        }
        Vector3 scrollRootLocation = ScrollRootLocation;
        float clipOffsetY = scrollPanel.clipOffset.y;
        scrollRootLocation.y += clipOffsetY;
        scrollPanel.clipOffset -= Vector2.up * clipOffsetY;
        ScrollRootLocation = scrollRootLocation;
    }

    protected void ClearScrollObject()
    {
        // Rows keep their old index values, and SetScrollObject overwrites that index when it
        // reuses a row.
        for (int i = 0; i < EnableObject.Count; i++)
        {
            EnableObject[i].isActive = false;
            DisableObject.Add(EnableObject[i]);
        }
        EnableObject.Clear();
    }

    /// <summary>
    /// name is a row index as a string; the detail popup is closed first, so a delete started from
    /// it does not leave the popup open.
    /// </summary>
    public void OnClicked_Delete(string name)
    {
        if (MessagePopupRoot.activeSelf)
        {
            MessagePopupRoot.SetActive(value: false);
        }
        // Only an upper bound is checked against the current tab's list before the request is
        // sent.
        int rowIndex = name.ToIntegerEx();
        if (ActiveList.Count > rowIndex)
        {
            RequestDelete(ActiveList[rowIndex]);
        }
    }

    public void OnClicked_Pickup(string name)
    {
        if (MessagePopupRoot.activeSelf)
        {
            MessagePopupRoot.SetActive(value: false);
        }
        int rowIndex = name.ToIntegerEx();
        if (ActiveList.Count > rowIndex)
        {
            RequestPickup(ActiveList[rowIndex]);
        }
    }

    public void OnClicked_PickupAll()
    {
        RequestPickupAll();
    }

    public void OnClicked_MsgItem(string name)
    {
        int rowIndex = name.ToIntegerEx();
        if (ActiveList.Count > rowIndex)
        {
            OpenDetailView(ActiveList[rowIndex]);
            // Renames the popup to the row index, replacing the MailBoxIdx name OpenDetailView
            // just gave it, so that popup buttons passing this name resolve to the same row.
            MessagePopupRoot.name = rowIndex.ToString();
        }
    }

    public void OnClicked_ClosePopup()
    {
        MessagePopupRoot.SetActive(value: false);
    }

    /// <summary>
    /// Fills and shows the detail popup; a null mail leaves the popup unchanged.
    /// </summary>
    public void OpenDetailView(PostData Data)
    {
        if (Data != null)
        {
            NxSingleton<HHGameHUDHelper>.instance.SetItemIcon(Data.ThumbnailImg, ref texIcon);
            Rank.enabled = false;
            lblSenderName.text = Data.SenderNickName;
            lblTitle.text = Data.Title;
            // System messages (MailBoxIdx 0) show only their text, with both popup buttons
            // disabled.
            if (Data.MailBoxIdx == 0)
            {
                lblDescription.text = Data.Message;
                btnPopup_Delete.isEnabled = false;
                btnPopup_Pickup.isEnabled = false;
            }
            else
            {
                if (!string.IsNullOrEmpty(Data.Message))
                {
                    // Places the expiry text after a blank line below the message; a mail with no
                    // message shows only the expiry.
                    lblDescription.text = string.Format("{0}\n\n{1}", Data.Message, Data.RemainTimeString);
                }
                else
                {
                    lblDescription.text = Data.RemainTimeString;
                }
                btnPopup_Delete.isEnabled = true;
                btnPopup_Pickup.isEnabled = true;
            }
            MessagePopupRoot.name = Data.MailBoxIdx.ToString();
            MessagePopupRoot.SetActive(value: true);
        }
    }

    /// <summary>
    /// HttpClient holds one response callback, so each request installs its own handler just before
    /// sending, replacing whatever was there.
    /// </summary>
    private void RequestMailBox()
    {
        HttpClient.ResponseDelegate = ResponseMailBox;
        HttpClient.ReqMailBox();
    }

    private void ResponseMailBox(StringBuilder IncomingData)
    {
        // Each handler removes itself first, so a later response cannot reach it by mistake.
        HttpClient.ResponseDelegate = null;
        JSON response = new JSON(IncomingData.ToString());
        // The check returns false for a fault response, and the handler then stops without
        // touching the lists.
        if (!HudCtrl.HttpResponseErrorCheck(response["Fault"] as JSON))
        {
            return;
        }
        List<object> mailMessages = response["MailMessages"] as List<object>;
        if (mailMessages != null)
        {
            int i = 0;
            for (int count = mailMessages.Count; i < count; i++)
            {
                // Every mail goes into the All list and into one category list; other categories
                // appear only under All.
                PostData postData = new PostData(mailMessages[i] as JSON);
                PostData_All.Add(postData);
                if (postData.MailCategory == (int)MailCategory.MAIL_CATEGORY_WEALTH)
                {
                    PostData_Wealth.Add(postData);
                }
                else if (postData.MailCategory == (int)MailCategory.MAIL_CATEGORY_PLAY_TICKET)
                {
                    PostData_PlayTicket.Add(postData);
                }
                else if (postData.MailCategory == (int)MailCategory.MAIL_CATEGORY_ITEM)
                {
                    PostData_Item.Add(postData);
                }
            }
            // Each list is sorted separately with PostDataComparer, so every tab uses the same
            // order.
            PostData_All.Sort(new PostDataComparer());
            PostData_Wealth.Sort(new PostDataComparer());
            PostData_PlayTicket.Sort(new PostDataComparer());
            PostData_Item.Sort(new PostDataComparer());
        }
        // Runs even when MailMessages is missing, showing whatever the lists already hold.
        ResetScrollItem();
    }

    private void RequestPickup(PostData data)
    {
        TargetData = data;
        HttpClient.ResponseDelegate = ResponsePickup;
        HttpClient.ReqReceiveMailBoxItem(data.MailBoxIdx);
    }

    private void ResponsePickup(StringBuilder IncomingData)
    {
        HttpClient.ResponseDelegate = null;
        JSON response = new JSON(IncomingData.ToString());
        if (!HudCtrl.HttpResponseErrorCheck(response["Fault"] as JSON))
        {
            return;
        }
        // On success the reward is applied with a result popup allowed; the mail is then removed
        // and the rows rebuilt at the current scroll position.
        if (response.ToBoolean("ReceiveStatus"))
        {
            JSON receivedItem = response["ReceiveMailItem"] as JSON;
            // An empty item code in the reward is still processed, but an analytics event first
            // records the claimed mail's details.
            if (string.IsNullOrEmpty(receivedItem.ToString("ItemCode")))
            {
                HHGameAnalyticsHelper.LogEvent("PostOffice", "ReceiveMailBoxItem", $"Mail info - IDX : {TargetData.MailBoxIdx}, Title : {TargetData.Title}, ItemCode : {TargetData.ItemCode}, Response Data : ");
            }
            bool OpenedResultPopup = false;
            PickupItem(receivedItem, isOpenResultPopup: true, out OpenedResultPopup);
            DeleteList(TargetData);
            RefreshScrollItem();
            // The plain success message appears only when PickupItem reports that no result popup
            // was opened.
            if (!OpenedResultPopup)
            {
                HHPopupMessage messageBox = HudCtrl.NewMessageBox();
                if (messageBox != null)
                {
                    messageBox.InitLocalizedText("POST_PICKUP_SUCCESS");
                }
            }
        }
        else
        {
            HHPopupMessage messageBox = HudCtrl.NewMessageBox();
            if (messageBox != null)
            {
                messageBox.InitLocalizedText("POST_PICKUP_FAIL");
            }
        }
        TargetData = null;
    }

    /// <summary>
    /// Sends the index of every mail in the current tab, system messages included, in the tab's
    /// current order.
    /// </summary>
    private void RequestPickupAll()
    {
        List<ReceiveMailBoxItemInfo> mailBoxItems = new List<ReceiveMailBoxItemInfo>();
        List<PostData> activeList = ActiveList;
        int i = 0;
        for (int count = activeList.Count; i < count; i++)
        {
            ReceiveMailBoxItemInfo item = new ReceiveMailBoxItemInfo
            {
                MailBoxIdx = activeList[i].MailBoxIdx
            };
            mailBoxItems.Add(item);
        }
        HttpClient.ResponseDelegate = ResponsePickupAll;
        HttpClient.ReqReceiveAllMailBoxItem(mailBoxItems);
    }

    private void ResponsePickupAll(StringBuilder IncomingData)
    {
        HttpClient.ResponseDelegate = null;
        JSON response = new JSON(IncomingData.ToString());
        // Unlike the other handlers this one nests its work under the success check; on a fault
        // nothing changes and no message is shown.
        if (HudCtrl.HttpResponseErrorCheck(response["Fault"] as JSON))
        {
            int pickedUpCount = 0;
            int resultCount = 0;
            if (response["ReceiveMailBoxItem"] is List<object> results)
            {
                resultCount = results.Count;
                for (int i = 0; i < resultCount; i++)
                {
                    JSON result = results[i] as JSON;
                    if (result.ToBoolean("ReceiveStatus"))
                    {
                        PickupItem(result["ReceiveMailItem"] as JSON);
                        // Each successful result is matched back to a mail by MailBoxIdx; an index
                        // that is not in the lists removes nothing.
                        DeleteList(result.ToLong("MailBoxIdx"));
                        pickedUpCount++;
                    }
                }
            }
            HHPopupMessage messageBox = HudCtrl.NewMessageBox();
            if (messageBox != null)
            {
                // Example: 5 results with 3 claimed show the partial-success text; 0 results, or
                // no claims at all, show the failure text.
                if (pickedUpCount == 0)
                {
                    messageBox.InitLocalizedText("POST_ALL_PICKUP_FAIL");
                }
                else if (resultCount == pickedUpCount)
                {
                    messageBox.InitLocalizedText("POST_ALL_PICKUP_SUCCESS");
                }
                else
                {
                    messageBox.InitLocalizedText("POST_ALL_PICKUP_PORTION_SUCCESS");
                }
            }
            // Claiming everything returns the list to the top, unlike a single claim, which keeps
            // the scroll position.
            ResetScrollItem();
        }
    }

    private void RequestDelete(PostData data)
    {
        TargetData = data;
        HttpClient.ResponseDelegate = ResponseDelete;
        HttpClient.ReqDeleteMailBoxItem(TargetData.MailBoxIdx);
    }

    private void ResponseDelete(StringBuilder IncomingData)
    {
        HttpClient.ResponseDelegate = null;
        JSON response = new JSON(IncomingData.ToString());
        if (!HudCtrl.HttpResponseErrorCheck(response["Fault"] as JSON))
        {
            return;
        }
        // The message box is created before the branch, and the same box shows either the success
        // or the failure text.
        bool deleted = response.ToBoolean("DeleteStatus");
        HHPopupMessage messageBox = HudCtrl.NewMessageBox();
        if (deleted)
        {
            DeleteList(TargetData);
            RefreshScrollItem();
            messageBox.InitLocalizedText("POST_DELETE_SUCCESS");
        }
        else
        {
            messageBox.InitLocalizedText("POST_DELETE_FAIL");
        }
        TargetData = null;
    }

    /// <summary>
    /// Claims a reward with no result popup; ResponsePickupAll uses this so that a batch does not
    /// open a popup for each item.
    /// </summary>
    private void PickupItem(JSON Data)
    {
        PickupItem(Data, isOpenResultPopup: false, out var _);
    }

    /// <summary>
    /// Applies one reward by its numeric ItemType. Count is added directly to the player's money,
    /// cash, ticket or slot totals, or the reward is passed to the crest or inventory path.
    /// OpenedResultPopup is set to isOpenResultPopup for the crest and inventory branches, whether
    /// or not a popup was actually created, and stays false otherwise.
    /// </summary>
    private void PickupItem(JSON Data, bool isOpenResultPopup, out bool OpenedResultPopup)
    {
        OpenedResultPopup = false;
        int itemType = Data.ToInt("ItemType");
        if (itemType == 4)
        {
            NetworkPlayer.PlayerInfo.GameMoney += Data.ToInt("Count");
        }
        else if (itemType == 3)
        {
            NetworkPlayer.PlayerInfo.GameCash += Data.ToInt("Count");
        }
        else if (itemType == 5)
        {
            NetworkPlayer.PlayerInfo.ShoesPlayTicket += Data.ToInt("Count");
        }
        else if (itemType == 6)
        {
            NetworkPlayer.PlayerInfo.MedalPlayTicket += Data.ToInt("Count");
        }
        else if (itemType == 7)
        {
            NetworkPlayer.PlayerInfo.CrestItemInventorySlots += Data.ToInt("Count");
        }
        else if (itemType == 14)
        {
            Pickup_CrestItem(Data["OwnedCrestItemInfo"] as JSON, isOpenResultPopup);
            OpenedResultPopup = isOpenResultPopup;
        }
        else if (itemType == 13 || itemType == 12 || itemType == 15 || itemType == 16 || itemType == 17)
        {
            Pickup_Item(itemType, Data, isOpenResultPopup);
            OpenedResultPopup = isOpenResultPopup;
        }
        else if (itemType == 10 || itemType == 11)
        {
            // Types 10 and 11 try the crest path first and fall back to an inventory item when
            // OwnedCrestItemInfo is missing or has no item code.
            if (!Pickup_CrestItem(Data["OwnedCrestItemInfo"] as JSON, isOpenResultPopup))
            {
                Pickup_Item(itemType, Data, isOpenResultPopup);
            }
            OpenedResultPopup = isOpenResultPopup;
        }
        // The wealth display is refreshed after every reward, including types that match no
        // branch.
        if (HHWealthInfo.instance != null)
        {
            HHWealthInfo.instance.SetWealthInfo();
        }
    }

    /// <summary>
    /// Returns false and adds nothing when the crest data is missing or has no item code; otherwise
    /// it adds the crest to the owned list and returns true. When asked to, it also spawns the item
    /// popup under this object.
    /// </summary>
    private bool Pickup_CrestItem(JSON Data, bool isOpenResult)
    {
        if (Data == null || string.IsNullOrEmpty(Data.ToString("ItemCode")))
        {
            return false;
        }
        HHCrestItemInfo crestItemInfo = new HHCrestItemInfo(new OwnedCrestItemInfoData
        {
            OwnedCrestItemInfoIdx = Data.ToLong("OwnedCrestItemInfoIdx"),
            ItemCode = Data.ToString("ItemCode"),
            LevelLimit = Data.ToInt("LevelLimit"),
            EnchantLv = Data.ToInt("EnchantLv"),
            EnchantAccumulatePoint = Data.ToInt("EnchantAccumulatePoint"),
            MainStatTypeValue = Data.ToInt("MainStatTypeValue"),
            SubStatTypeValue = Data.ToFloat("SubStatTypeValue"),
            ExceptOwnedItemState = Data.ToInt("ExceptOwnedItemState")
        });
        NetworkPlayer.OwnedCrestItem.Add(crestItemInfo);
        if (isOpenResult && !(ItemPopupPrefab == null))
        {
            NGUITools.AddChild(gameObject, ItemPopupPrefab);
            if (HHItemPopup.instance != null)
            {
                HHItemPopup.instance.ShopItemName = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText("SCENE_TITLE_MESSAGE_BOX");
                HHItemPopup.instance.ItemCode = crestItemInfo.ItemCode;
                HHItemPopup.instance.CrestItemInfo = crestItemInfo;
            }
        }
        return true;
    }

    /// <summary>
    /// Passes code, index, type and count to the player's inventory update; with a popup requested
    /// and a prefab set, it also shows the claimed item and count.
    /// </summary>
    private void Pickup_Item(int itemType, JSON Data, bool isOpenResult)
    {
        if (Data != null)
        {
            string itemCode = Data.ToString("ItemCode");
            long itemIdx = Data.ToLong("ItemIdx");
            int itemCount = Data.ToInt("Count");
            NetworkPlayer.UpdateOwnedInventoryItem(itemCode, itemIdx, itemType, itemCount);
            if (isOpenResult && !(ItemPopupPrefab == null))
            {
                NGUITools.AddChild(gameObject, ItemPopupPrefab);
                HHItemPopup.instance.ShopItemName = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText("SCENE_TITLE_MESSAGE_BOX");
                HHItemPopup.instance.ItemCode = itemCode;
                HHItemPopup.instance.ItemCount = itemCount;
            }
        }
    }

    /// <summary>
    /// Looks up the first mail with this index in the All list; if none matches, the PostData
    /// overload receives null and does nothing.
    /// </summary>
    private void DeleteList(long Idx)
    {
        PostData data = PostData_All.Find((PostData item) => item.MailBoxIdx == Idx);
        DeleteList(data);
    }

    /// <summary>
    /// Removes by reference from All and from the list matching the mail's category, keeping every
    /// category list a subset of All.
    /// </summary>
    private void DeleteList(PostData data)
    {
        if (data != null)
        {
            PostData_All.Remove(data);
            switch ((MailCategory)data.MailCategory)
            {
                case MailCategory.MAIL_CATEGORY_WEALTH:
                    PostData_Wealth.Remove(data);
                    break;
                case MailCategory.MAIL_CATEGORY_PLAY_TICKET:
                    PostData_PlayTicket.Remove(data);
                    break;
                case MailCategory.MAIL_CATEGORY_ITEM:
                    PostData_Item.Remove(data);
                    break;
            }
        }
    }
}
}
