/*
 * Runs the match flow of a team game as named states: damage and slow-motion rules while the match
 * runs, the end-of-match server exchange and reward scene, the move from one battle zone to the
 * next, and the boss entrance cutscene. The base machine calls the methods prefixed with a state
 * name as that state's hooks, and the coroutine enter hooks end by popping their own state. All
 * hooks reach the game through myTeamGame, which is the owner cast to HHTeamGame. MatchOver runs a
 * chain of calls: end-match request, its response, leave-game request, its response, then the
 * reward scene from the update hook.
 */
namespace Telnolor.HiddenHeart
{
    using Telnolor.Core;
    using Telnolor.Engine;
    using Telnolor.Engine.Controller;
    using Telnolor.Helper.GameAnalytics;
    using Telnolor.HiddenHeart.Archetype;
    using Telnolor.HiddenHeart.CameraExtend;
    using Telnolor.HiddenHeart.GameHUD;
    using Telnolor.HiddenHeart.GameHUD.Backend;
    using Telnolor.HiddenHeart.Level;
    using Telnolor.HiddenHeart.Networks;
    using System;
    using System.Collections;
    using System.Text;
    using UnityEngine;
    /// <summary>
    /// HiddenHeart의 TeamGame에 대한 상태관리를 담당한다.(FSM에 가까운 Custom State Machine)
    /// </summary>
    public class HHTeamGameStateMachine : HHGameStateMachine
    {
        #region proptected field
        /// <summary>
        /// The owner as a team game, set by SetOwner. It is null when the owner is some other
        /// actor, so the MatchOver hooks read Owner again before they use it.
        /// </summary>
        protected HHTeamGame myTeamGame;
        /// <summary>
        /// The state for which cbAllowBulletTime was last looked up. AllowBulletTime compares it by
        /// reference, so the name lookup runs again only after the current state changes.
        /// </summary>
        private object lastAllowBulletTimeState;
        /// <summary>
        /// Cached result of the base FindFunction lookup for "AllowBulletTime". It is null when the
        /// lookup finds nothing, and AllowBulletTime then returns false.
        /// </summary>
        private Func<NxGamePawn, bool> cbAllowBulletTime;
        /// <summary>
        /// Result code sent with the leave-game request. MatchOver_EnterState sets it from
        /// EndGameReason, and it keeps its previous value, which starts at 0, when no keyword
        /// matches.
        /// </summary>
        protected int MatchResultTypeIndex;
        #endregion

        public HHTeamGameStateMachine()
        {
        }

        /// <summary>
        /// Reason text for the match end taken from the team game, or an empty string when no team
        /// game is attached, so the Contains checks in MatchOver never see null.
        /// </summary>
        public string EndGameReason
        {
            get
            {
                if (this.myTeamGame == null)
                {
                    return string.Empty;
                }
                return this.myTeamGame.EndGameReason;
            }
        }

