/*
 * Runs a two-team arena match: a blue team made from the local player's main squad fights a red
 * team made from a single opponent squad, and every squad member is a locally spawned AI
 * controller. CreatePlayerController builds blue first through CreatePlayerRumbleControllers and
 * then red, links the two squad AIs as opponents, and sets each side's goal score to the number of
 * members the other side fields. Each kill flows through Killed and ScoreKill into CheckScore.
 * Team score rises by one per qualifying kill, and reaching the goal score calls EndGame. EndGame
 * turns draws, overtime and the local player's win or loss into the end-game reason.
 */
using System;
using Telnolor.Helper;
using Telnolor.Engine;
using Telnolor.Network;
using Telnolor.Core;
using UnityEngine;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart.Level;
using Telnolor.QuariTra;

namespace Telnolor.HiddenHeart
{
public class HHArenaGame : HHTeamGame 
{
    /// <summary>
    /// Config defaults for the participation cool timers and spawn protection, in seconds; InitGame
    /// can replace them from the options string and clamps them.
    /// </summary>
    [NxConfig]
    public float initialParticipateCoolTimer = 10f;
    [NxConfig]
    public float participateCoolTimer = 10f;
    [NxConfig]
    public float SpawnProtectionTimer = 3f;
    
    
    /////////factory class

    protected override System.Type PlayerControllerClass { get { return typeof(HHArenaPlayerController); } }
    /// <summary>
    /// Arena-specific type overrides for controller, pawn, HUD, team and squad AI; the AI boss
    /// controller and pawn slots return null, so this mode supplies no boss types.
    /// </summary>
    protected override System.Type DefaultPawnClass { get { return typeof(HHArenaPawn); } }
    protected override System.Type HUDTypeClass { get { return typeof(HHArenaHUD); } }
    protected override System.Type TeamInfoClass { get { return typeof(HHArenaTeamInfo); } }
	public override System.Type SquadAIClass { get { return typeof(HHArenaSquadAI); } }

    protected override string GameMessageClassName { get { return "Telnolor.HiddenHeart.Message.HHArenaGameMessage"; } }
    protected override string DeathMessageClassName { get { return "Telnolor.HiddenHeart.Message.HHArenaDeathMessage"; } }

    /// <summary>
    /// Both teams are assigned only during CreatePlayerController (blue is team 0, red is team 1);
    /// ScoreKill reads their Score directly, so kills must not be scored before both exist.
    /// </summary>
    public HHArenaTeamInfo teamRed { get; private set; }
    public HHArenaTeamInfo teamBlue { get; private set; }
    public override MatchType CurrentMatchType { get { return MatchType.Arena; } }
    public override System.Type AIPlayerControllerClass { get { return typeof(HHAIArenaPlayerController); } }
    public override System.Type AIBossControllerClass { get { return null; } }
    public override System.Type AIPlayerPawnClass { get { return typeof(HHArenaPawn); } }
    public override System.Type AIBossPawnClass { get { return null; } }

    public override System.Type StateMachineBehaviourExClass { get { return typeof(HHArenaGameStateMachine); } }

    public override void OnDestroy()
    {
        // Restores the game speed before the base teardown runs.
        ResetGameSpeed();
        base.OnDestroy();
    }

    /// <summary>
    /// Always reports false, so the arena never ends through this check; with this class, a match
    /// ends by a team reaching its goal score or by another EndGame call.
    /// </summary>
    public override bool CheckNoOneLives()
    {
        return false;
    }

    public override void Killed(NxController Killer, NxController KilledPlayer, NxGamePawn KilledPawn, string damageType)
    {
        
        // The flag is true when KilledPlayer is not an HHAIArenaPlayerController, including when
        // it is null; RemovedTeamMember below therefore runs only for arena AI controllers with a
        // team.
        bool bAIController = false;
        if (KilledPlayer as HHAIArenaPlayerController == null)
        {
            bAIController = true;
        }

        NxTeamInfo KilledPlayerTeam = KilledPlayer ? KilledPlayer.GetTeam() : null;
        if (KilledPlayerTeam != null && !bAIController)
        {
            KilledPlayerTeam.RemovedTeamMember();
        }

        base.Killed(Killer, KilledPlayer, KilledPawn, damageType); 
    }

