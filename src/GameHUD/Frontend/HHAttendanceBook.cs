/*
 * Shows a 28-slot monthly attendance board and lets the player claim today's reward. Start reads
 * the attendance type and monthly count from NetworkPlayer, fills the title and remaining-days
 * labels, and walks the Week and day child widgets to build DayObjects. It then hides the panel
 * and requests the reward list. The response fills each slot's icon and amount and shows the
 * panel. The button sends the claim; on success today's slot is stamped with a scale tween, after
 * which Update counts down about one second and destroys the popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Telnolor.Helper.MiniJson;
using Telnolor.Helper.GameAnalytics;
using Telnolor.HiddenHeart.Archetype;

using static CYRATIA.Unity.Client.HHProtocol;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>
	/// 출석 / 복귀 / 잊지마(보충 보상) 클래스
	/// </summary>
	public class HHAttendanceBook : HHPopupBase
	{
		#region Constants
		/// <summary>
		/// Number of day slots; it sizes DayObjects and is the base for the remaining-days count.
		/// </summary>
		const int MonthAttendanceTotal = 28;
		#endregion

		#region variables
		/// <summary>
		/// Widgets of one day cell, found by InitDay from child names containing "Check", "Icon"
		/// and "Description".
		/// </summary>
		class DayObject
		{
			public GameObject		root;
			public GameObject		checkIcon;
			public UISprite			rewardIcon;
			public UILabel			rewardLabel;
		}

		UILabel							AttendResularlyCount;

		AttendType						AttendType;
		List<AttendRewardItemData>		AttendInfo;
		/// <summary>
		/// Days already attended this month, overwritten in Start before use; it is also the
		/// zero-based slot of today, since earlier slots get checks and the claim stamps
		/// DayObjects[AttendanceDay].
		/// </summary>
		int								AttendanceDay = 9;
		DayObject[]						DayObjects = new DayObject[MonthAttendanceTotal];

		/// <summary>
		/// Values below -5 mean idle; onFinishedTween sets 1, Update closes the popup once it drops
		/// below 0 and resets it to -10.
		/// </summary>
		float							TouchDelay = -10;
		#endregion

        #region Unity Log Cycle
		void Start()
		{
			// Registers with the controller's open popup list; OnDestroy removes the entry.
			if (HudCtrl as HHFrontendController != null)
			{
				(HudCtrl as HHFrontendController).OpenedPopupList.Add(gameObject, true);
			}

			AttendType = (AttendType)NetworkPlayer.AttendInfo.AttendType;
			AttendanceDay = NetworkPlayer.AttendInfo.MonthlyAttendCount;

			InitLabel();
			InitMonth();

			// 리네이밍 대비 이벤트 연결
			UIButton btButton = GetComponentInChildren<UIButton>();
			// The handler is bound by its method name string, so it must keep matching
			// ReqReceiveDailyAttendItem; the first UIButton child found is taken as the claim
			// button.
			btButton.onClick.Add(new EventDelegate(this, "ReqReceiveDailyAttendItem"));
			// Kept hidden until DailyAttendDelegate has filled the rewards.
			UIPanel item = GetComponent<UIPanel>();
			if (item != null)
			{
                item.enabled = false;
			}
			UIEventTrigger OnClickEvent = GetComponentInChildren<UIEventTrigger>();
			if (OnClickEvent != null)
			{
				OnClickEvent.onClick.Add(new EventDelegate(this, "ClosePopup"));
			}

			// Sent after InitMonth so DayObjects exist when the response fills them.
			ReqDailyAttend();

			HHGameAnalyticsHelper.LogScreen(this.GetType().Name);
		}

		void OnDestroy()
		{
			if (HudCtrl as HHFrontendController != null)
			{
				(HudCtrl as HHFrontendController).OpenedPopupList.Closed(gameObject);
			}
		}
		#endregion
		
		void Update()
		{
			// Idle sentinel: no close countdown running.
			if (TouchDelay < -5)
			{
				return;
			}

			float DeltaTime = Time.deltaTime;
			TouchDelay -= DeltaTime;
			if (TouchDelay < 0)
			{
				ClosePopup();
				TouchDelay = -10;
			}
		}

#region UI
		public void InitLabel()
		{
			UILabel[] LabelArray = GetComponentsInChildren<UILabel>();
			for(int i = 0; i < LabelArray.Length; ++i)
			{
				// 제목
				UILabel eachLabel = LabelArray[i];
				HHLocalizedTextArchetype LocalizedText = null;
				if (eachLabel.name.Contains("Title"))
				{
					// 출석부 진행 타입 별 제목 텍스트
					switch (AttendType)
					{
						case AttendType.RECOME:
							LocalizedText = ArchetypeDataMgr.GetLocalizedText("ATTENDANCE_BOOK_TITLE_COMEBACK");
							break;

						case AttendType.DORMAT:
							LocalizedText = ArchetypeDataMgr.GetLocalizedText("ATTENDANCE_BOOK_TITLE_DORMART");
							break;

						case AttendType.NEW:
							LocalizedText = ArchetypeDataMgr.GetLocalizedText("ATTENDANCE_BOOK_TITLE_NEW");
							break;

						case AttendType.BASE:
							LocalizedText = ArchetypeDataMgr.GetLocalizedText("ATTENDANCE_BOOK_TITLE");
							break;
					}

					// 키 검색 성공 시
					if (LocalizedText != null)
					{
						// "{0}" becomes the current month from the device's local clock.
						eachLabel.text = LocalizedText.TextValue.Replace("{0}", System.DateTime.Now.Month.ToString());
					}
					// 실패 시 텍스트 초기화
					else
					{
						eachLabel.text = string.Empty;
					}
				}

				// 출첵 횟수 텍스트
				else if (eachLabel.name.Contains("ARLabel"))
				{
					AttendResularlyCount = eachLabel;

					LocalizedText = ArchetypeDataMgr.GetLocalizedText("ATTENDANCE_BOOK_COUNT");
					if (LocalizedText != null)
					{
						// Remaining days, e.g. AttendanceDay 9 gives 28 - 9 = 19.
						AttendResularlyCount.text = string.Format(LocalizedText.TextValue, MonthAttendanceTotal - AttendanceDay);
					}
					else
					{
						// Without the text key the whole counter group is hidden.
						AttendResularlyCount.transform.parent.gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// 출석부 초기화
		/// </summary>
		public void InitMonth()
		{
			UIWidget[] WidgetList = GetComponentsInChildren<UIWidget>();
			for (int i = 0; i < WidgetList.Length; ++i)
			{
				// 주(Week) 관련 Widget 찾기
				UIWidget eachWidget = WidgetList[i];
				if (eachWidget.name.Contains("Week"))
				{
					int WeekIndex = 0;
					// Week index comes from the last character of the name, so only single-digit
					// names such as "Week0" are used; names not ending in a digit are skipped.
					if (int.TryParse(eachWidget.name.Substring(eachWidget.name.Length - 1, 1), out WeekIndex))
					{
						InitWeek(eachWidget.transform, WeekIndex);
					}
				}
			}
		}

		/// <summary>
		/// 주(Week) 필드 초기화
		/// </summary>
		/// <param name="weekRoot"></param>
		/// <param name="weekIndex"></param>
		public void InitWeek(Transform weekRoot, int weekIndex)
		{			
			for (int i = 0; i < weekRoot.transform.childCount; ++i)
			{
				Transform eachWidget = weekRoot.transform.GetChild(i);
				int WeekIndex = 0;
				// This local holds the day digit from the child's name, passed on as dayIndex.
				if (int.TryParse(eachWidget.name.Substring(eachWidget.name.Length - 1, 1), out WeekIndex))
				{
					InitDay(eachWidget, weekIndex, WeekIndex);
				}
			}
		}

		/// <summary>
		/// 날짜 Widget 설정
		/// </summary>
		/// <param name="dayRoot"></param>
		/// <param name="dayIndex"></param>
		public void InitDay(Transform dayRoot, int weekIndex, int dayIndex)
		{
			// 7일을 기준으로 현재 날짜를 계산함 (ex - 6일: index 착오 방지를 위해 -1)
			int ResultIndex = weekIndex * 7 + (dayIndex - 1);

			// 범위 초과 Check
			if (MonthAttendanceTotal <= ResultIndex) { return; }

			// Slot index is weekIndex * 7 + dayIndex - 1, so week names are zero-based and day
			// names one-based: Week1/Day3 gives 7 + 2 = 9. Results of 28 or more are dropped by
			// the range check.
			DayObject NewDayObject = new DayObject();

			// Root는 접근해서 초기화
			NewDayObject.root = dayRoot.gameObject;
			UISprite[] SpriteList = NewDayObject.root.GetComponentsInChildren<UISprite>();
			for (int i = 0; i < SpriteList.Length; ++i)
			{
				// Widget이 Root에 있지 않고 Component에 있으므로 자식들의 Sprite를 체크함
				UISprite eachSprite = SpriteList[i];

				// CheckIcon 체크
				if (eachSprite.name.Contains("Check"))
				{
					// The check shows when the slot index is below AttendanceDay; with 9, slots 0
					// to 8 are checked.
					NewDayObject.checkIcon = eachSprite.gameObject;

					// 이전 날짜는 체크 표시함
					if (ResultIndex < AttendanceDay)
					{
						NewDayObject.checkIcon.SetActive(true);
					}
					else
					{
						NewDayObject.checkIcon.SetActive(false);
					}
				}

				// 보상 아이콘 체크
				else if (eachSprite.name.Contains("Icon"))
				{
					// "Check" is tested first, so a sprite whose name holds both words becomes the
					// check icon.
					NewDayObject.rewardIcon = eachSprite;
				}
			}
			UILabel[] LabelList = NewDayObject.root.GetComponentsInChildren<UILabel>();
			for (int i = 0; i < LabelList.Length; ++i)
			{
				// 보상에 대한 텍스트 정보가 적힌 LabelWidget인지 체크
				UILabel eachLabel = LabelList[i];
				if (eachLabel.name.Contains("Description"))
				{
					NewDayObject.rewardLabel = eachLabel;
					// Only the first matching label is kept.
					break;
				}
			}
			
			// Slots never reached by InitDay stay null.
			DayObjects[ResultIndex] = NewDayObject;
		}

		/// <summary>
		/// 출석부 보상 표시 갱신
		/// </summary>
		protected void SetAttendanceBook()
		{
			for (int i = 0; i < MonthAttendanceTotal; ++i)
			{
				SetAttendanceBook_Day(i);
			}
		}

		/// <summary>
		/// 아이템 갱신
		/// </summary>
		/// <param name="day"></param>
		protected void SetAttendanceBook_Day(int day)
		{
			// Stops for days past the array or cells without a reward sprite.
			if ((DayObjects.Length <= day) || (DayObjects[day].rewardIcon == null))
			{
				return;
			}

			// 해당 날짜에 해당하는 보상 정보 찾기 : 아이콘 종류, 보상 값 팝업 표시에 사용
			AttendRewardItemData CurrentAttendInfo = null;
			foreach (AttendRewardItemData eachAttendInfo in AttendInfo)
			{
				// Server days are one-based and slots zero-based: Day 1 fills slot 0.
				if ((eachAttendInfo.Day - 1) == day)
				{
					CurrentAttendInfo = eachAttendInfo;
					break;
				}
			}
			// A day without a reward entry keeps the prefab's sprite and text.
			if (CurrentAttendInfo == null)
			{
				return;
			}
            
			DayObject CurrentDayObject = DayObjects[day];
	
			// 보상 아이콘 스프라이트 변경
			switch ((SignupRewardItemType)CurrentAttendInfo.RewardItemType)
			{
				case SignupRewardItemType.GameMoney:
					CurrentDayObject.rewardIcon.spriteName = "RewardIcon_Gold";
					break;

				case SignupRewardItemType.GameCash:
					CurrentDayObject.rewardIcon.spriteName = "RewardIcon_Crystal";
					break;

				case SignupRewardItemType.Shoes:
					CurrentDayObject.rewardIcon.spriteName = "RewardIcon_PlayTicket";
					break;

				// Crest
				case SignupRewardItemType.Item:
					CurrentDayObject.rewardIcon.spriteName = "RewardIcon_Item";
					break;
			}
			// Resizes the widget to the chosen sprite's native size; reward types outside the
			// switch keep the prefab sprite.
			CurrentDayObject.rewardIcon.MakePixelPerfect();

			// Thousands separators, e.g. 1500 shows as "1,500".
			CurrentDayObject.rewardLabel.text = CurrentAttendInfo.RewardAmount.ToString("#,##0");
		}
		#endregion

		#region Network Methods 
		/// <summary>
		/// HTTP 서버에 요청
		/// </summary>
		protected void ReqDailyAttend()
		{
			// The callback is added to ResponseDelegate before the request is sent.
			HttpClient.ResponseDelegate += DailyAttendDelegate;
			HttpClient.ReqDailyAttend();
		}

		/// <summary>
		/// 서버 응답 처리
		/// </summary>
		/// <param name="IncomingData"></param>
		private void DailyAttendDelegate(StringBuilder IncomingData)
		{
			//서버에서 받아온 데이터를 Archetype로
			DailyAttendResponse Response = JsonConvert.DeserializeObject<DailyAttendResponse>(IncomingData.ToString());
			// A failed error check or missing controller closes the popup.
			if (HudCtrl == null || !HudCtrl.HttpResponseErrorCheck(Response))
			{
				// 에러 발생 시 팝업 닫기
				ClosePopup();
				return;
			}
			// A missing or empty reward list also closes it.
			if ((Response.AttendInfo == null) || (Response.AttendInfo.AttendRewardInfo == null) || (Response.AttendInfo.AttendRewardInfo.Count == 0))
			{
				ClosePopup();
				return;
			}
			AttendInfo = Response.AttendInfo.AttendRewardInfo;

			// 출석부 초기화
			SetAttendanceBook();

			UIPanel panel = this.GetComponent<UIPanel>();
			if (panel != null)
			{
				// Shown only once rewards are set.
				panel.enabled = true;
			}
		}

		protected void ReqReceiveDailyAttendItem()
		{
			HttpClient.ResponseDelegate += ReceiveDailyAttendItemDelegate;
			HttpClient.ReqReceiveDailyAttendItem();
		}
		
		private void ReceiveDailyAttendItemDelegate(StringBuilder IncomingData)
		{
			ReceiveDailyAttendItemResponse Response = JsonConvert.DeserializeObject<ReceiveDailyAttendItemResponse>(IncomingData.ToString());
			// On a failed error check the popup stays open.
			if (HudCtrl == null || !HudCtrl.HttpResponseErrorCheck(Response))
			{
				return;
			}

			// 서버에서 잘못 인식되어 실패일 경우
			if (!Response.IsSent)
			{
				HHLocalizedTextArchetype LocalizedMessage = ArchetypeDataMgr.GetLocalizedText("RECEIVE_ATTEND_FAILED");
				if (LocalizedMessage == null)
				{
					// 메시지 없으면 팝업 종료
					ClosePopup();
				}
				else
				{
					HHPopupMessage MessagePopup = HudCtrl.NewMessageBox();
					if (MessagePopup != null)
					{
						// The second argument is passed to the message box as is.
						MessagePopup.Init(LocalizedMessage.TextValue, 8);
					}
					ClosePopup();
				}
				HHGameAnalyticsHelper.LogEvent("ReceiveDailyAttendItem", "Failed", string.Empty, 0);
				return;
			}

			// 텍스트 갱신
			HHLocalizedTextArchetype LocalizedText = ArchetypeDataMgr.GetLocalizedText("ATTENDANCE_BOOK_COUNT");
			if (LocalizedText != null)
			{
				// Counts today's claim without changing AttendanceDay: 28 - (9 + 1) = 18.
				AttendResularlyCount.text = string.Format(LocalizedText.TextValue, MonthAttendanceTotal - (AttendanceDay + 1));
			}
			else
			{
				AttendResularlyCount.transform.parent.gameObject.SetActive(false);
			}

			// 출첵 표시 Animation 후 팝업 종료
			if (AttendanceDay < DayObjects.Length)
			{
				// Today's check scales from 2 to 1 over 0.3 s, and onFinishedTween, bound by name,
				// then starts the close timer; with AttendanceDay at 28 or more there is no slot,
				// so the timer starts at once.
				DayObjects[AttendanceDay].checkIcon.SetActive(true);
				TweenScale TweenResult = TweenScale.Begin(DayObjects[AttendanceDay].checkIcon, 0.3f, Vector3.one);
				TweenResult.from = new Vector3(2, 2);
				TweenResult.onFinished.Add(new EventDelegate(this, "onFinishedTween"));
			}
			else
			{
				onFinishedTween();
			}
			HHGameAnalyticsHelper.LogEvent("ReceiveDailyAttendItem", "Succeed", string.Empty, 0);
		}
		#endregion
        
		public void onFinishedTween()
		{
			// Gives the stamp about one second on screen before Update closes the popup.
			TouchDelay = 1;
		}

		/// <summary>
		/// 팝업 종료
		/// </summary>
		public void ClosePopup()
		{
			// Destroying the object runs OnDestroy, which removes it from the open popup list.
			UnityEngine.Object.Destroy(gameObject);
		}
	}
}
