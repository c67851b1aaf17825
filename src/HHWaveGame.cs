/*
 * Runs the wave match mode. HHWaveGame gathers preload resources from the main Wave squads and
 * scores kills. It counts each player's deaths against MaxLives and decides whether an end-game
 * call really ends the match or pushes StageFailed for a revival. HHWaveGameStateMachine handles
 * StageFailed: slow motion, the revival HUD, then respawns around the camera. It also handles
 * MatchOver and RoundEnded. RoundEnded moves the squad between battle zones: announce the zone,
 * wait for input or auto battle, swap zones, place bots off the left of the view, wait for their
 * scripted moves, then notify the AI. Game speed is reset on destroy and after the slow motion.
 */
#region

using System;
using System.Collections;

using Telnolor.Core;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.HiddenHeart.CameraExtend;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Backend;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.PlayMaker;
using Telnolor.Network;
using UnityEngine;
using Random = UnityEngine.Random;

#endregion

namespace Telnolor.HiddenHeart
{
	public class HHWaveGame : HHTeamGame
	{
        #region Public Structures + Enums
        public override MatchType CurrentMatchType
        {
            get
            {
                return MatchType.Wave;
            }
        }
        public override Type StateMachineBehaviourExClass
        {
            get
            {
                return typeof(HHWaveGameStateMachine);
            }
        }

        public override void OnDestroy()
        {
            // Restores any speed that StageFailed_EnterState halved before the object goes away.
            ResetGameSpeed();
            base.OnDestroy();
        }
		#endregion


		#region HHGame Implementations
		public override void GatherPreloadPackages()
		{
            // All four lists are cleared, but only the preload lists are filled below, so the
            // dynamic-load lists stay empty.
            PreloadPackages.Clear();
            PreloadSoundPackages.Clear();
            DynamicLoadPackages.Clear();
            DynamicLoadSoundPackages.Clear();
			
			var Network = NxSingleton<HHNetworkPlayer>.instance;

            // Squads may be null or hold null entries. Each non-null squad adds the resources for
            // its CID.
            var Squads = Network.GetMainSquads(CurrentMatchType);
            if (Squads != null)
            {
                for (int i = 0, End = Squads.Length; i < End; ++i)
                {
                    if (Squads[i] != null)
                    {
                        GatherGamePawnResources(Squads[i].CID, ref PreloadPackages, ref PreloadSoundPackages, ref PreloadFamilyInfos);
                    }
                }
            }
        }

		#endregion

		#region HHTeamGame Implementations

		protected override void ScoreKill(NxController Killer, NxController Other)
		{
			// A suicide or a death with no killer costs the victim one point. Any other kill gives
			// the killer one point and one kill.
			if (Killer == Other || Killer == null)
			{
				if (Other != null && Other.PlayerReplicationInfo != null) // suicide
					Other.PlayerReplicationInfo.Score--;
			}
			else if (Killer.PlayerReplicationInfo != null)
			{
				++Killer.PlayerReplicationInfo.Score;
                ++Killer.PlayerReplicationInfo.Kills;
			}

            var OtherPRI = (Other != null) ? Other.PlayerReplicationInfo : null;
            if (OtherPRI != null)
            {
                // NumLives counts deaths here. With MaxLives 3, the third death makes NumLives 3
                // and sets bOutOfLives. With MaxLives 0 there is no limit.
                OtherPRI.NumLives++;
                if (MaxLives > 0 && OtherPRI.NumLives >= MaxLives)
                {
                    OtherPRI.bOutOfLives = true;
                }
            }

            ModifyScoreKill(Killer, Other);

            // CheckScore is skipped only when there is no killer and lives are unlimited.
            if (Killer != null || MaxLives > 0)
			{
                CheckScore((Killer != null) ? Killer.PlayerReplicationInfo : null);
			}

            // CheckScore may already have ended the game.
            if (bGameEnded)
                return;

			if (CheckNoOneLives())
			{
				// The killer is named winner unless the death was a suicide. The local camera
				// focus moves to the killer's pawn, or to null if there is no killer or pawn.
				EndGame((Killer != null && Killer != Other) ? Killer.PlayerReplicationInfo : null, "NoOneLives");
				HHNetworkPlayer.LocalPC.Focus = (Killer == null) ? null : (Killer.Pawn != null) ? Killer.Pawn : null;
			}
			
			// The level manager hears of the kill only while the game is still running.
			if (bGameEnded == false)
				NxSingleton<HHLevelManager>.instance.Killed(this, Killer, Other, (Killer != null) ? Killer.Pawn : null);
		}

