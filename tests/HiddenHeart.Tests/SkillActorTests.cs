using System.Collections.Generic;
using System.IO;
using HutongGames.PlayMaker;
using Telnolor.Core;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.PlayMaker.Actions;
using Telnolor.Network;
using UnityEngine;
using Xunit;

namespace HiddenHeart.Tests
{
	/// <summary>
	/// A running match of stage 1-1 (past the tutorial), played in this process once for the tests
	/// of this class (the game keeps its login in statics, so a process logs in once).
	/// </summary>
	public sealed class RunningMatch
	{
		public RunningMatch()
		{
			var host = Player.Boot(null, new StringWriter());
			foreach (string line in (Player.PastTheTutorial + "click 1\nwait 1\nclick btnEnter\nwait 6").Split('\n'))
				host.Execute(line);
		}

		/// <summary>
		/// The squad's first pawn (with its controller) and the last enemy that is still unhurt and not casting
		/// a skill (a caster is not hurt), blinded so that it casts none and evading no hit; the squad's
		/// controllers are put out of play, so that only the test's actor hurts it.
		/// </summary>
		public void Pawns(out HHAIPlayerPawn caster, out HHAIPawn enemy)
		{
			caster = null;
			enemy = null;
			foreach (HHAIPawn pawn in Object.FindObjectsOfType(typeof(HHAIPawn)))
			{
				if (pawn is HHAIPlayerPawn)
					caster = caster ?? (HHAIPlayerPawn)pawn;
				else if (pawn.Health == pawn.HealthMax && !pawn.bIsInvulnerable)
					enemy = pawn;
			}
			foreach (HHAIPlayerPawn squad in Object.FindObjectsOfType<HHAIPlayerPawn>())
				squad.Controller.GotoState(Telnolor.Engine.Controller.NxControllerStateMachine.EControllerState.Inactive);
			enemy.bCanNotBeUsedSkill = Telnolor.CommonConstant.ECanNotBeUsedSkillType.ECanNotBeUsedSkillType_Blind;
			enemy.AdjustEvasionRate = -1f;
		}
	}

	// The actors that the skills make in a match, each hitting through its own notify.
	public class SkillActorTests : IClassFixture<RunningMatch>
	{
		readonly RunningMatch match;

		public SkillActorTests(RunningMatch match)
		{
			this.match = match;
		}

		// The meteor skill (SK_0301, of CIDs 1005/1006; its projectile's package is a Spine effect, so
		// it falls as a damage actor) made on the enemy: its effect's calc-damage notify hurts every
		// enemy in the skill's radius, once, and the actor is gone when the effect ends.
		[Fact]
		public void DamageActorHurtsTheEnemyInItsRadiusThroughItsNotify()
		{
			match.Pawns(out HHAIPlayerPawn caster, out HHAIPawn enemy);
			HHSkillInventory skill = caster.CreateSkillInventory(NxSingleton<HHArchetypeDataManager>.instance.GetSkillInfo("SK_0301"));
			int health = enemy.Health;

			HHDamageActor actor = HHDamageActor.CreateInstance(caster, enemy.Location, skill, 50f, null, enemy);
			PlayerLoop.RunFrames(10);
			Assert.Equal(health, enemy.Health);
			PlayerLoop.RunFrames(10);
			int hurt = enemy.Health;
			Assert.True(hurt < health);
			PlayerLoop.RunFrames(20);
			Assert.Equal(hurt, enemy.Health);
			Assert.True(actor.bDeleteMe);
		}

		// A mouse trap (what a trap skill's tracer projectile leaves where it lands; its life is the
		// skill's FixedDamage, here 3 s on a copy of the meteor skill, plus 0.01 a grade and level of
		// the caster) set on the enemy: the enemy in its radius is hurt about once a second while it
		// lasts, and not after.
		[Fact]
		public void MouseTrapHurtsTheEnemyOnItWhileItLasts()
		{
			match.Pawns(out HHAIPlayerPawn caster, out HHAIPawn enemy);
			var trap = new HHSkillInventoryArchetype();
			trap.CopyFrom(NxSingleton<HHArchetypeDataManager>.instance.GetSkillInfo("SK_0301"));
			trap.FixedDamage = 3f;
			trap.thisProjectileArchetype = NxSingleton<HHArchetypeDataManager>.instance.GetProjectileArchetype(3);
			int health = enemy.Health;

			HHMouseTrapActor actor = HHMouseTrapActor.CreateInstance(caster, enemy.Location, trap,
				trap.FixedDamage + (caster.GetGrade() + caster.GetPlayerLevel()) * 0.01f, 200, "HHDmgType_Magic");
			PlayerLoop.RunSeconds(2.9f);
			Assert.False(actor.bDeleteMe);
			Assert.True(enemy.Health < health);
			PlayerLoop.RunSeconds(0.3f);
			Assert.True(actor.bDeleteMe);
			int after = enemy.Health;
			PlayerLoop.RunSeconds(1.5f);
			Assert.Equal(after, enemy.Health);
		}

