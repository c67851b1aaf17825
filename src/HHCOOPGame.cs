/*
 * Runs a co-op arena match in which the local player's squad, up to two other players' squads and
 * one stage boss are all built as locally spawned controllers. The preload step collects resource
 * package names: the local squad goes into the preload lists, and the other squads, the boss and
 * the boss's extra skill projectiles go into the dynamic-load lists. CreatePlayerController then
 * builds team 0 for the local squad, teams 1 and 2 for the other squads, and a boss team from the
 * stage boss info. It clears that boss info afterwards, so the preload step, which reads it
 * directly, has to run first. Kills feed ScoreKill, which ends the match when the boss dies or no
 * one is left alive. EndGame and CheckEndGame then settle the winner and notify every controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telnolor.Core;
using Telnolor.Network;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.Level;

using NxHelper = Telnolor.Helper.NxHelper;
using GenericExtensionHelper = Telnolor.Helper.GenericExtensionHelper;



namespace Telnolor.HiddenHeart  {
    /// <summary>
    /// Team game mode that swaps in raid controller, HUD, boss and state machine types and ends on
    /// the boss's death instead of on a score.
    /// </summary>
    public class HHCOOPGame : HHTeamGame {
        public HHCOOPGame() : base() { }

        #region Overridden Properties
        protected override Type PlayerControllerClass {
            get { return typeof(HHRaidPlayerController); }
        }
        protected override Type HUDTypeClass {
            get { return typeof(HHCOOPHUD); }
        }
        public override MatchType CurrentMatchType {
            get { return MatchType.ECOOPArena; }
        }
        public override Type AIPlayerControllerClass {
            get { return typeof(HHAIRaidPlayerController); }
        }       
        public override Type AIBossControllerClass {
            get { return typeof(HHAIRaidBossController); }
        }
        public override Type AIBossPawnClass {
            get { return typeof(HHAIRaidBossPawn); }
        }
        #endregion

        #region Game Related Property
        /// <summary>
        /// EndGame uses this as the first choice for the winner when a match ends on time or with
        /// no one alive. It falls back to the boss controller's PRI.
        /// </summary>
        public HHPlayerReplicationInfo BossPlayerReplicationInfo {
            get; set;
        }
        #endregion

        #region Overrides
        public override Type StateMachineBehaviourExClass {
            get { return typeof(HHCOOPGameStateMachine); }
        }

        /// <summary>
        /// Restores the game speed before base teardown so a changed speed does not outlive this
        /// match object.
        /// </summary>
        public override void OnDestroy() {
            ResetGameSpeed();
            base.OnDestroy();
        }

        /// <summary>
        /// Clears all four package lists first so repeated calls start fresh. The family-info lists
        /// passed below are not cleared here.
        /// </summary>
        public override void GatherPreloadPackages() {
            PreloadPackages.Clear();
            PreloadSoundPackages.Clear();
            DynamicLoadPackages.Clear();
            DynamicLoadSoundPackages.Clear();

            HHNetworkPlayer netPlayer = HHNetworkPlayer.instance;
            // Gather resource packages first for 
            SquadMemberInfo[] finalSquad = netPlayer.GetMainSquads(MatchType.ECOOPArena);
            if(finalSquad != null) {
                for(int i = 0, length = finalSquad.Length; i < length; ++i) {
                    // Null slots and slots with a CID of zero or below are empty and contribute
                    // nothing.
                    if(finalSquad[i] == null || finalSquad[i].CID <= 0) { continue; }

                    HHGame.GatherGamePawnResources(finalSquad[i].CID, ref PreloadPackages, ref PreloadSoundPackages, ref PreloadFamilyInfos);
                }
            }
            
            // Other players' squads load dynamically, not in the preload set, because only the
            // local squad is gathered above.
            if(netPlayer.gameSuqadInfos != null) {
                for(int i = 0, length = netPlayer.gameSuqadInfos.Length; i < length; ++i) {
                    finalSquad = netPlayer.gameSuqadInfos[i].MainSquad;

                    if(finalSquad != null) {
                        for(int j = 0, jLength = finalSquad.Length; j < jLength; ++j) {
                            if(finalSquad[j] == null || finalSquad[j].CID <= 0) { continue; }

                            HHGame.GatherGamePawnResources(finalSquad[j].CID, ref DynamicLoadPackages, ref DynamicLoadSoundPackages, ref DynamicloadFamilyInfos);
                        }
                    }
                }
            }
            // The boss CID comes from the current stage, not from stageBossInfo, yet the loop
            // below reads stageBossInfo itself.
            int bossCID = netPlayer.CurrentStage.LevelBossCID;
            HHGame.GatherGamePawnResources(bossCID, ref DynamicLoadPackages, ref DynamicLoadSoundPackages, ref DynamicloadFamilyInfos);

            HHArchetypeDataManager archetypeMgr = HHArchetypeDataManager.instance;
            // The count is read once. A null AdditionalInventory gives a length of 0, so the loop
            // body never runs.
            for(int i = 0, length = netPlayer.stageBossInfo.AdditionalInventory != null ? netPlayer.stageBossInfo.AdditionalInventory.Count : 0; i < length; ++i) {
                HHSkillInventoryArchetype thisSkillInfo = archetypeMgr.GetSkillInfo(netPlayer.stageBossInfo.AdditionalInventory[i]);
                // Skills with no projectile archetype have no flight, explosion or sound packages
                // to register.
                if(thisSkillInfo == null || thisSkillInfo.thisProjectileArchetype == null) { continue; }

                // Register its flight file and explosion file into preload package
                if(!string.IsNullOrEmpty(thisSkillInfo.thisProjectileArchetype.ProjFlightPackage)) {
                    GenericExtensionHelper.AddUnique(DynamicLoadPackages, thisSkillInfo.thisProjectileArchetype.ProjFlightPackage);
                }
                if(!string.IsNullOrEmpty(thisSkillInfo.thisProjectileArchetype.ProjExplosionPackage)) {
                    GenericExtensionHelper.AddUnique(DynamicLoadPackages, thisSkillInfo.thisProjectileArchetype.ProjExplosionPackage);
                }

                // Sound too
                if(HHPlayerSetting.instance.VolumeSFX > 0.0f) {
                    if(!string.IsNullOrEmpty(thisSkillInfo.thisProjectileArchetype.EventSoundPackages)) {
                        // The field holds several package names that are split into an array. Each
                        // entry is then routed by its prefix.
                        string[] soundPackages = HHHelper.ToStringArray(thisSkillInfo.thisProjectileArchetype.EventSoundPackages);
                        if(soundPackages != null) {
                            for(int j = 0, jLength = soundPackages.Length; j < jLength; ++j) {
                                // Names beginning with "P_" go to the regular package list and all
                                // others to the sound list. For example, "P_Hit" lands in
                                // DynamicLoadPackages.
                                if(soundPackages[j].StartsWith("P_")) {
                                    GenericExtensionHelper.AddUnique(DynamicLoadPackages, soundPackages[j]);
                                }
                                else {
                                    GenericExtensionHelper.AddUnique(DynamicLoadSoundPackages, soundPackages[j]);
                                }
                            }
                        }
                    }

                    if(!string.IsNullOrEmpty(thisSkillInfo.thisProjectileArchetype.ExplosionSoundPackage)) {
                        GenericExtensionHelper.AddUnique(DynamicLoadSoundPackages, thisSkillInfo.thisProjectileArchetype.ExplosionSoundPackage);
                    }
                }
            }
        }

        /// <summary>
        /// After the base starts bots, walks the controller list and restarts any AI controller
        /// that has a PRI but no pawn yet.
        /// </summary>
        public override void StartBots() {
            base.StartBots();
            
            //find any players that don't have pawns, if w're not supposed to wait for them
            NxController controller = NxController.AllControllers;
            while(controller != null) {
                // The "as" cast is used as a condition through Unity's object truthiness, so only
                // AI controllers pass. Human controllers without pawns are left alone.
                if(controller.Pawn == null && controller.PlayerReplicationInfo != null && controller as NxAIController) {
                    RestartPlayer(controller, NetworkViewID.unassigned);
                }
                controller = controller.Next;
            }
        }
         
        /// <summary>
        /// A kill by oneself or by no one costs the victim one point. Any other kill gives the
        /// killer one point and one kill.
        /// </summary>
        protected override void ScoreKill(NxController Killer, NxController Other) {
            if(Killer == Other || Killer == null) {
                if(Other != null && Other.PlayerReplicationInfo != null) {
                    --Other.PlayerReplicationInfo.Score;
                }
            }
            else {
                if(Killer.PlayerReplicationInfo != null) {
                    ++Killer.PlayerReplicationInfo.Score;
                    ++Killer.PlayerReplicationInfo.Kills;
                }
            }

            HHPlayerReplicationInfo killeePRI = Other != null ? Other.PlayerReplicationInfo as HHPlayerReplicationInfo : null;
            if(killeePRI != null) {
                // NumLives counts deaths here. With MaxLives 3, the third death makes it 3 and
                // marks the victim out of lives. A MaxLives of 0 means unlimited.
                ++killeePRI.NumLives;
                if(MaxLives > 0 && killeePRI.NumLives >= MaxLives) {
                    killeePRI.bOutOfLives = true;
                }
            }
            
            // With additional procedure called.
            ModifyScoreKill(Killer, Other);

            // Scores are only checked when there is a killer or lives are limited. CheckScore may
            // end the game, which the next line tests for.
            if(Killer != null || MaxLives > 0) { CheckScore(Killer != null ? Killer.PlayerReplicationInfo : null); }
            if(bGameEnded) { return; }

            // A boss death ends the match for the killer. If no controller killed it, the local
            // player's PRI is credited, and the local camera is pointed at the dead boss.
            if(killeePRI != null && killeePRI.IsBoss) {
                EndGame(Killer ? Killer.PlayerReplicationInfo : HHNetworkPlayer.LocalPC.myPRI, "KilledBoss");
                HHNetworkPlayer.LocalPC.Focus = Other.Pawn;
            }
            else {
                if(CheckNoOneLives()) {
                    // The winner is the killer's PRI only when the killer exists and is not the
                    // victim; otherwise it is null. EndGame then hands a null winner to the boss
                    // for this reason.
                    EndGame(Killer != null ? Killer != Other ? Killer.PlayerReplicationInfo : null : null, "NoOneLives");
                    HHNetworkPlayer.LocalPC.Focus = Killer == null ? null : Killer.Pawn;
                }
            }
        }

        /// <summary>
        /// A null winner on "TimeLimit" or "NoOneLives" becomes the boss. Its PRI is preferred;
        /// otherwise the boss controller's PRI is used.
        /// </summary>
        public override void EndGame(NxPlayerReplicationInfo Winner, String Reason) {
            if(Winner == null) {
                if(String.Equals(Reason, "TimeLimit", StringComparison.OrdinalIgnoreCase) || String.Equals(Reason, "NoOneLives", StringComparison.OrdinalIgnoreCase)) {
                    Winner = BossPlayerReplicationInfo != null ? BossPlayerReplicationInfo : BossController != null ? BossController.PlayerReplicationInfo : null;
                }
            }

            // A veto from CheckEndGame puts the match into overtime and returns without ending it.
            if(!CheckEndGame(Winner, Reason)) {
                bOverTime = true;
                return;
            }

            // Guards against ending twice. CheckEndGame has still notified every controller above
            // by the time this runs.
            if(bGameEnded) { return; }

            EndGameReason = Reason;
            WinnerPRI = Winner as HHPlayerReplicationInfo;
            // Win or loss is judged by whether the winner shares a team with the local controller.
            // A boss winner therefore means a loss.
            bPlayerWin = (OnSameTeam(Winner, HHNetworkPlayer.LocalPC) == true);

            // End-of-game handling runs before bGameEnded is set, so code it calls still sees the
            // match as running.
            PerformEndGameHandling();

            bGameEnded = true;
            if(WorldInfo) { WorldInfo.bStartup = false; }
            // Moves into the MatchGoing state if the state machine is elsewhere.
            if(!IsInState(NxGameInfoStateMachine.EGameInfoState.EGameState_MatchGoing)) {
                GotoState(NxGameInfoStateMachine.EGameInfoState.EGameState_MatchGoing);
            }
        }

        /// <summary>
        /// Returns false only when CheckModifiedEndGame vetoes the end; every other reason ends the
        /// game.
        /// </summary>
        public override bool CheckEndGame(NxPlayerReplicationInfo Winner, String Reason) {
            if(CheckModifiedEndGame(Winner, Reason)) { return false; }

            // For "KilledBoss", the winner passed to controllers becomes the PRI of the last
            // HHAIBossController in the list. Any other reason passes null. Winner is a by-value
            // parameter, so EndGame keeps its own winner.
            if(String.Equals(Reason, "KilledBoss", StringComparison.OrdinalIgnoreCase)) {
                for(NxController Controller = NxController.AllControllers; Controller != null; Controller = Controller.Next) {
                    if(Controller as HHAIBossController) {
                        Winner = (Controller as HHAIBossController).PlayerReplicationInfo;
                    }
                }
            }
            else {
                Winner = null;
            }

            for(NxController Controller = NxController.AllControllers; Controller != null; Controller = Controller.Next) {
                // Every controller is told the game has ended, with false as the second argument.
                Controller.GameHasEnded(Winner, false);
            }
            return true;
        }

        /// <summary>
        /// Do additional checking stuff here.
        /// </summary>
        public override bool CheckModifiedEndGame(NxPlayerReplicationInfo Winner, String Reason) {
            // "OutOfLives" and "Surrender" are never vetoed here. Other reasons defer to the base
            // class check.
            if(String.Equals(Reason, "OutOfLives", StringComparison.OrdinalIgnoreCase) ||
              String.Equals(Reason, "Surrender", StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            return base.CheckModifiedEndGame(Winner, Reason);
        }

        /// <summary>
        /// Builds the controllers for all participants. Team 0 holds the local squad, teams 1 and 2
        /// hold up to two other squads, and the boss team holds the stage boss.
        /// </summary>
        public override void CreatePlayerController() {
            HHGameHUDHelper guiHelper = HHGameHUDHelper.instance;
            HHNetworkPlayer netPlayer = HHNetworkPlayer.instance;
            SquadMemberInfo[] finalSquad = netPlayer.GetMainSquads(CurrentMatchType);
            if(finalSquad != null) {
                // Register to team 0
                HHTeamInfo playerTeam = CreateTeam(0) as HHTeamInfo;
                myTeamInfo = playerTeam;

                // The local player's own controller is the squad leader of team 0. The squad
                // members themselves are spawned as AI controllers below.
                HHPlayerController PC = NxHelper.SpawnLocal<HHRaidPlayerController>(NxHelper.outOfTheWay, Quaternion.identity, null, NetworkViewID.unassigned);
                if(PC != null) {
                    GenericPlayerInitialization(PC);
                    PC.Squad = playerTeam.Squads;
                    playerTeam.Squads.SquadLeaderPC = PC;
                    PC.SetTeam(playerTeam);
                }

                for(int i = 0; i < finalSquad.Length; ++i) {
                    // Null slots and slots with a CID of exactly zero are skipped.
                    if(finalSquad[i] == null || finalSquad[i].CID == 0) { continue; }

                    HHAIPlayerController aiPC = NxHelper.SpawnLocal<HHAIRaidPlayerController>(NxHelper.outOfTheWay, Quaternion.identity, null, NetworkViewID.unassigned);
                    if(aiPC != null) {
                        // Marks the AI controller as standing in for a player, not as an enemy
                        // bot.
                        aiPC.bIsPlayer = true;

                        // Create a PRI
                        HHPlayerReplicationInfo PRI = aiPC.CreatePRI(NetworkViewID.unassigned) as HHPlayerReplicationInfo;
                        // SlotIndex is 1-based, and the squad registry takes a 0-based byte. For
                        // example, slot 1 is stored at index 0.
                        netPlayer.SetSquadPRI(CurrentMatchType, netPlayer.UserUID, (byte)(finalSquad[i].SlotIndex - 1), aiPC.PlayerReplicationInfo as HHPlayerReplicationInfo);
                        HHCharacterInfoArchetype charInfo = HHArchetypeDataManager.instance.GetCharacterInfoArchetype(finalSquad[i].CID);
                        // The PRI is already registered above. If the CID has no character
                        // archetype, the member keeps default names, gets no team and is not added
                        // as a bot.
                        if(charInfo == null) { continue; }

                        PRI.OwnerPlayerName = netPlayer.PlayerName;
                        PRI.PlayerName = charInfo.Name;
                        PRI.PawnAppearanceType = HHGamePawnActor.EPawnAppearanceType.EPawnAppearanceType_WalkIn;

                        aiPC.PlayerReplicationInfo.Team = playerTeam;
                        // The member in slot 1 also becomes the remote controller of the local
                        // player controller. It is still added as a bot like the rest.
                        if(finalSquad[i].SlotIndex == 1) {
                            PC.remoteController = aiPC;
                        }
                        playerTeam.AddBot(aiPC);

                        // Requests the portrait texture for this character, and the returned
                        // texture is discarded here.
                        guiHelper.GetTexture(HHGameHUDHelper.GetPortraitPath(PRI.CID));
                    }
                }
            }

            if(netPlayer.gameSuqadInfos != null) {
                // At most two other squads are built, on teams 1 and 2. A third entry or any
                // beyond it is ignored.
                for(int j = 0; j < netPlayer.gameSuqadInfos.Length && j < 2; ++j) {
                    finalSquad = netPlayer.gameSuqadInfos[j].MainSquad;
                    if(finalSquad == null) { continue; }

                    // Register to team 1 or 2
                    HHTeamInfo playerTeam = CreateTeam(j + 1) as HHTeamInfo;

                    for(int i = 0; i < finalSquad.Length; ++i) {
                        if(finalSquad[i] == null || finalSquad[i].CID == 0) { continue; }

                        HHAIController aiPC = NxHelper.SpawnLocal<HHAIRaidPlayerController>(NxHelper.outOfTheWay, Quaternion.identity, null, NetworkViewID.unassigned);
                        if(aiPC != null) {
                            aiPC.bIsPlayer = true;

                            // Create a PRI
                            HHPlayerReplicationInfo PRI = aiPC.CreatePRI(NetworkViewID.unassigned) as HHPlayerReplicationInfo;
                            netPlayer.SetSquadPRI(CurrentMatchType, netPlayer.gameSuqadInfos[j].UserUID, (byte)(finalSquad[i].SlotIndex - 1), aiPC.PlayerReplicationInfo as HHPlayerReplicationInfo);
                            HHCharacterInfoArchetype charInfo = HHArchetypeDataManager.instance.GetCharacterInfoArchetype(finalSquad[i].CID);
                            if(charInfo == null) { continue; }

                            PRI.OwnerPlayerName = netPlayer.gameSuqadInfos[j].PlayerName;
                            PRI.PlayerName = charInfo.Name;
                            PRI.PawnAppearanceType = HHGamePawnActor.EPawnAppearanceType.EPawnAppearanceType_WalkIn;

                            aiPC.PlayerReplicationInfo.Team = playerTeam;
                            // In other players' squads, slot 1 becomes the team leader instead of
                            // a bot, unlike the local squad.
                            if(finalSquad[i].SlotIndex == 1) {
                                playerTeam.SetLeader(aiPC);
                            }
                            else {
                                playerTeam.AddBot(aiPC);
                            }

                            guiHelper.GetTexture(HHGameHUDHelper.GetPortraitPath(PRI.CID));
                        }
                    }
                }
            }

            if(netPlayer.stageBossInfo != null) {
                // The boss gets its own team group, so OnSameTeam never pairs it with a player.
                HHTeamInfo playerTeam = CreateTeam((byte)HHTeamInfo.ETeamGroup.ETeamGroup_Boss) as HHTeamInfo;
                HHAIRaidBossController aiPC = NxHelper.SpawnLocal<HHAIRaidBossController>(NxHelper.outOfTheWay, Quaternion.identity, null, NetworkViewID.unassigned);
                if(aiPC != null) {
                    aiPC.CreatePRI(NetworkViewID.unassigned);
                    aiPC.PlayerReplicationInfo.Team = playerTeam;

                    HHPlayerReplicationInfo PRI = aiPC.PlayerReplicationInfo as HHPlayerReplicationInfo;
                    PRI.IsBoss = true;
                    PRI.CID = netPlayer.stageBossInfo.CID;
                    PRI.SlotIndex = 1;
                    PRI.bBot = true;
                    // Defaults are reset before the stage stats are copied in. Resetting
                    // afterwards would overwrite them.
                    PRI.ResetDefaultPlayerStat();
                    PRI.HealthPoint = netPlayer.stageBossInfo.HP;
                    // A stage HP of zero or below falls back to 100. Health and its maximum both
                    // start at that value.
                    if(PRI.HealthPoint <= 0) { PRI.HealthPoint = 100; }
                    PRI.Health = PRI.HealthPoint;
                    PRI.HealthMax = PRI.HealthPoint;
                    PRI.AttackPower = netPlayer.stageBossInfo.ATK;
                    PRI.PhysicsDefensePower = netPlayer.stageBossInfo.PDEF;
                    PRI.MagicDefensePower = netPlayer.stageBossInfo.MDEF;
                    PRI.CriticalChanceRate = netPlayer.stageBossInfo.CRI;
                    PRI.CriticalDamageMultiplier = netPlayer.stageBossInfo.CDMG;
                    PRI.EvasionRate = netPlayer.stageBossInfo.AGI;
                    // Immunity rates arrive as percentages and are stored as fractions. For
                    // example, 25 becomes 0.25.
                    PRI.DefaultImmuneKnockdownRate = netPlayer.stageBossInfo.ImmuneKnockdownRate * 0.01f;
                    PRI.DefaultImmuneKnockbackRate = netPlayer.stageBossInfo.ImmuneKnockbackRate * 0.01f;
                    PRI.DefaultImmuneStunRate = netPlayer.stageBossInfo.ImmuneStunRate * 0.01f;
                    PRI.DefaultImmunePowerdownRate = netPlayer.stageBossInfo.ImmunePowerdownRate * 0.01f;
                    PRI.PawnAppearanceType = HHGamePawnActor.EPawnAppearanceType.EPawnAppearanceType_WalkIn;

                    HHCharacterInfoArchetype charInfo = HHArchetypeDataManager.instance.GetCharacterInfoArchetype(PRI.CID);
                    if(charInfo != null) {
                        PRI.SetName(charInfo.Name);
                        // The owner name mirrors the character name set just above, because the
                        // boss has no owning player.
                        PRI.OwnerPlayerName = PRI.PlayerName;
                    }

                   if(netPlayer.stageBossInfo.AdditionalInventory != null) { 
                        PRI.AdditionalInventory.AddRange(netPlayer.stageBossInfo.AdditionalInventory);
                    }
                    // The stage boss info is consumed here, so a second call builds no boss, and
                    // later reads of stageBossInfo find null.
                    netPlayer.stageBossInfo = null;
                }
            }
        }

        /// <summary>
        /// Left empty, so this mode plays no boss-zone music.
        /// </summary>
        public override void PlayBosszoneBGM() {
        }

        /// <summary>
        /// The branch order decides the pawn type. No PRI gives a plain AI pawn. Player and AI
        /// player controllers get a player pawn before IsBoss or PawnType is checked. Only after
        /// that do the boss, destructible, turret and summon flags apply, and anything else gets a
        /// plain AI pawn.
        /// </summary>
        public override NxGamePawn SpawnDefaultPawnFor(NxController NewPlayer, Vector3 StartSpotLocation, Quaternion StartSpotRotation) {
            NxGamePawn PawnToFork = null;
            HHPlayerReplicationInfo PRI = NewPlayer.PlayerReplicationInfo as HHPlayerReplicationInfo;
            if(PRI == null) {
                PawnToFork = NxHelper.SpawnLocal<HHAIPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, NetworkViewID.unassigned);
            }
            else if(NewPlayer as HHPlayerController) {
                PawnToFork = NxHelper.SpawnLocal<HHAIPlayerPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, NetworkViewID.unassigned);
            }
            else if(NewPlayer as HHAIPlayerController) {
                PawnToFork = NxHelper.SpawnLocal<HHAIPlayerPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, NetworkViewID.unassigned);
            }
            else if(PRI.IsBoss) {
                PawnToFork = NxHelper.SpawnLocal<HHAIRaidBossPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, NetworkViewID.unassigned);
            }
            else if(PRI.PawnType == HHGamePawnActor.EPawnType.EPawnType_Destructible) {
                PawnToFork = NxHelper.SpawnLocal<HHDestructiblePawn>(StartSpotLocation, StartSpotRotation, NewPlayer, NetworkViewID.unassigned);
            }
            else if(PRI.PawnType == HHGamePawnActor.EPawnType.EPawnType_Turret) {
                PawnToFork = NxHelper.SpawnLocal<HHTurretPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, NetworkViewID.unassigned);
            }
            else if(PRI.PawnType == HHGamePawnActor.EPawnType.EPawnType_Summon) {
                PawnToFork = NxHelper.SpawnLocal<HHAISummonPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, NetworkViewID.unassigned);
            }
            else if(NewPlayer as HHAIController) {
                PawnToFork = NxHelper.SpawnLocal<HHAIPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, NetworkViewID.unassigned);
            }
            else {
                PawnToFork = NxHelper.SpawnLocal<HHAIPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, NetworkViewID.unassigned);
            }

            if(PawnToFork == null) {
                return null;
            }

            // The new pawn shares its controller's PRI, so stats such as the boss's health and
            // attack apply to it.
            PawnToFork.PlayerReplicationInfo = NewPlayer.PlayerReplicationInfo;
            return PawnToFork;
        }
        #endregion
    }
}
