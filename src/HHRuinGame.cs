/*
 * Game mode for one match type: it chooses the scenario HUD and the ruin state machine, and routes
 * each kill to scoring, life counting and the end-of-game decision. ScoreKill updates scores and
 * lives, then ends the game when the boss dies or no one is left, and otherwise reports the kill
 * to the level manager. EndGame first asks CheckEndGame. If CheckModifiedEndGame vetoes the end,
 * the game goes into overtime and pushes StageFailed instead of entering EndGame. Squad health
 * from the network player is copied onto controllers when they are created, and onto pawns when
 * their defaults are set.
 */
using System;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Network;
using CYRATIA.Unity.Client;
using CYRATIA;

using UnityEngine;

namespace Telnolor.HiddenHeart
{
    public class HHRuinGame : HHTeamGame
    {
        public override MatchType CurrentMatchType
        {
            get { return MatchType.HarmonyOfManyMmo; }
        }

        protected override Type HUDTypeClass
        {
            get { return typeof(HHScenarioGameHUD); }
        }

        public override Type StateMachineBehaviourExClass
        {
            get { return typeof(HHRuinGameStateMachine); }
        }

        // game
        public override void OnDestroy()
        {
            // Restores normal game speed before the base teardown runs.
            ResetGameSpeed();
            base.OnDestroy();
        }

        #region Virtual Methods

        /// <summary>
        /// Rebuilds the four package lists from scratch: resources for each non-null main squad
        /// member go to the preload lists, and the summoned friend's resources go to the
        /// dynamic-load lists. The state machine calls this between the startup and preload package
        /// steps.
        /// </summary>
        public override void GatherPreloadPackages()
        {
            PreloadPackages.Clear();
            PreloadSoundPackages.Clear();
            DynamicLoadPackages.Clear();
            DynamicLoadSoundPackages.Clear();

            HHNetworkPlayer myLocalPlayer = NxSingleton<HHNetworkPlayer>.instance;
            SquadMemberInfo[] TempSquadMember = myLocalPlayer.GetMainSquads(CurrentMatchType);

            if (TempSquadMember != null)
            {
                for (int i = 0, loopCount = TempSquadMember.Length; i < loopCount; ++i)
                {
                    if (TempSquadMember[i] != null)
                        GatherGamePawnResources(TempSquadMember[i].CID, ref PreloadPackages, ref PreloadSoundPackages, ref PreloadFamilyInfos);
                }
            }

            if (myLocalPlayer.SummonFriendSquad != null)
                GatherGamePawnResources(myLocalPlayer.SummonFriendSquad.CID, ref DynamicLoadPackages, ref DynamicLoadSoundPackages, ref DynamicloadFamilyInfos);
        }

        /// <summary>
        /// A suicide, or a death with no killer, takes one point from the victim; otherwise the
        /// killer gains one point and one kill.
        /// </summary>
        protected override void ScoreKill(NxController Killer, NxController Other)
        {
            if (Killer == Other || Killer == null)
            {
                if ((Other != null) && (Other.PlayerReplicationInfo != null))
                    Other.PlayerReplicationInfo.Score -= 1;
            }
            else if (Killer.PlayerReplicationInfo != null)
            {
                Killer.PlayerReplicationInfo.Score += 1;
                Killer.PlayerReplicationInfo.Kills += 1;
            }

            HHPlayerReplicationInfo OtherPRI = (Other != null) ? Other.PlayerReplicationInfo as HHPlayerReplicationInfo : null;
            if (OtherPRI != null)
            {
                // NumLives counts deaths here; with MaxLives 3, NumLives going from 2 to 3 sets
                // bOutOfLives. A MaxLives of zero or less never runs out.
                OtherPRI.NumLives++;
                if (MaxLives > 0 && OtherPRI.NumLives >= MaxLives)
                {
                    OtherPRI.bOutOfLives = true;
                }
            }

            ModifyScoreKill(Killer, Other);

            // The end checks run in order. A boss death ends the game with KilledBoss and sets
            // focus on the boss pawn; with no killer, the local player's replication info stands
            // in as the winner.
            if (OtherPRI != null && OtherPRI.IsBoss)
            {
                EndGame((Killer) ? Killer.PlayerReplicationInfo : HHNetworkPlayer.LocalPC.myPRI, "KilledBoss");
                HHNetworkPlayer.LocalPC.Focus = Other.Pawn;
            }
            else if (this.CheckNoOneLives())
            {
                EndGame((Killer != null && Killer != Other) ? Killer.PlayerReplicationInfo : null, "NoOneLives");
                HHNetworkPlayer.LocalPC.Focus = (Killer == null) ? null : Killer.Pawn;
            }
            else if (GoalScore > 0 && Other.GetTeam() != null && Other.GetTeam().GetTeamSize() <= 0)
            {
                EndGame((Killer != null && Killer != Other) ? Killer.PlayerReplicationInfo : null, "NoOneLives");
                HHNetworkPlayer.LocalPC.Focus = (Killer == null) ? null : Killer.Pawn;
            }
            else
            {
                // When no end condition is met, the kill goes to the level manager with the
                // killer's pawn, or null.
                NxSingleton<HHLevelManager>.instance.Killed(this, Killer, Other, (Killer == null) ? null : Killer.Pawn);
            }
        }