		public override void EndGame(NxPlayerReplicationInfo Winner, string Reason)
		{
            // When CheckEndGame declines, the match is not over. The reason and winner are still
            // recorded, and StageFailed is pushed so StageFailed_Revival can later pop back.
            if (!CheckEndGame(Winner, Reason))
            {
                bOverTime = true;
                EndGameReason = Reason;
                WinnerPRI = Winner as HHPlayerReplicationInfo;
                bPlayerWin = OnSameTeam(Winner, HHNetworkPlayer.LocalPC);
                this.PushState(HHGameStateMachine.EHHGameState.StageFailed);
                return;
            }

            // A second real end is ignored once bGameEnded is set.
            if (bGameEnded)
                return;

            EndGameReason = Reason;
            WinnerPRI = Winner as HHPlayerReplicationInfo;
            bPlayerWin = OnSameTeam(Winner, HHNetworkPlayer.LocalPC);

            PerformEndGameHandling();

            bGameEnded = true;

            if (WorldInfo)
            {
                WorldInfo.bStartup = false;
            }

            // Avoids re-entering the result state if it is already active.
            if (!this.IsInState(NxGameInfoStateMachine.EGameInfoState.Ended_ShowMatchResult))
            {
                this.GotoState(NxGameInfoStateMachine.EGameInfoState.Ended_ShowMatchResult);
            }
		}
		
		public override bool CheckEndGame(NxPlayerReplicationInfo Winner, string Reason)
		{			
			// A true result from CheckModifiedEndGame means the end is held back. Otherwise every
			// controller is told the game has ended and the end proceeds.
			if (CheckModifiedEndGame(Winner, Reason) == true)
				return false;
			
			for (NxController C = NxController.AllControllers; C != null; C = C.Next)
			{
				C.GameHasEnded(Winner, false);
			}
			return true;
		}

        public override bool CheckModifiedEndGame(NxPlayerReplicationInfo Winner, string Reason)
		{
			// OutOfLives and Surrender always end the match.
			if (Reason.Contains("OutOfLives") || string.Equals(Reason, "Surrender", StringComparison.OrdinalIgnoreCase))
				return false;
			
			// NoOneLives holds the end back for a revival. With MaxLives above 0, any squad member
			// out of lives lets the end proceed. Other reasons go to the base rule.
			if (myTeamInfo != null && myTeamInfo.Squads != null && Reason.Contains("NoOneLives"))
			{
				if (MaxLives > 0)
				{
					for (NxAIController Bot = myTeamInfo.Squads.SquadMembers; Bot != null; Bot = Bot.NextSquadMember)
					{
						if (Bot.PlayerReplicationInfo.bOutOfLives)
							return false;
					}
				}
				return true;
			}
			
			return base.CheckModifiedEndGame(Winner, Reason);
		}

		public override void EndGameStageFailed()
		{
		}
        

		public override void SummonFriend(HHPlayerReplicationInfo friendPRI)
		{

		}
        #endregion
    }

    public class HHWaveGameStateMachine : HHTeamGameStateMachine
    {
		/// <summary>
		/// Set in SetOwner; it is null when the owner is not an HHWaveGame.
		/// </summary>
		protected HHWaveGame myWaveGame;

		#region NxActor Implementations
		public override void SetOwner(NxActor newOwner)
		{
			base.SetOwner(newOwner);
			
			myWaveGame = newOwner as HHWaveGame;
		}
		#endregion

