/*
 * Runs a co-op match through its pending, in-progress and over states, on top of the team game
 * state machine. Entering the pending state can start a start-match HTTP request in a separate
 * coroutine. It then waits for the local player's HUD and polls every controller's ready flags
 * before starting the countdown or the match. At match over, a loss sends an end-match request,
 * and its response chains into a leave-game request. The leave-game response sets
 * bReceivedLeaveGame, which MatchOver_ShowRewardScene needs before it shows the result scene for a
 * win. Every server reply arrives through a method added to the shared client's ResponseDelegate.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Telnolor.Core;
using Telnolor.Network;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.Engine.Controller;
using Telnolor.Engine;

using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.PlayMaker;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.CameraExtend;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Frontend;
using Telnolor.HiddenHeart.GameHUD.Backend;

using CYRATIA.Unity.Client;

namespace Telnolor.HiddenHeart
{
    /** COOPGame StateMachine */
    public class HHCOOPGameStateMachine : HHTeamGameStateMachine
    {

        /// <summary>
        /// Set in SetOwner; it stays null when the owner is not an HHCOOPGame.
        /// </summary>
        protected HHCOOPGame myCOOPGame;

        public HHCOOPGameStateMachine() : base()
        {
        }

        #region StateMachine Common
        public override void SetOwner(NxActor newOwner)
        {
            base.SetOwner(newOwner);

            // The 'as' cast gives null rather than throwing for any other owner type.
            myCOOPGame = Owner as HHCOOPGame;
        }
        #endregion

        #region PendingMatch
        /** State handler */
	    protected override IEnumerator PendingMatch_EnterState()
	    {
            // GameInfo is taken from Owner again on each entry, so this state does not depend on
            // an earlier assignment.
            GameInfo = Owner as NxGameInfo;

            HHLoadingScene loadingUIHelper = HHLoadingScene.instance;

            GameInfo.CreatePlayerController();

            // Both flags are reset before any waiting; the delayed-start loop below runs until
            // bStartedCountDown becomes true.
            GameInfo.bWaitingToStartMatch  = true;
            GameInfo.bStartedCountDown     = false;            
            // RequestStartMatch runs as its own coroutine, so this one goes on to poll readiness
            // at the same time; success comes back through IsRequestGameSuccess.
            if ( IsRequestGame )
            {
                if (loadingUIHelper != null)
                {
                    loadingUIHelper.LoadingValue = 0.88f;
                    loadingUIHelper.LoadingStep = HHLoadingScene.eLoadingStep.RequestStartMatch;
                }

                StartCoroutine(RequestStartMatch());
            }
            // Yields one frame at a time, with no timeout, until the local player controller
            // exists and reports its HUD ready.
            while( true )
            {
                if (null != HHNetworkPlayer.LocalPC && HHNetworkPlayer.LocalPC.IsReadyHUD)
                {
                    break;
                }
                yield return null;
            }
           
            if ( GameInfo.IsDelayedStart )
            {
                if (loadingUIHelper != null)
                {
                    loadingUIHelper.LoadingValue = 0.95f;
                    loadingUIHelper.LoadingStep = HHLoadingScene.eLoadingStep.DelayedStart;
                }

                // Each pass either finds a player not ready and waits, or starts the countdown,
                // which ends the loop.
                while( !GameInfo.bStartedCountDown )
                {
                    // 모든 플레이어들이 READY 상태인지 체크해서 시작한다.
                    bool bReady = true;

                    // Readiness is only checked when players must be ready or the game is
                    // standalone; otherwise bReady stays true and the countdown starts on the
                    // first pass.
                    if ( (GameInfo.bPlayersMustBeReady || NxHelper.isStandAlone()))
                    {
                        NxController C = NxController.AllControllers;
                        while( C != null )
                        {					
                            NxPlayerController P = C as NxPlayerController;
                            // A controller holds the start back only if it is a player that is
                            // waiting and not yet ready to play; non-player controllers and
                            // missing replication info are skipped.
                            if ( P != null && P.PlayerReplicationInfo != null && P.bIsPlayer && P.PlayerReplicationInfo.bWaitingPlayer && !P.PlayerReplicationInfo.bReadyToPlay )
                            {
                                bReady = false;
                                break;
                            }

                            C = C.Next;
                        }
                    }

                    // 준비가 되지 않았다면
                    if ( !bReady )
                    {
                        // Four frames pass before the controller list is checked again.
                        yield return null;
                        yield return null;
                        yield return null;
                        yield return null;
                        continue;
                    }

                    if ( !GameInfo.bStartedCountDown )
                    {
                        // The countdown is reset to its default, and the loading fade is given the
                        // same duration.
                        GameInfo.CountDown = GameInfo.DefaultCountDown;
                        GameInfo.bStartedCountDown = true;
                        if ( loadingUIHelper != null )
                        {
                            loadingUIHelper.FadeStart( GameInfo.CountDown );
                        }
                    }
                }

                // The delayed path does not call StartMatch here; it hands off to the timer named
                // StartMatchCountDown.
                SetTimer(1, true, "StartMatchCountDown");

            }
            else
            {
                // Same readiness poll as the delayed path, but it rechecks every two frames and
                // exits once everyone is ready.
                while( true )
                {
                    // 모든 플레이어들이 READY 상태인지 체크해서 시작한다.
                    bool bReady = true;

                    if ( GameInfo.bPlayersMustBeReady || NxHelper.isStandAlone())
                    {
                        NxController C = NxController.AllControllers;
                        while( C != null )
                        {					
                            NxPlayerController P = C as NxPlayerController;
                            if ( P != null && P.PlayerReplicationInfo != null && P.bIsPlayer && P.PlayerReplicationInfo.bWaitingPlayer && !P.PlayerReplicationInfo.bReadyToPlay )
                            {
                                bReady = false;
                                break;
                            }

                            C = C.Next;
                        }
                    }

                    // 준비가 되지 않았다면
                    if ( !bReady )
                    {
                        yield return null;
                        yield return null;
                        continue;
                    }

                    break;
                }

                // When a start request was sent, the match does not start until StartMatchDelegate
                // sets IsRequestGameSuccess; until then this loop keeps yielding.
                while (IsRequestGame && !IsRequestGameSuccess)
                {
                    yield return null;
                }

                GameInfo.bStartedCountDown = true;
                if (loadingUIHelper != null)	
                {
                    // A zero-length fade because the match starts at once, with no countdown.
                    loadingUIHelper.FadeStart( 0.0f );
                }
                GameInfo.StartMatch();
            }
        }
        #endregion

        #region	MatchInProgress														(State)
        /**
            State handler
        */
        protected override void MatchInProgress_Update()
        {
        }

        /**
            Game is in progress; Get the dynamic time limit 
        */
        protected override void MatchInProgress_OnTimer()
        {
            // Runs only once the match has begun, and clears the stop flag on every tick.
            if ( WorldInfo != null && WorldInfo.GRI != null && WorldInfo.GRI.bMatchHasBegun )
            {
                WorldInfo.GRI.bStopCountDown = false;

                // A TimeLimit of 0 means no limit. With TimeLimit 300 and RemainingTime 0, the
                // game ends with reason "TimeLimit", which MatchOver_EnterState maps to index 5.
                if ( WorldInfo.GRI.TimeLimit > 0 && WorldInfo.GRI.RemainingTime <= 0 )
                {
                    WorldInfo.GRI.bStopCountDown = true;
                    GameInfo.EndGame(null, "TimeLimit");
                }
            }
        }

        /** Creates Time Difference */
        protected override bool MatchInProgress_AllowBulletTime(NxGamePawn OwnerPawn)
        {
            // Only pawns on team 0 get bullet time; a null pawn gets false.
            if (OwnerPawn != null && OwnerPawn.GetTeamNum() == 0)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region MatchOver
        /** State handler */
        protected override IEnumerator MatchOver_EnterState()
        {
            GameInfo = Owner as NxGameInfo;

            NxSingleton<HHLevelManager>.instance.SetWorldMatColor(Color.white);            

            // Fetched from Owner only if it was not already set.
            if (myTeamGame == null) myTeamGame = Owner as HHTeamGame;
            bShowRewardScene = false;
            myTeamGame.bReceivedLeaveGame = false;  // 게임 종료를 받으면 false로 초기화 시켜놓음.
            // Freezes the countdown. In the reason mapping below, the first substring that matches
            // wins, so a reason containing both "Win" and "KilledBoss" maps to 1. A reason
            // matching none of them leaves MatchResultTypeIndex unchanged.
            WorldInfo.GRI.bStopCountDown = true;
         
            // END REASON
            if( EndGameReason.Contains("Win") == true )             MatchResultTypeIndex   = 1;
            else if( EndGameReason.Contains("KilledBoss") == true )	MatchResultTypeIndex   = 2;
            else if( EndGameReason.Contains("KillThemAll") == true )MatchResultTypeIndex   = 3;
            else if( EndGameReason.Contains("Surrender") == true )	MatchResultTypeIndex   = 4;
            else if( EndGameReason.Contains("TimeLimit") == true )	MatchResultTypeIndex   = 5;
            else if( EndGameReason.Contains("NoOneLives") == true )	MatchResultTypeIndex   = 6;
            else if( EndGameReason.Contains("OutOfLives") == true )	MatchResultTypeIndex   = 7;

             
            // if OurTeam lose
            if ( !myTeamGame.bPlayerWin )
            {
                // COOP 모드일 경우 생존자가 성공하였을수 있기 때문에, 제한하는 것에 주의!
                if (HHCamera.instance != null)
                {
                    // On a loss, the camera goes grayscale and the end-match request is sent from
                    // here; a win does not send it in this method.
                    HHCamera.instance.Grayscale(true);
                }
                HHGameHUDControllerBase.instance.EndGameReason = EndGameReason;
                MatchOver_ReqEndMatch();
            }

            // Play Maker Event
            playMakerEventBroadcaster.NotifyMatchOver( EndGameReason );
            
            // A loss shows the result scene at once; a win plays the won-match sequence, and its
            // result scene waits for MatchOver_ShowRewardScene.
            if ( !myTeamGame.bPlayerWin )
            {
                HHGameHUDControllerBase.instance.sceneChange( GAMEHUD_SCENE.INGAME_RESULT );
            }
            else
            {
                if ( myTeamGame.bPlayerWin )
                {
                    myTeamGame.PlayWonTheMatch();
                }
            }

            yield break;            
        }

        /** Request 'endgame' */
        protected override void MatchOver_ReqEndMatch()
        {
            // keep delegate to recieve miss'tion struct from server
            _httpClient.ResponseDelegate += MatchOver_ResEndMatch;
            // The reply is delivered to MatchOver_ResEndMatch through the delegate added just
            // above.
            _httpClient.ReqEndCOOPSkirmishMatch();
        }

        /** Response 'endgame' */
        protected override void MatchOver_ResEndMatch( System.Text.StringBuilder IncomingData )
        {
            JSON responseJSON = new JSON( IncomingData.ToString() );

            // on 2013.05.04, for everyplay log
            if ( HHPlayerSetting.instance.bRecordEveryplay && global::Everyplay.IsRecording() )
            {
                // If gameplay recording is enabled and running, it is stopped and tagged with the
                // mode, outcome, stage name, boss name and elapsed match time.
                global::Everyplay.StopRecording();

                // meta data 입력 with everyplay
                // http://support.everyplay.com/entries/23930027-Custom-Metadata-Guidelines
                global::Everyplay.SetMetadata("game_mode",  "RAID");                                // 현재 게임에서 어떤 모드를 하는지, "ADVENTURE|SKIRMISH|CHALLENGE|COLLECTION|RAID"
                global::Everyplay.SetMetadata("Win_or_lose", myTeamGame.bPlayerWin ? "victorious" : "defeated"); // 결과 승리냐 실패냐

                // stage 정보
                HHStageInfo stage = NxSingleton<HHNetworkPlayer>.instance.CurrentStage;
                global::Everyplay.SetMetadata("level_name", stage.StageInfo.StageName);
                global::Everyplay.SetMetadata("stage_boss", NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextCharacterName(stage.StageInfo.BossCID));
                global::Everyplay.SetMetadata("RAID_ClearTime", WorldInfo.GRI.ElapsedTime);
            }

            // When the error check fails, the chain stops here and the leave-game request is never
            // sent.
            if(!MatchOver_ResponseErrorCheck_EndMatch( responseJSON))
            {
                return;
            }

            MatchOver_ReqLeaveGame();
        }

        /** Request 'leavegame' */
        protected override void MatchOver_ReqLeaveGame()
        {
            // Falls back to the world info singleton if this state machine has none.
            if( WorldInfo == null)
            {
                WorldInfo = NxSingleton<NxWorldInfo>.instance;
            }

            // Cleared before the request, so MatchOver_ShowRewardScene cannot act until this
            // request's response passes its error check.
            myTeamGame.bReceivedLeaveGame = false;
            _httpClient.ResponseDelegate += MatchOver_ResLeaveGame;

            HHBackendController HUD = HHGameHUDControllerBase.instance as HHBackendController;
            // Without a backend HUD, hold time is sent as 0 and no treasure box data is sent.
            if( HUD != null )
            {
                _httpClient.ReqLeaveCOOPSkirmishGame( WorldInfo.GRI.ElapsedTime, HUD.HoldTime, MatchResultTypeIndex, HUD.TreasureBoxUIDData );
            }
            else
            {
                _httpClient.ReqLeaveCOOPSkirmishGame( WorldInfo.GRI.ElapsedTime, 0, MatchResultTypeIndex, null );
            }
        }

        /** Response 'leavegame' */
        protected override void MatchOver_ResLeaveGame( System.Text.StringBuilder IncomingData )
        {
            JSON responseJSON = new JSON( IncomingData.ToString() );

            // check error
            if(!MatchOver_ResponseErrorCheck_LeaveGame( responseJSON))
            {
                return;
            }
            // Set only after the error check passes; MatchOver_ShowRewardScene checks this flag.
            myTeamGame.bReceivedLeaveGame = true;
            
            // Clears the entry token once the server has accepted the leave-game request.
            CYRATIA.Unity.Client.HHHttpClient.EnterGameToken = 0;

            myGame.ResetGameSpeed();
            // save data
            HHBackendController LocalUIHelper = (HHGameHUDControllerBase.instance as HHBackendController);
            // Stores the parsed reward data on the backend HUD for the result scene.
            LocalUIHelper.StageClearReward = responseJSON.DeserializeLeaveGameResponse();
        }

        /** MatchOver_ResLeaveGame이 MatchOver_ResEndMatch보다 빨리 도착했을 경우 때문에 추가하였음 */
        protected override void MatchOver_ShowRewardScene()
        {
            // The two responses can arrive in either order, so nothing happens until leave-game
            // has been received and the player won.
            if ( myTeamGame == null || ( myTeamGame.bReceivedLeaveGame == false ) || (myTeamGame.bPlayerWin == false) )
            {
                return;
            }

            // Stops the scene change from running twice when this is called more than once.
            if ( bShowRewardScene == true )
            {
                return;
            }

            bShowRewardScene = true;
            HHGameHUDControllerBase.instance.sceneChange( GAMEHUD_SCENE.INGAME_RESULT );
        }
        #endregion

        /// <summary>
        /// Waits until the HTTP client is initialized, then adds the response handler before
        /// sending, so the reply reaches StartMatchDelegate.
        /// </summary>
        protected override IEnumerator RequestStartMatch()
        {
            _httpClient = NxSingleton<HHHttpClient>.instance;
            
            while(!HHHttpClient.bInitialized)
            {
                yield return null;
            }

            _httpClient.ResponseDelegate += StartMatchDelegate;
            _httpClient.ReqStartCOOPSkirmishMatch();
        }

        /** [StartMatched] Callback related to 'startmatch */
        protected override void StartMatchDelegate( System.Text.StringBuilder IncomingData )
        {
            try
            {       
                JSON responseJSON = new JSON(IncomingData.ToString());

                // On a fault, this returns early and IsRequestGameSuccess stays false, so the
                // non-delayed PendingMatch path keeps waiting.
                if (!HttpResponseErrorCheck(responseJSON["Fault"] as JSON))
                {
                    return;
                }

                // 게임 시작 시간 기록
                HHBackendController LocalUIHelper = (HHGameHUDControllerBase.instance as HHBackendController);
                if (LocalUIHelper != null)
                {
                    // Records the match start time in UTC on the backend HUD, if one exists.
                    LocalUIHelper.GameStartDateTime = DateTime.UtcNow;
                }

                IsRequestGameSuccess = true;
            }
            catch (Exception ex)
            {
                // Any exception while parsing is logged, and IsRequestGameSuccess is not set.
                Debug.LogException(ex);
            }
        }
    }
}