    protected override bool CheckScore(NxPlayerReplicationInfo Scorer)
    {
        // A null Scorer, or one whose team is not an HHArenaTeamInfo, changes nothing but still
        // returns true.
        HHArenaTeamInfo scorerTeam = Scorer != null ? Scorer.GetTeam() as HHArenaTeamInfo : null;
        if (scorerTeam != null)
        {
            scorerTeam.Score += 1;

            // With a GoalScore of 3, the third point calls EndGame with reason "GoalScore", which
            // EndGame later turns into a win or a loss for the local player.
            if (scorerTeam.Score >= scorerTeam.GoalScore)
                EndGame(Scorer, "GoalScore");
        }
        return true;
    }

    protected override void ScoreKill(NxController Killer, NxController Other)
    {
        // Same test as in Killed: true when Other is not an HHAIArenaPlayerController.
        bool bAIController = false;
        if (Other as HHAIArenaPlayerController == null)
        {
            bAIController = true;
        }

        // The team scores are captured before CheckScore adds the new point, so the tie test
        // further down compares the scores from before this kill.
        float blueTeamScore = teamBlue.Score;
        float redTeamScore = teamRed.Score;

        // A suicide or a kill with no killer costs the victim one point; otherwise the killer
        // gains one point and one kill.
        if (Killer == Other || Killer == null)
        {
            if (Other != null && Other.PlayerReplicationInfo != null)
                Other.PlayerReplicationInfo.Score -= 1f;
        }
        else if (Killer.PlayerReplicationInfo != null)
        {
            Killer.PlayerReplicationInfo.Score += 1f;
            Killer.PlayerReplicationInfo.Kills += 1;
        }

        NxPlayerReplicationInfo otherReplicationInfo = Other != null ? Other.PlayerReplicationInfo : null;
        if (otherReplicationInfo != null)
        {
            // NumLives counts deaths upward. With MaxLives 3, the third death marks the victim out
            // of lives; MaxLives of 0 or less never does.
            otherReplicationInfo.NumLives++;
            if (MaxLives > 0 && otherReplicationInfo.NumLives >= MaxLives)
            {
                otherReplicationInfo.bOutOfLives = true;
            }
        }
        ModifyScoreKill(Killer, Other);
        if (Killer != null || MaxLives > 0)
        {
            // The team point goes to the killer only when the victim is an arena AI controller and
            // the killer is someone else; otherwise CheckScore receives null and no team scores.
            CheckScore(!bAIController && Killer != null && Killer != Other ? Killer.PlayerReplicationInfo : null);
        }

        // CheckScore may have ended the game through EndGame, in which case no kill message is
        // sent.
        if (bGameEnded)
            return;

        if (!bAIController)
        {
            if (Killer != null && !bGameEnded)
            {
                // When the teams were level before this kill and the killer's team now leads,
                // message 6 or 7 (6 plus the killer's team number) announces the lead change.
                // Every other case sends 4 or 5.
                if (blueTeamScore == redTeamScore)
                {
                    if (Killer.GetTeam().Score > GetTeam((1 - Killer.GetTeamNum())).Score)
                    {
                        // The score payload packs team 0 into the upper 16 bits and team 1 into
                        // the lower bits, sent as decimal text: scores 3 and 2 give (3 << 16) | 2
                        // = 196610.
                        BroadcastGameMessage((6 + Killer.GetTeamNum()), Killer.PlayerReplicationInfo, Other.PlayerReplicationInfo, "" + ((((int)GetTeam(0).Score << 16 | (int)GetTeam(1).Score))));
                    }
                    else
                    {
                        BroadcastGameMessage((4 + Killer.GetTeamNum()), Killer.PlayerReplicationInfo, Other.PlayerReplicationInfo, "" + ((((int)GetTeam(0).Score << 16 | (int)GetTeam(1).Score))));
                    }
                }
                else
                {
                    BroadcastGameMessage((4 + Killer.GetTeamNum()), Killer.PlayerReplicationInfo, Other.PlayerReplicationInfo, "" + ((((int)GetTeam(0).Score << 16 | (int)GetTeam(1).Score))));
                }
            }
        }
    }

