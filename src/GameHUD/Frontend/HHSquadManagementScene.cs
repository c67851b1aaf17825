/*
 * Shows a virtualised grid of playable characters. Owned characters come from
 * NetworkPlayer.OwnedCharacter, and unowned serviceable ones are built from archetypes and show
 * soul-stone progress. SetOwnedCharClientInfo builds and sorts OwnedCharSortList. The scroll code
 * splits that list into lines of CharChildCount cells and binds only the lines in the visible
 * range, moving pooled line objects between CharEnableObject and CharDisableObject. Update polls
 * the scroll position and rebinds when it moves. A click opens the character info popup for an
 * owned character or the soul-stone popup for an unowned one, and closing either popup rebuilds
 * the list and the grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.UnityCommon;
using Telnolor.HiddenHeart.Archetype;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>
    /// 분대 관리 UI 제어.
	/// </summary>
	public class HHSquadManagementScene : HHFrontendBase
	{
		public delegate void VoidDelegate();

        /// <summary>
        /// A grid cell that adds a frame, a progress bar with its label, a button and an upgrade
        /// check marker to the helper's character widgets.
        /// </summary>
        public class PossessCharObject : HHGameHUDHelper.CharacterObject
        {
			public UISprite Frame;

			public UIProgressBar Progress;
			public UILabel lblProgress;

			public UIButton button;
			
			public GameObject CheckObj;

            public PossessCharObject()
            {
            }

            /// <summary>
            /// Copies only the base widget references. Frame, Progress, lblProgress, button and
            /// CheckObj stay null until InitCharItem fills them.
            /// </summary>
            public PossessCharObject(HHGameHUDHelper.CharacterObject obj)
            {
                root = obj.root;

                this.Portrait = obj.Portrait;

                this.Attribute = obj.Attribute;

                this.Name = obj.Name;

                this.Level = obj.Level;

                RankRoot = obj.RankRoot;
                
                Class = obj.Class;
            }
        }

        /// <summary>
        /// arg is the cell root that InitCharItem registers. The CID is read from its name with
        /// ToIntegerEx, and SetCharScrollObject names bound cells "CharInfo_{CID}".
        /// </summary>
        public void OnClicked_Character(object arg)
        {
			GameObject charObj = (GameObject) arg;		
            if (charObj == null)
            {
                return;
            }

            int cid = charObj.name.ToIntegerEx();
            // The loop does not stop at the first match, so every entry with this CID opens a
            // popup. A non-zero OwnedCharInfoIdx means the character is owned, and 0 means it is
            // one of the synthesised unowned entries.
            for (int ii = 0, endOwnedSortList = OwnedCharSortList.Count; ii < endOwnedSortList; ++ii)
            {
                if (OwnedCharSortList[ii].CID == cid)
                {
                    if (OwnedCharSortList[ii].OwnedCharInfoIdx != 0)
                        OpenCaracterInfoPopup(OwnedCharSortList[ii].OwnedCharInfoIdx);
                    else
                        OpenSoulStonePopup(cid);
                }
            }
        }

        /// <summary>
        /// arg is unboxed directly as an int CID.
        /// </summary>
        public void OnClicked_DisableCharacter(object arg)
        {
			OpenSoulStonePopup (( int)arg);
		}

		/// <summary>
		/// The frame and gauge sprites are swapped per cell depending on whether the character is
		/// owned.
		/// </summary>
		const string CharFrameSprite			= "CharacterFrame";
		const string DisableCharFrameSprite		= "CharacterFrame2";
		const string ExpProgressSprite			= "Gauge001FG";
		const string SoulStoneProgressSprite	= "Gauge001FG_1";

		//전체 보유한 영웅 수
		public UILabel PossessCount;
		/// <summary>
		/// Owned characters first, then unowned serviceable ones, sorted by
		/// LevelDescendingComparer. A character's position decides its cell: line = index /
		/// CharChildCount, column = index % CharChildCount.
		/// </summary>
		protected List<OwnedCharInfo> OwnedCharSortList = new List<OwnedCharInfo>();

		/// <summary>
		/// Pixel height of one grid line. It is read from the container widget before
		/// RefreshCharScroll or ResetCharScrollItem resizes it, so the container must be one line
		/// tall at that point.
		/// </summary>
		float CharScrollItemGap = 0;
		/// <summary>
		/// Height of the scroll panel's view, used to find the last visible line.
		/// </summary>
		float CharScrollSizeHeight = 0;
		/// <summary>
		/// Cells per line. It is set from the child count of the last line template in
		/// InitCharItem.
		/// </summary>
		int CharChildCount = 0;

		Texture texEmpty = null;
		public Transform CharScrollRoot;
		/// <summary>
		/// Every line object is in exactly one of these two lists: bound to a data line, or idle in
		/// the pool.
		/// </summary>
		List<CharLineObject> CharEnableObject = new List<CharLineObject>();
		List<CharLineObject> CharDisableObject = new List<CharLineObject>();
		/// <summary>
		/// The last scroll top that was processed, which lets Update skip work when nothing has
		/// moved.
		/// </summary>
		float OldCharScrollRectTop = 0;

		public Material matDefaultPortrait;
		public Material matSepiaPortrait;

		UIScrollView scrollView;
		UIPanel scrollPanel;
		
		public GameObject _CharInfoPopupPrefab;
		public GameObject SoulStonePopupPrefab;
		/////////////////////////////////////////////////////////////////////////////////////////////////
        public static int SoulStonePopup_SelectCID = 0;

		void Start()
		{
			// The indicator spans all of the synchronous setup below. The order matters: the list
			// must exist, and InitScrollList must set the sizes and pool, before the grid is
			// bound.
			FBLoadingIndicator.instance.Play();

			SetOwnedCharClientInfo();
			InitScrollList();
			ResetCharScrollItem();
            SetPossessCount();
			
            // A non-zero static CID reopens that character's popup as soon as the scene opens.
            // This method does not clear the value.
            if (SoulStonePopup_SelectCID != 0)
            {

                for (int ii = 0, endOwnedCharSortList = OwnedCharSortList.Count; ii < endOwnedCharSortList; ++ii)
                {
                    if (OwnedCharSortList[ii].CID == SoulStonePopup_SelectCID)
                    {
                        if (OwnedCharSortList[ii].OwnedCharInfoIdx != 0)
                            OpenCaracterInfoPopup(OwnedCharSortList[ii].OwnedCharInfoIdx);
                        else
                            OpenSoulStonePopup(SoulStonePopup_SelectCID);

						break;
                    }               
                }
			
                
            }
            
			FBLoadingIndicator.instance.Stop();
			
			// The flag is set before playback, so the help video plays automatically only on the
			// first visit.
			if( !HHPlayerSetting.instance.bWatchHelpVideo_SquadManagementScene )
			{
				HHPlayerSetting.instance.bWatchHelpVideo_SquadManagementScene = true;
				OnClicked_WatchHelpVideo();
			}
		}

		void Update()
		{
			// Runs every frame but returns early unless the scroll top has changed.
			UpdateCharScrollItem();
		}
		
		//보유 영웅수
        protected void SetPossessCount()
        {
            if (PossessCount == null)
                return;

            // With 12 owned characters out of 40 listed, this shows "<text>  12/40".
            HHLocalizedTextArchetype text = ArchetypeDataMgr.GetLocalizedText("OWNED_CHARACTER_COUNT");
            if (text != null)
                PossessCount.text = string.Format("{0}  {1}/{2}", text.TextValue, NetworkPlayer.OwnedCharacter.Count, OwnedCharSortList.Count);
            else
                PossessCount.text = string.Format("{0}/{1}", NetworkPlayer.OwnedCharacter.Count, OwnedCharSortList.Count);
		}

		protected virtual void SetOwnedCharClientInfo()
		{
		    // The list is rebuilt from scratch, so repeated calls after a popup closes do not
		    // duplicate entries.
		    OwnedCharSortList.Clear();

		    int endOwned = NetworkPlayer.OwnedCharacter.Count;
		    for (int ii = 0; ii < endOwned; ++ii)
		        OwnedCharSortList.Add(NetworkPlayer.OwnedCharacter[ii]);

		    //소지하지 못한 캐릭터 정보.
		    List<HHCharacterInfoArchetype> charArch = ArchetypeDataMgr.GetCharacterInfoArchetype(CharacterType.Normal);
		    endOwned = charArch.Count;
		    for (int ii = 0; ii < endOwned; ++ii)
		    {
		        CYRATIA.Unity.Client.HHProtocol.OwnedCharInfo findCharInfo = OwnedCharSortList.GetOwnedCharByCID(charArch[ii].CID);
		        // Only archetypes with no owned entry and IsService == 1 are added as unowned
		        // entries.
		        if (findCharInfo == null && charArch[ii].IsService == 1)
		        {
		            OwnedCharInfo info = new OwnedCharInfo();
		            info.Class = charArch[ii].Class;
		            info.CID = charArch[ii].CID;

		            // Grade 1 promotion data gives the soul stones needed to obtain the character,
		            // and Level doubles as the sort key. With Soul_Count 30: 30 or more stones
		            // gives int.MaxValue, 0 stones gives int.MinValue, and 12 stones leaves Level
		            // at its default.
		            cgt_CharacterPromotionInfo promotionInfo = ArchetypeDataMgr.GetCharacterPromotionInfoCID(info.CID, 1);
		            if (promotionInfo != null)
		            {
		                OwnedInventoryItemInfo item = NetworkPlayer.OwnedInventoryItems.FindItem(promotionInfo.Soul_EID);

		                int stone = item != null ? item.Count : 0;
		                if (stone >= promotionInfo.Soul_Count)
		                    info.Level = int.MaxValue;  //0점: 진화가능 영웅.
		                else if (stone == 0)
		                    info.Level = int.MinValue;  //0점: 미보유 영웅을 바닥으로.
		            }

		            OwnedCharSortList.Add(info);
		        }
            }
            System.Collections.Generic.IComparer<OwnedCharInfo> comparer = new LevelDescendingComparer();
            OwnedCharSortList.Sort(comparer);
		}
		
		//팝업으로 상세 창을 부른다.
        //캐릭터 상세 정보.
        protected void OpenCaracterInfoPopup(long OwnedCharInfoIdx)
		{
            // Only one character popup can be open at a time.
            if (null == HHCharacterInfoPopup.instance)
            {
                if (_CharInfoPopupPrefab == null)
                    return;

                if (OwnedCharInfoIdx == 0)
                    return;

                // Init is called on the static instance right after AddChild, so the instance must
                // be set when the prefab is created.
                NGUITools.AddChild(gameObject, _CharInfoPopupPrefab);

                // When the popup closes, this delegate rebuilds the list and grid.
                HHCharacterInfoPopup.ClosedCharacterInfoPopupDelegate = new VoidDelegate(ClosedPopupDelegate);
                HHCharacterInfoPopup.instance.Init(OwnedCharInfoIdx);
            }
		}


        //유니크 영웅(0 레벨 미보유 영웅)
        private void OpenSoulStonePopup(int CID)
        {
            // Nothing opens if the prefab is missing, the CID is not positive, or a soul-stone
            // popup is already open.
            if (SoulStonePopupPrefab == null || CID <= 0 || null != HHSoulStonePopup.instance)
                return;
            
            // Navigation data supplies the soul item code. Without it no popup is shown.
            cgt_ItemNavigationInfo itemNavigtaion = ArchetypeDataMgr.GetItemNavigationInfo(CID);
            if (itemNavigtaion == null)
            {
                return;
            }

            NGUITools.AddChild(gameObject, SoulStonePopupPrefab);
            HHSoulStonePopup.ClosedSoulStonePopupDelegate = new VoidDelegate(ClosedPopupDelegate);
            HHSoulStonePopup.instance.ItemCode = itemNavigtaion.Soul_EID;
            OwnedInventoryItemInfo info = NetworkPlayer.OwnedInventoryItems.FindItem(itemNavigtaion.Soul_EID);
            // The popup gets the player's current stone count, or 0 if the item is not in the
            // inventory.
            HHSoulStonePopup.instance.OwnedItemCount = info != null ? info.Count : 0;
		}

		/// <summary>
		/// Refreshes at the current scroll position instead of resetting it, because ownership,
		/// levels or stone counts may have changed while the popup was open.
		/// </summary>
		protected void ClosedPopupDelegate()
		{
			SetOwnedCharClientInfo();
			RefreshCharScroll();
            SetPossessCount();
		}


		/////////////////////////////////////////////////////////////////////////////////////////////////////////////
		/// UI(List Profile) 관련 함수.

		protected void InitScrollList()
		{
			// This must run before any other scroll method, because it creates the line pool and
			// sets CharChildCount, CharScrollItemGap and CharScrollSizeHeight.
			if( CharScrollRoot == null ) return;
		    if (scrollPanel == null)
		        scrollPanel = CharScrollRoot.GetComponent<UIPanel>();

		    CharScrollSizeHeight = scrollPanel.GetViewSize().y;
		    // Each child of the container is a line template, and InitCharItem turns each one into
		    // a pooled line.
		    InitCharItem(CharScrollRoot.transform.GetChild(0));
		    CharScrollItemGap = CharScrollRoot.transform.GetChild(0).GetComponent<UIWidget>().height;
			return;
		}
        private Vector3 CharScrollRootLocation
        {
            get
            {
                return CharScrollRoot.localPosition;
            }
            set
            {
                CharScrollRoot.localPosition = value;
            }
        }

        private float CharScrollRectTop
        {
            get
            {
                return CharScrollRootLocation.y;
            }
        }

        private float CharScrollRectBottom
        {
            get
            {
                return CharScrollRectTop + CharScrollSizeHeight;
            }
        }

		/// <summary>
		/// Every cell gets its click handler once, here, and starts inactive. Every line then goes
		/// into the idle pool.
		/// </summary>
		protected void InitCharItem(Transform root)
		{
            for (int ii = 0, end = root.childCount; ii < end; ++ii)
			{
                Transform line = root.GetChild(ii);
                CharChildCount = line.childCount;

                CharLineObject lineObject = new CharLineObject();
                lineObject.root = line.gameObject;
                lineObject.CharObjects = new PossessCharObject[CharChildCount];
                for (int jj = 0; jj < CharChildCount; ++jj)
                {
					PossessCharObject charObj = new PossessCharObject(line.GetChild(jj).gameObject.GetCharacterObject());

					charObj.Frame = charObj.root.GetComponent<UISprite>();
					charObj.button = charObj.root.GetComponent<UIButton>();
                    // The cell's root object is passed back as the click argument, which
                    // OnClicked_Character reads the CID from.
                    charObj.button.onClick.AddDelegateExt(OnClicked_Character, charObj.root);
					
                    Transform check = charObj.root.transform.FindObjectByName("Check");
					if( check != null ) charObj.CheckObj = check.gameObject;
					
					charObj.Progress = charObj.root.GetComponentInChildren<UIProgressBar>();
                    if (charObj.Progress != null)
                    {
						charObj.lblProgress = charObj.Progress.GetComponentInChildren<UILabel>();
					}

                    lineObject.CharObjects[jj] = charObj;

                    //active false
                    charObj.root.SetActive(false);
                }
                CharDisableObject.Add(lineObject);
            }
		}

        protected void SetCharScrollObject(int line)
		{
		    int index = line * CharChildCount;
		    if (OwnedCharSortList.Count <= index)
                return;

            for (int ii = 0, end = CharEnableObject.Count; ii < end; ++ii)
            {
                if (CharEnableObject[ii].line == line)
                    return;
            }

            CharLineObject lineObj = CharDisableObject.FirstOrDefaultExt();
		    if (lineObj == null)
                return;

		    lineObj.line = line;
		    lineObj.root.SetActive(true);
		    CharDisableObject.Remove(lineObj);
		    CharEnableObject.Add(lineObj);
		    lineObj.Location = Vector3.down * (line * CharScrollItemGap);

            for (int jj = 0, size = lineObj.CharObjects.Length; jj < size; ++jj)
            {
                if (OwnedCharSortList.Count <= index + jj)
                    continue;

                PossessCharObject charObj = lineObj.CharObjects[jj];
                charObj.root.SetActive(true);

                OwnedCharInfo info = OwnedCharSortList[index + jj];

                HHGameHUDHelper.CharacterObject characterObj = charObj;
                HHGameHUDHelper.SetCharacterObject(info.CID, info.Level, info.Grade, ref characterObj, false);

                if (info.OwnedCharInfoIdx == 0)
                {
                    //미보유 영웅.
                    characterObj.Portrait.material = matSepiaPortrait;
                    (charObj.Progress.foregroundWidget as UISprite).spriteName = SoulStoneProgressSprite;
                    // Progress is measured toward the next grade's stone count: 12 stones of 30
                    // gives a bar value of 0.4 and the label "12 / 30".
                    cgt_CharacterPromotionInfo promotionInfo = ArchetypeDataMgr.GetCharacterPromotionInfoCID(info.CID, info.Grade + 1);
                    if (promotionInfo != null)
                    {
                        OwnedInventoryItemInfo item = NetworkPlayer.OwnedInventoryItems.FindItem(promotionInfo.Soul_EID);
                        int stone = item != null ? item.Count : 0;
                        charObj.Progress.value = (float)stone / (float)promotionInfo.Soul_Count;
                        charObj.lblProgress.text = string.Format("{0} / {1}", stone, promotionInfo.Soul_Count);
                    }
                    else
                    {
                        charObj.Progress.value = 0;
                        charObj.lblProgress.text = string.Empty;
                    }

                    charObj.Frame.spriteName = DisableCharFrameSprite;
                    charObj.button.normalSprite = DisableCharFrameSprite;
                }
                else
                {
                    //보유 영웅.
                    characterObj.Portrait.material = matDefaultPortrait;
                    float lvExp = ArchetypeDataMgr.GetCharacterLevelExp(info.Level);
                    // A level-exp value of -1 shows a full bar. Otherwise 450 EXP of 1000 gives
                    // 0.45 and the label "45%".
                    float exp = (lvExp == -1 ? 1 : (info.EXP / lvExp));
                    (charObj.Progress.foregroundWidget as UISprite).spriteName = ExpProgressSprite;
                    charObj.Progress.value = exp;
                    charObj.lblProgress.text = string.Format("{0:#,##0}%", (int)(exp * 100));

                    charObj.Frame.spriteName = CharFrameSprite;
                    charObj.button.normalSprite = CharFrameSprite;
                }

                //승진 체크.
                if (charObj.CheckObj != null)
                {
					// The check marker shows whether the next grade can be reached, per the
					// helper.
					charObj.CheckObj.SetActive( HHGameHUDHelper.CheckForUpgradeCharacter(info.CID, info.Grade+1) );
				}

                HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[] { characterObj.Level, characterObj.Attribute });
                // The click handler reads the CID back from this name.
                charObj.root.name = string.Format("CharInfo_{0}", info.CID);
            }
		}

		/// <summary>
		/// 스크롤이 유동적으로 움직이기 위해서 체크하는 모듈
		/// </summary>
		protected void UpdateCharScrollItem()
		{
            float top = CharScrollRectTop;
            if (OldCharScrollRectTop == top)
                return;

		    OldCharScrollRectTop = top;

            // These are the first and last visible line indices, using the same arithmetic as the
            // refresh and reset methods.
            int min = Mathf.Max(0, (int)(top / CharScrollItemGap));
            int max = (int)(CharScrollRectBottom / CharScrollItemGap);

            int start = int.MaxValue;
            int end = int.MinValue;

		    // With nothing bound yet, every line in range is bound directly.
		    if (CharEnableObject.Count == 0)
		    {
		        for (int ii = min; ii <= max; ++ii)
		        {
		            SetCharScrollObject(ii);
		        }
		        return;
		    }

            for (int ii = 0; ii < CharEnableObject.Count; ++ii)
            {
                int lineinex = CharEnableObject[ii].line;

                // Rows outside the range go back to the pool. RemoveAt shifts the list, so ii is
                // decremented to recheck the same index.
                if (min > lineinex || lineinex > max)
                {
                    DisableCharScrollObject(ii);
                    
                    --ii;
                    continue;
                }

                if (start > lineinex)
                    start = lineinex;

                if (end < lineinex)
                    end = lineinex;
            }

            // If the bound span does not match the visible span, every line in range is tried.
            // SetCharScrollObject skips lines that are already bound.
            if (min != start || end != max)
            {
                for (int ii = min; ii <= max; ++ii)
                {
                    SetCharScrollObject(ii);
                }
            }
        }

		/// <summary>
		/// 스크롤된 항목에 따라서 바뀌는 캐릭터
		/// </summary>
		protected void RefreshCharScroll()
		{
            ClearCharScrollObject();

			// Rounds up: 17 entries at 5 per line gives 3 + 1 = 4 lines.
			int line = (OwnedCharSortList.Count / CharChildCount) + ((OwnedCharSortList.Count % CharChildCount) == 0 ? 0 : 1);
            UIWidget thisWidget = CharScrollRoot.GetChild(0).GetComponent<UIWidget>();
            if (thisWidget != null)
            {
                // The content is sized to all lines but is never shorter than the view.
                thisWidget.height = (int)(CharScrollItemGap * line);
            }

			if( thisWidget.height < CharScrollSizeHeight )
				thisWidget.height = (int)CharScrollSizeHeight;

            // Records the top so that the next Update does not redo this binding.
            OldCharScrollRectTop = CharScrollRectTop;
            int min = Mathf.Max(0, (int)(OldCharScrollRectTop / CharScrollItemGap));
            int max = (int)(CharScrollRectBottom / CharScrollItemGap);
            for (int ii = min; ii <= max; ++ii)
            {
                SetCharScrollObject(ii);
            }
		}
		
		/// <summary>
		/// 영웅 슬럿의 정보를 모두 세팅한다.
		/// </summary>
		protected void ResetCharScrollItem()
		{
			// Like RefreshCharScroll, but the scroll position is returned to the top first. Start
			// uses this one.
			ClearCharScrollObject();
            ResetCharScrollPosition();
									
			int line = (OwnedCharSortList.Count / CharChildCount ) + ((OwnedCharSortList.Count%CharChildCount) == 0 ? 0 : 1);
            UIWidget thisWidget = CharScrollRoot.GetChild(0).GetComponent<UIWidget>();
            if (thisWidget != null)
            {
                thisWidget.height = (int)(CharScrollItemGap * line);
            }

			if( thisWidget.height < CharScrollSizeHeight )
				thisWidget.height = (int)CharScrollSizeHeight;
			
		    int min = Mathf.Max(0, (int)(CharScrollRectTop / CharScrollItemGap));
		    int max = (int)(CharScrollRectBottom / CharScrollItemGap);
		    for (int ii = min; ii <= max; ++ii)
		    {
		        SetCharScrollObject(ii);
		    }
		}

		/// <summary>
		/// index is a position in CharEnableObject, not a line number.
		/// </summary>
		protected void DisableCharScrollObject(int index)
        {
            CharEnableObject[index].root.SetActive(false);

            for (int jj = 0, size = CharEnableObject[index].CharObjects.Length; jj < size; ++jj)
            {
                CharEnableObject[index].CharObjects[jj].root.SetActive(false);
            }

            CharDisableObject.Add(CharEnableObject[index]);
            CharEnableObject.RemoveAt(index);
		}
        /// <summary>
        /// 스크롤 뷰를 최상단으로 초기화를 한다.
        /// </summary>
        protected void ResetCharScrollPosition()
        {
			if( scrollView == null )
				scrollView = GetComponentInChildren<UIScrollView>();
			if( scrollView != null )
				scrollView.SetDragAmount(0, 0, false);
			
			if( scrollPanel == null )
				scrollPanel = CharScrollRoot.GetComponent<UIPanel>();
            
            Vector3 location = CharScrollRootLocation;

            float top = scrollPanel.clipOffset.y;
            location.y += top;
            scrollPanel.clipOffset -= Vector2.up * top;
            CharScrollRootLocation = location;
        }

        /// <summary>
        /// Returns every bound row and its cells to the idle pool, inactive.
        /// </summary>
        protected void ClearCharScrollObject()
        {
            foreach (CharLineObject line in CharEnableObject)
            {
				line.root.SetActive(false);

                foreach (PossessCharObject charObj in line.CharObjects)
                {
					charObj.root.SetActive(false);
				}

                CharDisableObject.Add(line);
			}

            CharEnableObject.Clear();
		}

		/// <summary>
		/// A pooled grid row. line is the data line it is currently bound to, and it is meaningful
		/// only while the row is in CharEnableObject.
		/// </summary>
		public class CharLineObject
		{
			public GameObject root;

			public PossessCharObject[] CharObjects;
			public int line;
 
			public Vector3 Location
			{
				get
				{
                    if (root == null)
                        return Vector3.zero;

				    return root.transform.localPosition;
				}
				set
				{
                    if (root == null)
                        return;

                    root.transform.localPosition = value;
				}
			}
		}

        /// <summary>
        /// Completion hook for the help video. It does nothing here, and subclasses may override
        /// it.
        /// </summary>
        protected virtual void PlayVideoFinished(VoxelBusters.NativePlugins.ePlayVideoFinishReason _reason)
		{
		}

		public void OnClicked_WatchHelpVideo()
		{
			// Playback is skipped when the native media library is unavailable.
			if(  NPBinding.MediaLibrary != null )
			{
				NPBinding.MediaLibrary.PlayVideoFromURL(new VoxelBusters.Utility.URL("https://youtu.be/E-F4s0CIltA"), PlayVideoFinished);
			}
		}
	}
}
