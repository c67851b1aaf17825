/*
 * Configures the scenario match type: it supplies the scenario HUD and state machine classes,
 * preloads resources for the player's main scenario squad, and scores kills. ScoreKill updates
 * score and lives, then ends the match in one of three cases: a boss dies, CheckNoOneLives reports
 * it, or GoalScore is positive and the victim's team is empty. EndGame asks CheckEndGame whether
 * the end stands. When the modified-end check vetoes it, the game pushes the StageFailed state
 * instead of going to MatchOver. Three base hooks are overridden with empty bodies.
 */
using CYRATIA;
using UnityEngine;
using UnityEngine.UI;

using Telnolor.Core;
using Telnolor.Pool;
using Telnolor.Engine.Controller;
using Telnolor.Network;

using Telnolor.HiddenHeart.Level;

using CYRATIA.Unity.Client;
using Telnolor.HiddenHeart.PlayMaker;
using Telnolor.HiddenHeart.GameHUD.Backend;
using Telnolor.Helper.MiniJson;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart
{
	public class HHScenarioGame : HHTeamGame
	{
		public HHScenarioGame() { }

		public override MatchType CurrentMatchType { get { return MatchType.MT_Scenario; } }

	    protected override System.Type HUDTypeClass
	    {
	        get { return typeof(HHScenarioGameHUD); }
	    }

		public override System.Type StateMachineBehaviourExClass
		{
			get
			{
				return typeof(Telnolor.HiddenHeart.HHScenarioGameStateMachine);
			}
		}

	    public override void OnDestroy()
	    {
			// Game speed is reset before base teardown runs.
			ResetGameSpeed();

			base.OnDestroy();
	    }

	    public override void GatherPreloadPackages()
		{
			// All four package lists are cleared, but only the preload lists are refilled below,
			// so the dynamic-load lists stay empty.
			PreloadPackages.Clear();
			PreloadSoundPackages.Clear();
			
			DynamicLoadPackages.Clear();
			DynamicLoadSoundPackages.Clear();
			
			// Gathering pawn resources..
			HHNetworkPlayer NetworkPlayerData = NxSingleton<HHNetworkPlayer>.instance;
			SquadMemberInfo[] squadMembers = NetworkPlayerData.GetMainSquads(MatchType.MT_Scenario);
			if (squadMembers != null)
			{
				for (int index = 0, length = squadMembers.Length; index < length; index++)
				{
					if (squadMembers[index] != null)
					{
						// Null slots and members with a CID of 0 or less are skipped.
						if (squadMembers[index].CID > 0)
						{
							GatherGamePawnResources(squadMembers[index].CID, ref PreloadPackages, ref PreloadSoundPackages, ref PreloadFamilyInfos);
						}
					}
				}
			}			
		}

	    protected override void ScoreKill(NxController Killer, NxController Other)
	    {
			// A self-kill or a kill with no killer costs the victim one point; otherwise the
			// killer gains a point and a kill.
			if ((Killer == Other) || (Killer == null))
			{
				if ((Other != null) && (Other.PlayerReplicationInfo != null))
					Other.PlayerReplicationInfo.Score--;
			}
			else if (Killer.PlayerReplicationInfo != null)
			{
				Killer.PlayerReplicationInfo.Score++;
				Killer.PlayerReplicationInfo.Kills++;
			}

			// Player dead case
			HHPlayerReplicationInfo victim = Other != null ? Other.PlayerReplicationInfo as HHPlayerReplicationInfo : null;
			if (victim != null)
			{
				// NumLives counts deaths upward. With MaxLives 3, the third death makes NumLives 3
				// and sets bOutOfLives; a MaxLives of 0 never marks anyone out of lives.
				victim.NumLives++;

				if(MaxLives > 0 && victim.NumLives >= MaxLives)
					victim.bOutOfLives = true;
			}

			ModifyScoreKill(Killer, Other);
			
			// If Killed character was Boss, End this match.
			if (victim != null && victim.IsBoss)
			{
				// On a boss death, the winner is the killer's PRI, or the local player's PRI when
				// there is no killer, and the local camera focus moves to the boss pawn.
				EndGame(Killer ? Killer.PlayerReplicationInfo : HHNetworkPlayer.LocalPC.myPRI, "KilledBoss");
                HHNetworkPlayer.LocalPC.Focus = Other.Pawn;
            }
			// If certain number of Players are dead, End this match.
			else if (CheckNoOneLives())
			{
				// The nested conditional gives the killer's PRI only when the killer exists and is
				// not the victim; otherwise the winner is null.
				EndGame(Killer != null ? Killer != Other ? Killer.PlayerReplicationInfo : null : null, "NoOneLives");
                HHNetworkPlayer.LocalPC.Focus = Killer == null? null : Killer.Pawn;
            }
			else if(GoalScore > 0 && Other.GetTeam() != null && Other.GetTeam().GetTeamSize() <= 0)
			{
				// Reached when GoalScore is positive and the victim's team has no members left; it
				// uses the same winner rule and reason as the branch above.
				EndGame(Killer != null ? Killer != Other ? Killer.PlayerReplicationInfo : null : null, "NoOneLives");
				HHNetworkPlayer.LocalPC.Focus = Killer == null? null : Killer.Pawn;
            }
			// Try show screen obserbing a certain character.
			else
			{
				// When no end condition holds, the level manager handles the kill and gets the
				// killer's pawn, or null.
				NxSingleton<HHLevelManager>.instance.Killed(this, Killer, Other, Killer ? Killer.Pawn : null);
			}
	    }

        public override void EndGame(NxPlayerReplicationInfo Winner, string Reason)
        {
            // False here only comes from the CheckModifiedEndGame veto. The reason and winner are
            // recorded and StageFailed is pushed, but bGameEnded is not set, so a later EndGame
            // call can still end the match.
            if (CheckEndGame(Winner, Reason) == false)
            {
                bOverTime = true;
                EndGameReason = Reason;
                WinnerPRI = Winner as HHPlayerReplicationInfo;
                bPlayerWin = OnSameTeam(Winner, HHNetworkPlayer.LocalPC);

                this.PushState(HHGameStateMachine.EHHGameState.StageFailed);
                return;
            }

            // Stops a second end from repeating the end handling and state change.
            if (bGameEnded)
            {
                return;
            }

            EndGameReason = Reason;
            WinnerPRI = Winner as HHPlayerReplicationInfo;
            bPlayerWin = OnSameTeam(Winner, HHNetworkPlayer.LocalPC);

            PerformEndGameHandling();

            bGameEnded = true;

            if (WorldInfo)
            {
                WorldInfo.bStartup = false;
            }

            // Avoids re-entering MatchOver if the game is already in it.
            if (!IsInState(NxGameInfoStateMachine.EGameInfoState.MatchOver))
            {
                GotoState(NxGameInfoStateMachine.EGameInfoState.MatchOver);
            }
        }

	    public override bool CheckEndGame(NxPlayerReplicationInfo Winner, string Reason)
		{
			// When the end is vetoed, no controller is notified.
			if (CheckModifiedEndGame(Winner, Reason))
				return false;

			// Only the local Winner is replaced: by the boss controller's PRI for a boss kill, or
			// by null for any other reason. Every controller then receives that winner through
			// GameHasEnded; the caller's Winner is unaffected.
			if (string.Equals(Reason, "KilledBoss", System.StringComparison.OrdinalIgnoreCase))
			{
                if(BossController != null)
				    Winner = BossController.PlayerReplicationInfo;
			}
			else
			{
				Winner = null;	//For Scenario All Enemy Dead.. Winner pri ptr return..
			}

			NxController Controller;
			
			for (Controller = NxController.AllControllers; Controller != null; Controller = Controller.Next)
			{
				Controller.GameHasEnded(Winner, false);
			}

			return true;
		}

		public override bool CheckModifiedEndGame(NxPlayerReplicationInfo Winner, string Reason)
		{
			// "OutOfLives" (as a substring) and "Surrender" (whole word, case-insensitive) are
			// never vetoed.
			if (Reason.Contains("OutOfLives") || string.Equals(Reason, "Surrender", System.StringComparison.OrdinalIgnoreCase))
				return false;

			if (myTeamInfo != null && myTeamInfo.Squads != null)
			{
				// When a squad exists, "NoOneLives" is vetoed (true) unless MaxLives is positive
				// and some member is out of lives. E.g. with MaxLives 3 and nobody dead three
				// times, the result is true and EndGame pushes StageFailed.
				if (Reason.Contains("NoOneLives"))
				{
					if (MaxLives > 0)
					{
						for (NxAIController member = myTeamInfo.Squads.SquadMembers; member != null; member = member.NextSquadMember)
						{
							if (member.PlayerReplicationInfo.bOutOfLives)
								return false;
						}
					}

					return true;
				}
			}

			// Wasn't modified
			return base.CheckModifiedEndGame(Winner, Reason);
		}
		
		/// <summary>
		/// These three hooks have empty bodies and do not call the base, so they do nothing in
		/// scenario mode.
		/// </summary>
		public override void EndGameStageFailed()
        {
        }
		
		public override void SummonFriend(HHPlayerReplicationInfo friendPRI)
		{
		}

        public override void NotifyBossDeathAnimEnd(NxController BossController, float delayTime)
        {
        }
    }
}
