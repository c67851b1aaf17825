/*
 * Runs the ruin-mode match on top of the team-game state machine. SetOwner caches the owning ruin
 * game. RequestStartMatch waits for the shared HTTP client and asks the server to start, and
 * StartMatchDelegate flags success once the response passes its error check. When lives run out,
 * StageFailed slows the game briefly and then ends it with "OutOfLives". MatchOver maps the end
 * reason to a result index and, on defeat, sends the end-match request. The leave-game request
 * reports squad health and stage progress, and its response stores the clear reward on the backend
 * HUD controller; handlers are attached with += to the client's shared ResponseDelegate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using CYRATIA.Unity.Client;

using Telnolor.Core;

using Telnolor.Engine.Controller;

using Telnolor.Pool;

using Telnolor.Network;


using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.CameraExtend;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Backend;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.PlayMaker;

using Telnolor.Helper;
using Telnolor.Helper.MiniJson;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Telnolor.HiddenHeart
{
	public class HHRuinGameStateMachine : HHTeamGameStateMachine
	{
		protected HHRuinGame				myRuinGame;


		public HHRuinGameStateMachine()
		{
		}


		public override void SetOwner(NxActor newOwner)
		{
			base.SetOwner(newOwner);
			// The as-cast yields null when the owner is not an HHRuinGame, and
			// StageFailed_EnterState dereferences myRuinGame without a check.
			myRuinGame = newOwner as HHRuinGame;
		}


		protected override IEnumerator RequestStartMatch()
		{
			_httpClient = NxSingleton<HHHttpClient>.instance;
			// Polls once per frame until the client's static initialized flag is set, so the start
			// request only goes out after initialization.
			while (HHHttpClient.bInitialized == false)
				yield return null;

			// The handler is attached before the request is sent, so it is already in place when
			// the response comes back.
			_httpClient.ResponseDelegate += StartMatchDelegate;
			{
				_httpClient.ReqStartRuinMatch();
			}
		}

		protected override void StartMatchDelegate(System.Text.StringBuilder IncomingData)
		{
			try
			{
				JSON JsnStartMatchInfo = new JSON(IncomingData.ToString());

				// When the error check fails, the method returns early, leaving
				// IsRequestGameSuccess unchanged and recording no start time.
				if (!HttpResponseErrorCheck(JsnStartMatchInfo["Fault"] as JSON))
				{
					return;
				}

				// ==== Time Attack BookMarking game start time ===========
				HHBackendController backend = HHGameHUDControllerBase.instance as HHBackendController;
				if (backend != null)
				{
					// The timestamp is only recorded when the active HUD controller is the backend
					// variant; other HUD controllers skip it.
					backend.GameStartDateTime = System.DateTime.UtcNow;
				}
				// ========================================================

				IsRequestGameSuccess = true;
			}
			catch(System.Exception e)
			{
				// Any exception from parsing or the checks is logged and swallowed, so
				// IsRequestGameSuccess is not set.
				Debug.LogException(e);
			}
		}


		protected override IEnumerator StageFailed_EnterState()
		{
			// HOLD on for a bit..
			myRuinGame.SetGameSpeed(myRuinGame.GameSpeed * 0.50f);
			// Time.realtimeSinceStartup ignores Time.timeScale, so this waits three real seconds
			// whatever the game speed is.
			float delayTimer = Time.realtimeSinceStartup + 3.0f;
			while (delayTimer > Time.realtimeSinceStartup)
				yield return null;

			myRuinGame.ResetGameSpeed();

			// The null winner and the "OutOfLives" reason reach MatchOver_EnterState, which maps
			// this reason to MRT_KilledByNoLife.
			WorldInfo.GameInfo.EndGame(null, "OutOfLives"); // End the game directly
			
			if(HHCamera.instance != null)
			{
				HHCamera.instance.Grayscale(true);
			}
		}


		/// <summary>
		/// Undoes the grayscale that the enter step turned on.
		/// </summary>
		protected override void StageFailed_ExitState()
		{
			if(HHCamera.instance != null)
			{
				HHCamera.instance.Grayscale(false);
			}
		}


		protected override IEnumerator MatchOver_EnterState()
		{
			GameInfo = Owner as NxGameInfo;
			NxSingleton<HHLevelManager>.instance.SetWorldMatColor(Color.white);

			// game result view
			if (myTeamGame == null)
			{
				myTeamGame = Owner as HHTeamGame;
			}

			bShowRewardScene = false;
			myTeamGame.bReceivedLeaveGame = false;

			WorldInfo.GRI.bStopCountDown = true;

			// The Contains checks run in order and the first match wins; e.g. "KilledBoss"
			// contains no "Win", so it becomes MRT_Killed_Boss. If no reason matches,
			// MatchResultTypeIndex keeps its previous value.
			if (EndGameReason.Contains("Win"))
			{
				MatchResultTypeIndex = (int)MatchResultType.MRT_Win;                
			}
			else if (EndGameReason.Contains("KilledBoss"))
			{
				MatchResultTypeIndex = (int)MatchResultType.MRT_Killed_Boss;
			}
			else if (EndGameReason.Contains("KillThemAll"))
			{
				MatchResultTypeIndex = (int)MatchResultType.MRT_Killed_All_Enemy;
			}
			else if(EndGameReason.Contains("Surrender"))
			{
				MatchResultTypeIndex = (int)MatchResultType.MRT_Surrender;
			}
			else if(EndGameReason.Contains("TimeLimit"))
			{
				MatchResultTypeIndex = (int)MatchResultType.MRT_TimeOut;
			}
			else if (EndGameReason.Contains("NoOneLives"))
			{
				MatchResultTypeIndex = (int)MatchResultType.MRT_KilledBySquadKill;
			}
			else if (EndGameReason.Contains("OutOfLives"))
			{
				MatchResultTypeIndex = (int)MatchResultType.MRT_KilledByNoLife;
			}

			// 패배의 경우..
			if (!myTeamGame.bPlayerWin)
			{
				if (HHCamera.instance != null)
				{
					HHCamera.instance.Grayscale(true);
				}

				// Only on defeat is the end-match request sent from here; a win sends nothing from
				// this method.
				HHGameHUDControllerBase.instance.EndGameReason = this.EndGameReason;

				//point request
				MatchOver_ReqEndMatch();
			}

			playMakerEventBroadcaster.NotifyMatchOver(EndGameReason);

			// On a win the result scene is not shown here; MatchOver_ShowRewardScene switches to
			// it later.
			if (!myTeamGame.bPlayerWin)
			{
				HHGameHUDControllerBase.instance.sceneChange(GAMEHUD_SCENE.INGAME_RESULT);
			}
			else
			{
				myTeamGame.PlayWonTheMatch();
			}

			yield break;
		}


		protected override void MatchOver_ShowRewardScene()
		{
			// Shows the result scene only after a win whose leave-game response has arrived;
			// bShowRewardScene makes repeated calls switch the scene once.
			if (myTeamGame == null || myTeamGame.bReceivedLeaveGame == false || myTeamGame.bPlayerWin == false)
				return;

			if (bShowRewardScene == true)
				return;
			bShowRewardScene = true;

			HHGameHUDControllerBase.instance.sceneChange(GAMEHUD_SCENE.INGAME_RESULT);
		}


		protected override void MatchOver_ReqEndMatch()
		{
			// Subscribes first and then sends, so MatchOver_ResEndMatch receives the reply.
			_httpClient.ResponseDelegate += MatchOver_ResEndMatch;
			_httpClient.ReqEndRuinMatch();
		}


		protected override void MatchOver_ReqLeaveGame()
		{			
			if (WorldInfo == null)
			{
			    WorldInfo = NxSingleton<NxWorldInfo>.instance;
			}

			// Cleared before the request; MatchOver_ResLeaveGame sets it true again only after a
			// response passes its error check.
			myTeamGame.bReceivedLeaveGame = false;

			HHNetworkPlayer NetworkPlayerData = NxSingleton<HHNetworkPlayer>.instance;

			// 중도포기가 아닌 경우,
			if (!myTeamGame.EndGameReason.Contains("Surrender"))
			{
				Dictionary<long, int> healthPointMap = new Dictionary<long, int>();
				// Walks the linked list of active PRIs and keeps only team-0
				// HHPlayerReplicationInfo entries. Health is clamped at zero (e.g. -5 is stored as
				// 0), and a repeated PlayerID overwrites the earlier entry.
				for (NxPlayerReplicationInfo PRI = NxPlayerReplicationInfo.ActivePlayerReplicationInfos; PRI != null; PRI = PRI.NextPRI)
				{
					HHPlayerReplicationInfo hhPRI = PRI as HHPlayerReplicationInfo;
					if (hhPRI != null && PRI.GetTeamNum() == 0)
					{
						healthPointMap[PRI.PlayerID] = Mathf.Max(0, hhPRI.HealthPoint);
					}
				}

				// A win advances the progress stage sequence by one (e.g. 3 becomes 4), and a loss
				// sends 0. On surrender this whole update is skipped, so the status is sent
				// unchanged.
				if ((GameInfo as HHTeamGame).bPlayerWin)
				{
					NetworkPlayerData.UpdateRuinPlayInfo(NetworkPlayerData.GamePlayInfo.RuinProgressStageInfo.ProgressStageSeq + 1, healthPointMap);
				}
				else
				{
					NetworkPlayerData.UpdateRuinPlayInfo(0, healthPointMap);
				}
			}

			// Serialized after the update above, so the payload carries the new health values.
			string ruinPlayInfo = JsonConvert.SerializeObject(NetworkPlayerData.GamePlayInfo.RuinPlayCharStatus);
			_httpClient.ResponseDelegate += MatchOver_ResLeaveGame;

			HHBackendController backend = HHGameHUDControllerBase.instance as HHBackendController;
			if (backend != null)
			{
				// Without a backend controller, the request is sent with a hold time of 0 and null
				// treasure-box data.
				_httpClient.ReqLeaveRuinGame(WorldInfo.GRI.ElapsedTime, backend.HoldTime, MatchResultTypeIndex, backend.TreasureBoxUIDData, ruinPlayInfo);
			}
			else
			{
				_httpClient.ReqLeaveRuinGame(WorldInfo.GRI.ElapsedTime, 0, MatchResultTypeIndex, null, ruinPlayInfo);
			}
		}


		protected override void MatchOver_ResLeaveGame(System.Text.StringBuilder IncomingData)
		{
			JSON jsonMatchResult = new JSON(IncomingData.ToString());
			
			// On failure, bReceivedLeaveGame stays false, so MatchOver_ShowRewardScene never
			// switches scenes.
			if (!MatchOver_ResponseErrorCheck_LeaveGame(jsonMatchResult))
			{
				return;
			}

			myTeamGame.bReceivedLeaveGame = true;
			// The enter-game token is reset only after a successful leave response.
			HHHttpClient.EnterGameToken = 0;
			
			myGame.ResetGameSpeed();
			
			HHBackendController backend = HHGameHUDControllerBase.instance as HHBackendController;
			// This cast is null-checked, like in the other places that use the backend.
			if (backend != null)
			{
				backend.StageClearReward = HHProtocolExtensions.DeserializeLeaveGameResponse(jsonMatchResult);
			}
		}
	}
}