        /// <summary>
        /// The base call runs first, and then the owner is cast. A non-team-game owner leaves
        /// myTeamGame null rather than throwing.
        /// </summary>
        public override void SetOwner(NxActor newOwner)
        {
            base.SetOwner(newOwner);
            this.myTeamGame = newOwner as HHTeamGame;
        }
        /// <summary>
        /// 현재 State가 슬로우 모션에 진입할 수 있는지 체크한다.
        /// </summary>
        /// <param name="OwnerPawn"></param>
        /// <returns></returns>
        public bool AllowBulletTime(NxGamePawn OwnerPawn)
        {
            // With no pawn or no current state, the answer is false without a lookup. Otherwise
            // the delegate found for the current state decides, and it is reused across calls
            // until the state object changes.
            if (OwnerPawn != null && !object.ReferenceEquals(this.currentState, null))
            {
                if (!object.ReferenceEquals(this.lastAllowBulletTimeState, this.currentState))
                {
                    this.lastAllowBulletTimeState = this.currentState;
                    this.cbAllowBulletTime = base.FindFunction<Func<NxGamePawn, bool>>("AllowBulletTime");
                }
                if (this.cbAllowBulletTime != null)
                {
                    return this.cbAllowBulletTime(OwnerPawn);
                }
            }
            return false;
        }
        #region MatchInProgress
        /// <summary>
        /// Always returns true, and the only effect is on Damage. A hit on an HHGamePawn that has
        /// spawn protection is zeroed, for example 35 becomes 0, while other pawn types and
        /// unprotected pawns keep the damage passed in.
        /// </summary>
        protected virtual bool MatchInProgress_ReduceDamage(ref int Damage, NxGamePawn injured, NxController instigatedBy, Vector3 HitLocation, ref Vector3 Momentum, string DamageType, NxActor DamageCauser)
        {
            var hhGamePawn = injured as HHGamePawn;
            if (hhGamePawn != null)
            {
                if (hhGamePawn.bSpawnProtection)
                {
                    Damage = 0;
                }
            }

            return true;
        }
        /// <summary>
        /// 현재 State가 슬로우 모션에 진입할 수 있는지 체크하는 함수의 기본버전
        /// </summary>
        /// <param name="OwnerPawn"></param>
        /// <returns></returns>
        protected virtual bool MatchInProgress_AllowBulletTime(NxGamePawn OwnerPawn)
        {
            // Slow motion here is allowed only for a pawn flagged as a player, so pawns without
            // the player flag never start it in this state.
            if (OwnerPawn == null || !OwnerPawn.bIsPlayer)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 인자로 넘어온 상태로 변경 가능한지 여부를 판단한다.
        /// ( State 추가 및 Override에 대한 Default Version )
        /// </summary>
        protected bool MatchInProgress_CanChainState(object NextState)
        {
            return false;
        }
        /// <summary>
        /// 지금 State에서 다른 상태로 교체 가능한지 여부를 판단한다.
        /// ( State 변경시 Override에 대한 Default Version )
        /// </summary>
        protected bool MatchInProgress_CanOverrideStateWith(object NextState)
        {
            // NextState arrives boxed, so the code checks the enum type first and then unboxes it
            // through int. Failure, battle-zone transition, scripted scene and boss entrance may
            // replace a running match. Any other value, or any non-enum object, is refused.
            if (NextState is HHGameStateMachine.EHHGameState)
            {
                switch ((EHHGameState)(int)NextState)
                {
                    case EHHGameState.StageFailed:
                    case EHHGameState.BattlezoneEnd:
                    case EHHGameState.InPlayMakerScene:
                    case EHHGameState.BossSpawnScene:
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 지금 State에 머물러 있는 상태에서 다른 상태로 넘어가게 하는 함수.(Default 버전에서는 false를 리턴한다.)<para/>
        /// 일반적인 State에서는 아래 함수 CanOverrideStateWith()를 써도 무방하다.
        /// </summary>
        protected bool MatchInProgress_CanOverrideState(object InState)
        {
            return false;
        }
        #endregion
        #region MatchOver
        /// <summary>
        /// Passes the response's "Fault" entry to the base HTTP error check, and the result decides
        /// whether the leave-game step follows. The leave-game variant below makes the same check,
        /// so either one can be overridden on its own.
        /// </summary>
        protected bool MatchOver_ResponseErrorCheck_EndMatch(Helper.MiniJson.JSON response)
        {
            if (!base.HttpResponseErrorCheck(response["Fault"] as Helper.MiniJson.JSON))
            {
                return false;
            }
            return true;
        }
        protected bool MatchOver_ResponseErrorCheck_LeaveGame(Helper.MiniJson.JSON response)
        {
            if (!base.HttpResponseErrorCheck(response["Fault"] as Helper.MiniJson.JSON))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The ignore list takes Killed, MatchIsInProgress and RestartPlayer first, so those calls
        /// do not reopen play while the match is ending. The reward flag and the leave-game flag
        /// are reset here, so each entry into MatchOver can show the reward scene once again.
        /// </summary>
        protected override IEnumerator MatchOver_EnterState()
        {
            base.AddIgnoreMethod("Killed");
            base.AddIgnoreMethod("MatchIsInProgress");
            base.AddIgnoreMethod("RestartPlayer");
            HHLevelManager.instance.SetWorldMatColor(Color.white);

            this.GameInfo = Owner as NxGameInfo;
            if (this.myTeamGame == null)
            {
                this.myTeamGame = Owner as HHTeamGame;
            }
            this.bShowRewardScene = false;
            this.myTeamGame.bReceivedLeaveGame = false;
            WorldInfo.GRI.bStopCountDown = true;
            // The first keyword found wins, in this order. For example, a reason that contains
            // both "Win" and "TimeLimit" gives 1, and one that contains only "OutOfLives" gives 7.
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

            // On a loss the camera turns grayscale until MatchOver_ExitState, and the HUD gets the
            // reason text. On a win the victory routine plays instead.
            if (!this.myTeamGame.bPlayerWin)
            {
                if (HHCamera.instance != null)
                {
                    HHCamera.instance.Grayscale(true);
                }
                HHGameHUDControllerBase.instance.EndGameReason = EndGameReason;
            }

            PlayMaker.playMakerEventBroadcaster.NotifyMatchOver(this.EndGameReason);

            if (this.myTeamGame.bPlayerWin)
            {
                this.myTeamGame.PlayWonTheMatch();
            }

            // Starts the server chain. Its callbacks run later, so the coroutine ends at once and
            // MatchOver_Update waits for the result.
            MatchOver_ReqEndMatch();
            yield break;
        }

        protected virtual void MatchOver_ReqEndMatch()
        {
            // The response handler is added before the request is sent, so the reply is routed to
            // MatchOver_ResEndMatch.
            this._httpClient.ResponseDelegate += MatchOver_ResEndMatch;
            this._httpClient.ReqEndScenarioMatch();
        }

        protected virtual void MatchOver_ResEndMatch(StringBuilder IncomingData)
        {
            var response = new Helper.MiniJson.JSON(IncomingData.ToString());

            var networkPlayerSetting = Helper.Singleton<HHPlayerSetting>.instance;
            // The active recording is stopped and tagged with the mode, stage, difficulty, boss
            // name and elapsed time. This happens before the fault check, so it also runs when the
            // server reports an error.
            if (networkPlayerSetting.bRecordEveryplay && Everyplay.IsRecording())
            {
                Everyplay.StopRecording();

                var networkPlayer = NxSingleton<HHNetworkPlayer>.instance;
                var currentStageInfo = networkPlayer.CurrentStage;

                Everyplay.SetMetadata("game_mode", "Scenario");
                Everyplay.SetMetadata("level_name", currentStageInfo.StageInfo.StageName);
                Everyplay.SetMetadata("game_difficulty", ((StageDifficultyType)currentStageInfo.StageInfo.GameDifficulty).ToString());
                Everyplay.SetMetadata("stage_boss", NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextCharacterName(currentStageInfo.StageInfo.BossCID));
                Everyplay.SetMetadata("Scenario_ClearTime", WorldInfo.GRI.ElapsedTime);
            }

            // A faulted response ends the chain here: no leave-game request is made,
            // bReceivedLeaveGame stays false, and the reward scene never appears.
            if (!MatchOver_ResponseErrorCheck_EndMatch(response))
            {
                return;
            }

            MatchOver_ReqLeaveGame();
        }

        protected virtual void MatchOver_ReqLeaveGame()
        {
            // WorldInfo, myTeamGame and the HTTP client are each filled from their singletons or
            // the owner when missing. If one is still missing, a NullReferenceException names it
            // instead of failing later in the request.
            if (WorldInfo == null)
            {
                WorldInfo = NxSingleton<NxWorldInfo>.instance;
            }

            if (this.myTeamGame == null)
            {
                this.myTeamGame = Owner as HHTeamGame;
            }
            if (this.myTeamGame == null)
            {
                throw new NullReferenceException("myTeamGame is null");
            }
            this.myTeamGame.bReceivedLeaveGame = false;
            // Counts human-flagged team-0 bots that have no master controller, that is, squad
            // members that are not summons. Each one is counted and then taken back off when its
            // replicated health is above zero, so the total is the number of dead members.
            int saveSquadMemberCount = 0;
            NxAIController bot = NxAIController.AllAIControllers;
            while (bot != null)
            {
                if (bot.GetTeamNum() == 0 && bot.bIsPlayer && (bot as HHAIController).MasterController == null
                    && bot.PlayerReplicationInfo != null)
                {
                    ++saveSquadMemberCount;

                    if (bot.PlayerReplicationInfo.Health > 0)
                    {
                        --saveSquadMemberCount;
                    }
                }
                bot = bot.NextBot;
            }
            // Limits the dead count to 0..3. For example, four dead members are reported as 3.
            saveSquadMemberCount = Mathf.Clamp(saveSquadMemberCount, 0, 3);

            if (this._httpClient == null)
            {
                this._httpClient = NxSingleton<CYRATIA.Unity.Client.HHHttpClient>.instance;
            }
            if (this._httpClient == null)
            {
                throw new NullReferenceException("HttpClient is null");
            }
            this._httpClient.ResponseDelegate += MatchOver_ResLeaveGame;
            if (this.WorldInfo == null)
            {
                throw new NullReferenceException("WorldInfo is null");
            }
            if (this.WorldInfo.GRI == null)
            {
                throw new NullReferenceException("GRI is null");
            }

            // A backend HUD supplies its hold time and treasure-box data. Without one, the request
            // sends 0 and null in their place, with the same elapsed time, result code and dead
            // count.
            var backendHUD = HHGameHUDControllerBase.instance as HHBackendController;
            if (backendHUD != null)
            {
                this._httpClient.ReqLeaveScenarioGame(this.WorldInfo.GRI.ElapsedTime, backendHUD.HoldTime, MatchResultTypeIndex, backendHUD.TreasureBoxUIDData, saveSquadMemberCount);
            }
            else
            {
                this._httpClient.ReqLeaveScenarioGame(this.WorldInfo.GRI.ElapsedTime, 0, MatchResultTypeIndex, null, saveSquadMemberCount);
            }
        }

        protected virtual void MatchOver_ResLeaveGame(StringBuilder IncomingData)
        {
            var response = new Helper.MiniJson.JSON(IncomingData.ToString());

            // Only a response without a fault marks the leave as received, which is the flag
            // MatchOver_Update waits on.
            if (!MatchOver_ResponseErrorCheck_LeaveGame(response))
            {
                return;
            }

            this.myTeamGame.bReceivedLeaveGame = true;
            // Clears the static enter-game token once the leave has been accepted, and resets the
            // game speed, which a slow-motion effect may have left changed.
            CYRATIA.Unity.Client.HHHttpClient.EnterGameToken = 0;
            if (this.myGame != null)
            {
                this.myGame.ResetGameSpeed();
            }
            var hudController = HHGameHUDControllerBase.instance as HHBackendController;
            // The decoded reward is stored on the backend HUD, and its grade, experience and gold
            // are logged. The label carries the stage index, English name and division when stage
            // info exists, and reads "Response" otherwise.
            hudController.StageClearReward = CYRATIA.Unity.Client.HHProtocolExtensions.DeserializeLeaveGameResponse(response);
            var currentStageInfo = NxSingleton<HHNetworkPlayer>.instance.CurrentStage;
            if (null != currentStageInfo && null != currentStageInfo.StageInfo)
            {
                HHGameAnalyticsHelper.LogEvent("StageClearReward", String.Format("{0} [{1} ({2})]", currentStageInfo.StageInfo.Idx, currentStageInfo.StageInfo.StageNameEn, ((StageDivisionType)currentStageInfo.StageInfo.StageDivision).ToString()),
                    String.Format("ClearGrade {0}, ClearExp {1} ClearGold {2}", hudController.StageClearReward.ClearGrade, hudController.StageClearReward.ClearExp, hudController.StageClearReward.ClearGold), 0);
            }
            else
            {
                HHGameAnalyticsHelper.LogEvent("StageClearReward", "Response",
                    String.Format("ClearGrade {0}, ClearExp {1} ClearGold {2}", hudController.StageClearReward.ClearGrade, hudController.StageClearReward.ClearExp, hudController.StageClearReward.ClearGold), 0);
            }
        }
        /// <summary>
        /// Runs whenever the base machine updates MatchOver. It opens the reward scene only after a
        /// win once the leave-game reply has arrived, so a lost match stays on the result HUD.
        /// </summary>
        protected override void MatchOver_Update()
        {
            if (this.myTeamGame != null && this.myTeamGame.bReceivedLeaveGame && this.myTeamGame.bPlayerWin)
            {
                MatchOver_ShowRewardScene();
            }
        }

        protected bool bShowRewardScene { get; set; }
        /// <summary>
        /// Repeats the win and leave checks so that it also holds when a subclass calls it
        /// directly. bShowRewardScene makes the HUD scene change happen once per MatchOver entry,
        /// even though the update hook keeps calling it.
        /// </summary>
        protected virtual void MatchOver_ShowRewardScene()
        {
            if (this.myTeamGame == null || !this.myTeamGame.bReceivedLeaveGame || !this.myTeamGame.bPlayerWin)
                return;
            if (bShowRewardScene)
                return;
            bShowRewardScene = true;
            HHGameHUDControllerBase.instance.sceneChange(GAMEHUD_SCENE.INGAME_RESULT);
        }

        /// <summary>
        /// Undoes the grayscale that a loss turned on in MatchOver_EnterState. It has no effect
        /// after a win.
        /// </summary>
        protected override void MatchOver_ExitState()
        {
            if (HHCamera.instance != null)
            {
                HHCamera.instance.Grayscale(false);
            }
        }

        /// <summary>
        /// Shows a network error popup whose OK button calls MatchOver_RequestErrorDelegate. If the
        /// HUD returns no message box, nothing is shown.
        /// </summary>
        protected virtual void MatchOver_RequestError(string ErrMsg)
        {
            HHGameHUDControllerBase controller = HHGameHUDControllerBase.instance;
            HHPopupMessage newMessageBox = controller.NewMessageBox();
            if (newMessageBox != null)
            {
                newMessageBox.InitLocalizedText("NETWORK_ERROR_GO_TO_LOBBY", 1);
                newMessageBox.AddDelegate(HHPopupMessage.eButtonType.OK, new EventDelegate.Callback(this.MatchOver_RequestErrorDelegate));
            }
        }

        /// <summary>
        /// Sends the player back to the frontend through the backend HUD.
        /// </summary>
        public virtual void MatchOver_RequestErrorDelegate()
        {
            HHBackendController hud = HHGameHUDControllerBase.instance as HHBackendController;
            hud.LoadFrontend();
        }
        #endregion
        #region BattlezoneEnd
        /// <summary>
        /// Stops slow motion and disables pausing for the whole zone move, which
        /// BattlezoneEnd_ExitState turns back on. Without a squad the state pops itself at once, at
        /// this point and at each later squad check.
        /// </summary>
        protected override IEnumerator BattlezoneEnd_EnterState()
        {
            HHBulletTimeManager.Deactivate();
            HHGameHUDHelper.HUDEnabled_PauseButton(false);

            HHSquadAI Squad = null;
            if (null != this.myTeamGame.myTeamInfo)
            {
                Squad = this.myTeamGame.myTeamInfo.Squads;
            }
            if (null != Squad && null != Squad.SquadMembers)
            {
                // Tells clients the zone has ended, then lets the squad leader and every squad
                // member that is an HHAIPlayerController react before the next frame.
                this.myTeamGame.BroadcastBattleZoneMessage((int)HHControllerCommandProxy.EBattlezoneOperationType.End, 0, 0, string.Empty);
                if (Squad.SquadLeaderPC)
                {
                    Squad.SquadLeaderPC.HasBattlezoneEnded();
                }

                HHAIPlayerController Bot = null;
                NxAIController AI = Squad.SquadMembers;
                while (null != AI)
                {
                    Bot = AI as HHAIPlayerController;
                    if (null != Bot)
                    {
                        Bot.HasBattlezoneEnded();
                    }
                    AI = AI.NextSquadMember;
                }
            }
            else
            {
                base.PopStateExt(EHHGameState.BattlezoneEnd);
                yield break;
            }
            yield return null;

            HHBulletTimeManager.Deactivate();
            HHLevelManager.instance.SetWorldMatColor(Color.white);
            HHLevelManager levelManager = HHLevelManager.instance;
            // Reads the boss flag from the next zone, before StartBattleZone moves the level
            // forward. This decides between the boss and normal move messages and transitions. The
            // announced index is the current index plus one, out of the total zone count.
            ZoneInfos NextBattleZoneInfo = levelManager.NextBattleZoneInfo;
            bool bBossZone = NextBattleZoneInfo.bHasZoneBoss;
            int BattleZoneInfosCount = levelManager.BattleZoneInfosCount;

            Squad = null;
            if (null != this.myTeamGame.myTeamInfo)
            {
                Squad = this.myTeamGame.myTeamInfo.Squads;
            }
            this.myTeamGame.BroadcastBattleZoneMessage((bBossZone) ? ((int)HHControllerCommandProxy.EBattlezoneOperationType.BossMove) : ((int)HHControllerCommandProxy.EBattlezoneOperationType.Move), levelManager.CurrentBattleZoneInfoIndex + 1, BattleZoneInfosCount, string.Empty);

            // Holds for 2 real seconds. Time.realtimeSinceStartup keeps counting even when the
            // game's time scale is changed.
            float holdTimer = Time.realtimeSinceStartup + 2f;
            while (holdTimer > Time.realtimeSinceStartup)
            {
                yield return null;
            }

            var networkPlayerSetting = Helper.Singleton<HHPlayerSetting>.instance;
            // After the hold, waits each frame until auto battle is on or any key is pressed, so a
            // manual player confirms the move.
            while (!networkPlayerSetting.ToggleAutoBattle && !Input.anyKeyDown)
            {
                yield return null;
            }

            if (HHPostProcess.SceneTransitionManager)
            {
                HHPostProcess.SceneTransitionManager.PlaySceneTransition((bBossZone) ? HHSceneTransitionManager.ESceneTransition.EntranceBoss : HHSceneTransitionManager.ESceneTransition.EntranceZone);
            }

            Squad = null;
            if (null != this.myTeamGame.myTeamInfo)
            {
                Squad = this.myTeamGame.myTeamInfo.Squads;
            }
            // Tears down the old zone and builds the new one in sequence, then polls
            // bCompleteStartBattleZone, because the start coroutine may return before setup
            // finishes.
            yield return levelManager.EndBattleZone();
            yield return levelManager.StartBattleZone();
            while (!levelManager.bCompleteStartBattleZone)
            {
                yield return null;
            }

            {
                HHAIController Bot = null;
                // With the new zone built, every HHAIController that is not an
                // HHAIPlayerController, such as enemies and summons, gets the zone-end notice.
                // Squad players were notified earlier.
                NxAIController AI = NxAIController.AllAIControllers;
                while (null != AI)
                {
                    Bot = AI as HHAIController;
                    if (null == AI as HHAIPlayerController)
                    {
                        if (null != Bot)
                        {
                            Bot.HasBattlezoneEnded();
                        }
                    }
                    AI = AI.NextBot;
                }
            }

            Squad = null;
            if (null != this.myTeamGame.myTeamInfo)
            {
                Squad = this.myTeamGame.myTeamInfo.Squads;
            }
            if (null != Squad && null != Squad.SquadMembers)
            {
                // Announces the move again. The current index is used here, because
                // StartBattleZone has already moved it forward.
                this.myTeamGame.BroadcastBattleZoneMessage((bBossZone) ? ((int)HHControllerCommandProxy.EBattlezoneOperationType.BossMove) : ((int)HHControllerCommandProxy.EBattlezoneOperationType.Move), levelManager.CurrentBattleZoneInfoIndex, BattleZoneInfosCount, string.Empty);

                // Half the visible width of the orthographic camera: the half-height times the
                // aspect ratio. For example, size 5 with aspect 1.6 gives 8.
                float ViewHalfSize = HHNetworkPlayer.LocalPC.PlayerCamera.orthographicSize * HHNetworkPlayer.LocalPC.PlayerCamera.aspect;
                Vector3 CamLoc = HHNetworkPlayer.LocalPC.PlayerCameraTransform.position;
                HHNetworkPlayer.LocalPC.PlayerCameraTransform.position = CamLoc;

                NxAIController AI = Squad.SquadMembers;
                HHAIController Bot = null;
                while (null != AI)
                {
                    // Only living squad members with a pawn are moved. Each has its fixed view
                    // pinned to the camera position and its queued commands cleared before it is
                    // placed.
                    if (null != AI.Pawn && 0 < AI.Pawn.Health && !AI.IsDead())
                    {
                        Bot = AI as HHAIController;
                        if (null != Bot)
                        {
                            Bot.Pawn.FixedViewLoc = HHNetworkPlayer.LocalPC.PlayerCameraTransform.position;
                            Bot.Pawn.FixedViewRot = Quaternion.identity;
                            Bot.ResetCommandList();
                            if (null != Bot.myGamePawn)
                            {
                                HHLevelZonePlayerStart startSpot = this.myGame.FindPlayerStart(Bot);
                                Vector3 InLastSquadLocation = startSpot.position;

                                if (null != Bot.Pawn.InvManager)
                                {
                                    // A stun debuff is disposed and the pawn unfrozen, so the
                                    // member can take the scripted walk below.
                                    HHInvDebuff_Stunned TimedInventory = Bot.Pawn.InvManager.HasInventoryOfClass<HHInvDebuff_Stunned>();
                                    if (null != TimedInventory)
                                    {
                                        TimedInventory.Dispose();
                                        Bot.myGamePawn.Unfreeze();
                                    }
                                }

                                // A free, unstunned member ends any special move and starts just
                                // left of the screen edge, then walks to its start spot. For
                                // example, camera x 10, half-width 8 and radius 0.4 give x = 10 −
                                // 8 − 1 = 1. Members with a master controller, or still stunned,
                                // stay at the start spot itself.
                                if (Bot.MasterController == null && !Bot.IsStunned())
                                {
                                    Bot.myGamePawn.EndSpecialMove();
                                    InLastSquadLocation.x = CamLoc.x - ViewHalfSize - (Bot.GetCollisionRadius() * 2.5f);
                                    Bot.bMovingToRoute = true;
                                    Bot.ScriptedMove(startSpot.position, 1f);
                                }

                                Bot.Pawn.Location = InLastSquadLocation;
                                Bot.Location = InLastSquadLocation;
                            }
                        }
                    }

                    AI = AI.NextSquadMember;
                }
            }
            else
            {
                base.PopStateExt(EHHGameState.BattlezoneEnd);
                yield break;
            }

            // Lets the transition finish its update when the platform supports it, before the wait
            // for arrivals.
            if (HHPostProcess.SceneTransitionManager && HHPostProcess.SceneTransitionManager.isSupported)
            {
                yield return HHPostProcess.SceneTransitionManager.OnUpdate();
            }
            yield return null;

            bool bMoveToNextBattlezoneComplete;
            // Yields before each check, then polls until no squad member that is an
            // HHAIPlayerController is still on its scripted route. If the squad disappears
            // meanwhile, the state pops itself.
            do
            {
                yield return null;
                bMoveToNextBattlezoneComplete = true;
                Squad = null;
                if (null != this.myTeamGame.myTeamInfo)
                {
                    Squad = this.myTeamGame.myTeamInfo.Squads;
                }
                if (null != Squad && null != Squad.SquadMembers)
                {
                    HHAIPlayerController Bot2 = null;
                    NxAIController AI2 = Squad.SquadMembers;
                    while (null != AI2)
                    {
                        Bot2 = AI2 as HHAIPlayerController;
                        if (null != Bot2 && Bot2.bMovingToRoute)
                        {
                            bMoveToNextBattlezoneComplete = false;
                            break;
                        }
                        AI2 = AI2.NextSquadMember;
                    }
                }
                else
                {
                    base.PopStateExt(EHHGameState.BattlezoneEnd);
                    yield break;
                }
            } while (!bMoveToNextBattlezoneComplete);
            yield return null;

            // A short real-time pause of 0.25 s after everyone arrives, before the state pops and
            // ExitState hands control back.
            holdTimer = Time.realtimeSinceStartup + 0.25f;
            while (holdTimer > Time.realtimeSinceStartup)
            {
                yield return null;
            }

            base.PopStateExt(EHHGameState.BattlezoneEnd);
            yield break;
        }

        /// <summary>
        /// Runs after the level has moved on, so CurrentBattleZoneInfo is the new zone. Its boss
        /// flag goes to the squad leader and to every living AI controller, then ZoneMoved is
        /// broadcast and pausing is enabled again.
        /// </summary>
        protected override void BattlezoneEnd_ExitState()
        {
            HHAIController Bot = null;
            HHSquadAI Squad = null;
            if (null != this.myTeamGame.myTeamInfo)
            {
                Squad = this.myTeamGame.myTeamInfo.Squads;
            }
            bool bBossZone = HHLevelManager.instance.CurrentBattleZoneInfo.bHasZoneBoss;
            if (null != Squad && null != Squad.SquadMembers)
            {
                if (Squad.SquadLeaderPC)
                {
                    Squad.SquadLeaderPC.BattlezoneMoved(bBossZone);
                }
            }

            NxAIController AI = HHAIController.AllAIControllers;
            while (null != AI)
            {
                if (null != AI.Pawn && 0 < AI.Pawn.Health && !AI.IsDead())
                {
                    Bot = AI as HHAIController;
                    if (null != Bot)
                    {
                        Bot.BattlezoneMoved(bBossZone);
                    }
                }

                AI = AI.NextBot;
            }

            this.myTeamGame.BroadcastBattleZoneMessage((int)HHControllerCommandProxy.EBattlezoneOperationType.ZoneMoved, 0, 0, string.Empty);
            HHGameHUDHelper.HUDEnabled_PauseButton(true);
        }
        /// <summary>
        /// While changing zones, only a scripted scene or a boss entrance may be chained after this
        /// state. Replacing it outright is refused by the method below.
        /// </summary>
        protected bool BattlezoneEnd_CanChainState(object NextState)
        {
            if (NextState is HHGameStateMachine.EHHGameState)
            {
                var state = (EHHGameState)(int)NextState;
                if (state == EHHGameState.InPlayMakerScene || state == EHHGameState.BossSpawnScene)
                    return true;
            }
            return false;
        }
        protected bool BattlezoneEnd_CanOverrideStateWith(object NextState)
        {
            return false;
        }
        #endregion

        #region InPlayMakerScene

        /// <summary>
        /// Pausing is disabled for the length of a scripted scene and restored on exit.
        /// </summary>
        protected override void InPlayMakerScene_EnterState()
        {
            HHGameHUDHelper.HUDEnabled_PauseButton(false);
        }

        protected override void InPlayMakerScene_ExitState()
        {
            HHGameHUDHelper.HUDEnabled_PauseButton(true);
        }
        #endregion

        #region BossSpawnScene

        /// <summary>
        /// Puts the local camera focus on the boss, then waits each frame while any living AI is
        /// still walking a route or playing its player-entrance scene, so the boss intro does not
        /// overlap the squad's arrival.
        /// </summary>
        protected override IEnumerator BossSpawnScene_EnterState()
        {
            HHGameHUDHelper.HUDEnabled_PauseButton(false);
            HHNetworkPlayer.LocalPC.Focus = myTeamGame.BossController.Pawn;
            bool bPlayerEnteranceScene;
            do
            {
                bPlayerEnteranceScene = false;
                NxAIController AI = NxAIController.AllAIControllers;
                while (null != AI)
                {
                    if (null != AI.Pawn && !AI.IsDead())
                    {
                        if (AI.bMovingToRoute || AI.IsInState(HHAIControllerStateMachine.EHHAIControllerState.PlayerEnteranceScene))
                        {
                            bPlayerEnteranceScene = true;
                            break;
                        }
                    }

                    AI = AI.NextBot;
                }

                if (bPlayerEnteranceScene)
                {
                    yield return null;
                }
            } while (bPlayerEnteranceScene);

            {
                HHGameHUDHelper.HUDEnabled_MyPawn(false);
                HHGameHUDHelper.HUDEnabled_AliancePawn(false);

                myTeamGame.BroadcastGameMessage((int)HHControllerCommandProxy.EGameOperationType.MatchInProgress_BossEnterance, null, null, string.Empty);

                // A boss without an entrance animation plays a scripted entrance scene instead,
                // and this waits until it has stopped moving and has left the entrance state.
                if (!myTeamGame.BossController.HasEnteranceAnimation())
                {
                    myTeamGame.BossController.PlayBossEnteranceScene();
                    while (myTeamGame.BossController.bMovingToRoute || myTeamGame.BossController.IsInState(HHAIControllerStateMachine.EHHAIControllerState.PlayerEnteranceScene))
                    {
                        yield return null;
                    }
                }

                // Pushes BossSpawnScene onto every living controller not already in it and halts
                // walking pawns, which freezes the field during the intro.
                // BossSpawnScene_ExitState pops these states again.
                NxController controller = NxController.AllControllers;
                while (controller != null)
                {
                    if (controller.Pawn != null && !controller.IsDead())
                    {
                        if (!controller.IsInState(EHHGameState.BossSpawnScene))
                        {
                            controller.PushState(EHHGameState.BossSpawnScene);
                            if ((controller.Pawn as HHGamePawn) != null)
                            {
                                (controller.Pawn as HHGamePawn).ForcedStopWalking();
                            }
                        }
                    }

                    controller = controller.Next;
                }

                // Waits 1.5 s of scaled game time. Time.deltaTime is used here, unlike the
                // real-time waits of the zone move.
                float timer = 1.5f;
                while (timer > 0f)
                {
                    yield return null;
                    timer -= Time.deltaTime;
                }

                if (myTeamGame.BossController.HasEnteranceAnimation())
                {
                    // The entrance move starts one frame before the mesh is shown, and then the
                    // code waits until bDoingEnterance clears.
                    myTeamGame.BossController.PlayEnteranceSM();
                    yield return null;

                    myTeamGame.BossController.ShowPawnMesh();
                    while (myTeamGame.BossController.bDoingEnterance)
                    {
                        yield return null;
                    }
                }
            }

            HHNetworkPlayer.LocalPC.MyTeamHUD.DisplayBossName(myTeamGame.BossController.GetCID(), true);
            {
                // The boss name stays up for the roar length plus 0.15 s, and never less than 1.5
                // s. For example, a 2.0 s roar gives 2.15 s, and a 0.5 s roar gives 1.5 s.
                float timer = Mathf.Max(myTeamGame.BossController.myGamePawn.PlayRoarAnimation() + 0.15f, 1.5f);
                while (timer > 0f)
                {
                    yield return null;
                    timer -= Time.deltaTime;
                }
            }
            HHNetworkPlayer.LocalPC.MyTeamHUD.DisplayBossName(0, false);

            HHNetworkPlayer.LocalPC.Focus = null;

            // Popping the state releases the camera focus, which was cleared just above, and runs
            // BossSpawnScene_ExitState.
            base.PopState();
            yield break;
        }
        /// <summary>
        /// Releases each controller that still holds the BossSpawnScene state pushed on entry and
        /// resets attack counters on AI controllers, so combat restarts fresh. It then creates the
        /// boss health bar, signals that the scene is complete, and restores the pause button and
        /// pawn HUDs hidden during the intro.
        /// </summary>
        protected override void BossSpawnScene_ExitState()
        {
            NxController controller = NxController.AllControllers;
            while (controller != null)
            {
                if (controller.IsInState(EHHGameState.BossSpawnScene))
                {
                    controller.PopState(EHHGameState.BossSpawnScene);
                }
                if ((controller as HHAIController) != null)
                {
                    (controller as HHAIController).ResetAttackCounter();
                }

                controller = controller.Next;
            }

            HHNetworkPlayer.LocalPC.MyTeamHUD.CreteBossHp(myTeamGame.BossController.myGamePawn);

            PlayMaker.playMakerEventBroadcaster.NotifyCompleteBossSpawnScene(myTeamGame);

            HHGameHUDHelper.HUDEnabled_PauseButton(true);
            HHGameHUDHelper.HUDEnabled_MyPawn(true);
            HHGameHUDHelper.HUDEnabled_AliancePawn(true);

        }
        #endregion
    }
}
