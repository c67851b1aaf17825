/*
 * Shows broadcast messages in two ways. A one-line ticker under `AloneRoot` shows one message for
 * `defaultDurationTime` seconds and queues the rest. A popup under `AllRoot` lists the latest 50
 * messages, newest first, in a scroll view that reuses a fixed pool of row objects.
 * `BroadcastMessage` puts each message at the front of the history, then either queues it or shows
 * it at once; `Update` counts the ticker down and pulls the next queued message. Rows move between
 * the `DisableObject` and `EnableObject` pools: `UpdateScrollItemCheck` releases rows that leave
 * the visible band and binds history indexes entering it. `SetBroadcastObject` fills a row by
 * message type, then lays out its parts.
 */
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Archetype;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart.GameHUD
{
    public class HHBroadcast : HHHUDBase
    {
        public GameObject AloneRoot;
        public GameObject AllRoot;

        #region 전체 방송 스크롤 기능 관련 변수
        BroadcastObject AloneObj;
        /// <summary>
        /// Time left on the current ticker message; zero or below means the ticker is free.
        /// </summary>
        protected float DurationTime;

        /// <summary>
        /// FIFO queue of messages waiting for the ticker.
        /// </summary>
        List<BroadcastInfo> BroadcastInfos = new List<BroadcastInfo>();
        /// <summary>
        /// History for the popup, newest at index 0, capped at 50 entries.
        /// </summary>
        List<BroadcastInfo> BroadcastAllInfos = new List<BroadcastInfo>();

        /// <summary>
        /// Row height in HUD units, taken from the first pooled row; it sets both row spacing and
        /// the index-to-height mapping.
        /// </summary>
        float ScrollItemGap = 0f;
        float ScrollSizeHeight = 0f;
        Transform _ScrollRoot = null;
        /// <summary>
        /// Last visible top, used to skip recycling when the scroll has not moved.
        /// </summary>
        float OldScrollRectTop;
        #endregion

        public float defaultDurationTime = 2f;
        
        public class BroadcastInfo
        {
            /// <summary>
            /// Cast to BroadcastType; None or an unknown value leaves the row's previous text but
            /// still activates and repositions it.
            /// </summary>
            public int Type { get; set; }
            public string SystemMsg { get; set; }
            public string UserName { get; set; }
            public int CID { get; set; }
            public string ItemCode { get; set; }
            public int Location { get; set; }
        }

        public enum BroadcastType
        {
            None,
            System,
            Event,
            GM,
            User,
        }

        public class BroadcastObject
        {
            public GameObject root { get; set; }
            public UILabel lblHead { get; set; }
            public UILabel lblTail { get; set; }
            public UISprite sprIcon { get; set; }
            public UISprite sprBackground { get; set; }
            public Vector3 Location
            {
                get { return root != null ? root.transform.localPosition : Vector3.zero; }
                set
                {
                    if (root != null)
                    {
                        root.transform.localPosition = value;
                    }
                }
            }
            /// <summary>
            /// History index the row shows, or -1 while it sits unused in the pool.
            /// </summary>
            public int index { get; set; }
        }

        void Start()
        {
            Init();
        }

        void Update()
        {
            // 전체 방송 스크롤 프레임에 따른 업데이트
            if (DurationTime > 0)
            {
                DurationTime -= Time.deltaTime;
                // This fires only on the frame the timer crosses zero; after that the outer check
                // stays false until a message resets the timer.
                if (DurationTime <= 0)
                {
                    // 남아있는 메시지를 출력없었다면, 비활성화
                    DisplayAlone();
                }
            }

            // 전체 방송 팝업이 열렸을 때에 대해서만
            if (AllRoot != null && AllRoot.activeSelf)
            {
                // 전체 방송의 스크롤을 효율적으로 돌리기위한 Recycle값 체크
                UpdateScrollItemCheck();
            }
        }

        #region 전체 방송 오브젝트 관련 함수
        /// <summary>
        /// Picks out parts by exact child name: lblHead, lblTail, sprIcon and Background. A part
        /// whose child is missing stays null, and the setters below use the parts without null
        /// checks.
        /// </summary>
        protected BroadcastObject GetBroadcastObject(GameObject root)
        {
            // 메시지 묶음 오브젝트를 생성
            BroadcastObject temp = new BroadcastObject();

            // Root정보 입력
            temp.root = root;
            temp.index = -1;

            // 그외 컨텐츠 정보 입력
            UILabel[] labels = root.GetComponentsInChildren<UILabel>();
            for (int i = 0; i < labels.Length; i++)
            {
                if (labels[i].name.Equals("lblHead"))
                {
                    temp.lblHead = labels[i];
                }
                else if (labels[i].name.Equals("lblTail"))
                {
                    temp.lblTail = labels[i];
                }
            }

            UISprite[] sprites = root.GetComponentsInChildren<UISprite>();
            for (int i = 0; i < sprites.Length; i++)
            {
                if (sprites[i].name.Equals("sprIcon"))
                {
                    temp.sprIcon = sprites[i];
                }
                else if (sprites[i].name.Equals("Background"))
                {
                    temp.sprBackground = sprites[i];
                }
            }

            return temp;
        }

        protected void SetBroadcastObject(BroadcastObject target, BroadcastInfo info)
        {
            SetBroadcastObject(target, info, false);
        }

        protected void SetBroadcastObject(BroadcastObject target, BroadcastInfo info, bool isAlone)
        {
            // HACK: 메시지가 변경되면, BroadcastObject에 대한 내용이 변경되므로, 활성화해준다.
            target.root.SetActive(true);

            switch((BroadcastType)info.Type
                )
            {
                case BroadcastType.System:
                    SetBroadcastObject_System(target, info);
                    break;
                case BroadcastType.Event:
                    SetBroadcastObject_Event(target, info);
                    break;
                case BroadcastType.GM:
                    SetBroadcastObject_GM(target, info);
                    break;
                case BroadcastType.User:
                    SetBroadcastObject_User(target, info);
                    break;
            }

            // 메시지 변경 이후 위치 변경
            SetBroadcastObject_Position(target, isAlone);
        }

        protected void SetBroadcastObject_System(BroadcastObject target, BroadcastInfo info)
        {
            target.lblHead.text = string.Empty;
            target.sprIcon.spriteName = "BroadcastType_System";
            target.lblTail.text = info.SystemMsg; 
        }

        protected void SetBroadcastObject_Event(BroadcastObject target, BroadcastInfo info)
        {
            target.lblHead.text = string.Empty;
            target.sprIcon.spriteName = "BroadcastType_Event";
            target.lblTail.text = info.SystemMsg;
        }

        protected void SetBroadcastObject_GM(BroadcastObject target, BroadcastInfo info)
        {
            target.lblHead.text = string.Empty;
            target.sprIcon.spriteName = "BroadcastType_GM";
            target.lblTail.text = info.SystemMsg;
        }

        protected void SetBroadcastObject_User(BroadcastObject target, BroadcastInfo info)
        {
            // The head names the user in colour markup; other types leave the head empty.
            target.lblHead.text = string.Format("[6644FF]{0}[-]님이 ", info.UserName);
            target.sprIcon.spriteName = "Star";

            #region 캐릭터 한글 이름 + 성급 문자열 얻기
            string CharName = string.Empty;
            int CharGrade = 0;
            
            // With CID 0 the name stays empty and the grade stays 0.
            if(info.CID != 0)
            {
                CharName = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextCharacterName(info.CID);
                HHCharacterInfoArchetype CharInfo = ArchetypeDataMgr.GetCharacterInfoArchetype(info.CID);
                // The tail shows the character's grade after "x", then its localized name.
                CharGrade = CharInfo.Grade;
            }
            #endregion

            target.lblTail.text = string.Format("x{0} [FF4F3D]{1}[-]을(를) [3BFFDF]상점[-]에서 획득하였습니다.", CharGrade, CharName);
        }

        protected void SetBroadcastObject_Position(BroadcastObject target, bool isAlone)
        {
            // 컨텐츠 길이에 따라 정리
            target.lblHead.MakePixelPerfect();
            target.lblTail.MakePixelPerfect();
            target.sprIcon.MakePixelPerfect();

            // 기본 세팅
            if (isAlone)
            {
                // The ticker is right-aligned on the tail: the icon goes tail width + 10 to its
                // left, and the head icon width + 10 further left.
                target.sprIcon.transform.localPosition = target.lblTail.transform.localPosition
                                                       - ((Vector3.right) * (target.lblTail.width + 10));
                
                target.lblHead.transform.localPosition = target.sprIcon.transform.localPosition
                                                       - ((Vector3.right) * (target.sprIcon.width + 10));

                // The background spans from its own x to the head's x, plus the head width when
                // the head has text, plus 9. Background at -400 with a head at -250 and 80 wide
                // gives 239.
                target.sprBackground.width  = Mathf.Abs((int)target.lblHead.transform.localPosition.x - (int)target.sprBackground.transform.localPosition.x)
                                            + (string.IsNullOrEmpty(target.lblHead.text) ? 0 : target.lblHead.width)
                                            + 9;
            }
            else
            {
                // 컨텐츠 사이 간격을 10으로 조정
                target.sprIcon.transform.localPosition = target.lblHead.transform.localPosition
                                                       + ((Vector3.right) * (string.IsNullOrEmpty(target.lblHead.text) ? 0 : (target.lblHead.width + 10)));
                
                target.lblTail.transform.localPosition = target.sprIcon.transform.localPosition
                                                       + ((Vector3.right) * (target.sprIcon.width + 10));
            }
        }
        #endregion

        #region 브로드 캐스트 기본 작업
        protected void Init()
        {
            // 기본버튼 초기화 (전체버튼, 나가기버튼)
            InitButton();

            // 메시지 한개짜리 오브젝트 초기화
            InitAlone();

            // 전체방송 오브젝트 초기화 
            InitAllPopup();
        }

        protected void InitButton()
        {
            UIButton[] btns = GetComponentsInChildren<UIButton>();
            for (int i = 0; i < btns.Length; i++)
            {
                if (btns[i].name.Equals("btnAll"))
                {
                    btns[i].onClick.Add(new EventDelegate(this, "onClicked_All"));

                    // 좌표 잡아주기
                    Vector3 v = HudCtrl.AlignPosition(ALIGN_TYPE.LEFT_TOP) - this.transform.localPosition;
                    // The All button is moved to the HUD's top-left corner in this object's space,
                    // 5 units in and level with 5 below the ticker if there is one.
                    v.x += 5;

                    if (AloneRoot != null)
                    {
                        v.y = AloneRoot.transform.localPosition.y - 5;
                    }
                    else
                    {
                        v.y = btns[i].transform.localPosition.y;
                    }

                    btns[i].transform.localPosition = v;
                }
                else if (btns[i].name.Equals("btnExit"))
                {
                    btns[i].onClick.Add(new EventDelegate(this, "onClicked_Exit"));
                }
            }
        }

        protected void InitAlone()
        {
            if (AloneRoot == null)
            {
                return;
            }

            // 메세지 묶음 오브젝트 길이 취합
            AloneObj = GetBroadcastObject(AloneRoot);

            // 시작시 비활성화시킴
            AloneRoot.SetActive(false);
        }
         
        protected void InitAllPopup()
        {
            if (AllRoot == null)
            {
                return;
            }

            // 좌표 잡아주기
            Vector3 v = transform.localPosition;
            // Offsets AllRoot by the negation of this object's local position; if AllRoot is a
            // direct child, this puts it at the parent's origin.
            v.x = -v.x;
            v.y = -v.y;

            AllRoot.transform.localPosition = v;

            // 스크롤리스트 초기화
            InitScrollList();

            // 전체 이벤트 캐칭
            UIEventTrigger AllTrigger = AllRoot.GetComponentInChildren<UIEventTrigger>();
            if (AllTrigger != null)
            {
                // Clicking anywhere on the popup's trigger closes it through the same handler as
                // btnExit.
                AllTrigger.onClick.Add(new EventDelegate(this, "onClicked_Exit"));
            }

            // 시작시 비활성화시킴
            AllRoot.SetActive(false);
        }
        #endregion
        
        #region 버튼 이벤트
        public void onClicked_All()
        {
            OpenPopup_All();
        }

        public void onClicked_Exit()
        {
            AllRoot.SetActive(false);
        }
        #endregion

        #region 브로드 캐스트
        public void BroadcastMessage(BroadcastInfo info)
        {
            // Newest first; the 51st entry drops the oldest.
            BroadcastAllInfos.Insert(0, info);

            if (BroadcastAllInfos.Count > 50)
            {
                BroadcastAllInfos.RemoveAt(BroadcastAllInfos.Count - 1);
            }

            if (DurationTime > 0)
            {
                // A busy ticker queues the message only while the popup is closed. With the popup
                // open, the message replaces the ticker text at once and the list is rebuilt.
                if (AllRoot == null || !AllRoot.activeSelf)
                {
                    BroadcastInfos.Add(info);
                    return;
                }
            }

            DisplayAlone(info);

            if (AllRoot != null && AllRoot.activeSelf)
            {
                RefreshCharScroll();
            }
        }

        protected void DisplayAlone()
        {
            if (BroadcastInfos.Count == 0)
            {
                // An empty queue hides the ticker, which keeps DurationTime at or below zero until
                // the next message.
                AloneObj.root.SetActive(false);
                return;
            }

            // Shows the oldest queued message and restarts the timer, so queued messages appear in
            // arrival order.
            SetBroadcastObject(AloneObj, BroadcastInfos[0], true);
            BroadcastInfos.RemoveAt(0);
            DurationTime = defaultDurationTime;
        }

        protected void DisplayAlone(BroadcastInfo info)
        {
            SetBroadcastObject(AloneObj, info, true);
            DurationTime = defaultDurationTime;
        }
        #endregion

        #region 전체 방송 스크롤 기능
        protected void OpenPopup_All()
        {
            if (AllRoot != null && AllRoot.activeSelf)
            {
                return;
            }

            AllRoot.SetActive(true);
            // Rebuilds the list from the top each time the popup opens.
            ResetScrollItem();
        }

        protected void InitScrollList()
        {
            UIPanel[] panels = GetComponentsInChildren<UIPanel>();
            for (int i = 0; i < panels.Length; i++)
            {
                // If several panels match, ScrollRoot ends on the last, but rows are pooled from
                // every match.
                if (panels[i].name.Contains("ScrollList"))
                {
                    ScrollRoot = panels[i].transform;
                    ScrollSizeHeight = panels[i].GetViewSize().y;
                    InitScrollItem(panels[i].transform.GetChild(0));
                }
            }
        }

        protected void InitScrollItem(Transform root)
        {
            for (int i = 0, iCount = root.childCount; i < iCount; i++)
            {
                var temp = root.GetChild(i);
                var broadcastObj = GetBroadcastObject(temp.gameObject);
                broadcastObj.root.SetActive(false);
                // The pool size is fixed by the template's child count, and SetScrollObject stops
                // when the pool is empty.
                DisableObject.Add(broadcastObj);
                // Only the first row with a nonzero height sets the gap.
                if (ScrollItemGap == 0)
                {
                    ScrollItemGap = broadcastObj.root.GetComponent<UIWidget>().height;
                }
            }
        }

        Transform ScrollRoot
        {
            get
            {
                if (_ScrollRoot == null)
                {
                    UIPanel[] panels = GetComponentsInChildren<UIPanel>();
                    for (int i = 0; i < panels.Length; i++)
                    {
                        // The lazy lookup matches any panel name containing "List"; the last match
                        // wins.
                        if (panels[i].name.Contains("List"))
                        {
                            ScrollRoot = panels[i].transform;
                        }
                    }
                }

                return _ScrollRoot;
            }
            set
            {
                _ScrollRoot = value;
            }
        }

        Vector3 ScrollRootLocation
        {
            get { return ScrollRoot.localPosition; }
            set { ScrollRoot.localPosition = value; }
        }

        float ScrollRectTop
        {
            // Converts the scrolled offset to a distance down the list. Root y 100 with gap 40
            // gives top 80.
            get { return Mathf.Abs(ScrollRootLocation.y - ScrollItemGap * 0.5f); }
        }

        float ScrollRectBottom
        {
            // With top 80, a view height of 400 and gap 40, the bottom is 500.
            get { return ScrollRectTop + ScrollSizeHeight + ScrollItemGap * 0.5f; }
        }

        List<BroadcastObject> EnableObject = new List<BroadcastObject>();
        List<BroadcastObject> DisableObject = new List<BroadcastObject>();
        
        protected void SetScrollObject(int index)
        {
            // Indexes past the end of the history are ignored.
            if (BroadcastAllInfos.Count <= index)
            {
                return;
            }

            // Takes any free row; once the pool is empty, further indexes stay unbound.
            var temp = DisableObject.FirstOrDefaultExt();

            if (temp == null)
            {
                return;
            }

            DisableObject.Remove(temp);
            EnableObject.Add(temp);
            
            // Row index maps to y = -index * gap; with gap 40, row 3 sits at y -120.
            temp.Location = (Vector3.down) * (index * ScrollItemGap);
            temp.index = index;

            SetBroadcastObject(temp, BroadcastAllInfos[index]);
        }

        protected void UpdateScrollItemCheck()
        {
            if (OldScrollRectTop == ScrollRectTop)
            {
                // 스크롤 위치의 변화가 없다면, Check하지 않음
                return;
            }
            
            OldScrollRectTop = ScrollRectTop;
            
            float _rectBottom = ScrollRectBottom;
            
            float maxValue = float.MaxValue;
            float minValue = float.MinValue;
            int maxIndex = 0;
            int minIndex = 0;
            for (int i = 0; i < EnableObject.Count; i++)
            {                
                // Row i sits at |y| = i * gap, so |y| is compared directly with the top and bottom
                // distances.
                float _targetY = Mathf.Abs(EnableObject[i].Location.y);

                // A row is kept only if it lies strictly between top and bottom. The smallest kept
                // |y| and its index go to maxValue/maxIndex, and the largest go to
                // minValue/minIndex.
                if (OldScrollRectTop < _targetY && _targetY < _rectBottom)
                {
                    if (maxValue > _targetY)
                    {
                        maxValue = _targetY;
                        maxIndex = EnableObject[i].index;
                    }

                    if (minValue < _targetY)
                    {
                        minValue = _targetY;
                        minIndex =EnableObject[i].index;
                    }

                    continue;
                }

                DisableScrollObject(i);
                // DisableScrollObject removes entry i and shifts later entries down, so i is
                // stepped back to visit the shifted entry.
                i--;
            }

            if (OldScrollRectTop < maxValue || minValue > _rectBottom)
            {
                // This refills from top/gap to bottom/gap: with top 80, bottom 500 and gap 40,
                // indexes 2 through 12. It skips indexes from maxIndex through minIndex inclusive.
                int _start = Mathf.Max(0, (int)(OldScrollRectTop / ScrollItemGap));
                int _end = (int)(_rectBottom / ScrollItemGap);
                
                for (int i = _start; i <= _end; i++)
                {
                    if ((maxIndex <= i && i <= minIndex))
                    {
                        continue;
                    }

                    SetScrollObject(i);
                }

            }
        }

        /// <summary>
        /// Rebuilds the visible rows at the current scroll position, as when a message arrives with
        /// the popup open.
        /// </summary>
        protected void RefreshCharScroll()
        {
            // NOTE: 갱신 전에 기존 내용을 비워둠
            ClearScrollObject();

            if (BroadcastAllInfos == null)
            {
                return;
            }

            // NOTE: 스크롤의 높이를 조절해야한다.
            UIWidget scroll = ScrollRoot.GetChild(0).GetComponent<UIWidget>();

            if (scroll != null)
            {
                // The content height follows the history: gap 40 with 50 messages gives 1980.
                scroll.height = (int)((ScrollItemGap * BroadcastAllInfos.Count) - (ScrollItemGap * 0.5f));
            }

            if (scroll.height < ScrollSizeHeight)
            {
                // It is never shorter than the view minus half a gap; with 5 messages and a 400
                // view it becomes 380, not 180.
                scroll.height = (int)(ScrollSizeHeight - (ScrollItemGap * 0.5f));
            }
            
            OldScrollRectTop = ScrollRectTop;
            float _rectBottom = ScrollRectBottom;

            int _start = Mathf.Max(0, (int)(ScrollRectTop / ScrollItemGap));
            int _end = (int)(_rectBottom / ScrollItemGap);

            for (int i = _start; i <= _end; i++)
            {
                SetScrollObject(i);
            }
        }

        /// <summary>
        /// Like RefreshCharScroll, but scrolls back to the start first, so the first rows bound are
        /// the newest.
        /// </summary>
        protected void ResetScrollItem()
        {
            // NOTE: 갱신 전에 기존 내용을 비워둠
            ClearScrollObject();

            // NOTE: 스크롤박스를 원점에 위치시킴
            ResetScrollPosition();

            // NOTE: 들어온 내용이 없다면 갱신 안함
            if (BroadcastAllInfos == null)
            {
                return;
            }

            // NOTE: 스크롤의 높이를 조절해야한다.
            UIWidget scroll = ScrollRoot.GetChild(0).GetComponent<UIWidget>();

            if (scroll != null)
            {                
                scroll.height = (int)((ScrollItemGap * BroadcastAllInfos.Count) - (ScrollItemGap * 0.5f));
            }
            
            if (scroll.height < ScrollSizeHeight)
            {
                scroll.height = (int)(ScrollSizeHeight - (ScrollItemGap * 0.5f));
            }
            
            OldScrollRectTop = ScrollRectTop;
            float _rectBottom = ScrollRectBottom;

            int _start = Mathf.Max(0, (int)(ScrollRectTop / ScrollItemGap));
            int _end = (int)(_rectBottom / ScrollItemGap);

            for (int i = _start; i <= _end; i++)
            {
                SetScrollObject(i);
            }
        }

        /// <summary>
        /// index is a position in EnableObject, not a history index.
        /// </summary>
        protected void DisableScrollObject(int index)
        {
            // 아이템을 뺀다.
            EnableObject[index].root.SetActive(false);
            
            // index값 초기화
            EnableObject[index].index = -1;
            DisableObject.Add(EnableObject[index]);
            EnableObject.RemoveAt(index);
        }

        // NOTE: 스크롤뷰가 드래그 될 때에만 호출 바람
        protected void ResetScrollPosition()
        {
            UIScrollView ScrollView = GetComponentInChildren<UIScrollView>();
            if (ScrollView != null)
            {
                // The scroll view is moved to its start without animation.
                ScrollView.SetDragAmount(0, 0, false);
            }

            UIPanel panel = ScrollRoot.GetComponent<UIPanel>();
            Vector3 v = ScrollRootLocation;
            float f = panel.clipOffset.y;
            v.y += f;
            // Folds the panel's clip offset back into the root position: root y 120 with clip y
            // -120 becomes root 0 with clip 0.
            panel.clipOffset -= Vector2.up * f;
            ScrollRootLocation = v;
        }
        
        protected void ClearScrollObject()
        {
            for (int i = 0; i < EnableObject.Count; i++)
            {
                // 아이템을 뺀다.
                EnableObject[i].root.SetActive(false);
                
                // index값 초기화
                EnableObject[i].index = -1;
                DisableObject.Add(EnableObject[i]);
            }

            // The active list is emptied after the loop so the loop can index it while moving rows
            // back to the pool.
            EnableObject.Clear();
        }
        #endregion
    }
}
