using Telnolor.Helper.MiniJson;

using System.Text;
using System;
using static CYRATIA.Unity.Client.HHProtocol;
using Newtonsoft.Json;
using Telnolor.Helper;
using UnityEngine;

/// <summary>
/// 플레이어 정보 매니저
/// </summary>
namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>
	/// Keeps the shoes play ticket count in step with the server: requests player info or a refill,
	/// and counts down to the next charge date to ask for a refill when it passes.
	/// </summary>
	public class HHPlayerInfoMgr : HHFrontendBase
	{
		#region Variables
		#region public static
		public static HHPlayerInfoMgr instance { get; private set; }
		#endregion

		#region public				
		public int DefaultScenarioPalyTicket
		{
			get
			{
				// Zero means not yet loaded, so the cap is read from the level table on first use;
				// the player info callback resets it to zero so a level change picks up the new
				// cap.
				if (_DefaultScenarioPalyTicket == 0)
				{
					cgt_ChargePlayTicketConstraint PlayTicketConstraint = ArchetypeDataMgr.GetChargePlayTicketConstraint(NetworkPlayer.PlayerLevel);
					if (PlayTicketConstraint != null)
					{
						_DefaultScenarioPalyTicket = PlayTicketConstraint.MaxTicket;
					}
					else
					{
						// Fallback cap of 30 tickets when the level has no constraint row.
						_DefaultScenarioPalyTicket = 30;
					}
				}
				return _DefaultScenarioPalyTicket;
			}
		}

		public int ScenarioPlayTicketChargeTime
		{
			get
			{
				// Zero means not yet loaded; the value is minutes, added to UtcNow when the count
				// first drops below the cap.
				if (_ScenarioPlayTicketChargeTime == 0)
				{
					cgt_GameFixedData fixedData = ArchetypeDataMgr.GetGameFixedData("ScenarioPlayTicketChargeTime");
					if (fixedData != null)
					{
						_ScenarioPlayTicketChargeTime = fixedData.IntValue;
					}
					else
					{
						_ScenarioPlayTicketChargeTime = 10;
					}
				}
				return _ScenarioPlayTicketChargeTime;
			}
		}
		#endregion

		#region private
		#region variables
		private int _DefaultScenarioPalyTicket = 0;
		private int _ScenarioPlayTicketChargeTime = 0;

		// For FrontendMgr Callback
		HHHUDBase.VoidDelegateVoid RefreshPlayTicketUI;
		HHHUDBase.VoidDelegateVoid RefreshPlayerInfoUI;

		// Timer
		private bool OnRefreshPlayTicketTimer = false;		
		private float PlayTicketChargeTimer = -1;

		// Login Date
		private DateTime LoginDate;

		// 패킷을 보낼수 없는 상태에 패킷을 보낼경우 request flag를 건다.
		bool isRequestData; // Data 요청에 대한 response 처리 전까지 초기화를 하지 않는다
		bool isHoldOnRequestPlayerInfo;
		bool isHoldOnRequestRefreshPlayTicket;
		#endregion
		#endregion
		#endregion

		#region Properties
		#region private
		private PlayerInfoData PlayerInfo
		{
			get
			{
				return NetworkPlayer.PlayerInfo;
			}
			set
			{
				NetworkPlayer.PlayerInfo = value;
			}
		}
		#endregion
		#endregion
		#region Unity Log Cycle
		void Awake()
		{
			instance = this;
			LoginDate = DateTime.UtcNow;
		}

		void OnDestroy()
		{
			instance = null;
		}

		void Start()
		{
			// PlayerInfo가 없으므로 서버에 있는 PlayerInfo를 요청해야됨
			if (PlayerInfo == null)
			{
				PlayerInfoRequest();
			}
			// 서버에 있는 PlayerInfo를 받아올 필요가 없음 (ReqPlayerInfo에서 받아옴)
			else if ((PlayerInfo.ShoesPlayTicket < DefaultScenarioPalyTicket) && (PlayerInfo.ShoesTicketNextChargeDate == DateTime.MinValue))
			{
				RefreshPlayTicketRequest();
			}
			// Play Ticket Timer Reset
			else
			{
				ResetPlayTicketChargeTimer();
			}
		}
		
		void Update()
		{
			if ((isHoldOnRequestPlayerInfo || isHoldOnRequestRefreshPlayTicket))
			{
				HoldOnRequest();
			}

			// Play Ticket Timer
			if (OnRefreshPlayTicketTimer)
			{
				UpdatePlayTicketChargeTime();
			}
		}
		#endregion

		#region Network Methods 
		/// <summary>
		/// 플레이어 정보 수신 : API 호출후 콜백 받아옴
		/// PlayerInfoDataDelegate를 호출함
		/// </summary>
		private void PlayerInfoRequest()
		{
			// Only one request may be in flight, since HttpClient holds a single response
			// delegate; a busy client parks the request and stops the timer until HoldOnRequest
			// retries it.
			if (isRequestData || HttpClient.ResponseDelegate != null || HttpClient.IEnumeratorResponseDelegate != null)
			{
				isHoldOnRequestPlayerInfo = true;
				OnRefreshPlayTicketTimer = false;
				return;
			}
			// Cleared first thing in the callback; if no response ever arrives, every later
			// request stays parked.
			isRequestData = true;
			HttpClient.ResponseDelegate = PlayerInfoDataDelegate;
			HttpClient.ReqPlayerInfo();
		}

		/// <summary>
		/// 플레이어 정보를 서버로부터 받아옴 : 콜백
		/// </summary>
		/// <param name="IncomingData">HttpClient.ReqPlayerInfo()에서 보내준 Data(PlayerInfo 어쩌고)</param>
		private void PlayerInfoDataDelegate(StringBuilder IncomingData)
		{
			isRequestData = false;
			//서버에서 받아온 데이터
			JSON Response = new JSON(IncomingData.ToString());

			//에러 체크
			JSON Fault = Response["Fault"] as JSON;
			// A missing Fault block counts as an error, so the stored player info is left as it
			// was.
			if (Fault == null || Fault.ToBoolean("HasError"))
			{
				return;
			}

			JSON PlayerInfoJSON = Response["PlayerInfo"] as JSON;
			if (PlayerInfoJSON == null)
			{
				return;
			}

			// 수신완료된 데이터를 PlayerInfo에 매칭시켜줌
			PlayerInfo = new PlayerInfoData()
			{
				PlayerLevel = PlayerInfoJSON.ToInt("PlayerLevel"),
				PlayerExp = PlayerInfoJSON.ToInt("PlayerExp"),
				GameMoney = PlayerInfoJSON.ToLong("GameMoney"),
				GameCash = PlayerInfoJSON.ToLong("GameCash"),

				ShoesPlayTicket = PlayerInfoJSON.ToInt("ShoesPlayTicket"),

				MedalPlayTicket = PlayerInfoJSON.ToInt("MedalPlayTicket"),

				CrestItemInventorySlots = PlayerInfoJSON.ToInt("CrestItemInventorySlots"),

				Friendship = PlayerInfoJSON.ToInt("Friendship")
			};

			// Time 데이터 매칭
			try
			{
				// A missing or unparsable timestamp becomes DateTime.MinValue, which later means
				// charge now.
				PlayerInfo.ShoesTicketNextChargeDate = PlayerInfoJSON.ToString("ShoesTicketNextChargeDate").FromTimestamp();
			}
			catch
			{
				PlayerInfo.ShoesTicketNextChargeDate = DateTime.MinValue;
			}

			// Forces the ticket cap to be read again for the new player level.
			_DefaultScenarioPalyTicket = 0;

			if (RefreshPlayerInfoUI != null)
			{
				RefreshPlayerInfoUI();
			}

			ResetPlayTicketChargeTimer();
		}

		/// <summary>
		/// 플레이 리필 요청
		/// </summary>
		private void RefreshPlayTicketRequest()
		{
			if (isRequestData || HttpClient.ResponseDelegate != null || HttpClient.IEnumeratorResponseDelegate != null)
			{
				isHoldOnRequestRefreshPlayTicket = true;
				OnRefreshPlayTicketTimer = false;
				return;
			}
			isRequestData = true;
			HttpClient.ResponseDelegate = RefreshPlayTicketDelegate;
			HttpClient.ReqRefreshPlayTicket();
		}

		/// <summary>
		/// 플레이 리필 요청 후 결과 콜백
		/// </summary>
		/// <param name="IncomingData">HttpClient.ReqRefreshPlayTicket()에서 보내온 Data</param>
		void RefreshPlayTicketDelegate(StringBuilder IncomingData)
		{
			isRequestData = false;
			//서버에서 받아온 데이터
			JSON Response = new JSON(IncomingData.ToString());

			// 에러 체크
			if (HudCtrl == null)
			{
				// Before a HUD controller exists the local check is used; it throws for any system
				// error other than -999.
				if (!HttpResponseErrorCheck(Response["Fault"] as JSON))
				{
					return;
				}
			}
			else
			{
				if (!HudCtrl.HttpResponseErrorCheck(Response["Fault"] as JSON))
				{
					return;
				}
			}
			// Only the ticket fields are overwritten; level, money and the other player info
			// fields keep their local values.
			PlayerInfo.ShoesPlayTicket = Response.ToInt("ShoesPlayTicket");
			try
			{
				PlayerInfo.ShoesTicketNextChargeDate = Response.ToString("ShoesTicketNextChargeDate").FromTimestamp();
			}
			catch
			{
				PlayerInfo.ShoesTicketNextChargeDate = DateTime.MinValue;
			}
			PlayerInfo.MedalPlayTicket = Response.ToInt("MedalPlayTicket");

			// 플레이 티켓 UI 갱신
			if (RefreshPlayTicketUI != null)
			{
				RefreshPlayTicketUI();
			}

			ResetPlayTicketChargeTimer();
		}

		/// <summary>
		/// 에러 발생 시 팝업
		/// </summary>
		/// <param name="response"></param>
		private bool HttpResponseErrorCheck(JSON response)
		{
			return HttpResponseErrorCheck(response, true);
		}


		private bool HttpResponseErrorCheck(JSON response, bool popup)
		{
			if (response == null)
			{
				// A missing Fault block is treated as a failure by throwing, not by returning
				// false.
				throw new InvalidCastException();
			}

			int ErrorCode = response.ToInt("Code");

			// ***Using HttpResponseErrorCheck***
			// Success						.Code == 0		.HasError == False

			// General Error				.Code > 0		.HasError == True
			// General System Error	.Code < 0		.HasError == True

			// System Error				.Code <= -1000	.HasError == True
			if (!response.ToBoolean("HasError") || ErrorCode >= 0)
			{
				return true;
			}

			if (!popup)
			{
				return false;
			}

			// Application Quit
			string TargetMessage = response.ToString("Message");
			// -999 shows the app quit popup with no close button and returns false; any other
			// negative code throws with the server message.
			if (ErrorCode == -999)
			{
				GameObject TargetObject = Resources.Load("FBAppQuitPopup") as GameObject;
				if (TargetObject != null)
				{
					UnityEngine.Object.Instantiate(TargetObject);
					Telnolor.UnityCommon.FBAppQuitPopup FBAppPopup = Telnolor.UnityCommon.FBAppQuitPopup.instance;
					FBAppPopup.LocalText_AppQuitDescription = TargetMessage;
					FBAppPopup.isEnabledCloseButton = false;

					string LocalizedString;
					LocalizedString = Telnolor.Core.NxSingleton<Telnolor.HiddenHeart.Archetype.HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("APP_QUIT");
					if (!string.IsNullOrEmpty(LocalizedString))
					{
						Telnolor.UnityCommon.FBAppQuitPopup.instance.LocalText_AppQuitButton = LocalizedString;
					}

					LocalizedString = Telnolor.Core.NxSingleton<Telnolor.HiddenHeart.Archetype.HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("SHOW_TELNOLOR_APPS");
					if (!string.IsNullOrEmpty(LocalizedString))
					{
						Telnolor.UnityCommon.FBAppQuitPopup.instance.LocalText_OtherAppButton = LocalizedString;
					}
				}
				else
				{
					throw new NotSupportedException(TargetMessage);
				}
			}
			else
			{
				throw new NotSupportedException(TargetMessage);
			}
			return false;
		}
		#endregion
		#region Public Methods

		/// <summary>
		/// 플레이 티켓 리필 필드에 콜백하도록 함
		/// </summary>
		/// <param name="func"></param>
		public void AddRefreshPlayTicketUI(HHHUDBase.VoidDelegateVoid func)
		{
			// Assigns rather than adds, so only the last registered callback is kept.
			RefreshPlayTicketUI = func;
		}

		/// <summary>
		/// 플레이어 정보 텍스트 필드에 콜백하도록 함
		/// </summary>
		/// <param name="func"></param>
		public void AddRefreshPlayerInfoUI(HHHUDBase.VoidDelegateVoid func)
		{
			RefreshPlayerInfoUI = func;
		}

		/// <summary>
		/// 타이머를 다시 설정함
		/// </summary>
		public void ResetPlayTicketChargeTimer()
		{
			// 풀로 찬 상태라면 더 이상 할 일 없음
			OnRefreshPlayTicketTimer = PlayerInfo != null && PlayerInfo.ShoesPlayTicket < DefaultScenarioPalyTicket;

			if (PlayerInfo == null)
			{
				PlayerInfoRequest();
			}
			// 다음 날짜에 로그인 하였을 경우, 타이머 돌리지 않고 UTCTime만 변경
			else if (LoginDate.Day != DateTime.UtcNow.Day)
			{
				LoginDate = DateTime.UtcNow;
				OnRefreshPlayTicketTimer = true;
				PlayTicketChargeTimer = 0;
			}
			// Ticket Timer 있음
			else if (OnRefreshPlayTicketTimer)
			{
				// One second past the charge date keeps the refill request from reaching the
				// server before it is due. MinValue gives 0, which fires on the next frame.
				PlayTicketChargeTimer = PlayerInfo.ShoesTicketNextChargeDate == DateTime.MinValue ? 0 : (float)(PlayerInfo.ShoesTicketNextChargeDate.AddSeconds(1) - DateTime.UtcNow).TotalSeconds;
			}
		}
		
		/// <summary>
		/// 플레이 티켓 값을 사용함
		/// </summary>
		/// <param name="type">어떤 타입의 티켓을 가져갈 것인가?</param>
		/// <param name="UsedPlayTicketCnt">개수</param>
		public void UsedPlayTicket(PlayTicketType type, int UsedPlayTicketCnt)
		{
			switch (type)
			{
				// Scenario
				// Full에서 -시키면 그 때부터 Timer가 돔
				case PlayTicketType.Shoes:
					// The charge date starts only when this use takes a full count below the cap;
					// below the cap the running countdown is kept. Example: cap 30, 30 held, use 5
					// gives 25 and a date 10 minutes ahead.
					if (PlayerInfo.ShoesPlayTicket >= DefaultScenarioPalyTicket && PlayerInfo.ShoesPlayTicket - UsedPlayTicketCnt < DefaultScenarioPalyTicket)
					{						
						PlayerInfo.ShoesTicketNextChargeDate = DateTime.UtcNow.AddMinutes(ScenarioPlayTicketChargeTime);
					}
					// No lower bound; the count can go negative if the caller passes more than is
					// held.
					PlayerInfo.ShoesPlayTicket -= UsedPlayTicketCnt;
					break;

				// Uniqueboss
				case PlayTicketType.Medal:
					PlayerInfo.MedalPlayTicket -= UsedPlayTicketCnt;
					break;
			}

			// 플레이 티켓 UI 갱신
			if (RefreshPlayTicketUI != null)
			{
				RefreshPlayTicketUI();
			}
			ResetPlayTicketChargeTimer();
		}

		/// <summary>
		/// 매 프레임 타이머를 갱신, 타이머 정보를 갱신
		/// </summary>
		private void UpdatePlayTicketChargeTime()
		{
			PlayTicketChargeTimer -= Time.deltaTime;
			if (PlayTicketChargeTimer <= 0)
			{
				OnRefreshPlayTicketTimer = false;

				// 패킷을 보낼수 없다면 패킷이 보낼수 있을때 보내기 위해 Request_flag를 켠다.
				if (!HHPurchaseManager.isPurchasing && HttpClient.ResponseDelegate == null && HttpClient.IEnumeratorResponseDelegate == null && !isHoldOnRequestPlayerInfo && !isHoldOnRequestRefreshPlayTicket)
				{
					RefreshPlayTicketRequest();
				}
				else
				{
					isHoldOnRequestRefreshPlayTicket = true;
				}
			}
		}

		/// <summary>
		/// 패킷을 보낼수 없던 상태에서 패킷을 보내도록 하는 함수
		/// </summary>
		private void HoldOnRequest()
		{
			if (isRequestData || HttpClient.ResponseDelegate != null || HttpClient.IEnumeratorResponseDelegate != null)
			{
				return;
			}
			// A parked player info request wins and drops the parked refill, since its callback
			// resets the timer anyway.
			if (isHoldOnRequestPlayerInfo)
			{
				isHoldOnRequestPlayerInfo = false;
				isHoldOnRequestRefreshPlayTicket = false;
				PlayerInfoRequest();
			}
			else if (isHoldOnRequestRefreshPlayTicket)
			{
				isHoldOnRequestRefreshPlayTicket = false;
				RefreshPlayTicketRequest();
			}
		}
		#endregion
	}
}