		#region StateMachine Implementations
		protected override IEnumerator StageFailed_EnterState()
		{
			// Halves the game speed for three seconds of wall-clock time, so the slowed speed does
			// not stretch the wait.
			myWaveGame.SetGameSpeed(myWaveGame.GameSpeed * 0.5f);
			
			float delayTimer = Time.realtimeSinceStartup + 3f;
			while (delayTimer > Time.realtimeSinceStartup)
				yield return null;

			myWaveGame.ResetGameSpeed();

            // The HUD is cast and used without a null check, so this state expects the backend
            // controller.
            var Backend = GameHUD.HHGameHUDControllerBase.instance as GameHUD.Backend.HHBackendController;
            Backend.InGameRevival();

			if (HHCamera.instance != null)
			{
				HHCamera.instance.Grayscale(true);
			}

            yield break;
        }
		/// <summary>
		/// The respawn point comes from the camera position with z replaced by y. A camera at (10,
		/// 4, -20) gives (10, 4, 4).
		/// </summary>
		protected override void StageFailed_Revival()
		{
			if (HHCamera.instance != null)
			{
				HHCamera.instance.Grayscale(false);
			}

            var LocalPlayerController = HHNetworkPlayer.LocalPC;
            Vector3 CameraLocation = Vector3.zero;

            CameraLocation = LocalPlayerController.PlayerCameraTransform.position;
            CameraLocation.z = CameraLocation.y;

            LocalPlayerController.SavedLocation = CameraLocation;

            (HHNetworkPlayer.LocalPC.MyHUD as HHTeamHUD).ResetHUD();

			var PlayerNetwork = NxSingleton<HHNetworkPlayer>.instance;
            for (NxController C = NxController.AllControllers; C != null; C = C.Next)
            {
                // Deleted controllers, non-players and those that cannot restart are skipped.
                if (C.bDeleteMe == true || C.bIsPlayer == false || C.CanRestartPlayer() == false)
                    continue;

                // restart all bot and players who didn't die.
                if (C is HHAIPlayerController)
                {
                    Vector3 BestLocation = myWaveGame.FindBestSpot(CameraLocation,C.collisionCylinder,99-50);
                    if (BestLocation == NxHelper.outOfTheWay)
                        BestLocation = CameraLocation;
                    
                    BestLocation = HHAIController.RestrictLocation(BestLocation);
                    
                    C.SavedLocation = BestLocation;
                }

                // 칭호 시스템으로 인한 코드.
                var tempHHPri = C.PlayerReplicationInfo as HHPlayerReplicationInfo;
                if (tempHHPri != null)
                {
                    // SlotIndex is taken as 1-based: slot 1 reads main squad 0. The replication
                    // info is then refreshed from that squad.
                    var tempSquad = PlayerNetwork.GetMainSquad(MatchType.Wave, tempHHPri.SlotIndex - 1);
                    if (tempSquad != null)
                    {
                        tempHHPri = tempHHPri.Set(tempSquad);
                        tempHHPri.PlayerID = tempSquad.PlayerID;
                    }
                }

				if (C.PlayerReplicationInfo as HHPlayerReplicationInfo != null)
					(C.PlayerReplicationInfo as HHPlayerReplicationInfo).PawnAppearanceType = HHGamePawnActor.EPawnAppearanceType.EPawnAppearanceType_SpawnAt;
                // Each controller respawns at its SavedLocation. For the local player that is the
                // camera point set above.
                myWaveGame.RestartPlayer(C, C.SavedLocation, Quaternion.identity, NetworkViewID.unassigned);
            }

            // Pops back to the state below the StageFailed that EndGame pushed.
            PopState();
		}
		protected override void StageFailed_ExitState()
		{
			if (HHCamera.instance != null)
			{
				HHCamera.instance.Grayscale(false);
			}
        }
	
        /// <summary>
        /// Matches the tutorial flow, except that the end-match request is sent only on a loss.
        /// </summary>
        protected override IEnumerator MatchOver_EnterState()
        {
			GameInfo = Owner as NxGameInfo;
			
			var WM = NxSingleton<HHLevelManager>.instance;
			WM.SetWorldMatColor(Color.white);
			
			if (myTeamGame == null)
				myTeamGame = Owner as HHTeamGame;

			bShowRewardScene = false;
			myTeamGame.bReceivedLeaveGame = false;
			
			WorldInfo.GRI.bStopCountDown = true;

			if (EndGameReason.Contains("Win"))    MatchResultTypeIndex = 1;
			else if (EndGameReason.Contains("KilledBoss"))    MatchResultTypeIndex = 2;
			else if (EndGameReason.Contains("KillThemAll"))    MatchResultTypeIndex = 3;
			else if (EndGameReason.Contains("Surrender"))    MatchResultTypeIndex = 4;
			else if (EndGameReason.Contains("TimeLimit"))    MatchResultTypeIndex = 5;
			else if (EndGameReason.Contains("NoOneLives"))    MatchResultTypeIndex = 6;
			else if (EndGameReason.Contains("OutOfLives"))    MatchResultTypeIndex = 7;
			
			
			if (myTeamGame.bPlayerWin == false)
			{
				if (HHCamera.instance != null)
				{
					HHCamera.instance.Grayscale(true);
				}
				GameHUD.HHGameHUDControllerBase.instance.EndGameReason = EndGameReason;
				MatchOver_ReqEndMatch();
			}
			playMakerEventBroadcaster.NotifyMatchOver(EndGameReason);
			
			if (myTeamGame.bPlayerWin == false)
			{
				GameHUD.HHGameHUDControllerBase.instance.sceneChange(GameHUD.GAMEHUD_SCENE.INGAME_RESULT);
			}
			else
			{
				myTeamGame.PlayWonTheMatch();
			}
			
			yield break;
        }