    public override void EndGame(NxPlayerReplicationInfo Winner, string Reason)
    {
        // A null winner, or a time-limit ending (matched case-insensitively), becomes a draw with
        // no winner.
        if (Winner == null || string.Equals(Reason, "TimeLimit", StringComparison.OrdinalIgnoreCase))
        {
            Winner = null;
            Reason = "Draw";
        }

        // When the base check refuses to end, the match goes into overtime and nothing else
        // changes.
        if (!CheckEndGame(Winner, Reason))
        {
            bOverTime = true;
            return;
        }

        // The winner is compared with the local player's controller; a draw passes null, which
        // OnSameTeam reports as not the same team.
        bPlayerWin = OnSameTeam((IActor)Winner, (IActor)Telnolor.HiddenHeart.Networks.HHNetworkPlayer.LocalPC);
        if (string.Equals(Reason, "GoalScore", StringComparison.OrdinalIgnoreCase))
        {
            // "GoalScore" is reported from the local player's side: "KillThemAll" when their team
            // won, "NoOneLives" when it lost.
            Reason = bPlayerWin ? "KillThemAll" : "NoOneLives";
        }

        // The guard sits after bPlayerWin is computed, so a repeat call still updates bPlayerWin
        // but does not rerun the end-game handling.
        if (this.bGameEnded)
            return;

        this.EndGameReason = Reason;
        this.WinnerPRI = Winner as HHPlayerReplicationInfo;

       
        PerformEndGameHandling();

        // bGameEnded is set only after PerformEndGameHandling has run, and it is the flag
        // ScoreKill checks to stop sending messages.
        bGameEnded = true;

        if ((bool)WorldInfo)
        {
            WorldInfo.bStartup = false;
        }

        // Control switches to the InProgress state unless the state machine is already in it.
        if (!IsInState(NxGameInfoStateMachine.EGameInfoState.InProgress))
            GotoState(NxGameInfoStateMachine.EGameInfoState.InProgress);
    }
    public override void GatherPreloadPackages()
    {
        // All four lists are cleared first, so repeated calls rebuild them instead of appending to
        // them.
        PreloadPackages.Clear();
        PreloadSoundPackages.Clear();
        DynamicLoadPackages.Clear();
        DynamicLoadSoundPackages.Clear();

        Networks.HHNetworkPlayer netPlayer = NxSingleton<Networks.HHNetworkPlayer>.instance;
        
        //MY PRELOAD
        Networks.SquadMemberInfo[] mainSquads = netPlayer.GetMainSquads(MatchType.Arena);
        if (mainSquads != null)
        {
            for (int i = 0, cnt = mainSquads.Length; i < cnt; i++)
            {
                // Empty slots and non-positive character IDs are skipped; the local player's squad
                // fills the Preload lists.
                if (mainSquads[i] == null || mainSquads[i].CID <= 0)
                    continue;

                HHGame.GatherGamePawnResources(mainSquads[i].CID, ref PreloadPackages, ref PreloadSoundPackages, ref PreloadFamilyInfos);
            }
        }

        if (netPlayer.gameSuqadInfos != null)
        {

            for (int i = 0, cnt = netPlayer.gameSuqadInfos.Length; i < cnt; i++)
            {
                mainSquads = netPlayer.gameSuqadInfos[i].MainSquad;

                if (mainSquads != null)
                {
                    for (int j = 0, cntj = mainSquads.Length; j < cntj; j++)
                    {
                        if (mainSquads[j] == null || mainSquads[j].CID <= 0)
                            continue;

                        // Opponent squads go to the DynamicLoad lists, kept apart from the local
                        // player's preloads.
                        HHGame.GatherGamePawnResources(mainSquads[j].CID, ref DynamicLoadPackages, ref DynamicLoadSoundPackages, ref DynamicloadFamilyInfos);
                    }
                }
            }
        }
    }