        /// <summary>
        /// A vetoed end sets overtime, records the reason, the winner and whether the local player
        /// is on the winner's team, and pushes StageFailed without setting bGameEnded, so a later
        /// call can still finish the game. A real end runs only once: after bGameEnded is set,
        /// repeated calls return early.
        /// </summary>
        public override void EndGame(NxPlayerReplicationInfo Winner, string Reason)
        {
            if (!CheckEndGame(Winner, Reason))
            {
                bOverTime = true;

                EndGameReason = Reason;
                WinnerPRI = Winner as HHPlayerReplicationInfo;
                bPlayerWin = OnSameTeam(Winner, HHNetworkPlayer.LocalPC);

                PushState(HHGameStateMachine.EHHGameState.StageFailed);

                return;
            }

            if (this.bGameEnded) return;

            EndGameReason = Reason;
            WinnerPRI = Winner as HHPlayerReplicationInfo;
            bPlayerWin = OnSameTeam(Winner, HHNetworkPlayer.LocalPC);

            PerformEndGameHandling();

            bGameEnded = true;
            
            if (WorldInfo) WorldInfo.bStartup = false;

            if (!IsInState(EGameInfoState.EndGame))
                GotoState(EGameInfoState.EndGame);
        }

        /// <summary>
        /// Returns true unless the modified check vetoes the end, in which case no controller is
        /// told. For a KilledBoss end, the winner sent to every controller is the boss's
        /// replication info when a boss controller exists; for any other reason it is null.
        /// </summary>
        public override bool CheckEndGame(NxPlayerReplicationInfo Winner, string Reason)
        {
            if (CheckModifiedEndGame(Winner, Reason))
                return false;

            if (String.Equals(Reason, "KilledBoss", StringComparison.OrdinalIgnoreCase))
            {
                if (BossController != null)
                    Winner = BossController.PlayerReplicationInfo;
            }
            else
            {
                Winner = null;
            }

            for (NxController C = NxController.AllControllers; C != null; C = C.Next)
            {
                C.GameHasEnded(Winner, false);
            }

            return true;
        }

        /// <summary>
        /// Returning true vetoes the end. OutOfLives and Surrender are never vetoed. A NoOneLives
        /// end with a squad present is vetoed unless MaxLives is positive and some squad member is
        /// out of lives; for example, MaxLives 0 always vetoes and sends EndGame to StageFailed.
        /// Any other reason falls back to the base rule.
        /// </summary>
        public override bool CheckModifiedEndGame(NxPlayerReplicationInfo Winner, string Reason)
        {
            if (Reason.Contains("OutOfLives") || String.Equals(Reason, "Surrender", StringComparison.OrdinalIgnoreCase))
                return false;

            if (myTeamInfo != null && myTeamInfo.Squads != null && Reason.Contains("NoOneLives"))
            {
                if (MaxLives > 0)
                {
                    for (NxAIController C = myTeamInfo.Squads.SquadMembers; C != null; C = C.NextSquadMember)
                    {
                        if (C.PlayerReplicationInfo.bOutOfLives)
                            return false;
                    }
                }
                return true;
            }
            return base.CheckModifiedEndGame(Winner, Reason);
        }
        /// <summary>
        /// After the base creates the controllers, each squad member's health is copied from the
        /// main squad entry at its slot index minus one, so slot 1 reads Squads[0].
        /// </summary>
        public override void CreatePlayerController()
        {
            base.CreatePlayerController();

            var Squads = NxSingleton<HHNetworkPlayer>.instance.GetMainSquads(CurrentMatchType);
            if (Squads == null) return;

            for (HHAIController C = (HHAIController)myTeamInfo.Squads.SquadMembers; C != null; C = (HHAIController)C.NextSquadMember)
            {
                C.PlayerReplicationInfo.Health = Squads[C.GetSlotIndex() - 1].Health;
            }
        }

        /// <summary>
        /// Pawn health is taken from its replication info before the base defaults run; if the
        /// pawn's controller is the local player's remote controller, the local player is told of
        /// the change.
        /// </summary>
        public override void SetPlayerDefaults(NxGamePawn PlayerPawn)
        {
            if (PlayerPawn != null && PlayerPawn.PlayerReplicationInfo != null)
            {
                PlayerPawn.Health = PlayerPawn.PlayerReplicationInfo.Health;
            }

            if (PlayerPawn != null && PlayerPawn.Controller != null && HHNetworkPlayer.LocalPC != null && PlayerPawn.Controller == HHNetworkPlayer.LocalPC.remoteController)
                HHNetworkPlayer.LocalPC.RemoteControllerChanged(PlayerPawn.Controller as HHAIPlayerController);

            base.SetPlayerDefaults(PlayerPawn);
        }
        #endregion
    }
}
