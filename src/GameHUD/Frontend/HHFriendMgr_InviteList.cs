/*
 * Fills a fixed set of invite rows, built once in Init from the InviteFriendsList panel, with
 * NetworkPlayer.InviteFriendsData in order, and shows the invite count in the AcceptCount label.
 * It also drives the HHFriendMgr_RecommendList on the same object: Start initializes it, enabling
 * or disabling this list toggles it, and the list reply is passed on to it. Accept and Reject send
 * the ID taken from the row name to FriendMgr and refill the rows on success.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Core;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.HiddenHeart.CustomUI;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHFriendMgr_InviteList : HHFrontendBase 
	{
		public GameObject ScrollRoot;
		public GameObject ScrollItemPrefab;
		public float ScrollItemGap = 0.0f;

		protected HHFriendMgr_RecommendList RecommendListCtrl = null;
		protected HHUILabel AcceptCount;

		protected bool isRequestFriendList = false;

		/// <summary>
		/// Localized template for the count label; %VALUE% is replaced with the invite count, and
		/// it stays empty if the key has no text.
		/// </summary>
		private string AcceptWaitCountText = string.Empty;
		
		public new bool isEnable
		{
			get { return gameObject.activeSelf; }
			set
			{
				if(isInitialized == false) return;
				if(isEnable == value) return;

				if(RecommendListCtrl != null)
					RecommendListCtrl.isEnable = value;

				if(value) 	ActiveList();
				else 		Clear();
				gameObject.SetActive(value);
			}
		}
		public bool isInitialized { get; protected set; }

		public HHFriendManagementScene FriendMgr { get; set; }
		
		void Start()
		{
			this.Init();

			var labels = this.GetComponentsInChildren<HHUILabel>();
			foreach(var label in labels)
			{
				if(label.name.Contains("AcceptCount"))
				{
					AcceptCount = label;

					var localizedText = ArchetypeDataMgr.GetLocalizedText(AcceptCount.LocalizedTextKey);
					if(localizedText != null)
						AcceptWaitCountText = localizedText.TextValue;
					AcceptCount.SetLocalizedText();
					break;
				}
			}
			if(FriendMgr == null)
				FriendMgr = HudCtrl.GetComponentInChildren<HHFriendManagementScene>();

			// A HHFriendMgr_RecommendList must be on the same GameObject; it gets FriendMgr before
			// its own Init runs.
			RecommendListCtrl = this.GetComponent<HHFriendMgr_RecommendList>();
			RecommendListCtrl.FriendMgr = FriendMgr;
			if(RecommendListCtrl.isInitialized == false) RecommendListCtrl.Init();

			isInitialized	= true;
			// Start only runs on an active object, so this hides the list and its recommend list
			// right away.
			isEnable		= false;
		}

		#region Init Object

		public void Init()
		{
			var panels = this.GetComponentsInChildren<UIPanel>();
			foreach(var panel in panels)
			{
				if(panel.name.Contains("InviteFriendsList"))
				{
					InitFriendObject(panel.transform.GetChild(0));
				}
			}
		}
		protected void InitFriendObject( Transform root )
		{
			for(var i = 0; i < root.childCount; i++)
			{
				var FriendObj = new HHFriendManagementScene.FollowFriendObject();
				FriendObj.root = root.GetChild(i).gameObject;
				FriendObj.index = -1;

				var btns = FriendObj.root.GetComponentsInChildren<UIButton>();
				for(var j = 0; j < btns.Length; j++)
				{
					if(btns[j].name.Contains("Accept"))
					{
						btns[j].onClick.AddDelegate(this, "onClickedAccept",FriendObj.root.transform,typeof(string),"name");
						FriendObj.invite_accept = btns[j];
					}
					else if(btns[j].name.Contains("Reject"))
					{
						btns[j].onClick.AddDelegate(this, "onClickedReject",FriendObj.root.transform, typeof(string), "name");
						FriendObj.reject = btns[j];
					}
				}

				FriendObj.portrait = FriendObj.root.GetComponentInChildren<UITexture>();
				if(FriendObj.portrait != null) FriendObj.portrait.enabled = false;

				var texts = FriendObj.root.GetComponentsInChildren<UILabel>();
				foreach(var text in texts)
				{
					if(text.name.Contains("Description"))
					{
						text.text = string.Empty;
						FriendObj.nameLabel = text;
					}
				}

				var grades = FriendObj.root.GetComponentsInChildren<UISprite>();
				foreach(var grade in grades)
				{
					if(grade.name.Contains("Grade"))
					{
						var gradeNum = 0;
						if(int.TryParse(grade.name.Substring(grade.name.Length - 1, 1), out gradeNum))
						{
							FriendObj.grades[gradeNum] = grade.gameObject;
							FriendObj.grades[gradeNum].SetActive(false);
						}
					}
				}

				FriendObj.root.SetActive(false);
				FriendObjects.Add(FriendObj);
			}
		}
		#endregion

		#region Active Object
		private List<HHFriendManagementScene.FollowFriendObject> FriendObjects = new List<HHFriendManagementScene.FollowFriendObject>();

		protected void SetFriendObjects()
		{
			var DataCount = NetworkPlayer.InviteFriendsData.Count;

			var dataIdx = 0;
			foreach(var obj in FriendObjects)
			{
				obj.root.SetActive(false);

				// Every row is hidden first, then the first DataCount rows are filled in data
				// order: 5 rows and 2 invites show rows 0 and 1, and invites beyond the row count
				// get no row but still count in the label.
				if(DataCount <= dataIdx) continue;

				SetFriendObject(obj,NetworkPlayer.InviteFriendsData[dataIdx]);
				obj.root.SetActive(true);
				dataIdx++;
			}

			if(AcceptCount != null)
				AcceptCount.text = AcceptWaitCountText.Replace("%VALUE%",DataCount.ToString());
		}
		protected void SetFriendObject(HHFriendManagementScene.FollowFriendObject FriendObj, FriendshipInfoData FriendshipInfoData)
		{
			var characterInfo = ArchetypeDataMgr.GetCharacterInfoArchetype( FriendshipInfoData.CID );

			FriendObj.name = string.Format("InviteFriend_{0}",FriendshipInfoData.InviteFriendInfoIdx);

			FriendObj.nameLabel.text = string.Format("{0}\n{1}", FriendshipInfoData.NickName, NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextCharacterName(FriendshipInfoData.CID));

			for(int i = 0; i < FriendObj.grades.Length; i++)
			{
				// Lights the first Grade sprites, e.g. Grade 3 shows slots 0 to 2; with no
				// character record all stay hidden.
				FriendObj.grades[i].SetActive(characterInfo != null ? characterInfo.Grade > i : false);
			}

			FriendObj.portrait.enabled = true;
			NxSingleton<HHGameHUDHelper>.instance.SetPortrait(FriendshipInfoData.CID, ref FriendObj.portrait);
		}
		#endregion

		#region public
		#region Utility

		protected void Clear()
		{
			foreach(var obj in FriendObjects)
			{
				obj.root.SetActive(false);
			}
		}

		protected void ActiveList()
		{
			// Shows 0 until data is present, so the label reads 0 while a request is pending.
			if(AcceptCount != null)
				AcceptCount.text = AcceptWaitCountText.Replace("%VALUE%","0");

			if( NetworkPlayer.InviteFriendsData == null ||
				NetworkPlayer.InviteFriendsData.Count == 0)
			{
				if(isRequestFriendList == false)
					RequestList();
				return;
			}

			SetFriendObjects();
		}
		#endregion

		#region Delegate
		public void onClickedAccept(string name)
		{
			// Takes the digits after the first underscore of the row name, so InviteFriend_42
			// sends 42; without an underscore the whole name is parsed, and nothing is sent if
			// parsing fails.
			var InviteFriendInfoIdxStart = name.IndexOf("_") + 1;
			long ID = 0;
			if(long.TryParse(name.Substring(InviteFriendInfoIdxStart, name.Length - InviteFriendInfoIdxStart),out ID))
				FriendMgr.ReqAcceptFriend( ID,new EventDelegate(this, "RequestAcceptOrRejectSuccess"));
			
		}
		public void onClickedReject(string name)
		{
			var InviteFriendInfoIdxStart = name.IndexOf("_") + 1;
			long ID = 0;
			if(long.TryParse(name.Substring(InviteFriendInfoIdxStart, name.Length - InviteFriendInfoIdxStart),out ID))
				FriendMgr.ReqRejectFriend( ID ,new EventDelegate(this, "RequestAcceptOrRejectSuccess"));
		}
		#endregion

		#region Protocol
		protected void RequestList() { FriendMgr.ReqRecommendFriends(new EventDelegate(this, "RequestListSuccess")); }

		/// <summary>
		/// Resolved by name from the EventDelegate in RequestList, and also passes the reply on to
		/// RecommendListCtrl.
		/// </summary>
		public void RequestListSuccess()
		{
			this.isRequestFriendList = true;
			ActiveList();
			RecommendListCtrl.RequestListSuccess();
		}

		/// <summary>
		/// Redraws the rows from the current InviteFriendsData after an accept or reject reply.
		/// </summary>
		protected void RequestAcceptOrRejectSuccess()
		{
			SetFriendObjects();
		}
		#endregion
		#endregion
	}
}