	public override void InitGame(string Options, ref string ErrorMessage)
    {
        base.InitGame(Options, ref ErrorMessage);
        // Options override the config values. Each cool timer is at least 1 second, so an option
        // of 0.5 becomes 1.0, and spawn protection is at least 0.
        initialParticipateCoolTimer = Mathf.Max(1.0f, NxGameInfo.GetFloatOption(Options, "initialParticipateCoolTimer", initialParticipateCoolTimer));
        participateCoolTimer = Mathf.Max(1.0f, NxGameInfo.GetFloatOption(Options, "participateCoolTimer", participateCoolTimer));
        SpawnProtectionTimer = Mathf.Max(0.0f, NxGameInfo.GetFloatOption(Options, "SpawnProtectionTimer", SpawnProtectionTimer));
    }

    public override bool OnSameTeam(ITeamInfo A, ITeamInfo B)
    {
        // Both overloads return false outside team games or when either side is null; otherwise
        // they compare team numbers.
        if(!isTeamGame)
            return false;

        if (A == null || B == null)
            return false;

        if (A.GetTeamNum() == B.GetTeamNum())
            return true;
        return false;
    }
    public override bool OnSameTeam(IActor A, IActor B)
    {
        if (!isTeamGame)
            return false;

        if (A == null || B == null)
            return false;

        // The IActor arguments are cast to ITeamInfo, so an actor that does not implement it
        // throws InvalidCastException instead of returning false.
        if (((ITeamInfo)A).GetTeamNum() == ((ITeamInfo)B).GetTeamNum())
            return true;
        return false;
    }

    protected virtual void CreatePlayerRumbleControllers()
    {
        if (PlayerControllerClass == null)
            return;

        Vector3 Location;
        Quaternion Rotation;
        // The spawn point is the first player start when one exists, otherwise this game object's
        // own transform; every controller spawns at that same point.
        if (PlayerStarts != null && PlayerStarts.Count > 0)
        {
            HHPlayerStart start = PlayerStarts[0] as HHPlayerStart;
            Location = start.transform.position;
            Rotation = start.transform.rotation;
        }
        else
        {
            Location = this.transform.position;
            Rotation = this.transform.rotation;
        }

        HiddenHeart.GameHUD.HHGameHUDHelper helper = NxSingleton<HiddenHeart.GameHUD.HHGameHUDHelper>.instance;
        Networks.HHNetworkPlayer netPlayer = NxSingleton<Networks.HHNetworkPlayer>.instance;

        Networks.SquadMemberInfo[] mainSquads = netPlayer.GetMainSquads(MatchType.Arena);
		if(mainSquads != null)
		{
	        // Team 0 is created only when the local player has an arena main squad; otherwise
	        // teamBlue stays unset and CreatePlayerController logs the missing team.
	        teamBlue = CreateTeam(0) as HHArenaTeamInfo;
	        HHArenaPlayerController controller = NxHelper.SpawnLocal<HHArenaPlayerController>(Location, Rotation, null, UnityEngine.NetworkViewID.unassigned);

            ///////////////나자신
            myTeamInfo = teamBlue;

	        if (controller != null)
	        {
	            // The local human controller leads the blue squad but gets no pawn of its own
	            // here; each squad member below is an AI controller.
	            GenericPlayerInitialization(controller);
	            controller.Squad = teamBlue.Squads;
	            teamBlue.Squads.SquadLeaderPC = controller;
                controller.SetTeam(teamBlue);
	        }
            
			for(int i = 0, cnt = mainSquads.Length; i < cnt; i++)
            {
                // Slots with a character ID of 0 are skipped.
                if (mainSquads[i] == null || mainSquads[i].CID == 0)
                    continue;

                NxController playerController = NxHelper.SpawnLocal<HHAIArenaPlayerController>(Location, Rotation, null, UnityEngine.NetworkViewID.unassigned);
                if (playerController != null)
                {
					playerController.bIsPlayer = true;
					playerController.CreatePRI(UnityEngine.NetworkViewID.unassigned);
                    if (!(playerController as HHAIArenaPlayerController))
                        continue;

					HHPlayerReplicationInfo hhpri = playerController.PlayerReplicationInfo as HHPlayerReplicationInfo;
                    if (hhpri == null)
						continue;

		            // Slot indices are 1-based, so slot 1 is registered at index 0 of the player's
		            // squad data.
		            netPlayer.SetSquadPRI(CurrentMatchType, netPlayer.UserUID, (byte)(mainSquads[i].SlotIndex - 1), hhpri);
					HiddenHeart.Archetype.HHCharacterInfoArchetype characterinfo = NxSingleton<HiddenHeart.Archetype.HHArchetypeDataManager>.instance.GetCharacterInfoArchetype(mainSquads[i].CID);							
                    if (characterinfo == null)
						continue;
					
					hhpri.OwnerPlayerName = netPlayer.PlayerName;
					hhpri.PlayerName = characterinfo.Name;
					hhpri.PawnAppearanceType = HHGamePawnActor.EPawnAppearanceType.EPawnAppearanceType_WalkIn;
					
					hhpri.Team = teamBlue;
					
					// The slot 1 member becomes the human controller's remote controller.
					if(mainSquads[i].SlotIndex == 1)
						controller.remoteController = playerController as HHAIPlayerController;

					teamBlue.AddBot(playerController as NxAIController);
					teamBlue.Participate(playerController as HHAIArenaPlayerController);

                    // Requests the member's portrait texture now, ahead of HUD use.
                    helper.GetTexture(HiddenHeart.GameHUD.HHGameHUDHelper.GetPortraitPath( hhpri.CID));
                }
            }
		}
    }

