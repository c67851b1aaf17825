using Xunit;

namespace HiddenHeart.Tests
{
	public class ScenarioTests
	{
		const string ToWorldMap = Player.ToLobby + "click WORLD_MAP\nwait 1\n";

		// The first Enter of a new player loads the tutorial's level (EScene.LoadMaterial) with
		// HHTutorialGame; with auto battle it is won: Start/End/LeaveTutorialGame go to the server, the
		// result screen shows the reward, and the next Enter is the scenario stage itself.
		[Fact]
		public void TheTutorialRunsToItsEnd()
		{
			string printed = Player.RunStart(ToWorldMap +
				"click 1\nwait 1\nclick btnEnter\nwait 15\nclick AutoSkillButtonPrefab(Clone)\nwait 90\nshow\nclick btnExit\nwait 5\n" +
				"click 1\nwait 1\nclick btnEnter\nwait 6\nquit\n");

			string level = printed.Substring(printed.IndexOf("API/StartTutorialMatch"));
			Assert.Contains("scene 3 Tutorial\n", level);
			Assert.Contains("API/EndTutorialMatch", level);
			Assert.Contains("API/LeaveTutorialGame", level);
			Assert.Contains("\nHHTutorialGame [state MatchOver]\n", level);
			Assert.Contains("\n  BackendResult\n    Result_Success\n", level);
			Assert.Contains("API/StartScenarioMatch", level.Substring(level.IndexOf("scene 2 Frontend")));
			Assert.DoesNotContain("Exception", printed);
		}

