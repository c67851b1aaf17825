/*
 * Runs the scenario match, where a failed stage can be revived. StageFailed slows the game for
 * three real seconds, then opens the backend's revival UI, grays the camera and hides the pawn and
 * minimap HUD. StageFailed_Revival respawns each restartable player controller near the camera,
 * re-applies squad data, shows a resurrection effect and pops back to the previous state.
 * MatchOver maps the end reason as the ruin machine does, but it sends the end-match request after
 * the scene choice, for wins and losses alike.
 */
using UnityEngine;
using System.Collections;

using Telnolor.Core;

using Telnolor.Engine.Controller;
using Telnolor.Engine.Effects;
using Telnolor.Network;
using Telnolor.Pool;

using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.CameraExtend;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Backend;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.PlayMaker;

using CYRATIA.Unity.Client;
using Newtonsoft.Json;


namespace Telnolor.HiddenHeart
{
	public class HHScenarioGameStateMachine : HHTeamGameStateMachine
	{
		protected HHScenarioGame				myScenarioGame;


		public HHScenarioGameStateMachine()
		{
		}


		public override void SetOwner(NxActor newOwner)
		{
			base.SetOwner(newOwner);
			// The as-cast yields null when the owner is not an HHScenarioGame; the StageFailed
			// steps dereference the result.
			myScenarioGame = newOwner as HHScenarioGame;
		}


		protected override IEnumerator StageFailed_EnterState()
		{
			// HOLD on for a bit..
			myScenarioGame.SetGameSpeed(myScenarioGame.GameSpeed * 0.50f);
			// The wait uses the real-time clock, so it lasts three seconds regardless of
			// Time.timeScale.
			float delayTimer = Time.realtimeSinceStartup + 3.0f;
			while (delayTimer > Time.realtimeSinceStartup)
				yield return null;

			myScenarioGame.ResetGameSpeed();

			// For Player Revival..
			HHBackendController backend = HHGameHUDControllerBase.instance as HHBackendController;
			// Hands control to the backend revival UI. The pawn and minimap HUD stay hidden until
			// StageFailed_Revival turns them back on.
			backend.InGameRevival();
			if(HHCamera.instance != null)
			{
				HHCamera.instance.Grayscale(true);
			}

			HHGameHUDHelper.HUDEnabled_MyPawn(false);
			HHGameHUDHelper.HUDEnabled_Minimap(false);
		}


		protected override void StageFailed_Revival()
		{
			if(HHCamera.instance != null)
			{
				HHCamera.instance.Grayscale(false);
			}

			NxPlayerController LocalPC = HHNetworkPlayer.LocalPC;
			
			Vector3 tempLocation = Vector3.zero;
			// The respawn point is the camera position with z replaced by y; e.g. a camera at (10,
			// 4, -20) gives (10, 4, 4).
			tempLocation = LocalPC.PlayerCameraTransform.position; 
			tempLocation.z = tempLocation.y;

			LocalPC.SavedLocation = tempLocation;

			(LocalPC.MyHUD as HHTeamHUD).ResetHUD();

			HHNetworkPlayer NetworkPlayerData = NxSingleton<HHNetworkPlayer>.instance;
				
			for (NxController NetPC = NxController.AllControllers; NetPC != null; NetPC = NetPC.Next)
			{
				// Skips deleted controllers, non-players and those that cannot restart.
				if (NetPC.bDeleteMe || !NetPC.bIsPlayer || !NetPC.CanRestartPlayer())
					continue;

				if (NetPC as HHAIPlayerController != null)
				{
					// AI players get a spot found around the camera point, fall back to that point
					// when FindBestSpot returns outOfTheWay, and are then passed through
					// RestrictLocation. Other controllers keep their existing SavedLocation; the
					// local one was set above.
					Vector3 newLocation = myScenarioGame.FindBestSpot(tempLocation, NetPC.collisionCylinder, 49);

					if (newLocation == Telnolor.Helper.NxHelper.outOfTheWay)
					{
						newLocation = tempLocation;
					}
					
					NetPC.SavedLocation = HHAIController.RestrictLocation(newLocation);
				}

				var playerInfo = NetPC.PlayerReplicationInfo as HHPlayerReplicationInfo;
				if(playerInfo != null)
				{
					// SlotIndex is treated as 1-based: slot 1 reads squad index 0. The return
					// value of Set replaces playerInfo before the PlayerID is copied.
					SquadMemberInfo newSquadInfo = NetworkPlayerData.GetMainSquad(MatchType.MT_Scenario, playerInfo.SlotIndex - 1);
					if(newSquadInfo != null)
					{
						playerInfo = playerInfo.Set(newSquadInfo);
						playerInfo.PlayerID = newSquadInfo.PlayerID;
					}
				}

				// The SpawnAt appearance type is set before RestartPlayer spawns the pawn.
				if(NetPC.PlayerReplicationInfo as HHPlayerReplicationInfo != null)
				{
					(NetPC.PlayerReplicationInfo as HHPlayerReplicationInfo).PawnAppearanceType = HHGamePawnActor.EPawnAppearanceType.EPawnAppearanceType_SpawnAt;
				}

				myScenarioGame.RestartPlayer(NetPC, NetPC.SavedLocation, Quaternion.identity, NetworkViewID.unassigned);

				HHGamePawn gamePawn = NetPC.Pawn as HHGamePawn;
				if (gamePawn != null)
				{
					// Each restarted game pawn gets two seconds of spawn protection, plus an
					// effect sized to its 2D collision width.
					gamePawn.SpawnProtection(2.0f);

					NxEmitterBase ResurrectionLight = NxSingleton<NxEmitterPool>.instance.GetEmitter("Effects.Common.P_ResurrectionLight_Circle");
					if (ResurrectionLight != null)
					{
						ResurrectionLight.transform.position = gamePawn.Location;
						ResurrectionLight.startSizeMultiplier = gamePawn.CollisionSize2D.x / 1.0f;
						ResurrectionLight.SetOwner(gamePawn);
						ResurrectionLight.ActivateSystem();
					}
				}
			}

			// Focus and view target are cleared and the HUD is re-enabled. PopState then returns
			// to the state beneath StageFailed, which EndGame pushed.
			LocalPC.Focus = null;
			LocalPC.SetViewTarget(null);
			
			HHGameHUDHelper.HUDEnabled_MyPawn(true);
			HHGameHUDHelper.HUDEnabled_Minimap(true);
			
			PopState();
		}
		
		protected override void StageFailed_ExitState()
		{
			if (HHCamera.instance != null)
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

			// The Contains checks run in order and the first match wins; an unmatched reason keeps
			// the previous MatchResultTypeIndex.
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

				HHGameHUDControllerBase.instance.EndGameReason = this.EndGameReason;
			}

			playMakerEventBroadcaster.NotifyMatchOver(EndGameReason);

			// After the scene choice, the end-match request is sent for both a win and a loss; the
			// ruin version sends it only on defeat.
			if (!myTeamGame.bPlayerWin)
			{
				HHGameHUDControllerBase.instance.sceneChange(GAMEHUD_SCENE.INGAME_RESULT);
			}
			else
			{
				myTeamGame.PlayWonTheMatch();
			}

			//point request
			MatchOver_ReqEndMatch();

			yield break;
		}
	}
}