    public override void CreatePlayerController()
    {

        // Blue must exist first because the pairing and goal-score step at the end needs both
        // teams.
        CreatePlayerRumbleControllers();

        Vector3 Location;
        Quaternion Rotation;
        if (PlayerStarts != null && PlayerStarts.Count > 0)
        {
            HHPlayerStart start = PlayerStarts[0] as HHPlayerStart;
            Location = start.transform.position;
            Rotation = start.transform.rotation;
        }
        else
        {
            Location = this.transform.position;
            Rotation = this.transform.rotation;
        }

		Networks.HHNetworkPlayer netPlayer = NxSingleton<Networks.HHNetworkPlayer>.instance;

		// The red team is built only when there is exactly one opponent squad; with none or
		// several, red is never created and the pairing step logs an error.
		if (netPlayer.gameSuqadInfos != null && netPlayer.gameSuqadInfos.Length == 1)
        {
			Networks.SquadMemberInfo[] mainSquads = netPlayer.gameSuqadInfos[0].MainSquad;
			
			// A null squad is logged but not returned from, so the loop below then dereferences
			// the null array.
			if(mainSquads == null)
				Debug.LogException(new System.NullReferenceException("INVALID OPPONENT SQUAD!!"));
			
            teamRed = CreateTeam(1) as HHArenaTeamInfo;
			for(int i = 0; i < mainSquads.Length; i++)
            {
                if (mainSquads[i] == null || mainSquads[i].CID == 0)
                    continue;

                NxController playerController = NxHelper.SpawnLocal<HHAIArenaPlayerController>(Location, Rotation, null, UnityEngine.NetworkViewID.unassigned);
                if (playerController != null)
                {
					playerController.bIsPlayer = true;
					playerController.CreatePRI(UnityEngine.NetworkViewID.unassigned);

                    HHPlayerReplicationInfo hhpri = playerController.PlayerReplicationInfo as HHPlayerReplicationInfo;

					netPlayer.SetSquadPRI(CurrentMatchType, netPlayer.gameSuqadInfos[0].UserUID, (byte)(mainSquads[i].SlotIndex - 1), hhpri);
					HiddenHeart.Archetype.HHCharacterInfoArchetype characterinfo = NxSingleton<HiddenHeart.Archetype.HHArchetypeDataManager>.instance.GetCharacterInfoArchetype(mainSquads[i].CID);							
                    if (characterinfo != null)
                    {
					    hhpri.OwnerPlayerName = netPlayer.gameSuqadInfos[0].PlayerName;
					    hhpri.PlayerName = characterinfo.Name;
					    hhpri.PawnAppearanceType = HHGamePawnActor.EPawnAppearanceType.EPawnAppearanceType_WalkIn;
                    }
					
					hhpri.Team = teamRed;

					// Unlike blue, red's slot 1 member is set as team leader and is not added as a
					// bot; every member still participates.
					if(mainSquads[i].SlotIndex == 1)
						teamRed.SetLeader(playerController);
					else
						teamRed.AddBot(playerController as NxAIController);
					teamRed.Participate(playerController as HHAIArenaPlayerController);
                }
            }
        }


        if (teamBlue != null && teamBlue.Squads as HHArenaSquadAI != null
            && teamRed != null && teamRed.Squads as HHArenaSquadAI != null)
        {
            // The squads pick their leaders and are pointed at each other as opponents.
            teamBlue.Squads.PickNewLeader();
            teamRed.Squads.PickNewLeader();
            (teamBlue.Squads as HHArenaSquadAI).OpponentArenaSquadAI = teamRed.Squads as HHArenaSquadAI;
            (teamRed.Squads as HHArenaSquadAI).OpponentArenaSquadAI = teamBlue.Squads as HHArenaSquadAI;

            // Each side's goal is the other side's participant count: if red fields 3, blue needs
            // 3 points, one per qualifying kill in ScoreKill.
            teamBlue.GoalScore = teamRed.ParticipateMemberCount();
            teamRed.GoalScore = teamBlue.ParticipateMemberCount();
        }
        else
        {
            Debug.LogException(new System.NullReferenceException("not found valid NxTeamInfo & NxSquadAI"));
        }
    }

