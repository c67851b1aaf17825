/*
 * Shows the player's game friends as a recycled scroll list. Init builds a fixed pool of row
 * objects, and only rows whose index falls in the visible band are moved from DisableObject to
 * EnableObject and filled from NetworkPlayer.GameFriendsData. Update runs UpdateScrollItemCheck
 * every frame, which returns rows that leave the band to the pool and fills indices that enter it.
 * Enabling the component calls ActiveList, which lays out the list or, with no data yet, asks
 * FriendMgr for it and lays out again in RequestListSuccess.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Core;
using Telnolor.Helper;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.HiddenHeart.CustomUI;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHFriendMgr_GameFriends : HHFrontendBase 
	{
		protected bool isRequestFriendList = false;
		protected List<HHFriendManagementScene.GameFriendObject> EnableObject	= new List<HHFriendManagementScene.GameFriendObject>();
		protected List<HHFriendManagementScene.GameFriendObject> DisableObject	= new List<HHFriendManagementScene.GameFriendObject>();

		public new bool isEnable
		{
			get { return gameObject.activeSelf; }
			set
			{
				// Changes made before Start finishes are dropped, and setting the current value
				// does nothing, so ActiveList and Clear run only on a real change.
				if(isInitialized == false) return;
				if(isEnable == value) return;

				if(value)	ActiveList();
				else		Clear();
				gameObject.SetActive(value);
			}
		}
		public bool isInitialized { get; protected set; }

		public HHFriendManagementScene FriendMgr { get; set; }


		void Start()
		{
			this.Init();

			if(FriendMgr == null)
				FriendMgr = HudCtrl.GetComponentInChildren<HHFriendManagementScene>();

			isInitialized	= true;
			// isInitialized is set first so this assignment passes the setter's guard; Start only
			// runs on an active object, so the list is cleared and hidden here.
			isEnable		= false;
		}

		void Update()
		{
			UpdateScrollItemCheck();
		}

		protected void Init()
		{
			if(FriendMgr == null)
				FriendMgr = HudCtrl.GetComponentInChildren<HHFriendManagementScene>();

			var panels = this.GetComponentsInChildren<UIPanel>();
			foreach(var panel in panels)
			{
				if(panel.name.Contains("ScrollList"))
				{
					ScrollRoot = panel.transform;
					ScrollSizeHeight = panel.GetViewSize().y;
					// Rows are the children of the panel's first child, and that same child is
					// later resized as the content widget in ResetScrollItem.
					InitItem(ScrollRoot.GetChild(0));
				}
			}
		}
		protected void InitItem( Transform root )
		{
			var childCount = root.childCount;
			for(var i = 0; i < childCount; i++)
			{
				var item = root.GetChild(i).gameObject;

				var FriendObj = new HHFriendManagementScene.GameFriendObject();
				{
					FriendObj.root = item;

					var btns = item.GetComponentsInChildren<UIButton>();
					foreach(var btn in btns)
					{
						if(btn.name.Contains("SendPlayTicket"))
						{
							FriendObj.sendPlayTicket = btn;
							// Handlers are named by string and receive the name of the button's
							// parent, so renaming these methods breaks the click wiring.
							btn.onClick.AddDelegate(this, "onClicked_SendPlayTicket",btn.transform.parent, typeof(string),"name");
						}
						else if(btn.name.Contains("SendCrystal"))
						{
							FriendObj.sendCrystal = btn;
							btn.onClick.AddDelegate(this, "onClicked_SendCrystal", btn.transform.parent, typeof(string), "name");
						}
						else if(btn.name.Contains("DeleteFriend"))
						{
							FriendObj.deleteFriend = btn;
							btn.onClick.AddDelegate(this, "onClicked_DeleteFriend", btn.transform.parent, typeof(string), "name");
						}
					}

					UILabel[] labels = item.GetComponentsInChildren<UILabel>();
					foreach(UILabel label in labels)
					{
						if(label.name.Contains("Name"))
						{
							label.text = string.Empty;
							FriendObj.nameLabel = label;
						}
						else if(label.name.Contains("Level"))
						{
							label.text = string.Empty;
							FriendObj.levelLabel = label;
						}
						else if(label.name.Contains("LastTime"))
						{
							label.text = string.Empty;
							FriendObj.playTimeLabel = label;
						}
					}

					FriendObj.portrait = item.GetComponentInChildren<UITexture>();
					if(FriendObj.portrait != null) FriendObj.portrait.enabled = false;

					var grades = item.GetComponentsInChildren<UISprite>();
					foreach(var grade in grades)
					{
						if(grade.name.Contains("Grade"))
						{
							var gradeNum = 0;
							// The sprite name's last character picks its slot in grades, so Grade3
							// goes to index 3; names not ending in a digit are skipped.
							if(int.TryParse(grade.name.Substring(grade.name.Length - 1, 1), out gradeNum))
							{
								FriendObj.grades[gradeNum] = grade.gameObject;
								FriendObj.grades[gradeNum].SetActive(false);
							}
						}
					}

					item.SetActive(false);
				}

				FriendObj.root.SetActive(false);
				DisableObject.Add(FriendObj);

				// The step between rows is the first row's BoxCollider height plus 5, e.g. a
				// 100-unit collider gives 105, and every row is placed on that step.
				if(ScrollItemGap == 0) ScrollItemGap = FriendObj.root.GetComponent<BoxCollider>().size.y + 5.0f;
			}
		}

		#region ScrollList
		private float ScrollItemGap		= 0.0f;
		private float ScrollSizeHeight	= 0.0f;
		private Transform _ScrollRoot;
		private Transform ScrollRoot
		{
			set { _ScrollRoot = value; }
			get
			{
				if(_ScrollRoot == null)
				{
					var panels = this.GetComponentsInChildren<UIPanel>();
					foreach(var panel in panels)
					{
						if(panel.name.Contains("List"))
						{
							ScrollRoot = panel.transform;
						}
					}
				}
				return _ScrollRoot;
			}
		}
		private Vector3 ScrollRootLocation
		{
			set	{ ScrollRoot.localPosition = value; }
			get { return ScrollRoot.localPosition; }
		}
		/// <summary>
		/// The visible band is padded by half a gap on each side: with root y 0, gap 105 and view
		/// height 500, top is -52.5 and bottom 552.5.
		/// </summary>
		private float ScrollRectTop{ get { return ScrollRootLocation.y - ScrollItemGap * 0.5f; } }
		private float ScrollRectBottom{ get { return ScrollRectTop + ScrollSizeHeight + ScrollItemGap; } }

		protected void SetScrollObject(int index)
		{
			// Returns without change for indices past the data, indices already shown, or when the
			// pool has no free row.
			if(NetworkPlayer.GameFriendsData.Count <= index) return;

			foreach(var ogg in EnableObject)
			{
				if(ogg.index == index) return;
			}

			var FriendObj = DisableObject.FirstOrDefaultExt();
			if(FriendObj == null) return;

			DisableObject.Remove(FriendObj);
			EnableObject.Add(FriendObj);

			var data = NetworkPlayer.GameFriendsData[index];
			FriendObj.index = index;
			FriendObj.name 	= string.Format("Friend_{0}", data.UserInfoIdx );

			// Rows stack downward by index, so index 3 with a 105 gap sits at y -315;
			// UpdateScrollItemCheck compares the absolute value of this y with the band.
			FriendObj.Location = Vector3.down * (index * ScrollItemGap);

			if(FriendObj.portrait != null)
			{
				NxSingleton<HHGameHUDHelper>.instance.SetPortrait(data.CID, ref FriendObj.portrait);
				FriendObj.portrait.enabled = true;
			}

			if(FriendObj.nameLabel != null)
			{
				FriendObj.nameLabel.text = string.Format("{0} [808080]({1})[-]", data.NickName, NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextCharacterName(data.CID));
			}

			if(FriendObj.levelLabel != null)
			{
				if(data.Reinforce == 0) FriendObj.levelLabel.text = string.Format("Lv.{0}", data.Level);
				else					FriendObj.levelLabel.text = string.Format("Lv.{0} +{1}", data.Level, data.Reinforce);
			}

			for(int i = 0; i < FriendObj.grades.Length; i++)
			{
				FriendObj.grades[i].SetActive(false);
			}

			FriendObj.root.SetActive(true);
		}
		protected void UpdateScrollItemCheck()
		{
			var top		= ScrollRectTop;
			var bottom	= ScrollRectBottom;

			// activeMax ends up holding the smallest visible y and activeMin the largest, with
			// activeMaxIndex and activeMinIndex their data indices, bounding the run of rows
			// already shown.
			var activeMax = float.MaxValue;
			var activeMin = float.MinValue;

			var activeMaxIndex = 0;
			var activeMinIndex = 0;

			for(var i = 0; i < EnableObject.Count; i++)
			{
				var activeLocY = Mathf.Abs(EnableObject[i].Location.y);
				if( top < activeLocY && activeLocY < bottom )
				{
					if(activeMax > activeLocY)
					{
						activeMax = activeLocY;
						activeMaxIndex = EnableObject[i].index;
					}
					if(activeMin < activeLocY)
					{
						activeMin = activeLocY;
						activeMinIndex = EnableObject[i].index;
					}
				}
				else
				{
					DisableScrollObject(i);
					// DisableScrollObject removes entry i from EnableObject and shifts later
					// entries down, so i steps back to avoid skipping one.
					i--;
				}
			}

			if(top < activeMax || activeMin > bottom)
			{
				// Band edges become data indices by dividing by the gap: top -52.5 and bottom
				// 552.5 with gap 105 give indices 0 to 5.
				var topIdx		= Mathf.Max(0, (int)(top/ScrollItemGap));
				var bottomIdx	= (int)(bottom/ScrollItemGap);
				for(var i = topIdx; i <= bottomIdx; i++)
				{
					if(activeMaxIndex <= i && i <= activeMinIndex) continue;
					SetScrollObject(i);
				}
			}
		}
		protected void ResetScrollItem()
		{
			ClearScrollObject();
			ResetScrollPosition();

			var widget = ScrollRoot.GetChild(0).GetComponent<UIWidget>();
			// The content widget spans from the first row to the last, e.g. 10 friends with gap
			// 105 give 945, but never less than the view height minus half a gap.
			if(widget != null) widget.height = (int)(ScrollItemGap * (NetworkPlayer.GameFriendsData.Count - 1));
			if(widget.height < ScrollSizeHeight) widget.height = (int)(ScrollSizeHeight - ScrollItemGap * 0.5f);

			var topIdx		= Mathf.Max(0, (int)(ScrollRectTop/ScrollItemGap));
			var bottomIdx	= (int)(ScrollRectBottom/ScrollItemGap);
			for(var i = topIdx; i <= bottomIdx; i++)
			{
				SetScrollObject(i);
			}
		}
		protected void DisableScrollObject(int index)
		{
			EnableObject[index].root.name = string.Format("MsgItem_{0}", EnableObject[index].root.GetInstanceID());
			EnableObject[index].root.SetActive(false);
			DisableObject.Add(EnableObject[index]);
			EnableObject.RemoveAt(index);
		}
		protected void ResetScrollPosition()
		{
			var scroll = GetComponentInChildren<UIScrollView>();
			if(scroll != null) scroll.SetDragAmount(0, 0, false);

			var panel	= ScrollRoot.GetComponent<UIPanel>();
			var loc		= ScrollRootLocation;
			var yValue	= panel.clipOffset.y;

			// Folds the panel's clip offset back into the root position: offset y -300 with root y
			// 300 gives root y 0 and offset 0.
			loc.y += yValue;
			panel.clipOffset -= Vector2.up * yValue;
			ScrollRootLocation = loc;
		}
		protected void ClearScrollObject()
		{
			foreach(var ogg in EnableObject)
			{
				ogg.name = string.Format("MsgItem_{0}", ogg.root.GetInstanceID());
				ogg.root.SetActive(false);
				DisableObject.Add(ogg);
			}
			EnableObject.Clear();
		}
		#endregion

		#region public
		#region Utility

		protected void Clear()
		{
			ClearScrollObject();
		}

		protected void ActiveList()
		{
			if( NetworkPlayer.GameFriendsData == null ||
				NetworkPlayer.GameFriendsData.Count == 0)
			{
				if(isRequestFriendList == false)
					RequestList();
				return;
			}

			ResetScrollItem();
		}
		#endregion

		#region Delegate
		public void onClicked_SendPlayTicket(string name) { }
		public void onClicked_SendCrystal(string name) {}
		public void onClicked_DeleteFriend(string name) {}

		#endregion

		#region Protocol
		/// <summary>
		/// The EventDelegate resolves RequestListSuccess by name, so that method must keep its
		/// name.
		/// </summary>
		protected void RequestList() { FriendMgr.ReqGameFriends(new EventDelegate(this, "RequestListSuccess")); }

		public void RequestListSuccess()
		{
			this.isRequestFriendList = true;
			ActiveList();
		}
		#endregion

		#endregion
	}
}
