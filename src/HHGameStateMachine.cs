/*
 * Runs the client game's loading and match-start flow as a state machine over the owning game
 * object. WaitForReady_EnterState runs the startup package, preload package, level load and battle
 * zone steps in order. For each step it starts a coroutine, polls that step's completion flag
 * every frame and updates the loading screen's progress, then goes to PendingMatch. PendingMatch
 * creates the player controller, may send a start-match HTTP request, and waits for the local HUD
 * and for players to be ready. It then either counts down on a one-second timer or starts at once.
 * When a request was sent, IsRequestGameSuccess links the HTTP reply handler to both start paths,
 * which hold StartMatch until it is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CYRATIA;
using CYRATIA.Unity.Client;
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Backend;
using Telnolor.HiddenHeart.GameHUD.Frontend;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.PlayMaker;
using Telnolor.UnityCommon;

using UnityEngine;

namespace Telnolor.HiddenHeart
{
    public class HHGameStateMachine : NxGameInfoStateMachine
    {
        // state
        protected HHGame myGame;
        /// <summary>
        /// Taken from the singleton in RequestStartMatch, which attaches the reply handler to it.
        /// </summary>
        protected HHHttpClient _httpClient;
        /// <summary>
        /// Set to true only by StartMatchDelegate after a reply without an error; both start paths
        /// in PendingMatch wait on it whenever IsRequestGame is true.
        /// </summary>
        protected bool IsRequestGameSuccess = false;

        // state
        #region Nested type: EHHGameState

        public enum EHHGameState
        {
            /// <summary>
            /// Added on top of the base game states; HHRuinGame.EndGame pushes StageFailed when the
            /// end of the game is vetoed.
            /// </summary>
            StageFailed = 0,
            BattlezoneEnd = 1,
            InPlayMakerScene = 2,
            BossSpawnScene = 3,
        }

        #endregion

        protected override IEnumerator WaitForReady_EnterState()
        {
            HHLoadingScene loadingUIHelper = HHLoadingScene.instance;

            if (WorldInfo == null)
                WorldInfo = NxSingleton<NxWorldInfo>.instance;

            GameInfo = Owner as NxGameInfo;
            myGame = Owner as HHGame;

            // Every loading flag is cleared first, so the polling loops below cannot pass on
            // values left over from an earlier load.
            myGame.bLoadedStartupPackage = false;
            myGame.bWasLevelLoaded = false;
            myGame.bPengingLevelLoad = false;
            myGame.bLoadedPreloadAsset = false;
            myGame.bTryLoadPreloadAsset = false;

			if (loadingUIHelper != null)
			{
				loadingUIHelper.LoadingValue = 0.15f;
				loadingUIHelper.LoadingStep = HHLoadingScene.eLoadingStep.StartupPackage;
			}

			// The startup package runs on the owner, and the loop checks GameInfo's flag once per
			// frame until the package reports it has loaded.
			Owner.StartCoroutine(GameInfo.StartupPackage());
            while (!GameInfo.bLoadedStartupPackage)
                yield return null;

            // Gathering happens between the startup and preload steps, so the lists are filled
            // before the preload coroutine that starts next.
            myGame.GatherPreloadPackages();

			if (loadingUIHelper != null)
			{
				loadingUIHelper.LoadingValue = 0.3f;
				loadingUIHelper.LoadingStep = HHLoadingScene.eLoadingStep.PreloadPackage;
			}

			GameInfo.StartCoroutine(GameInfo.PreloadPackage());
            while (!GameInfo.bLoadedPreloadAsset) yield return null;

			if (loadingUIHelper != null)
			{
				loadingUIHelper.LoadingValue = 0.65f;
				loadingUIHelper.LoadingStep = HHLoadingScene.eLoadingStep.LoadLevel;
			}

			// The level load is marked as pending before its coroutine starts; the wait then
			// relies on bWasLevelLoaded, which was cleared above.
			myGame.bPengingLevelLoad = true;
            myGame.StartCoroutine(myGame.LoadLevel());
            while (!myGame.bWasLevelLoaded)
                yield return null;

			if (loadingUIHelper != null)
			{
				loadingUIHelper.LoadingValue = 0.75f;
				loadingUIHelper.LoadingStep = HHLoadingScene.eLoadingStep.StartBattleZone;
			}
			
			// PendingMatch is entered only after the value returned by StartBattleZone has been
			// waited on.
			yield return myGame.StartBattleZone();
            GameInfo.GotoState(EGameInfoState.PendingMatch);
        }

        protected override void WaitForReady_Update()
        {
           
        }

        protected override IEnumerator PendingMatch_EnterState()
        {
            GameInfo = Owner as NxGameInfo;
            HHLoadingScene loadingUIHelper = HHLoadingScene.instance;

            GameInfo.CreatePlayerController();
            GameInfo.bWaitingToStartMatch = true;
            GameInfo.bStartedCountDown = false;

            // The request runs as a separate coroutine, so the waits below carry on at the same
            // time; its result is seen only through IsRequestGameSuccess.
            if (IsRequestGame)
            {
				if (loadingUIHelper != null)
				{
					loadingUIHelper.LoadingValue = 0.88f;
					loadingUIHelper.LoadingStep = HHLoadingScene.eLoadingStep.RequestStartMatch;
				}
				StartCoroutine(RequestStartMatch());
            }

            while (null == HHNetworkPlayer.LocalPC || !HHNetworkPlayer.LocalPC.IsReadyHUD) yield return null;
            
            // Delayed start: wait for players to be ready, then hand the rest to a one-second
            // countdown timer.
            if (GameInfo.IsDelayedStart)
            {
				if (loadingUIHelper != null)
				{
					loadingUIHelper.LoadingValue = 0.95f;
					loadingUIHelper.LoadingStep = HHLoadingScene.eLoadingStep.DelayedStart;
				}

				// Polls every fourth frame until no controller is a player that is waiting but not
				// ready; if a countdown is already running, the check is skipped and the loop ends
				// at once.
				for (; ; )
                {
                    bool bReady = true;
                    if (!GameInfo.bStartedCountDown)
                    {
                        // Readiness is checked only when players must be ready or the game is
                        // standalone; otherwise bReady stays true and the loop ends on its first
                        // pass.
                        if (GameInfo.bPlayersMustBeReady || NxHelper.isStandAlone())
                        {
                            for (NxController C = NxController.AllControllers; C != null; C = C.Next)
                            {
                                var P = C as NxPlayerController;
                                if (P != null && P.PlayerReplicationInfo != null && P.bIsPlayer &&
                                    P.PlayerReplicationInfo.bWaitingPlayer && !P.PlayerReplicationInfo.bReadyToPlay)
                                {
                                    bReady = false;
                                    break;
                                }
                            }
                        }
                    }
                    if (bReady)
                        break;

                    yield return null;
                    yield return null;
                    yield return null;
                    yield return null;
                }

                // Seeds the countdown only if none is running; for example, a DefaultCountDown of
                // 3 sets CountDown to 3 and passes 3 to FadeStart.
                if (!GameInfo.bStartedCountDown)
                {
                    GameInfo.CountDown = GameInfo.DefaultCountDown;
                    GameInfo.bStartedCountDown = true;

					if( loadingUIHelper != null )
						loadingUIHelper.FadeStart(GameInfo.CountDown);
				}
                
                // Calls PendingMatch_StartMatchCountDown every second; starting from 3, CountDown
                // reaches 0 on the third tick.
                SetTimer(1.0f, true, "StartMatchCountDown");
            }
            else
            {
                // Immediate start: the same readiness check, polled every second frame, with no
                // test for a running countdown.
                for (; ; )
                {
                    bool bReady = true;

                    if (GameInfo.bPlayersMustBeReady || NxHelper.isStandAlone())
                    {
                        for (NxController C = NxController.AllControllers; C != null; C = C.Next)
                        {
                            var P = C as NxPlayerController;
                            if (P != null && P.PlayerReplicationInfo != null && P.bIsPlayer &&
                                P.PlayerReplicationInfo.bWaitingPlayer && !P.PlayerReplicationInfo.bReadyToPlay)
                            {
                                bReady = false;
                                break;
                            }
                        }
                    }

                    if (bReady)
                        break;

                    yield return null;
                    yield return null;
                }

				// When a request was sent, the start waits here until the reply succeeds; this
				// loop has no timeout.
				while (IsRequestGame && ! IsRequestGameSuccess)
				{
					yield return null;
				}

				// The countdown flag is set as on the delayed path, and FadeStart gets 0 because
				// this path has no countdown.
				GameInfo.bStartedCountDown = true;

				if( loadingUIHelper != null )
					loadingUIHelper.FadeStart(0);

				GameInfo.StartMatch();
            }
        }

        /// <summary>
        /// Runs once per second. From zero on, the timer keeps running until the server reply (if
        /// any) has succeeded, then stops and calls StartMatch.
        /// </summary>
        protected override void PendingMatch_StartMatchCountDown()
        {
            --GameInfo.CountDown;
            // The decrement comes before the check, so while a reply is still pending, later ticks
            // drive CountDown below zero (0, -1, -2, …) until the reply arrives.
            if (GameInfo.CountDown <= 0)
            {
				if (!IsRequestGame || IsRequestGameSuccess)
				{
					ClearTimer("StartMatchCountDown");
					GameInfo.StartMatch();
				}
			}
        }

        /// <summary>
        /// Starts a one-second OnTimer tick for the match; MatchInProgress_ExitState clears it when
        /// the state is left.
        /// </summary>
        protected override IEnumerator MatchInProgress_EnterState()
        {
            SetTimer(1.0f, true, "OnTimer");
            playMakerEventBroadcaster.NotifyMatchInProgress();
            yield break;
        }

        protected override void MatchInProgress_ExitState()
        {
            ClearTimer("OnTimer");
        }

        protected virtual void MatchInProgress_OnTimer()
        {
        }

        /// <summary>
        /// A start-match request is made only when an enter-game token is set; a token of zero
        /// means no request and no waiting for a reply.
        /// </summary>
        protected virtual bool   IsRequestGame
        {
            get     
            {
                if (HHHttpClient.EnterGameToken == 0) return false;
                return true;
            }          
        }

		/// <summary>
		/// Returns true when the fault has no error or a non-negative Code; otherwise it shows a
		/// popup and returns false. A null fault throws InvalidCastException, which
		/// StartMatchDelegate catches and logs. Code -999 loads the app-quit popup from Resources
		/// with its close button disabled and falls back to an OK message box. Any other negative
		/// code shows a message box whose OK button calls HttpResponseErrorCheckDelegate.
		/// </summary>
		protected bool HttpResponseErrorCheck(JSON response)
		{
			if(null == response) throw new System.InvalidCastException();

			int ErrorCode = response.ToInt("Code");
			if (response.ToBoolean("HasError") && ErrorCode < 0)
			{
				if(ErrorCode == -999)
				{
					GameObject AppQuitObj = Resources.Load("FBAppQuitPopup") as GameObject;
					if(null != AppQuitObj)
					{
						GameObject.Instantiate(AppQuitObj);
						var popup = FBAppQuitPopup.instance;
						popup.LocalText_AppQuitDescription = response.ToString("Message");
						popup.isEnabledCloseButton = false;
						
						// A localized label replaces the popup's button text only when a non-empty
						// text is found for the key.
						string buttonMessage = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("APP_QUIT");
						if(!string.IsNullOrEmpty(buttonMessage))
						{
							FBAppQuitPopup.instance.LocalText_AppQuitButton = buttonMessage;
						}
						buttonMessage = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("SHOW_TELNOLOR_APPS");
						if(!string.IsNullOrEmpty(buttonMessage))
						{
							FBAppQuitPopup.instance.LocalText_OtherAppButton = buttonMessage;
						}
					}
					else
					{
						// If no message box can be made, the server message is thrown inside a
						// NotSupportedException.
						HHPopupMessage popup = HHGameHUDControllerBase.instance.NewMessageBox();
						if (null != popup)
						{
							popup.Init(response.ToString("Message"), (uint)HHPopupMessage.eMessageBoxType.OK);
						}
						else throw new System.NotSupportedException(response.ToString("Message"));
					}
				}
				else
				{
					HHPopupMessage popup = HHGameHUDControllerBase.instance.NewMessageBox();
					if (null != popup)
					{
						popup.Init(response.ToString("Message"), (uint)HHPopupMessage.eMessageBoxType.Message);
						// The code is passed as a string together with the redirect URL; the
						// delegate parses it back to choose between login and frontend.
						popup.AddDelegate(HHPopupMessage.eButtonType.OK, this, "HttpResponseErrorCheckDelegate", ErrorCode.ToString(), response.ToString("RedirectURL"));
					}
					else throw new System.NotSupportedException(response.ToString("Message"));
				}

				return false;
			}
			return true;
		}

		/// <summary>
		/// Applies the same rules and popups as the JSON overload, reading the code, message and
		/// redirect URL from the typed Fault; no null check is made here.
		/// </summary>
		protected bool HttpResponseErrorCheck(APIResponse response)
		{
			if (! response.Fault.HasError || response.Fault.Code >= 0) return true;

			if(response.Fault.Code == -999)
			{
				GameObject AppQuitObj = Resources.Load("FBAppQuitPopup") as GameObject;
				if(null != AppQuitObj)
				{
					GameObject.Instantiate(AppQuitObj);

					var popup = FBAppQuitPopup.instance;
					popup.LocalText_AppQuitDescription = response.Fault.Message;
					popup.isEnabledCloseButton = false;

					string buttonMessage = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("APP_QUIT");
					if(! string.IsNullOrEmpty(buttonMessage))
					{
						FBAppQuitPopup.instance.LocalText_AppQuitButton = buttonMessage;
					}
					buttonMessage = NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue("SHOW_TELNOLOR_APPS");
					if(! string.IsNullOrEmpty(buttonMessage))
					{
						FBAppQuitPopup.instance.LocalText_OtherAppButton = buttonMessage;
					}
				}
				else
				{
					HHPopupMessage popup = HHGameHUDControllerBase.instance.NewMessageBox();
					if(null != popup)
					{
						popup.Init(response.Fault.Message, (uint)HHPopupMessage.eMessageBoxType.OK);
					}	
					else throw new System.NotSupportedException(response.Fault.Message);
				}
			}
			else
			{
				HHPopupMessage popup = HHGameHUDControllerBase.instance.NewMessageBox();
				if(null != popup)
				{
					popup.Init(response.Fault.Message, (uint)HHPopupMessage.eMessageBoxType.Message);
					popup.AddDelegate(HHPopupMessage.eButtonType.OK, this, "HttpResponseErrorCheckDelegate", response.Fault.Code.ToString(), response.Fault.RedirectURL);
				}	
				else throw new System.NotSupportedException(response.Fault.Message);
			}
			return false;
		}

		/// <summary>
		/// Codes -998 and -997 return the player to the login scene; any other code, or text that
		/// does not parse, loads the frontend through the HUD controller cast to
		/// HHBackendController. A non-empty redirect URL is then opened in either case.
		/// </summary>
		public virtual void HttpResponseErrorCheckDelegate(object ErrorCode, object RedirectURL)
		{
			int code = 0;
			if(int.TryParse(ErrorCode as string, out code) && (code == -998 || code == -997))
			{
                HHGameHUDControllerBase.instance.ChangeSceneToLogin();
			}
			else
			{
                (HHGameHUDControllerBase.instance as HHBackendController).LoadFrontend();
			}

			string url = RedirectURL as string;
			if (! string.IsNullOrEmpty(url)) Application.OpenURL(url);
		}

        /// <summary>
        /// Waits until the HTTP client reports it is initialized, then subscribes
        /// StartMatchDelegate before sending the request, so the handler is in place when the reply
        /// arrives.
        /// </summary>
        protected virtual IEnumerator RequestStartMatch()
        {
            _httpClient = NxSingleton<HHHttpClient>.instance;

            while (!HHHttpClient.bInitialized)
                yield return null;

            _httpClient.ResponseDelegate += StartMatchDelegate;
            _httpClient.ReqStartScenarioMatch();
        }

        /// <summary>
        /// Parses the reply and checks its Fault object. Only a reply without an error records the
        /// UTC start time on the backend controller, if there is one, and sets
        /// IsRequestGameSuccess, which lets PendingMatch start the match. A parse failure or a
        /// missing fault is logged and leaves the flag false.
        /// </summary>
        protected virtual void StartMatchDelegate(StringBuilder IncomingData)
        {
            try
            {
                JSON RecvData = new JSON(IncomingData.ToString());
				if (!HttpResponseErrorCheck(RecvData["Fault"] as JSON)) return;

                var fieldman = HHGameHUDControllerBase.instance as HHBackendController;
                if(fieldman != null)
                {
                    fieldman.GameStartDateTime = DateTime.UtcNow;
                }

                IsRequestGameSuccess = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

      

        protected virtual IEnumerator StageFailed_EnterState()
        {
            yield break;
        }

        protected virtual void StageFailed_Revival()
        {
        }

        protected virtual void StageFailed_ExitState()
        {
        }

        protected virtual IEnumerator BattlezoneEnd_EnterState()
        {
            yield break;
        }

        protected virtual void BattlezoneEnd_Update()
        {
        }

        protected virtual void BattlezoneEnd_ExitState()
        {
        }

        protected virtual void InPlayMakerScene_EnterState()
        {
        }

        protected virtual void InPlayMakerScene_Update()
        {
        }

        protected virtual void InPlayMakerScene_ExitState()
        {
        }

        /// <summary>
        /// Pops itself on entry, so entering BossSpawnScene returns straight to the state beneath
        /// it on the stack.
        /// </summary>
        protected virtual IEnumerator BossSpawnScene_EnterState()
        {
            // empty state
            PopState();
            yield break;
        }

        protected virtual void BossSpawnScene_Update()
        {
            // empty state
        }

        protected virtual void BossSpawnScene_ExitState()
        {
            
        }
    }
}