		// From the lobby: the world map shows stage 1-1 open, its ready popup shows the squad and the
		// ticket cost, and Start enters the game: the server answers with the level map, the scenario
		// level (EScene.LoadCloth) loads, its match starts with the map's enemies and the squad walks
		// in (past the tutorial); the first zone's level script, told that the match is in progress, holds
		// the game in its scene (InPlayMakerScene) until a pawn falls. With auto battle on, the goblin
		// archers set their mouse traps, the hits are lowered by defense and play their reactions, the
		// squad picks up the felled carriers' boxes, clears the first zone, moves on, kills the boss of the
		// last one, whose name shows as it roars, and wins: End/LeaveScenarioGame go to the server with the
		// boxes, the result screen shows the gold and exp it granted, each hero's exp and the opened boxes,
		// and Exit goes back to the world map with the stage's gold added.
		[Fact]
		public void AScenarioStageIsPlayedToItsResult()
		{
			string printed = Player.RunStart(Player.PastTheTutorial +
				"click 1\nwait 1\nshow\nclick btnEnter\nwait 6\nshow\n" +
				"click AutoSkillButtonPrefab(Clone)\nwait 8\nshow\nwait 2\nshow\n" + string.Concat(System.Linq.Enumerable.Repeat("wait 0.5\nshow\n", 160)) + "click btnExit\nwait 5\nshow\nquit\n");

			Assert.Contains("        1 [button]\n          Label \"1-1\"\n", printed);
			Assert.Contains("      lblUsePlayTicketCount \"x 1\"\n", printed);
			Assert.Contains("API/EnterScenarioGame", printed);
			Assert.Contains("scene 4 Scenario\n", printed);
			Assert.Contains("API/StartScenarioMatch", printed);
			string level = printed.Substring(printed.IndexOf("scene 4 Scenario"));
			string started = level.Substring(0, level.IndexOf("\nHHScenarioGame [state ", level.IndexOf("HHAIPlayerPawn")));
			Assert.Contains("\nHHScenarioGameHUD\n", started);
			Assert.Contains("\nHHScenarioGame [state InPlayMakerScene]\n", started);
			Assert.Contains("\nLevelScript.Stage1.Zone1(Clone) [fsm Ambush]\n", started);
			Assert.Contains("\nHHAIPawn [hp ", started);
			Assert.Contains("\nHHAIPlayerController\n", started);
			Assert.Contains("\nHHAIPlayerPawn [hp 800/800]\n", started);
			Assert.Contains("\nBattleZone_1_2\n", started);
			// A goblin archer's trap skill has left its trap where its shot landed.
			string fighting = level.Substring(level.IndexOf("\nHHScenarioGame [state ", level.IndexOf("HHAIPlayerPawn")));
			Assert.Contains("\nHHMouseTrapActor\n", fighting.Substring(0, fighting.IndexOf("API/EndScenarioMatch")));
			// The boss's name shows on the HUD as it roars; the zones play their ambient sound and the match its music.
			Assert.Matches("\n  ScenarioHUD\n    BossName \"[^\"]+\"\n", fighting);
			// The pause button stays off the screen through the boss's scene, which the game enters during the
			// walk to the boss's zone (both hide it; the walk's end shows it only after the scene's).
			foreach (string shown in fighting.Split("\nHHUIRoot\n"))
				if (shown.Contains("\nHHScenarioGame [state BossSpawnScene]\n"))
					Assert.Contains("\n    PauseButtonPrefab(Clone) [off screen]\n", shown);
			Assert.Contains("\nHHZoneAmbientSoundPlayer [plays Sounds.Sounds.AMB_BattleZone_1_2]\n", fighting);
			Assert.Matches("\nWorldInfo \\[plays BGM_Battle_0[12]\\]\n", fighting);
			// The sword's hit, lowered by the goblin's defense (350 x 7.5 / 25: 105), plays its hit reaction;
			// the trap's hit on the berserk knight takes 90 (70 against its defense of 50: 10, raised to the
			// least hit of 20 to 30, and the trap's 60); a critical hit shows its higher figure (135, lowest
			// digit first) and its mark.
			Assert.Contains("\nHHAIPawn [hp 195/300] [SM_HitReaction]\n", fighting);
			Assert.Contains("\nHHAIPlayerPawn [hp 1110/1200] [speed x1.5]\n", fighting);
			Assert.Contains("\n    SpriteRendererPrefab [sprite 5]\n    SpriteRendererPrefab [sprite 3]\n    SpriteRendererPrefab [sprite 1]\n  SpriteRendererPrefab [sprite Critical]\n", fighting);
			// A felled carrier's box is picked up and the HUD counts it.
			Assert.Contains("\n      sprEarnedTreasureBoxCount [sprite 1]\n", fighting);

			string over = level.Substring(level.IndexOf("API/EndScenarioMatch"));
			Assert.Contains("API/LeaveScenarioGame", over);
			Assert.Contains("\nHHScenarioGame [state MatchOver]\n", over);
			Assert.Contains("\nHHAIBossPawn [hp 0/", over);
			Assert.Contains("\n  BackendResult\n", over);
			Assert.Contains("    lblAddGold \"+100\"\n", over);
			Assert.Contains("    lblAddExp \"+20\"\n", over);
			// Each hero's card with the exp it gained, and the slots of the two boxes opened: Leon's stone, the revival stone.
			Assert.Contains("\n      Char0(Clone)\n        lblLevel \"Lv.1\"\n        CharExp\n          lblExp \"EXP\"\n          lblExpValue \"+30\"\n", over);
			Assert.Matches("\n    trRewardRoot\n      \\d+\n      \\d+\n", over);
			Assert.Contains(" Treasure: 2 ", over);
			Assert.DoesNotContain("Exception", level);

			string back = over.Substring(over.IndexOf("scene 2 Frontend"));
			Assert.Contains("        1 [button]\n", back);
			Assert.Contains("lblGold \"5,100\"\n", back);
		}

		// Three won plays of stage 1-1 (30 exp each for the squad's heroes, 80 to the next level) level the
		// squad up: the result copies what the server reflects into the owned heroes, so the squad's
		// screen and a hero's card show the new level and stats; each win's first box pays Leon's soul
		// stone (where his soul stone popup's stage 1-1 leads).
		[Fact]
		public void WonStagesLevelTheSquadUp()
		{
			const string win = "click 1\nwait 1\nclick btnEnter\nwait 95\nclick btnExit\nwait 5\n";
			string printed = Player.RunStart(Player.ToLobby + "click WORLD_MAP\nwait 1\nclick 1\nwait 1\nclick btnEnter\nwait 8\nclick AutoSkillButtonPrefab(Clone)\n" +
				"click PauseButtonPrefab(Clone)\nclick btnSurrender\nwait 3\nclick btnExit\nwait 3\n" + win + win + win +
				"click btnQuickMenu\nclick QuickMenuIcon2\nwait 2\nclick CharInfo_1001\nwait 1\nshow\nquit\n");

			Assert.Equal(3, printed.Split("API/LeaveScenarioGame").Length - 1);
			string squad = printed.Substring(printed.LastIndexOf("  HHSquadManagementScene\n"));
			Assert.Equal(3, squad.Split("            Level \"Lv. 2\"\n").Length - 1);
			Assert.Contains("      _level \"Lv.2\"\n", squad);
			Assert.DoesNotContain("      _healthPower \"1,200\"\n", squad);
			Assert.Contains("      lblSoulStoneCurrent \"23\"\n", squad);
			Assert.DoesNotContain("Exception", printed);
		}