	public override NxGamePawn SpawnDefaultPawnFor(NxController NewPlayer, Vector3 StartSpotLocation, Quaternion StartSpotRotation)
    {
        NxGamePawn _result = null;
        HHPlayerReplicationInfo PRI = NewPlayer.PlayerReplicationInfo as HHPlayerReplicationInfo;

        // A controller with no HHPlayerReplicationInfo gets a plain AI pawn. Player and AI player
        // controllers get arena pawns before any pawn type is checked, so the boss and pawn-type
        // branches apply only to other controllers.
        if (PRI == null)
        {
			_result = NxHelper.SpawnLocal<HHAIPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, UnityEngine.NetworkViewID.unassigned);
        }
        else if (NewPlayer as HHPlayerController)
        {
            _result = NxHelper.SpawnLocal<HHArenaPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, UnityEngine.NetworkViewID.unassigned);
        }
        else if (NewPlayer as HHAIPlayerController)
        {
            _result = NxHelper.SpawnLocal<HHArenaPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, UnityEngine.NetworkViewID.unassigned);
        }
        else if (PRI.IsBoss)
        {
            // Bosses get no pawn, and the method returns null for them.
            _result = null;
        }
        else if (PRI.PawnType == HHGamePawnActor.EPawnType.EPawnType_Destructible)
        {
            _result = NxHelper.SpawnLocal<HHDestructiblePawn>(StartSpotLocation, StartSpotRotation, NewPlayer, UnityEngine.NetworkViewID.unassigned);
        }
        else if (PRI.PawnType == HHGamePawnActor.EPawnType.EPawnType_Turret)
        {
            _result = NxHelper.SpawnLocal<HHTurretPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, UnityEngine.NetworkViewID.unassigned);
        }
        else if (PRI.PawnType == HHGamePawnActor.EPawnType.EPawnType_Summon)
        {
            _result = NxHelper.SpawnLocal<HHAISummonPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, UnityEngine.NetworkViewID.unassigned);
        }
        else if (NewPlayer as HHAIController)
        {
            _result = NxHelper.SpawnLocal<HHAIPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, UnityEngine.NetworkViewID.unassigned);
        }
        else
        {
            _result = NxHelper.SpawnLocal<HHAIPawn>(StartSpotLocation, StartSpotRotation, NewPlayer, UnityEngine.NetworkViewID.unassigned);
        }

        if (_result == null)
            return null;

        // The pawn shares the controller's replication info; a failed spawn returns null before
        // this assignment.
        _result.PlayerReplicationInfo = NewPlayer.PlayerReplicationInfo;
        return _result;
    }
}
}