		// An AI actor factory of the zone, handed a pawn entry of the zone whose replication info waits
		// in the pool and one spawn point, and started by a level script's playMaker_ActivateAIFactory:
		// it brings that pawn in at the point, with the entry's health, once. (Nothing in the game's
		// code makes a factory or hands it its pawns: playMaker_GetLevelActor only finishes.)
		[Fact]
		public void ActorFactoryStartedByALevelScriptSpawnsItsPawnAtItsPoint()
		{
			ZoneInfos zone = NxSingleton<HHLevelManager>.instance.CurrentBattleZoneInfo;
			HHGamePawnActor entry = zone.GamePawns[0];
			zone.GamePawns.Add(new HHGamePawnActor() { GUID = 990001, CID = entry.CID, PlayerLevel = entry.PlayerLevel, TeamNumber = entry.TeamNumber,
				HP = 777, ATK = entry.ATK, Scale2D = Vector2.one, OptionObject = string.Empty, TrappedPawnGUID = new List<long>() });
			var pri = ScriptableObject.CreateInstance<HHPlayerReplicationInfo>();
			pri.PlayerID = 990001;
			NxPlayerReplicationInfo.AddInactivePRI(pri);
			HHLevelZoneNavigationPoint point = zone.ZonePrefab.RootZoneNavigationPoints.GetComponentsInChildren<HHLevelZoneNavigationPoint>()[0];
			var factory = new GameObject("Factory").AddComponent<HHActorFactoryAIActor>();
			factory.SpawnLocations = new List<HHLevelZoneNavigationPoint>() { point };
			factory.GamePawnGUID = new List<long>() { 990001 };
			factory.Reset();

			var script = new GameObject("LevelScript").AddComponent<PlayMakerFSM>();
			var activate = (playMaker_ActivateAIFactory)script.Fsm.AddState("Spawn").AddAction(typeof(playMaker_ActivateAIFactory));
			activate.storeLevelActor = new FsmObject() { Value = factory };
			script.Fsm.StartState = "Spawn";
			PlayerLoop.RunSeconds(2f);

			HHAIPawn spawned = null;
			foreach (HHAIPawn pawn in Object.FindObjectsOfType(typeof(HHAIPawn)))
				if (pawn.PlayerReplicationInfo == pri)
					spawned = pawn;
			Assert.NotNull(spawned);
			Assert.Equal(777, spawned.HealthMax);
			Assert.True(Vector3.Distance(point.position, spawned.Location) < 1.5f);
			Assert.False(factory.IsActivate);
		}

		// A level script's playMaker_SpawnGamePawn brings in a pawn of the CID that it names, with the
		// default inventory that its designer set (here a skill by its SID).
		[Fact]
		public void ALevelScriptSpawnsAPawnWithItsDefaultInventory()
		{
			ZoneInfos zone = NxSingleton<HHLevelManager>.instance.CurrentBattleZoneInfo;
			HHLevelZoneNavigationPoint point = zone.ZonePrefab.RootZoneNavigationPoints.GetComponentsInChildren<HHLevelZoneNavigationPoint>()[0];
			var script = new GameObject("LevelScript").AddComponent<PlayMakerFSM>();
			var spawn = (playMaker_SpawnGamePawn)script.Fsm.AddState("Spawn").AddAction(typeof(playMaker_SpawnGamePawn));
			spawn.CID = zone.GamePawns[0].CID;
			spawn.DefaultInventory = "SID=SK_0102";
			spawn.SpawnLocation = point.position;
			spawn.SpawnedGamePawn = new FsmObject();
			script.Fsm.StartState = "Spawn";
			PlayerLoop.RunSeconds(1f);

			var spawned = (HHGamePawn)spawn.SpawnedGamePawn.Value;
			Assert.NotNull(spawned.myInvManager.HasSkillInventoryOfClass("SK_0102"));
		}

		// The zone's world (its sprite materials): the timed tint that the game gives it (the bullet
		// time's dark gray) and the flash of a skill (the dragon's breath's black) show and then wear off.
		[Fact]
		public void TheWorldTakesItsTintAndFlashAndTheyWearOff()
		{
			HHLevelManager level = NxSingleton<HHLevelManager>.instance;
			level.SetWorldMatColor(HHTeamHUD.DarkGrayColor, 1f);
			level.SetFlash(Color.black, 0.6f);
			PlayerLoop.RunFrame();
			Assert.Contains("\nBattleZone_1_1 [tint 0.33 0.33 0.33] [flash 1.00]\n", HiddenHeart.Start.Host.Show());
			PlayerLoop.RunSeconds(2f);
			string after = HiddenHeart.Start.Host.Show();
			after = after.Substring(after.IndexOf("\nBattleZone_1_1"), 40);
			Assert.DoesNotContain("[tint", after);
			Assert.DoesNotContain("[flash 1.00]", after);
		}
	}
}
