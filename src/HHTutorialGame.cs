/*
 * Runs the tutorial match type. HHTutorialGame reports MatchType.Tutorial and names
 * HHTutorialGameStateMachine as its state machine. The state machine waits for the HTTP client,
 * requests a tutorial match start, and on the reply marks the request successful and stamps the
 * HUD start time. At match over it maps EndGameReason to a result index and requests the match
 * end. A loss switches to the result scene at once. A win plays the win sequence, and
 * MatchOver_ShowRewardScene shows the result scene only after the leave-game reply has set
 * bReceivedLeaveGame.
 */
#region

using System;
using System.Collections;
using CYRATIA.Unity.Client;
using Telnolor.Core;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.CameraExtend;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.PlayMaker;
using UnityEngine;

#endregion

namespace Telnolor.HiddenHeart
{
    public class HHTutorialGame : HHScenarioGame
    {
        public override MatchType CurrentMatchType
        {
            get { return MatchType.Tutorial; }
        }

        public override Type StateMachineBehaviourExClass
        {
            get { return typeof(HHTutorialGameStateMachine); }
        }
    }

    public class HHTutorialGameStateMachine : HHScenarioGameStateMachine
    {
        protected override IEnumerator RequestStartMatch()
        {
            // The singleton is kept in _httpClient so the end and leave requests later use the
            // same client.
            _httpClient = NxSingleton<HHHttpClient>.instance;

            // Yields one frame at a time until the static bInitialized flag is set, so the start
            // request is never sent before the client is ready.
            while (!HHHttpClient.bInitialized)
            {
            yield return null;
            }
            
            // The handler is attached before the request goes out, so the reply is routed to
            // StartMatchDelegate.
            _httpClient.ResponseDelegate += StartMatchDelegate;
            _httpClient.ReqStartTutorialMatch();
            yield break;
        }