		// The pause button opens the pause popup and its Surrender ends the match: the failed result with its reason,
		// and Exit goes back to the world map. Thirty such plays spend the thirty play tickets, and the
		// ready popup then refuses the next play with its ticket warning, without asking the server.
		[Fact]
		public void SurrenderEndsAMatchAndAPlayWithoutTicketsIsRefused()
		{
			const string surrender = "click 1\nwait 1\nclick btnEnter\nwait 8\nclick PauseButtonPrefab(Clone)\nshow\nclick btnSurrender\nwait 3\nshow\nclick btnExit\nwait 3\n";
			var commands = new System.Text.StringBuilder(Player.PastTheTutorial);
			for (int i = 0; i < 30; ++i)
				commands.Append(surrender);
			string printed = Player.RunStart(commands + "show\nclick 1\nwait 1\nclick btnEnter\nwait 1\nshow\nquit\n");

			string level = printed.Substring(printed.IndexOf("scene 4 Scenario"));
			Assert.Contains("\n  GamePausePopup(Clone)\n    Title \"PAUSE\"\n", level);
			string over = level.Substring(level.IndexOf("API/EndScenarioMatch"));
			Assert.Contains("MRT_Surrender", over);
			Assert.Contains("\nHHScenarioGame [state MatchOver]\n", over);
			Assert.Contains("\n  BackendResult\n    Result_Fail\n      Label \"무승부\"\n", over);
			Assert.Contains("\n    lblRewardFailed \"항복했습니다\"\n", over);
			Assert.Contains("scene 2 Frontend", over);
			Assert.DoesNotContain("Exception", printed);

			Assert.Equal(30, printed.Split("MRT_Surrender").Length - 1);
			string refused = printed.Substring(printed.LastIndexOf("API/LeaveScenarioGame"));
			Assert.Contains("lblPlayTicketScenario \"0/30\"", refused);
			Assert.Contains("lblMessage \"플레이 티켓이 부족합니다\"", refused);
			Assert.DoesNotContain("API/EnterScenarioGame", refused);
			// The tutorial's Enter and thirty plays of the stage.
			Assert.Equal(31, printed.Split("API/EnterScenarioGame").Length - 1);
		}

		// A console command typed at the start acts on the running match: ToggleBlobShadow hides the
		// shadow of the local player's pawn (the knight); KillEnemy, while the squad still walks in, kills
		// the enemies of the zone, and the zone ends; HUDEnabled slides the team HUD's parts (portraits,
		// buttons, minimap, game time) off the screen and back, as the game itself hides the pause button
		// in its scripted scene; the squad then moves on, the boss enters, the squad fights it (not held in
		// its first walk) and the match is won.
		[Fact]
		public void AConsoleCommandActsOnTheMatch()
		{
			string printed = Player.RunStart(Player.PastTheTutorial + "click 1\nwait 1\nclick btnEnter\nwait 4\nshow\nconsole ToggleBlobShadow false\nconsole KillEnemy\nwait 1\nshow\n" +
				"console HUDEnabled false\nwait 2\nshow\nconsole HUDEnabled true\nwait 2\nshow\nclick AutoSkillButtonPrefab(Clone)\nwait 60\nshow\nquit\n");

			string level = printed.Substring(printed.IndexOf("scene 4 Scenario"));
			Assert.Contains("\nHHScenarioGame [state InPlayMakerScene]\n", level);
			string[] huds = level.Split("\nHHUIRoot\n");
			Assert.Contains("\n    PauseButtonPrefab(Clone) [off screen]\n", huds[1]);
			foreach (string part in new[] { "PortraitPrefab", "AutoSkillButtonPrefab", "PauseButtonPrefab", "MiniMap_BkgndPrefab", "GameTimePrefab" })
			{
				Assert.Contains("\n    " + part + "(Clone) [off screen]\n", huds[3]);
				Assert.Contains("\n    " + part + "(Clone)\n", huds[4]);
			}
			Assert.Contains("\nHHAIPawn [hp 300/300]\n", level);
			const string knight = "\nHHAIPlayerPawn [hp 1200/1200]\n  Spine_C1001\n    Skeleton\n    Pelvis\n    Hit\n    Firing\n";
			string after = level.Substring(level.IndexOf("\nHHScenarioGame [state BattlezoneEnd]\n"));
			Assert.Contains(knight + "    BlobShadow\n", level.Substring(0, level.IndexOf("\nHHScenarioGame [state BattlezoneEnd]\n")));
			Assert.Contains(knight + "HHGameWeapon\n", after);
			Assert.DoesNotContain("\nHHAIPawn [hp 300/300]\n", after);
			Assert.Contains("API/EndScenarioMatch", after);
			Assert.Contains("\nHHAIBossPawn [hp 0/", after);
			Assert.DoesNotContain("Exception", level);
		}

