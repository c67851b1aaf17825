/*
 * Runs the friend-management screen: it switches between four friend-list panels through tab
 * toggles and sends the friend-related HTTP requests, updating the shared player data when each
 * answer arrives. Start gives every child panel a back-reference to this manager and hooks every
 * toggle to one tab handler. A tab change hides all panels, shows the chosen one, and locks the
 * toggles for half a second, which Update counts down. Each Req method stores its optional
 * callbacks in two shared fields, points HttpClient.ResponseDelegate at the matching Res method
 * and sends. The Res method parses the JSON, checks it, updates NetworkPlayer, fires one callback
 * and clears both, so a second request sent before the first answers replaces the first one's
 * callbacks and handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;
using Newtonsoft.Json;

using static CYRATIA.Unity.Client.HHProtocol;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHFriendManagementScene : HHFrontendBase 
	{
        #region Member Field
        /// <summary>
        /// Identifies the visible tab; onChangedMgrTap derives it from the active toggle's name,
        /// and FollowFriends is shown by the invite-list panel.
        /// </summary>
        public enum eFriendMgrType
        {
            None                = 0,
            PlatformAppFriends  = 1,
            PlatformFriends     = 2,
            GameFriends         = 3,
            FollowFriends       = 4,
        }

        /// <summary>
        /// Holds the widgets of one game-friend row; name and Location read and write the root
        /// object, return an empty string or Vector3.zero while root is null, and their setters do
        /// nothing then.
        /// </summary>
        public class GameFriendObject
        {
            public int          index;
            public GameObject   root;
            public UIButton     sendCrystal;
            public UIButton     sendPlayTicket;
            public UIButton     deleteFriend;
            public UILabel      nameLabel;
            public UILabel      levelLabel;
            public UILabel      playTimeLabel;
            public UITexture    portrait;
            public GameObject[] grades = new GameObject[6];

            public string name 
            { 
                get { return root != null ? root.name : string.Empty; }
                set { if (root != null)root.name = value; }
            }

            public Vector3 Location
            {
                get { return (root == null) ? Vector3.zero : root.transform.localPosition; }
                set { if (root == null)return; root.transform.localPosition = value; }
            }
            
        }

        /// <summary>
        /// Widget references for one platform-invite row, with the same null-root fallbacks as
        /// GameFriendObject.
        /// </summary>
        public class PlatformInviteObjet
        {
            public GameObject   root;
            public UIButton     invite;
            public UILabel      userName;
            public UITexture    portrait;
            public int          index;

            public string name 
            { 
                get { return root != null ? root.name : string.Empty; }
                set { if (root != null)root.name = value; }
            }

            public Vector3 Location
            {
                get { return (root == null) ? Vector3.zero : root.transform.localPosition; }
                set { if (root == null)return; root.transform.localPosition = value; }
            }
        }

        /// <summary>
        /// Widget references for one incoming-invite row with accept and reject buttons; unlike the
        /// other rows it has no Location.
        /// </summary>
        public class FollowFriendObject
        {
            public int          index;
            public GameObject   root;
            public UIButton     invite_accept;
            public UIButton     reject;
            public UITexture    portrait;
            public UILabel      nameLabel;
            public GameObject[] grades = new GameObject[6];

            public string name 
            { 
                get { return root != null ? root.name : string.Empty; }
                set { if (root != null)root.name = value; }
            }
        }
        /// <summary>
        /// Starts as None so the first real tab selection always differs and passes the early-out
        /// in FriendMgrTapChanged.
        /// </summary>
        protected eFriendMgrType FriendMgrType = eFriendMgrType.None;
        protected UIToggle[]	FriendMgrTaps;

        /// <summary>
        /// Seconds left before the tabs unlock: a positive value counts down, a value in (-5, 0]
        /// unlocks once, and -10 marks the countdown finished.
        /// </summary>
        protected float MgrTapChangeDelay = 0.5f;

        /// <summary>
        /// Panel controllers cached by the lazy properties below; they stay null until first looked
        /// up.
        /// </summary>
        private HHFriendMgr_PlatformAppFriends  _PlatformAppFriendsCtrl = null;
        private HHFriendMgr_PlatformFriends     _PlatformFriendsCtrl = null;
        private HHFriendMgr_GameFriends         _GameFriendsCtrl = null;
        private HHFriendMgr_InviteList          _InviteFriendsCtrl = null;

        /// <summary>
        /// One slot per outcome, shared by every request type; each Res method and RequestError
        /// reset both to null after use.
        /// </summary>
        private EventDelegate   RequestSuccess;
        private EventDelegate   RequestFailed;

        /// <summary>
        /// Kept from ReqInviteFriend until ResInviteFriend, because that response is parsed as a
        /// bare APIResponse and the recommend entry to remove is found with this stored id.
        /// </summary>
        private long          InviteFriendUserIdx = 0;

        #endregion

        #region Children Reference
        public GameObject MiniShop;

        #endregion

        #region Unity Basic Function
        /// <summary>
        /// Back-references are set before the toggle handlers are added, so a panel already knows
        /// its manager when a tab change first enables it.
        /// </summary>
        private void Start()
        {
            InitPageObject();
            InitFriendMgrTab();
        }

        /// <summary>
        /// Drives the tab-lock countdown every frame.
        /// </summary>
        private void Update()
        {
            UpdateMgrTapChange();
        }

        #endregion

        #region Manage Tap Control
        protected void InitFriendMgrTab()
        {
            // Gathers every toggle below this object; clearing onChange before adding keeps the
            // handler from stacking if this runs again, and NGUI resolves the handler by its
            // method name, so renaming onChangedMgrTap breaks the binding.
            FriendMgrTaps = GetComponentsInChildren<UIToggle>();
            foreach(UIToggle Tap in FriendMgrTaps)
            {
                Tap.onChange.Clear();
                Tap.onChange.Add(new EventDelegate(this, "onChangedMgrTap")); 
            }
        }
        
        protected void UpdateMgrTapChange()
        {
            // Example: starting from 0.5 at 60 frames per second, about 30 frames bring it to zero
            // or below; the next frame enables the toggles and parks the value at -10, after which
            // both branches are skipped.
            if(MgrTapChangeDelay > 0.0f)
            {
                MgrTapChangeDelay -= Time.deltaTime;
                return;
            }
            else if(MgrTapChangeDelay > -5.0f)
            {
                foreach(UIToggle Tap in FriendMgrTaps)
                {
                    Tap.enabled = true;
                }

                MgrTapChangeDelay = -10.0f;
            }
        }

        public void onChangedMgrTap()
        {
            // onChange fires on the toggles that turn off as well as the one that turns on, so the
            // handler ignores the caller and reads the active toggle of group 1; with none active
            // nothing changes.
            UIToggle Active = UIToggle.GetActiveToggle(1);
            if(Active == null)
                return;

            eFriendMgrType newType = eFriendMgrType.None;

            // The tab is chosen by a substring of the toggle's GameObject name; a name matching
            // none of the four yields None, which hides every panel and shows none.
            if(Active.name.Contains("PlatformAppFriends"))
                newType = eFriendMgrType.PlatformAppFriends;
            else if(Active.name.Contains("PlatformFriends"))
                newType = eFriendMgrType.PlatformFriends;
            else if(Active.name.Contains("GameFriends"))
                newType = eFriendMgrType.GameFriends;
            else if(Active.name.Contains("FollowFriends"))
                newType = eFriendMgrType.FollowFriends;

            
            FriendMgrTapChanged(newType);          
        }

        protected void FriendMgrTapChanged(eFriendMgrType newType)
        {
            // Reselecting the current tab returns here without restarting the lock or touching the
            // panels.
            if(FriendMgrType == newType)
                return;

            FriendMgrType = newType;

            /// change delay
            foreach(UIToggle Tap in FriendMgrTaps)
                Tap.enabled = false;
            // Locks all tabs for 0.5 seconds against rapid switching; UpdateMgrTapChange unlocks
            // them once this runs out.
            MgrTapChangeDelay = 0.5f;

            /// disable all ui
            PlatformAppFriendsCtrl  .isEnable = false;
            // Every panel is turned off before the chosen one is turned on, so exactly one panel
            // is visible afterward; these properties are used without null checks, so all four
            // panel components must exist below this object.
            PlatformFriendsCtrl     .isEnable = false;
            GameFriendsCtrl         .isEnable = false;
            InviteFriendsCtrl       .isEnable = false;

            // None matches no case and leaves every panel off.
            switch(FriendMgrType)
            {
                case eFriendMgrType.PlatformAppFriends:
                    PlatformAppFriendsCtrl.isEnable = true;
                    break;
                case eFriendMgrType.PlatformFriends:
                    PlatformFriendsCtrl.isEnable = true;
                    break;
                case eFriendMgrType.GameFriends:
                    GameFriendsCtrl.isEnable = true;
                    break;
                case eFriendMgrType.FollowFriends:
                    InviteFriendsCtrl.isEnable = true;
                    break;
            }
        }
        #endregion
                
        #region Friend Control Object

        /// <summary>
        /// The first access searches the children; a null result is not cached, so later accesses
        /// search again until the component is found.
        /// </summary>
        protected HHFriendMgr_PlatformAppFriends  PlatformAppFriendsCtrl
        {
            get
            {
                if(_PlatformAppFriendsCtrl == null)
                    _PlatformAppFriendsCtrl = GetComponentInChildren<HHFriendMgr_PlatformAppFriends>();
                return _PlatformAppFriendsCtrl;
            }
        }

        protected HHFriendMgr_PlatformFriends PlatformFriendsCtrl
        {
            get
            {
                if(_PlatformFriendsCtrl == null)
                    _PlatformFriendsCtrl = GetComponentInChildren<HHFriendMgr_PlatformFriends>();
                return _PlatformFriendsCtrl;
            }
        }

        protected HHFriendMgr_GameFriends GameFriendsCtrl
        {
            get
            {
                if(_GameFriendsCtrl == null)
                    _GameFriendsCtrl = GetComponentInChildren<HHFriendMgr_GameFriends>();
                return _GameFriendsCtrl;
            }
        }

        protected HHFriendMgr_InviteList InviteFriendsCtrl
        {
            get
            {
                if(_InviteFriendsCtrl == null)
                    _InviteFriendsCtrl = GetComponentInChildren<HHFriendMgr_InviteList>();
                return _InviteFriendsCtrl;
            }
        }

        /// <summary>
        /// Gives each panel that exists a reference back to this manager; missing panels are
        /// skipped here, unlike in FriendMgrTapChanged.
        /// </summary>
        protected void InitPageObject()
        {
            if(PlatformAppFriendsCtrl != null)
                PlatformAppFriendsCtrl.FriendMgr = this;
            if(PlatformFriendsCtrl != null)
                PlatformFriendsCtrl.FriendMgr = this;
            if(GameFriendsCtrl != null)
                GameFriendsCtrl.FriendMgr = this;
            if(InviteFriendsCtrl != null)
                InviteFriendsCtrl.FriendMgr = this;
        }

        #endregion

        #region Request Error Function

        /// <summary>
        /// Runs when sending throws; both callbacks are dropped without running, and the exception
        /// is not rethrown or reported.
        /// </summary>
        protected void RequestError(Exception exception)
        {
            RequestFailed       = null;
            RequestSuccess      = null;
        }

        #endregion

        #region Platform Friend Request
        /// <summary>
        /// Sends the request with no callbacks.
        /// </summary>
        public void ReqPlatformFriends()
        {
            ReqPlatformFriends(null, null);
        }

        /// <summary>
        /// The callbacks and the response handler are set before the send, so they are in place
        /// whenever the answer comes back.
        /// </summary>
        public void ReqPlatformFriends(EventDelegate successEvent, EventDelegate failedEvent)
        {
            RequestSuccess = successEvent;
            RequestFailed = failedEvent;
            try
            {
                HttpClient.ResponseDelegate = ResPlatformFriends;
                HttpClient.ReqPlatformFriends();
            }
            catch(Exception ex)                
            { 
                RequestError(ex); 
            }     
        }

        /// <summary>
        /// When HttpResponseErrorCheck fails, only the failure callback runs and NetworkPlayer is
        /// left unchanged; otherwise both platform lists are replaced.
        /// </summary>
        public void ResPlatformFriends(StringBuilder IncomingData)
        {  
            PlatformFriendsResponse HttpResponse = JsonConvert.DeserializeObject<PlatformFriendsResponse>(IncomingData.ToString());
            if(!HudCtrl.HttpResponseErrorCheck(HttpResponse))
            {
                if (RequestFailed != null)
                    RequestFailed.Execute();
            }
            else
            {
                NetworkPlayer.PlatformFriendsInfo       = HttpResponse.FriendsInfo.friends_info;
                NetworkPlayer.PlatformAppFriendsinfo    = HttpResponse.FriendsInfo.app_friends_info;

                if (RequestSuccess != null)
                    RequestSuccess.Execute();
            }

            // Cleared on both outcomes, so a callback fires at most once for each request.
            RequestFailed   = null;
            RequestSuccess  = null;
        }

        #endregion

        #region Recommend Friends Request
        public void ReqRecommendFriends()
        {
            ReqRecommendFriends(null, null);
        }

        /// <summary>
        /// Same pattern as ReqPlatformFriends, with the failure callback optional.
        /// </summary>
        public void ReqRecommendFriends(EventDelegate successEvent, EventDelegate failedEvent = null)
        {
            RequestSuccess = successEvent;
            RequestFailed = failedEvent;
            try
            {
                HttpClient.ResponseDelegate = ResRecommendFriends;
                HttpClient.ReqRecommendFriends();
            }
            catch(Exception ex)                
            { 
                RequestError(ex); 
            }     
        }

        /// <summary>
        /// One successful answer replaces both the recommended list and the incoming-invite list.
        /// </summary>
        public void ResRecommendFriends(StringBuilder IncomingData)
        {  
            RecommendFriendsResponse HttpResponse = JsonConvert.DeserializeObject<RecommendFriendsResponse>(IncomingData.ToString());
            if(!HudCtrl.HttpResponseErrorCheck(HttpResponse))
            {
                if (RequestFailed != null)
                    RequestFailed.Execute();
            }
            else
            {
                NetworkPlayer.RecommendFriendData = HttpResponse.RecommendFriendsInfo;
                NetworkPlayer.InviteFriendsData   = HttpResponse.InviteFriendsInfo;

                if (RequestSuccess != null)
                    RequestSuccess.Execute();
            }

            RequestFailed   = null;
            RequestSuccess  = null;
        }

        #endregion

        #region Recommend Invite Friend Request
        /// <summary>
        /// Sends the invite with no callbacks.
        /// </summary>
        public void ReqInviteFriend(long FriendUserInfoIdx)
        {
            ReqInviteFriend(FriendUserInfoIdx, null, null);
        }

        /// <summary>
        /// Stores the callbacks and the target id, then finds the first recommended friend with
        /// that id for the request body.
        /// </summary>
        public void ReqInviteFriend(long FriendUserInfoIdx, EventDelegate successEvent, EventDelegate failedEvent)
        {
            RequestSuccess = successEvent;
            RequestFailed = failedEvent;
            try
            {
                InviteFriendUserIdx = FriendUserInfoIdx;

                FriendshipInfoData TargetFriendInfo = null;
                foreach(FriendshipInfoData Info in NetworkPlayer.RecommendFriendData)
                {
                    if (Info.UserInfoIdx == InviteFriendUserIdx)
                    {
                        TargetFriendInfo = Info;
                        break;
                    }
                }

                // The expedition is looked up before the request so the invite can carry the
                // player's current normal-match stage; with no expedition the invite still goes
                // out with zero stage values, and with no matching recommended friend it carries no
                // target info.
                ClientExpeditionInfo CurStageExpedition = NetworkPlayer.GetExpedition(MatchType.normal, 1);

                // Example: with no expedition the request carries stage 0, 0 and the found friend
                // (or null); with an expedition but no matching friend it carries 0, 0 and null;
                // only when both exist are the expedition's CID and Level sent.
                HttpClient.ResponseDelegate = ResInviteFriend;
                if(CurStageExpedition == null)
                    HttpClient.ReqInviteFriend(NetworkPlayer.PlayerName, 0, 0, TargetFriendInfo);
                else if(TargetFriendInfo == null)
                    HttpClient.ReqInviteFriend(NetworkPlayer.PlayerName, 0, 0, null);
                else
                    HttpClient.ReqInviteFriend(NetworkPlayer.PlayerName, CurStageExpedition.CID, CurStageExpedition.Level, TargetFriendInfo);
            }
            catch(Exception ex)                
            { 
                RequestError(ex); 
            }     
        }

        /// <summary>
        /// The answer carries no friend data, so success removes the recommended entry whose id was
        /// stored when the invite was sent.
        /// </summary>
        public void ResInviteFriend(StringBuilder IncomingData)
        {  
            APIResponse HttpResponse = JsonConvert.DeserializeObject<APIResponse>(IncomingData.ToString());
            if(!HudCtrl.HttpResponseErrorCheck(HttpResponse))
            {
                if (RequestFailed != null)
                    RequestFailed.Execute();
            }
            else
            {
                /// remove from current list
                FriendshipInfoData TargetRecommendFriend = null;
                foreach(FriendshipInfoData Info in NetworkPlayer.RecommendFriendData)
                {
                    if (Info.UserInfoIdx == InviteFriendUserIdx)
                    {
                        TargetRecommendFriend = Info;
                        break;
                    }
                }
                
                // When no entry matched, null is passed to Remove.
                NetworkPlayer.RecommendFriendData.Remove(TargetRecommendFriend);
                
                
                if (RequestSuccess != null)
                    RequestSuccess.Execute();
            }

            RequestFailed   = null;
            RequestSuccess  = null;
        }

        #endregion

        #region Accept Friend Request
        /// <summary>
        /// Accepts the invite with no callbacks.
        /// </summary>
        public void ReqAcceptFriend(long InviteFriendInfoIdx)
        {
            ReqAcceptFriend(InviteFriendInfoIdx, null, null);
        }
        /// <summary>
        /// Finds the first pending invite with this invite id.
        /// </summary>
        public void ReqAcceptFriend(long InviteFriendInfoIdx, EventDelegate successEvent, EventDelegate failedEvent = null)
        {
            RequestSuccess = successEvent;
            RequestFailed = failedEvent;
            try
            {
                FriendshipInfoData TargetInfo = null;
                foreach(FriendshipInfoData Info in NetworkPlayer.InviteFriendsData)
                {
                    if (Info.InviteFriendInfoIdx == InviteFriendInfoIdx)
                    {
                        TargetInfo = Info;
                        break;
                    }
                }

                // The handler is set before the null check, so with no matching invite nothing is
                // sent, no callback fires, and the stored callbacks stay until the next request
                // replaces them.
                HttpClient.ResponseDelegate = ResAcceptFriend;
                if(TargetInfo == null)
                    return;

                HttpClient.ReqAcceptFriend(TargetInfo);
            }
            catch(Exception ex)                
            { 
                RequestError(ex); 
            }     
        }

        /// <summary>
        /// The invite to move is found by the id echoed in the server's answer, not by the id
        /// passed to ReqAcceptFriend.
        /// </summary>
        public void ResAcceptFriend(StringBuilder IncomingData)
        {  
            AcceptFriendResponse HttpResponse = JsonConvert.DeserializeObject<AcceptFriendResponse>(IncomingData.ToString());
            if(!HudCtrl.HttpResponseErrorCheck(HttpResponse))
            {
                if (RequestFailed != null)
                    RequestFailed.Execute();
            }
            else
            {
                /// move from the inviting list to friends list
                FriendshipInfoData TargetInviteFriend = null;
                foreach(FriendshipInfoData Info in NetworkPlayer.InviteFriendsData)
                {
                    if (Info.InviteFriendInfoIdx == HttpResponse.FriendshipInfo.InviteFriendInfoIdx)
                    {
                        TargetInviteFriend = Info;
                        break;
                    }
                }
                NetworkPlayer.InviteFriendsData.Remove(TargetInviteFriend);
                // The server's returned record is appended, so the friend shows up in the game
                // friends list without another ReqGameFriends.
                NetworkPlayer.GameFriendsData.Add(HttpResponse.FriendshipInfo);

                
                if (RequestSuccess != null)
                    RequestSuccess.Execute();
            }

            RequestFailed   = null;
            RequestSuccess  = null;
        }

        #endregion

        #region Reject Friend Request
        /// <summary>
        /// Rejects the invite with no callbacks.
        /// </summary>
        public void ReqRejectFriend(long InviteFriendInfoIdx)
        {
            ReqRejectFriend(InviteFriendInfoIdx, null, null);
        }

        /// <summary>
        /// Same lookup and send pattern as ReqAcceptFriend.
        /// </summary>
        public void ReqRejectFriend(long InviteFriendInfoIdx, EventDelegate successEvent, EventDelegate failedEvent = null)
        {
            RequestSuccess = successEvent;
            RequestFailed = failedEvent;
            try
            {
                FriendshipInfoData TargetInfo = null;
                foreach(FriendshipInfoData Info in NetworkPlayer.InviteFriendsData)
                {
                    if (Info.InviteFriendInfoIdx == InviteFriendInfoIdx)
                    {
                        TargetInfo = Info;
                        break;
                    }
                }

                // As in ReqAcceptFriend, the handler is in place even when no invite matches and
                // nothing is sent.
                HttpClient.ResponseDelegate = ResRejectFriend;
                if(TargetInfo == null)
                    return;

                HttpClient.ReqRejectFriend(TargetInfo);
            }
            catch(Exception ex)                
            { 
                RequestError(ex); 
            }     
        }

        /// <summary>
        /// Success removes the invite named by the id echoed in the answer; the game friends list
        /// is left unchanged.
        /// </summary>
        public void ResRejectFriend(StringBuilder IncomingData)
        {  
            RejectFriendResponse HttpResponse = JsonConvert.DeserializeObject<RejectFriendResponse>(IncomingData.ToString());
            if(!HudCtrl.HttpResponseErrorCheck(HttpResponse))
            {
                if (RequestFailed != null)
                    RequestFailed.Execute();
            }
            else
            {
                FriendshipInfoData TargetFriendInfo = null;
                /// remove from the inviting list
                foreach(FriendshipInfoData Info in NetworkPlayer.InviteFriendsData)
                {
                    if (Info.InviteFriendInfoIdx == HttpResponse.FriendshipInfo.InviteFriendInfoIdx)
                    {
                        TargetFriendInfo = Info;
                        break;
                    }
                }
                
                NetworkPlayer.InviteFriendsData.Remove(TargetFriendInfo);

                if (RequestSuccess != null)
                    RequestSuccess.Execute();
            }

            RequestFailed   = null;
            RequestSuccess  = null;
        }

        #endregion

        #region Game Friend Request
        /// <summary>
        /// Fetches the game friends list with no callbacks.
        /// </summary>
        public void ReqGameFriends()
        {
            ReqGameFriends(null, null);
        }

        /// <summary>
        /// Same send pattern as the other requests, with the failure callback optional.
        /// </summary>
        public void ReqGameFriends(EventDelegate successEvent, EventDelegate failedEvent = null)
        {
            RequestSuccess = successEvent;
            RequestFailed = failedEvent;
            try
            {
                HttpClient.ResponseDelegate = ResGameFriends;
                HttpClient.ReqGameFriends();
            }
            catch(Exception ex)                
            { 
                RequestError(ex); 
            }     
        }

        /// <summary>
        /// A successful answer replaces the whole game friends list, including any entries that
        /// ResAcceptFriend appended locally.
        /// </summary>
        public void ResGameFriends(StringBuilder IncomingData)
        {  
            GameFriendsResponse HttpResponse = JsonConvert.DeserializeObject<GameFriendsResponse>(IncomingData.ToString());
            if(!HudCtrl.HttpResponseErrorCheck(HttpResponse))
            {
                if (RequestFailed != null)
                    RequestFailed.Execute();
            }
            else
            {
                // The server's list is stored as is; this instance keeps no other copy.
                NetworkPlayer.GameFriendsData = HttpResponse.FriendshipInfo;

                if (RequestSuccess != null)
                    RequestSuccess.Execute();
            }

            RequestFailed   = null;
            RequestSuccess  = null;
        }

        #endregion
	}
}
