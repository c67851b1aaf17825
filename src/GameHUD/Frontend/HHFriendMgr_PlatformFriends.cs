/*
 * Lists the player's invitable platform friends from NetworkPlayer.PlatformFriendsInfo in an NGUI
 * scroll list that recycles a fixed pool of rows. Init pools every child of the list panel's first
 * child. SetFriendObject binds a pooled row to one data index and places it index times
 * ScrollItemGap below the root. UpdateScrollItemCheck runs each frame to return rows that leave
 * the window and fill indices that enter it. Enabling the list rebuilds it, or, with no data
 * loaded, requests the invitable friends from the platform and the game server, whose success
 * callback rebuilds it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Telnolor.Helper;
using Telnolor.Social.Facebook;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;

using FrontendMsgBoxButtonPress = System.Single;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHFriendMgr_PlatformFriends : HHFrontendBase
    {
        /// <summary>
        /// Becomes true once a list request finishes or is skipped for lack of an external ID, so
        /// ActiveList asks at most once even if the result stays empty.
        /// </summary>
        protected bool                                          isRequestFriendList;
        
        //! scroll
        private float                                           ScrollItemGap;
        private float                                           ScrollSizeHeight;

        /// <summary>
        /// Rows on screen, each tagged with its data index. DisableObject holds the hidden rows,
        /// and its size caps how many rows can be shown.
        /// </summary>
        private List<HHFriendManagementScene.PlatformInviteObjet> EnableObject = new List<HHFriendManagementScene.PlatformInviteObjet>();

        private List<HHFriendManagementScene.PlatformInviteObjet> DisableObject = new List<HHFriendManagementScene.PlatformInviteObjet>();

        private Transform _ScrollRoot                               = null;

        #region property
        /// <summary>
        /// Here the object is activated before ActiveList runs, and the rows are cleared only after
        /// it is hidden.
        /// </summary>
        public bool isEnable {
            get { return this.gameObject.activeSelf; }
            set
            {
                if (!isInitialized)
                    return;

                if( isEnable == value)
                    return;

                this.gameObject.SetActive(value);

                if (value )
                    ActiveList();
                else
                    Clear();
            }
        }

        public bool isInitialized { get; protected set; }

        public HHFriendManagementScene FriendMgr                     { get; set; }
        #endregion

        #region unity
        void Start()
        {
            this.Init();

            // FriendMgr is looked up after Init here because Init does not use it.
            if( null == FriendMgr)
                this.FriendMgr = HudCtrl.GetComponentInChildren<HHFriendManagementScene>();

            isInitialized = true;
            // Start only runs while the object is active, so this call clears the rows and hides
            // the list until it is opened.
            isEnable = false;
        }

        void Update() {
            UpdateScrollItemCheck();
        }

        #endregion

        #region scroll
        /// <summary>
        /// When Init found no root, the getter lazily uses a panel whose name contains List; the
        /// last match wins.
        /// </summary>
        private Transform ScrollRoot
        {
            get {
                if (null == this._ScrollRoot)
                {
                    var panels = GetComponentsInChildren<UIPanel>();
                    foreach (var panel in panels)
                    {
                        if (panel.name.Contains("List"))
                        {
                            ScrollRoot = panel.transform;
                        }
                    }
                }
                return this._ScrollRoot;
            }
            set { this._ScrollRoot = value; }
        }

        private Vector3 ScrollRootLocation
        {
            get { return ScrollRoot.localPosition; }
            set { ScrollRoot.localPosition = value; }
        }

        protected void Init()
        {
            var panels = GetComponentsInChildren<UIPanel>();
            foreach( var panel in panels) {
                // Uses the same List name test as the ScrollRoot getter. The first child of a
                // matching panel holds the row templates.
                if( panel.name.Contains("List")) {
                    ScrollRoot = panel.transform;
                    ScrollSizeHeight = panel.GetViewSize().y;

                    InitItem(panel.transform.GetChild(0));
                }
            }
        }

        /// <summary>
        /// Pools every child of root. Each row binds its one button to onClickedInvite by method
        /// name, keeps the first label whose name contains Name, and has its portrait and row
        /// hidden before joining DisableObject.
        /// </summary>
        protected void InitItem( Transform root)
        {
            var ItemCount = root.childCount;
            for( var i = 0; i < ItemCount; ++i) {
                var item = new HHFriendManagementScene.PlatformInviteObjet();
                item.root = root.GetChild(i).gameObject;
                var button = item.root.GetComponentInChildren<UIButton>();
                if (null != button)
                {
                    HHExtension.AddDelegate(button.onClick, this, "onClickedInvite", item.root.transform, typeof(System.String), "name");
                }

                var labels = item.root.GetComponentsInChildren<UILabel>();
                foreach( var label in labels) {
                    if( label.name.Contains("Name")) {
                        label.text = string.Empty;
                        item.userName = label;
                        break;
                    }
                }

                item.portrait       = item.root.GetComponentInChildren<UITexture>();
                item.portrait.enabled = false;

                item.root.SetActive(false);
                DisableObject.Add(item);

                // The row pitch is the first row's collider height with no extra spacing.
                if( 0f == ScrollItemGap)
                    ScrollItemGap = item.root.GetComponent<BoxCollider>().size.y;
            }
        }

        /// <summary>
        /// Fills a pooled row for one data index. Nothing happens when the index is past the data,
        /// is already shown, or the pool is empty.
        /// </summary>
        protected void SetFriendObject( int index)
        {
            if( NetworkPlayer.PlatformFriendsInfo == null || NetworkPlayer.PlatformFriendsInfo.Count <= index)
                return;

            foreach( var friend in EnableObject) {
                if( friend.index == index)
                    return;
            }
            var item = this.DisableObject.FirstOrDefaultExt();
            if(item == null)
                return;
            item.name       = string.Format("PlatformFriend_{0}", index);
            item.index      = index;

            this.DisableObject.Remove(item);
            this.EnableObject.Add(item);

            // The name and portrait come only from the platform's friend data for this index;
            // without it the name is blank.
            var friendInfo  = FBHelper.GetFriendInfo(index);
            if( friendInfo != null) {
                if( null != item.userName)
                    item.userName.text  = friendInfo.name;

                FBHelper.SetProfileImg( item.portrait, friendInfo.id);
            }
            else {
                if( null != item.userName)
                    item.userName.text = string.Empty;
            }

            // y is minus index times the gap, so index 2 with gap 100 gives -200. The window check
            // compares the absolute value.
            item.Location   = Vector3.down * (index * ScrollItemGap);

            item.root.SetActive(true);
        }

        protected void UpdateScrollItemCheck()
        {
            // The window reaches one full row above and below the view. With root y 0, gap 100 and
            // height 400 it runs from -100 to 600, which gives indices 0 through 6.
            var min = ScrollRootLocation.y - ScrollItemGap;
            var max = ScrollRootLocation.y + ScrollSizeHeight + ScrollItemGap;

            var top = float.MaxValue;
            var bottom = float.MinValue;

            var topIndex = 0;
            var bottomIndex = 0;

            for (var i = 0; i < EnableObject.Count; ++i)
            {
                var dis = Mathf.Abs(EnableObject[i].Location.y);

                if (min < dis && dis < max)
                {
                    if (top > dis)
                    {
                        top = dis;
                        topIndex = EnableObject[i].index;
                    }
                    if (bottom < dis)
                    {
                        bottom = dis;
                        bottomIndex = EnableObject[i].index;
                    }
                }
                else
                {
                    DisableFriendObject(i);
                    // DisableFriendObject removes slot i and shifts the rest down, so i steps back
                    // to check the row that moved in.
                    --i;
                }
            }

            if (min < top || bottom > max)
            {
                var start = Mathf.Max(0, (int)(min / ScrollItemGap));
                var end = (int)(max / ScrollItemGap);

                for (var i = start; i <= end; ++i)
                {
                    // Indices between the smallest and largest visible ones are already shown and
                    // are skipped. SetFriendObject also rejects duplicates.
                    if (topIndex <= i && i <= bottomIndex)
                        continue;

                    SetFriendObject(i);
                }
            }
        }

        /// <summary>
        /// Sizes the content widget to one gap per row after the first, never below the view height
        /// less half a row, then fills the first window. Rows are chosen from the root position
        /// before ResetScrollPosition moves it, and the next Update rechecks them. Rows already
        /// shown are not cleared first.
        /// </summary>
        protected void ResetScrollItem()
        {
            var widget = ScrollRoot.GetChild(0).GetComponent<UIWidget>();
            if( widget != null)
                widget.height = (int)(ScrollItemGap * (NetworkPlayer.PlatformFriendsInfo.Count - 1));

            if( widget.height < ScrollSizeHeight)
                widget.height = (int)(ScrollSizeHeight - ScrollItemGap * 0.5f);

            var min = ScrollRootLocation.y - ScrollItemGap;
            var max = ScrollRootLocation.y + ScrollSizeHeight + ScrollItemGap;

            var start = Mathf.Max(0, (int)(min / ScrollItemGap));
            var end = (int)(max / ScrollItemGap);

            for (var i = start; i <= end; ++i)
            {
                SetFriendObject(i);
            }

            ResetScrollPosition();
        }

        /// <summary>
        /// index points into EnableObject, not into the data. The row is renamed after its instance
        /// ID, hidden and returned to the pool.
        /// </summary>
        protected void DisableFriendObject( int index)
        {
            EnableObject[index].root.name = string.Format("PlatformFriend{0}", EnableObject[index].root.GetInstanceID());
            EnableObject[index].root.SetActive(false);

            DisableObject.Add(EnableObject[index]);
            EnableObject.RemoveAt(index);
        }

        /// <summary>
        /// Resets the drag, then moves the clip offset's y into the root's local y and zeroes the
        /// offset, so the window math can rely on the root position alone.
        /// </summary>
        protected void ResetScrollPosition()
        {
            var scroll = GetComponentInChildren<UIScrollView>();
            if (scroll != null)
                scroll.SetDragAmount(0f, 0f, false);

            var panel = ScrollRoot.GetComponent<UIPanel>();
            var location = ScrollRootLocation;
            var offsetY = panel.clipOffset.y;
            location.y += offsetY;
            panel.clipOffset -= Vector2.up * offsetY;

            ScrollRootLocation = location;
        }
        #endregion

        #region method
        /// <summary>
        /// Returns every shown row to the pool. The list is emptied after the loop because it
        /// cannot change during the foreach.
        /// </summary>
        protected void Clear()
        {
            foreach (var friend in EnableObject)
            {
                friend.name = string.Format("PlatformFriend{0}", friend.root.GetInstanceID());
                friend.root.SetActive(false);

                this.DisableObject.Add(friend);
            }
            EnableObject.Clear();
        }

        protected void ActiveList()
        {
            if ( NetworkPlayer.PlatformFriendsInfo == null || NetworkPlayer.PlatformFriendsInfo.Count == 0)
            {
                if( !this.isRequestFriendList)
                    RequestList();
                return;
            }

            ResetScrollItem();
        }

        public void onClickedInvite(string name)
        {
        }

        /// <summary>
        /// With an external ID it fetches invitable friends through the Graph API when a profile
        /// exists and none are cached, and otherwise goes straight to the game server. Without an
        /// external ID it marks the request done so ActiveList stops asking.
        /// </summary>
        protected void RequestList()
        {
            if ( !string.IsNullOrEmpty(HHPlayerSetting.instance.ExternalID)) {
                if (NetworkPlayer.FBProfileInfo != null &&
                    FBHelper.FriendLists == null)
                {
                    FB.API("/me/invitable_friends", Facebook.HttpMethod.GET, FBAppFriendsCallback);
                    return;
                }

                FriendMgr.ReqPlatformFriends(
                    new EventDelegate(this, "RequestListSuccess"), null);
                return;
            }

            this.isRequestFriendList = true;
            ActiveList();
        }

        void FBAppFriendsCallback(FBResult result)
        {
            if (result.Error != null)
                FailedFBAppFriends();
            else {
                // Caching the list in FBHelper.FriendLists makes the next RequestList skip the
                // Graph call.
                FBHelper.FriendLists = JsonConvert.DeserializeObject<FriendLists>(result.Text);
                FriendMgr.ReqPlatformFriends(
                    new EventDelegate(this, "RequestListSuccess"), null);
            }
        }

        public void RequestListSuccess()
        {
            this.isRequestFriendList = true;
            ActiveList();
        }

        void FailedFBAppFriends()
        {
            var messageBox = HudCtrl.NewMessageBox();
            if( messageBox != null)
                messageBox.Init("FAILED_FACEBOOK_LOGIN", (byte)HHPopupMessage.ePopupMessageType.LackOfGameDataAsset);
        }

        /// <summary>
        /// Opens the platform's request dialog limited by the app_non_users filter to people who do
        /// not use the app, with an empty JSON data payload.
        /// </summary>
        void InviteFriend()
        {
            var body = "MonsterCrew";
            var title = "Invite Popup";

            var recipients = new List<object>();
            recipients.Add("app_non_users");

            FB.AppRequest( title, null, recipients, null, null, "{}", body, Callback);
        }

        void Callback(FBResult result)
        {   
            if( result.Error == null) {
            }
            else {
            }
        }
        #endregion
    }
}