		// A lost match pays no treasure box: the box that the squad picked up before it fell (stage 1-1's
		// first reward, Leon's soul stone) is sent with the leave, and the server pays boxes for a win only,
		// as the result shows none.
		[Fact]
		public void ALostMatchPaysNoTreasureBox()
		{
			var host = Player.Boot(null, new System.IO.StringWriter());
			foreach (string line in (Player.PastTheTutorial + "click 1\nwait 1\nclick btnEnter\nwait 6\nclick AutoSkillButtonPrefab(Clone)\nwait 20").Split('\n'))
				host.Execute(line);
			Assert.Contains("sprEarnedTreasureBoxCount [sprite 1]", HiddenHeart.Start.Host.Show());
			var server = (HiddenHeartServer.GameServer)typeof(HiddenHeart.Start.Host).GetField("s_server", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			System.Func<int> stones = () => System.Linq.Enumerable.Sum(server.State.Items, item => item.ItemCode == "EID0001" ? item.Left : 0);
			int before = stones();

			host.Execute("console KillSquad");
			host.Execute("wait 5");
			Assert.Contains("\n    Result_Fail\n", HiddenHeart.Start.Host.Show());
			Assert.Equal(before, stones());
		}

		// A tap on a squad member's portrait orders its manual skill (the skill of group 1, SkillType 3):
		// the knight, not yet in berserk, casts it at once.
		[Fact]
		public void APortraitTapCastsItsHerosSkill()
		{
			string printed = Player.RunStart(Player.PastTheTutorial + "click 1\nwait 1\nclick btnEnter\nwait 8\nshow\nclick PortraitPrefab(Clone)\nwait 1\nshow\nquit\n");

			string[] shown = printed.Substring(printed.IndexOf("scene 4 Scenario")).Split("\nHHScenarioGameHUD\n");
			Assert.Contains("\nHHAIPlayerPawn [hp 1200/1200]\n", shown[1]);
			Assert.Contains("\nHHAIPlayerPawn [hp 1200/1200] [speed x1.5]\n", shown[2]);
			Assert.DoesNotContain("Exception", printed);
		}

		// The ready popup's squad, changed in its pawn list (the archer taken out of its slot), is sent
		// (OrganizePunitiveExpedition) and plays the match with the owned potion that it takes in. KillSquad
		// typed at the start fells the squad: the revival popup is made under the backend HUD root and,
		// without the revival item, ends the match: the failed result.
		[Fact]
		public void TheSquadFallsAndTheRevivalPopupEndsTheMatch()
		{
			string printed = Player.RunStart(Player.PastTheTutorial + "click 1\nwait 1\nshow\nclick btnSetSquad\nwait 1\nclick 1003\nclick btnCloseList\nwait 1\n" +
				"click btnEnter\nwait 1\nclick btnOK\nwait 5\nshow\nconsole KillSquad\nwait 5\nshow\nquit\n");

			Assert.Contains("          CID0001I [toggle on]\n            Icon\n            Count \"4\"\n", printed);
			string level = printed.Substring(printed.IndexOf("scene 4 Scenario"));
			Assert.Contains("API/OrganizePunitiveExpedition", printed.Substring(0, printed.IndexOf("scene 4 Scenario")));
			string over = level.Substring(level.IndexOf("RevivalPopup(Clone) under HHUIRoot\n"));
			Assert.Equal(2, level.Substring(0, level.Length - over.Length).Split("\nHHAIPlayerPawn [").Length - 1);
			Assert.Contains("    PlayConsumableItemInfoPrefab(Clone)\n      Icon0\n", level);
			Assert.Contains("API/EndScenarioMatch", over);
			Assert.Contains("MRT_KilledBySquadKill", over);
			Assert.Contains("\n  BackendResult\n    Result_Fail\n      Label \"무승부\"\n", over);
			Assert.Contains("\nHHScenarioGame [state MatchOver]\n", over);
			Assert.DoesNotContain("Exception", level);
		}
	}
}
