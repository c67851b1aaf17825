/*
 * Runs the arena match from the backend start request to the end-of-match reports, on top of the
 * team game state machine. PendingMatch_EnterState starts RequestStartMatch, then waits for the
 * local HUD and for ready players, and either starts a countdown or starts the match once
 * StartMatchDelegate has set IsRequestGameSuccess. MatchInProgress_EnterState sets up the
 * participant counters and starts ParticipateCoolTimerUpdate, which picks a participant per team
 * each time the cooldown runs out. MatchOver_EnterState maps the end reason to a result index and
 * starts an HTTP chain: end request, its response, leave request, then the leave response, which
 * sets the flag that MatchOver_ShowRewardScene waits for.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telnolor.Helper;
using Telnolor.Engine.Controller;
using Telnolor.Engine;
using Telnolor.Core;
using Telnolor.Network;
using CYRATIA.Unity.Client;
using Telnolor.HiddenHeart.GameHUD.Backend;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.PlayMaker;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.GameHUD.Frontend;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.CameraExtend;
using Telnolor.Helper.MiniJson;
using System.Text;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// State machine of the arena game mode.
    /// </summary>
    public class HHArenaGameStateMachine : HHTeamGameStateMachine
    {
        /// <summary>
        /// Seconds left before the next participant pick; ParticipateCoolTimerUpdate counts it down
        /// and PickBestParticipant resets it to DefaultParticipateCoolTimer.
        /// </summary>
        public float participateCoolTimer { get; set; }
        /// <summary>
        /// Cooldown applied after each pick; the 10 here holds only until
        /// MatchInProgress_EnterState overwrites it from the game.
        /// </summary>
        float DefaultParticipateCoolTimer = 10.0f;

        /// <summary>
        /// Picks still to make: the larger team's participant count minus one, e.g. teams of 4 and
        /// 3 give 3 picks.
        /// </summary>
        private int MaxParticipantCount { get; set; }

        public HHArenaGameStateMachine()
        { }

		/// <summary>
		/// Polls every frame until the HTTP client reports it is initialized, so the request is
		/// never sent through an unready client; the reply arrives in StartMatchDelegate.
		/// </summary>
		protected override IEnumerator RequestStartMatch()
        {
            _httpClient = NxSingleton<HHHttpClient>.instance;

            while (!HHHttpClient.bInitialized)
                yield return null;

            // Subscribes before sending so the reply reaches StartMatchDelegate.
            _httpClient.ResponseDelegate += StartMatchDelegate;
            _httpClient.ReqStartArenaMatch();
        }

        /// <summary>
        /// Parses the reply and sets IsRequestGameSuccess only when the fault check passes; a
        /// failed check or a thrown exception, which is only logged, leaves the flag unset, so the
        /// non-delayed pending branch keeps waiting.
        /// </summary>
        protected override void StartMatchDelegate(System.Text.StringBuilder IncomingData)
        {
            try
            {
                JSON js = new JSON(IncomingData.ToString());
                
                if (!HttpResponseErrorCheck(js["Fault"] as JSON))
                    return;

                HHBackendController backend = HHGameHUDControllerBase.instance as HHBackendController;
                // Start time is recorded in UTC, and only when the HUD controller is the backend
                // controller.
                if (backend != null) backend.GameStartDateTime = System.DateTime.UtcNow;

                IsRequestGameSuccess = true;
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

		/// <summary>
		/// Creates the player controller, optionally requests the match start, waits for the local
		/// HUD, then takes either the delayed countdown path or the immediate start path.
		/// </summary>
		protected override IEnumerator PendingMatch_EnterState()
        {
            GameInfo   = Owner as NxGameInfo;
            HHLoadingScene loadingUIHelper = HHLoadingScene.instance;
            
            GameInfo.CreatePlayerController();

            GameInfo.bWaitingToStartMatch = true;
            GameInfo.bStartedCountDown = false;

            // The backend request is made only when IsRequestGame is set, with the loading bar
            // moved to 0.88 first.
            if (IsRequestGame)
            {
                if (loadingUIHelper != null)
                {
                    loadingUIHelper.LoadingValue = 0.88f;
                    loadingUIHelper.LoadingStep = HHLoadingScene.eLoadingStep.RequestStartMatch;
                }
                StartCoroutine(RequestStartMatch());
            }

            // Checked once per frame; readiness checks must not begin before the local controller
            // exists with its HUD ready.
            while (true)
            {
                if (null != HHNetworkPlayer.LocalPC && HHNetworkPlayer.LocalPC.IsReadyHUD)
                    break;
                yield return null;
            }
            
            // The delayed path waits for ready players and then hands off to a countdown timer;
            // unlike the other path, it does not wait for IsRequestGameSuccess here.
            if (GameInfo.IsDelayedStart)
            {
                if (loadingUIHelper != null)
                {
                    loadingUIHelper.LoadingValue = 0.95f;
                    loadingUIHelper.LoadingStep = HHLoadingScene.eLoadingStep.DelayedStart;
                }

                // Countdown my screen/terminal
                while (true)
                {
                    // Any controller that is a player, has replication info, is waiting and is not
                    // yet ready blocks the start. The scan runs only when players must be ready or
                    // in standalone; otherwise bReady stays true and the loop exits on the first
                    // pass.
                    bool bReady = true;

                    // Once a countdown has already started, the scan is skipped and the wait ends
                    // immediately.
                    if (!GameInfo.bStartedCountDown)
                    {
                        if (GameInfo.bPlayersMustBeReady || NxHelper.isStandAlone())
                        {
                            NxController C = NxController.AllControllers;

                            // Find any other player (client) controllers who have not readied to start match yet.
                            while (C != null)
                            {
                                NxPlayerController P = C as NxPlayerController;
                                if (P != null && P.PlayerReplicationInfo != null && P.bIsPlayer && P.PlayerReplicationInfo.bWaitingPlayer && !P.PlayerReplicationInfo.bReadyToPlay)
                                {
                                    bReady = false;
                                    break;
                                }
                                C = C.Next;
                            }
                        }
                    }

                    if (bReady)
                        break;

                    // Four yields mean the scan runs only every fourth frame.
                    yield return null;
                    yield return null;
                    yield return null;
                    yield return null;
                }

                // The countdown is set up only once, so an already running countdown is not reset
                // to DefaultCountDown.
                if (!GameInfo.bStartedCountDown)
                {
                    GameInfo.CountDown = GameInfo.DefaultCountDown;
                    GameInfo.bStartedCountDown = true;

                    if (loadingUIHelper != null)
                    {
                        loadingUIHelper.FadeStart(GameInfo.CountDown);
                    }
                }

                // Hands the rest of the countdown to the StartMatchCountDown timer with a
                // one-second interval.
                SetTimer(1.0f, true, "StartMatchCountDown");
            }
            else
            {
                // Start the Match upon Everyone's ready state
                while (true)
                {
                    bool bReady = true;

                    if (GameInfo.bPlayersMustBeReady || NxHelper.isStandAlone())
                    {
                        NxController C = NxController.AllControllers;

                        // Find any other player (client) controllers who have not readied to start match yet.
                        while (C != null)
                        {
                            NxPlayerController P = C as NxPlayerController;
                            if (P != null && P.PlayerReplicationInfo != null && P.bIsPlayer && P.PlayerReplicationInfo.bWaitingPlayer && !P.PlayerReplicationInfo.bReadyToPlay)
                            {
                                bReady = false;
                                break;
                            }
                            C = C.Next;
                        }
                    }

                    if (bReady)
                        break;

                    // Here the scan repeats every second frame.
                    yield return null;
                    yield return null;
                }
                
                // The match cannot start before the backend has confirmed the start request,
                // because StartMatch follows directly.
                while (!IsRequestGameSuccess)
                    yield return null;

                GameInfo.bStartedCountDown = false;

                if (loadingUIHelper != null)
                {
                    // A zero argument fades the loading screen out without a countdown.
                    loadingUIHelper.FadeStart(0);
                }

                GameInfo.StartMatch();
            }
        }

        /// <summary>
        /// Starts the one-second OnTimer tick, loads the participant settings from the arena game
        /// and launches the participant cooldown coroutine.
        /// </summary>
        protected override IEnumerator MatchInProgress_EnterState()
        {
            SetTimer(1.0f, true, "OnTimer");

            // Initialize Properties.
            HHArenaGame Game = GameInfo as HHArenaGame;

            // The first pick uses the game's initial cooldown; later picks use its regular
            // cooldown.
            participateCoolTimer = Game.initialParticipateCoolTimer;
            DefaultParticipateCoolTimer = Game.participateCoolTimer;
            MaxParticipantCount = Mathf.Max(Game.teamRed.ParticipateMemberCount(), Game.teamBlue.ParticipateMemberCount()) - 1;
            
            // Shows the first cooldown value, with participant index "1".
            GameInfo.BroadcastLocalized("Telnolor.HiddenHeart.Message.HHRumbleBellMessage", (int)participateCoolTimer, null, null, "1");

            StartCoroutine(ParticipateCoolTimerUpdate());
            yield break;
        }
        protected override void MatchInProgress_Update()
        {
        }

        /// <summary>
        /// Asks each team's arena squad AI to pick its participant. The broadcast index comes from
        /// the last team in the list that has one, and stays 1 when none does; the cooldown then
        /// restarts.
        /// </summary>
        protected void PickBestParticipant()
        {
            byte currentIndex = 0x01;

            NxSinglyLinkedList<NxTeamInfo> TL = myGame.GetTeams();
            while (TL != null)
            {
                HHTeamInfo TI = TL.Node as HHTeamInfo;
                if (TI != null)
                {
                    HHArenaSquadAI SquadAI = TI.Squads as HHArenaSquadAI;
                    if (SquadAI != null)
                    {
                        SquadAI.PickBestParticipant();
                        currentIndex = SquadAI.currentParticipantIndex;
                    }
                }

                TL = TL.Next;
            }

            GameInfo.BroadcastLocalized("Telnolor.HiddenHeart.Message.HHRumbleBellMessage", 0, null, null, currentIndex.ToString());
            participateCoolTimer = DefaultParticipateCoolTimer;
        }

        /// <summary>
        /// Counts down the participate period and picks the best participant of each team whenever it runs out,
        /// until no more participants are left.
        /// </summary>
        /// <returns></returns>
        private IEnumerator ParticipateCoolTimerUpdate()
        {
            // Wait for game start sequence
            while (GameInfo.GameReplicationInfo.bMatchHasBegun == false)
                yield return null;

            // Ends when no picks remain; when the larger team has at most one participant, nothing
            // is picked and the message is hidden at once.
            while (MaxParticipantCount > 0)
            {
                // WaitForSeconds uses scaled time, so slow motion stretches each step.
                yield return new WaitForSeconds(1.0f);

                // Each step removes one second, plus an extra 1/30 s times timeScale while time
                // remains. Example: from 10, the first step gives 8.9667, shown as 9; the next
                // gives 7.9333, shown as 8.
                participateCoolTimer -= 1.0f;
                if (participateCoolTimer > 0.0f)
                {
                    participateCoolTimer -= 0.033333335f * Time.timeScale;

                    GameInfo.BroadcastLocalized("Telnolor.HiddenHeart.Message.HHRumbleBellMessage", (int)Mathf.Ceil(participateCoolTimer));
                }
                else
                {
                    // A pick also resets participateCoolTimer, so the countdown restarts for the
                    // next participant.
                    MaxParticipantCount -= 1;
                    PickBestParticipant();
                }
            }

            // A value of -1 hides the message.
            GameInfo.BroadcastLocalized("Telnolor.HiddenHeart.Message.HHRumbleBellMessage", -1);    // Hide the Message.
            yield break;
        }

        /// <summary>
        /// On each tick, once the match has begun, the countdown is re-enabled. The game ends with
        /// "TimeLimit" once a positive limit's remaining time reaches zero; a zero TimeLimit never
        /// ends the game here.
        /// </summary>
        protected override void MatchInProgress_OnTimer()
        {
            if (WorldInfo != null && WorldInfo.GRI != null && WorldInfo.GRI.bMatchHasBegun)
            {
                WorldInfo.GRI.bStopCountDown = false;

                if (WorldInfo.GRI.TimeLimit > 0 && WorldInfo.GRI.RemainingTime <= 0)
                {
                    WorldInfo.GRI.bStopCountDown = true;
                    GameInfo.EndGame(null, "TimeLimit");
                }
            }
        }
        /// <summary>
        /// Bullet time is never allowed in the arena.
        /// </summary>
        protected override bool MatchInProgress_AllowBulletTime(NxGamePawn OwnerPawn)
        {
            return false;
        }

		/// <summary>
		/// Sets the result index, updates the camera and HUD for the outcome, notifies listeners
		/// and starts the backend end request.
		/// </summary>
		protected override IEnumerator MatchOver_EnterState()
        {
			GameInfo = Owner as NxGameInfo;
			if(myTeamGame == null)
				myTeamGame = Owner as HHTeamGame;

            // Resetting these flags makes the reward scene wait for this match's leave response.
            bShowRewardScene = false;
            myTeamGame.bReceivedLeaveGame = false;
            WorldInfo.GRI.bStopCountDown = true;

            // Tests run in this order and the first match wins, so a reason containing both "Win"
            // and "Draw" gives 1. A reason matching none of them leaves MatchResultTypeIndex at
            // its previous value, which the leave request then reports.
            if (EndGameReason.Contains("Win"))
            {
                MatchResultTypeIndex = 1;
            }
            else if (EndGameReason.Contains("KilledBoss"))
            {
                MatchResultTypeIndex = 2;
            }
            else if (EndGameReason.Contains("KillThemAll"))
            {
                MatchResultTypeIndex = 3;
            }
            else if (EndGameReason.Contains("Surrender"))
            {
                MatchResultTypeIndex = 4;
            }
            else if (EndGameReason.Contains("TimeLimit"))
            {
                MatchResultTypeIndex = 5;
            }
            else if (EndGameReason.Contains("NoOneLives"))
            {
                MatchResultTypeIndex = 6;
            }
            else if (EndGameReason.Contains("OutOfLives"))
            {
                MatchResultTypeIndex = 7;
            }
            else if (EndGameReason.Contains("Draw"))
            {
                MatchResultTypeIndex = 8;
            }


            // camera grayscale : only lose
            if (!myTeamGame.bPlayerWin)
            {
                if (HHCamera.instance)
                    HHCamera.instance.Grayscale(true);
                //  GameHUD-Gameover-EndGameReason 
                // ----------------------------------------
                // Victory              :   Win
                // KilledBoss           :   KilledBoss
                // KillThemAll          :   KillThemAll
                // Surrender            :   Surrender
                // TimeOut              :   TimeLimit
                // -----------------------------------------

                // Defeat(lose)         :   NoOneLives
                // Defeat(lose)         :   OutOfLives
                // -----------------------------------------

                // Draw(defeat)         :   Draw
                // -----------------------------------------
      
                HHGameHUDControllerBase.instance.EndGameReason = EndGameReason;
            }

            playMakerEventBroadcaster.NotifyMatchOver(EndGameReason);
            myTeamGame.BroadcastGameMessage(myTeamGame.bPlayerWin ? 2 : 3);

			if(!myTeamGame.bPlayerWin)
				HHGameHUDControllerBase.instance.sceneChange(GAMEHUD_SCENE.INGAME_RESULT);
			else
				HHGameHUDControllerBase.instance.EndGameReason = this.EndGameReason;

            // The won-match routine runs for every result except Draw, losses included.
            if (MatchResultTypeIndex != 8)
            {
                // VICTORY POSE && MUSIC.
                myTeamGame.PlayWonTheMatch();
            }

            MatchOver_ReqEndMatch();
            yield break;
        }

        protected override void MatchOver_ReqEndMatch()
        {
            // Subscribes before sending so the end reply reaches MatchOver_ResEndMatch.
            _httpClient.ResponseDelegate += MatchOver_ResEndMatch;
            _httpClient.ReqEndArenaMatch();
        }
        protected override void MatchOver_ResEndMatch(System.Text.StringBuilder IncomingData)
        {
            JSON js  = new JSON(IncomingData.ToString());
            // Recording is stopped and tagged whether or not the end reply passes its error check.
            if(HHPlayerSetting.instance.bRecordEveryplay && Everyplay.IsRecording()) {
                Everyplay.StopRecording();
                Everyplay.SetMetadata("game_mode", "Arena");
                Everyplay.SetMetadata("Win_or_lose", ((myTeamGame.bPlayerWin == true) ? "victorious" : "defeated"));
                Everyplay.SetMetadata("Arena_ClearTime", WorldInfo.GRI.ElapsedTime);
            }
            // The leave request goes out only when the end reply passes its check.
            if(!MatchOver_ResponseErrorCheck_EndMatch(js))
                return;

            MatchOver_ReqLeaveGame();
        }

        /// <summary>
        /// Falls back to the world info singleton when none is set, then reports elapsed time, hold
        /// time and the result index. Hold time is 0 when the HUD controller is not the backend
        /// controller.
        /// </summary>
        protected override void MatchOver_ReqLeaveGame()
        {
            if (WorldInfo == null)
                WorldInfo = NxSingleton<NxWorldInfo>.instance;
            
            NxSingleton<HHLevelManager>.instance.SetWorldMatColor(Color.white);
			// Cleared so no reward scene opens before this leave reply arrives.
			myTeamGame.bReceivedLeaveGame = false;

            _httpClient.ResponseDelegate += MatchOver_ResLeaveGame;

            HHBackendController backend = HHGameHUDControllerBase.instance as HHBackendController;
            if (backend != null)
                _httpClient.ReqLeaveArenaGame(WorldInfo.GRI.ElapsedTime, backend.HoldTime, MatchResultTypeIndex);
            else 
                _httpClient.ReqLeaveArenaGame(WorldInfo.GRI.ElapsedTime, 0, MatchResultTypeIndex);
        }
        /// <summary>
        /// On a passing check, marks the leave as received, clears the enter-game token, restores
        /// normal game speed and stores the rewards on the backend HUD controller.
        /// </summary>
        protected override void MatchOver_ResLeaveGame(System.Text.StringBuilder IncomingData)
        {
            JSON js = new JSON(IncomingData.ToString());
            if (!MatchOver_ResponseErrorCheck_LeaveGame(js))
                return;

            myTeamGame.bReceivedLeaveGame = true;
            HHHttpClient.EnterGameToken = 0L;

            // Normal End Game Speed == 1.0f
            myGame.ResetGameSpeed();

            // reward picked up
            HHBackendController backend = HHGameHUDControllerBase.instance as HHBackendController;
            if (backend != null)
                backend.StageClearReward = js.DeserializeLeaveArenaGameResponse();
        }

        protected override void MatchOver_ShowRewardScene()
        {
            // The reward scene opens only for a win, and only after the leave response has
            // arrived.
            if (myTeamGame == null || !myTeamGame.bReceivedLeaveGame || !myTeamGame.bPlayerWin)
                return;

            // bShowRewardScene keeps repeated calls from switching scenes more than once per
            // match.
            if (bShowRewardScene)
                return;

            bShowRewardScene = true;
            HHGameHUDControllerBase.instance.sceneChange(GAMEHUD_SCENE.INGAME_RESULT);
        }
    }
}