		protected override IEnumerator RoundEnded_EnterState()
		{
			GameHUD.HHGameHUDHelper.HUDEnabled_PauseButton(false);
			
			// With no squad or squad members, the state pops at once. The same check recurs after
			// each wait.
			HHSquadAI Squad = (myTeamGame.myTeamInfo != null) ? myTeamGame.myTeamInfo.Squads : null;
			if (Squad != null && Squad.SquadMembers != null)
			{
                myTeamGame.BroadcastBattleZoneMessage(1, 0, 0);

				if (Squad.SquadLeaderPC)
					Squad.SquadLeaderPC.HasBattlezoneEnded();
				
				HHAIPlayerController Bot = null;
				for (NxAIController C = Squad.SquadMembers; C != null; C = C.NextSquadMember)
				{
					Bot = C as HHAIPlayerController;
					if (Bot != null)
						Bot.HasBattlezoneEnded();
				}
			}
			else
			{
				PopState();
				yield break;
			}
			
			// Waits one frame before reading the next zone's data.
			yield return null;

			HHLevelManager LevelManager = NxSingleton<HHLevelManager>.instance;
            ZoneInfos NextBattleZoneInfo = LevelManager.NextBattleZoneInfo;
            bool bBossZone = NextBattleZoneInfo.bHasZoneBoss;
            int BattleZoneInfosCount = LevelManager.BattleZoneInfosCount;
			
			Squad = (myTeamGame.myTeamInfo != null) ? myTeamGame.myTeamInfo.Squads : null;
			
			// Message type 0 announces a boss zone and 2 a normal one. The zone number shown is
			// the current index plus one.
			myTeamGame.BroadcastBattleZoneMessage((bBossZone == true)?0:2, LevelManager.CurrentBattleZoneInfoIndex + 1, BattleZoneInfosCount);
			
			// Holds two wall-clock seconds, then waits until auto battle is on or any key is
			// pressed.
			float holdTimer = Time.realtimeSinceStartup + 2f;
			while (holdTimer > Time.realtimeSinceStartup)
				yield return null;
			
			// Wait for User Input..
			while (Singleton<HHPlayerSetting>.instance.ToggleAutoBattle == false && Input.anyKeyDown == false)
			{
				yield return null;
			}

			if (HHPostProcess.SceneTransitionManager)
			{
				HHPostProcess.SceneTransitionManager.PlaySceneTransition((bBossZone == true) ? HHSceneTransitionManager.ESceneTransition.BossFade : HHSceneTransitionManager.ESceneTransition.Fade, 1f);
			}
			
			{
				HHAIController Bot = null;
				
				Squad = (myTeamGame.myTeamInfo != null) ? myTeamGame.myTeamInfo.Squads : null;
				
				// Ends the current zone, starts the next one, then polls until the level manager
				// reports the start complete.
				yield return LevelManager.EndBattleZone();
				yield return LevelManager.StartBattleZone();

				while (!LevelManager.bCompleteStartBattleZone)
					yield return null;
				
				// Only AI controllers that are not player controllers are notified here.
				for (NxAIController C = HHAIController.AllAIControllers; C != null; C = C.NextBot)
				{
					if (C as HHAIPlayerController == null)
					{
						Bot = C as HHAIController;
						if (Bot != null)
							Bot.HasBattlezoneEnded();
					}
				}
			}
			Squad = (myTeamGame.myTeamInfo != null) ? myTeamGame.myTeamInfo.Squads : null;

			if (Squad != null && Squad.SquadMembers != null)
			{
                // The announcement is sent again after the zone start, this time with
                // CurrentBattleZoneInfoIndex as is.
                myTeamGame.BroadcastBattleZoneMessage((bBossZone == true) ? 0 : 2, LevelManager.CurrentBattleZoneInfoIndex, BattleZoneInfosCount);

				HHAIController Bot = null;
				
				// Half the view width of the orthographic camera: size 5 with aspect 2 gives 10.
				float ViewHalfSize = HHNetworkPlayer.LocalPC.PlayerCamera.orthographicSize * HHNetworkPlayer.LocalPC.PlayerCamera.aspect;
                Vector3 CamLoc = HHNetworkPlayer.LocalPC.PlayerCameraTransform.position;
                HHNetworkPlayer.LocalPC.PlayerCameraTransform.position = CamLoc;

				for (NxAIController C = Squad.SquadMembers; C != null; C = C.NextSquadMember)
				{
					// Dead or pawnless members are left where they are.
					if (C.Pawn == null || C.Pawn.Health <= 0 || C.IsDead())
						continue;

					Bot = C as HHAIController;
					if (Bot != null)
					{
						Bot.Pawn.FixedViewLoc = HHNetworkPlayer.LocalPC.PlayerCameraTransform.position;
						Bot.Pawn.FixedViewRot = Quaternion.identity;

						Bot.ResetCommandList();
						if (Bot.myGamePawn != null)
						{
							HHLevelZonePlayerStart startSpot = myGame.FindPlayerStart(Bot);
							Vector3 InLastSquadLocation = startSpot.position;

							// 타임인벤토리를 가지고 있다면 (HHInvDebuff_Stunned) 해지하고 캐릭터 원상복구를 꼭 해줘야한다.
							if (Bot.Pawn.InvManager != null)
                            {
                                var TimedInventory = Bot.Pawn.InvManager.HasInventoryOfClass<HHInvDebuff_Stunned>();
                                if (TimedInventory != null)
                                {
                                    TimedInventory.Dispose();
                                    Bot.myGamePawn.Unfreeze();
                                }
                            }

							// A leaderless, unstunned bot is placed off the left edge and walks in
							// by scripted move. With camera x 0, half width 10 and radius 1, it
							// starts at x -12.5. Other bots are put straight on their start spot.
							if (Bot.MasterController == null && Bot.IsStunned() == false)
							{
								// Force End Special Moving
								Bot.myGamePawn.EndSpecialMove();
								
								InLastSquadLocation.x = CamLoc.x - ViewHalfSize - Bot.GetCollisionRadius() * 2.5f;

								Bot.bMovingToRoute = true;
								Bot.ScriptedMove(startSpot.position, 1f);
							}

							// Pawn and controller locations are both set so they agree.
							Bot.Pawn.Location = InLastSquadLocation;
							Bot.Location = InLastSquadLocation;
						}
					}
				}
			}
			else
			{
				PopState();
				yield break;
			}


			// Waits one transition update when a supported scene transition manager exists.
			if (HHPostProcess.SceneTransitionManager && HHPostProcess.SceneTransitionManager.isSupported)
			{
				// wait for 'OnEnable()' frame in 'HHSceneTransitionManager'.
				yield return HHPostProcess.SceneTransitionManager.OnUpdate();
			}

			yield return null;

			bool bMoveToNextBattlezoneComplete = true;
			
			// Polls every frame until no squad AI player controller still has bMovingToRoute set.
			do 
			{
				bMoveToNextBattlezoneComplete = true;
				
				yield return null;
				
				Squad = (myTeamGame.myTeamInfo != null) ? myTeamGame.myTeamInfo.Squads : null;
				
				if (Squad != null && Squad.SquadMembers != null)
				{
					HHAIPlayerController Bot = null;
					for (NxAIController C = Squad.SquadMembers; C != null; C = C.NextSquadMember)
					{
						Bot = C as HHAIPlayerController;
						if (Bot != null && Bot.bMovingToRoute)
						{
							bMoveToNextBattlezoneComplete = false;
							
							break;
						}
					}
				}
				else
				{
					PopState();
					yield break;
				}
			}
			while (bMoveToNextBattlezoneComplete == false);

			yield return null;
			
			// A quarter-second wall-clock pause before bots resume.
			holdTimer = Time.realtimeSinceStartup + 0.25f;
			while (holdTimer > Time.realtimeSinceStartup)
				yield return null;
			
			{
				HHAIController Bot = null;
				
				Squad = (myTeamGame.myTeamInfo != null) ? myTeamGame.myTeamInfo.Squads : null;
				if (Squad != null && Squad.SquadMembers != null)
				{
					// The squad leader and each living AI controller are told the move finished
					// and whether the zone has a boss.
					if (Squad.SquadLeaderPC)
						Squad.SquadLeaderPC.BattlezoneMoved(bBossZone);
				}
				
				for (NxAIController C = HHAIController.AllAIControllers; C != null; C = C.NextBot)
				{
					if (C.Pawn == null || C.Pawn.Health <= 0 || C.IsDead())
						continue;
					
					Bot = C as HHAIController;
					if (Bot != null)
					{
						Bot.BattlezoneMoved(bBossZone);
					}
				}
			}

			// Returns to the state that pushed RoundEnded.
			PopState();
		}
		protected override void RoundEnded_ExitState()
		{
			// Sends message type 4 and re-enables the pause button that RoundEnded_EnterState
			// disabled.
			myWaveGame.BroadcastBattleZoneMessage(4, 0);
			GameHUD.HHGameHUDHelper.HUDEnabled_PauseButton(true);
		}
        #endregion
    }
}