        protected override void StartMatchDelegate(System.Text.StringBuilder IncomingData)
        {
            // If the Fault check fails, the method returns without setting IsRequestGameSuccess.
            // An exception while parsing is only logged, and execution falls through to mark
            // success.
            try
            {
                var ResponseJSON = new Helper.MiniJson.JSON(IncomingData.ToString());
                if (!HttpResponseErrorCheck(ResponseJSON["Fault"] as Helper.MiniJson.JSON))
                return;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            // The cast yields null when the HUD is not the backend controller, and then no start
            // time is recorded.
            var HUD = GameHUD.HHGameHUDControllerBase.instance as GameHUD.Backend.HHBackendController;
            if (HUD != null)
            {
                HUD.GameStartDateTime = DateTime.UtcNow;
            }

            IsRequestGameSuccess = true;
        }
        
        /// <summary>
        /// Stage failure in the tutorial has no delay, no revival and no exit work.
        /// </summary>
        protected override IEnumerator StageFailed_EnterState()
        {
        yield break;
        }
        
        protected override void StageFailed_Revival()
        {
        // 아무것도 하지 않음.
        }

        protected override void StageFailed_ExitState()
        {
        }

        protected override IEnumerator MatchOver_EnterState()
        {
            GameInfo = Owner as NxGameInfo;
            
            var WM = NxSingleton<HHLevelManager>.instance;
            WM.SetWorldMatColor(Color.white);
            
            // myTeamGame is filled from Owner on first use and reused afterwards.
            if (myTeamGame == null)
                myTeamGame = Owner as HHTeamGame;

            // Both flags are cleared so the reward scene waits for a fresh leave-game reply.
            bShowRewardScene = false;
            myTeamGame.bReceivedLeaveGame = false;
            
            WorldInfo.GRI.bStopCountDown = true;
            
            // The first matching substring wins, in this order. For example, "KilledBoss" gives 2,
            // but any reason containing "Win" gives 1 first. A reason matching none leaves
            // MatchResultTypeIndex unchanged.
            if (EndGameReason.Contains("Win"))    MatchResultTypeIndex = 1;
            else if (EndGameReason.Contains("KilledBoss"))    MatchResultTypeIndex = 2;
            else if (EndGameReason.Contains("KillThemAll"))    MatchResultTypeIndex = 3;
            else if (EndGameReason.Contains("Surrender"))    MatchResultTypeIndex = 4;
            else if (EndGameReason.Contains("TimeLimit"))    MatchResultTypeIndex = 5;
            else if (EndGameReason.Contains("NoOneLives"))    MatchResultTypeIndex = 6;
            else if (EndGameReason.Contains("OutOfLives"))    MatchResultTypeIndex = 7;

            // On a loss the screen turns grayscale and the HUD receives the reason it will show.
            if (!myTeamGame.bPlayerWin)
            {
                if (HHCamera.instance != null)
                {
                    HHCamera.instance.Grayscale(true);
                }
                GameHUD.HHGameHUDControllerBase.instance.EndGameReason = EndGameReason;
            }
            // The end-match request is sent for wins and losses alike.
            MatchOver_ReqEndMatch();
            playMakerEventBroadcaster.NotifyMatchOver(EndGameReason);

            if (!myTeamGame.bPlayerWin)
            {
                GameHUD.HHGameHUDControllerBase.instance.sceneChange(GameHUD.GAMEHUD_SCENE.INGAME_RESULT);
            }
            else
            {
                myTeamGame.PlayWonTheMatch();
            }
            
            yield break;
        }
        
        protected override void MatchOver_ReqEndMatch()
        {
            _httpClient.ResponseDelegate += MatchOver_ResEndMatch;
            _httpClient.ReqEndTutorialMatch();
        }

        protected override void MatchOver_ReqLeaveGame()
        {
            if (WorldInfo == null)
                WorldInfo = NxSingleton<NxWorldInfo>.instance;
            
            myTeamGame.bReceivedLeaveGame = false;
            _httpClient.ResponseDelegate += MatchOver_ResLeaveGame;

            // With a backend HUD, the request carries the hold time and treasure box data.
            // Otherwise it sends a hold time of 0 and null box data.
            var HUD = GameHUD.HHGameHUDControllerBase.instance as GameHUD.Backend.HHBackendController;
            if (HUD != null)
            {
                _httpClient.ReqLeaveTutorialGame(WorldInfo.GRI.ElapsedTime, HUD.HoldTime, MatchResultTypeIndex, HUD.TreasureBoxUIDData );
            }
            else
            {
                _httpClient.ReqLeaveTutorialGame(WorldInfo.GRI.ElapsedTime, 0, MatchResultTypeIndex, null );
            }
        }

        protected override void MatchOver_ResLeaveGame(System.Text.StringBuilder IncomingData)
        {
            var ResponseJSON = new Helper.MiniJson.JSON(IncomingData.ToString());
            // On a failed check, bReceivedLeaveGame stays false, so MatchOver_ShowRewardScene
            // never switches scenes.
            if (!MatchOver_ResponseErrorCheck_LeaveGame(ResponseJSON))
            {
                return;
            }
            myTeamGame.bReceivedLeaveGame = true;
            // The enter-game token is cleared only after a successful leave.
            HHHttpClient.EnterGameToken = 0;
            
            myGame.ResetGameSpeed();
            
            var HUD = GameHUD.HHGameHUDControllerBase.instance as GameHUD.Backend.HHBackendController;
            if (HUD != null)
            {
                // The reward parsed from the reply is stored on the HUD for the result scene.
                HUD.StageClearReward = ResponseJSON.DeserializeLeaveGameResponse();
            }
        }

        protected override void MatchOver_ShowRewardScene()
        {
            // This needs a received leave-game reply and a player win. bShowRewardScene then makes
            // the scene change happen at most once.
            if (myTeamGame == null || !myTeamGame.bReceivedLeaveGame ||  myTeamGame.bPlayerWin == false)
                return;

            if (bShowRewardScene == true)
                return;
            
            bShowRewardScene = true;
            GameHUD.HHGameHUDControllerBase.instance.sceneChange(GameHUD.GAMEHUD_SCENE.INGAME_RESULT);
        }
    }
}
