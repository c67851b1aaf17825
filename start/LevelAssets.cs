using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.SpineExtends;
using UnityEngine;

namespace HiddenHeart.Start
{
	/// <summary>
	/// The packages that a match level loads by name, which Unity's asset bundles hold: the battle
	/// zones ("BattleZone_{StageType}_{n}": the zone creator with its actor-scale height and the squad's
	/// player starts, one a slot, a co-op zone's also the partners' squads' and the raid boss's, and the spawn
	/// points of its waves) and the
	/// characters (the SpineModelName of each FamilyInfo row: the character asset with a skeleton made in
	/// code, its sockets and body box) and the areas that a zone's AreaInfo places (each named after its
	/// class: a trigger square of 2 units with its values). Art is blank.
	/// </summary>
	public static class LevelAssets
	{
		// Zones a stage type may have (the server's maps have two, the tutorial's one).
		const int ZonesPerStage = 3;

		// Where the squad's slots start in a zone (the enemies of the server's map stand at x 4 to 8).
		// The ground lies above the zone's base, within the height that actors are scaled against, so
		// that actors are drawn at most 1.25 times their size (a melee attacker's reach, which the
		// game sizes by the drawn target, then still meets the target's body).
		static readonly Vector3[] SquadStarts = { new Vector3(1f, 2.5f, 0f), new Vector3(0f, 3f, 0f), new Vector3(0f, 2f, 0f) };

		// A co-op zone's partner squads (teams 1 and 2) stand behind the player's, the raid boss
		// (the boss team, slot 1) where the enemies stand.
		static readonly Vector3 PartnerOffset = new Vector3(-1.5f, 0f, 0f);
		static readonly Vector3 BossStart = new Vector3(6f, 2.5f, 0f);

		// The spawn points where a wave of the zone comes in (HHAISpawner finds them by the ids of the
		// server map's SpawnLocations), behind the enemies.
		static readonly Vector3[] SpawnPoints = { new Vector3(9f, 2.5f, 0f), new Vector3(9f, 3.5f, 0f) };

		// The animations that the game plays by name (the weapon's Attack, the special moves' and the
		// skills'), with their lengths in seconds; the looping ones are played with loop by the game.
		static readonly KeyValuePair<string, float>[] Animations =
		{
			new KeyValuePair<string, float>("Stand", 1f), new KeyValuePair<string, float>("Idle", 1f),
			new KeyValuePair<string, float>("Move", 0.8f), new KeyValuePair<string, float>("Attack", 0.6f),
			new KeyValuePair<string, float>("Down", 1f), new KeyValuePair<string, float>("Stun", 1f),
			new KeyValuePair<string, float>("Rise", 0.5f), new KeyValuePair<string, float>("Win", 1.5f),
			new KeyValuePair<string, float>("Skill_Buff", 1f), new KeyValuePair<string, float>("Skill_ChargeIn", 1f),
			new KeyValuePair<string, float>("Skill_Heal", 1f), new KeyValuePair<string, float>("Skill_Meteor", 1.2f),
			new KeyValuePair<string, float>("Skill_MultiShot", 1f), new KeyValuePair<string, float>("Skill_Roar", 1f),
		};

		public static void Register()
		{
			var stageTypes = new Dictionary<int, int>();
			foreach (JToken row in Table("StageInfo"))
				stageTypes[(int)row["StageType"]] = (int)row["MatchType"];
			foreach (KeyValuePair<int, int> stageType in stageTypes)
				for (int i = 1; i <= ZonesPerStage; ++i)
				{
					string name = "BattleZone_" + stageType.Key + "_" + i;
					var matchType = (Telnolor.HiddenHeart.MatchType)stageType.Value;
					Resources.Register(name, Prefab(name, go => BattleZone(go, matchType)));
				}
			Area<HHDamageArea>(a => { a.DamageAmount = 10; a.DamageEventTimer = 1f; });
			Area<HHHealingShrine>(a => { a.Health = 100; a.bIgnoreTeam = true; });
			Area<HHShrineArea>(a => { a.bIgnoreTeam = true; a.CuriousType = Telnolor.HiddenHeart.CuriousSkillType.Berserk; a.ApplyValue = 50; a.KeepTime = 10; });
			Area<HHPhysicsArea>(a => a.Friction = 100f);
			foreach (JToken row in Table("ProjectileAssetInfo"))
			{
				string effect = (string)row["ProjFlightPackage"];
				if (Telnolor.HiddenHeart.HHHelper.IsSpineAnimationAsset(effect))
					Resources.Register(effect, Prefab(effect, DamageEffect));
			}
			foreach (JToken row in Table("FamilyInfo"))
			{
				string model = (string)row["SpineModelName"];
				if (!string.IsNullOrEmpty(model))
					Resources.Register(model, Prefab(model, Character));
			}
		}

		/// <summary>
		/// The match level's navigation (PolyNav2D.current): the walkable ground of a zone, which the
		/// level manager moves to the zone that starts (x -8 to 16 and y 0.5 to 4.5 from the zone).
		/// </summary>
		public static void Navigation()
		{
			var nav = new GameObject("PolyNav2D").AddComponent<Telnolor.PolyNav2D.PolyNav2D>();
			nav.masterCollider.SetPath(0, new[] { new Vector2(-8f, 0.5f), new Vector2(16f, 0.5f), new Vector2(16f, 4.5f), new Vector2(-8f, 4.5f) });
			nav.masterCollider.isTrigger = true;
		}

		static JArray Table(string name)
		{
			return JArray.Parse(Resources.Load<TextAsset>("GameData/" + name).text);
		}

		static GameObject Prefab(string name, System.Action<GameObject> fill)
		{
			using (PlayerLoop.BuildAssets())
			{
				var go = new GameObject(name);
				fill(go);
				return go;
			}
		}

		// A zone: its creator (the height that actors are scaled against, 6 units over the zone), a
		// player start of team 0 for each squad slot (a co-op zone's for teams 1 and 2 and the boss too,
		// any other's one of team 1, the arena's opponent, facing each slot) and the spawn points of its
		// waves (ids 1, 2 ...). The arena's two sides stand mirrored about x 4, the middle of its ground,
		// and its camera's range (18.4 units wide, as every zone's) is centred there too, so that both
		// sides walk into view (and an arena fighter sees only while it is in view) alike.
		static void BattleZone(GameObject go, Telnolor.HiddenHeart.MatchType matchType)
		{
			bool coop = matchType == Telnolor.HiddenHeart.MatchType.COOP;
			var zone = go.AddComponent<HHLevelZoneCreator>();
			zone.HeightOfActorScale = 6f;
			// The world's sprite materials (the additive one, the flash one), which the game tints.
			zone.WorldSpriteMaterials = new[] { new Material(Shader.Find("Sprites/Additive")), new Material(Shader.Find("Sprites/DiffuseFlash")) };
			if (matchType == Telnolor.HiddenHeart.MatchType.Arena)
				zone.CameraBoundary = new Rect(4f - 9.2f, -0.5f, 18.4f, 12f);
			for (int team = 0; team < (coop ? 3 : 1); ++team)
				for (int i = 0; i < SquadStarts.Length; ++i)
					PlayerStart(zone, "PlayerStart" + (team == 0 ? "" : team + "_") + i, SquadStarts[i] + PartnerOffset * team, (byte)team, (byte)i);
			if (coop)
				PlayerStart(zone, "BossStart", BossStart, (byte)Telnolor.Core.NxTeamInfo.ETeamGroup.ETeamGroup_Boss, 0);
			else
				for (int i = 0; i < SquadStarts.Length; ++i)
					PlayerStart(zone, "OpponentStart" + i, new Vector3(8f - SquadStarts[i].x, SquadStarts[i].y, 0f), 1, (byte)i);
			for (int i = 0; i < SpawnPoints.Length; ++i)
			{
				var point = new GameObject("SpawnPoint" + (i + 1)).AddComponent<HHLevelZoneNavigationPoint>();
				point.transform.SetParent(zone.RootZoneNavigationPoints, false);
				point.transform.localPosition = SpawnPoints[i];
				point.GUID = (i + 1).ToString();
			}
		}

		// An area: its trigger square (2 units, about its location), the nav obstacle that the shrines
		// require, and the area's values: the damage area hurts the squad every second, the shrines
		// act on every pawn that enters them (the squad's team is made after the level's areas).
		static void Area<T>(System.Action<T> values) where T : HHAreaInfoBase
		{
			string name = typeof(T).Name;
			Resources.Register(name, Prefab(name, go =>
			{
				go.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(-1f, -1f), new Vector2(1f, -1f), new Vector2(1f, 1f), new Vector2(-1f, 1f) };
				if (typeof(T) != typeof(HHDamageArea) && typeof(T) != typeof(HHPhysicsArea)) go.AddComponent<Telnolor.PolyNav2D.PolyNavObstacle>();
				values(go.AddComponent<T>());
			}));
		}

		static void PlayerStart(HHLevelZoneCreator zone, string name, Vector3 location, byte team, byte slot)
		{
			var start = new GameObject(name).AddComponent<HHLevelZonePlayerStart>();
			start.transform.SetParent(zone.RootZonePlayerStarts, false);
			start.transform.localPosition = location;
			start.TeamNumber = team;
			start.SlotIndex = slot;
		}

		// A character: the asset at the root, the skeleton on a child, the pelvis, hit and firing
		// sockets, the blob shadow at its feet, and the body's box (0.8 wide, 1.6 high, standing on the pawn's location).
		static void Character(GameObject go)
		{
			var asset = go.AddComponent<HHCharacterAsset>();
			var data = new Spine.SkeletonData(go.name);
			data.AddBone("pelvis", "root", 0f, 0.8f);
			foreach (KeyValuePair<string, float> anim in Animations)
				data.AddAnimation(anim.Key, anim.Value);
			var dataAsset = ScriptableObject.CreateInstance<HHSkeletonDataAsset>();
			dataAsset.name = go.name + "_SkeletonData";
			dataAsset.SetSkeletonData(data);

			var skeleton = new GameObject("Skeleton");
			skeleton.transform.SetParent(go.transform, false);
			skeleton.AddComponent<HHSkeletonAnimation>().skeletonDataAsset = dataAsset;
			asset.PelvisSocket = Socket(go, "Pelvis", 0.8f);
			asset.HitEffectSockets = new[] { Socket(go, "Hit", 1f) };
			asset.WeaponFiringSockets = new[] { Socket(go, "Firing", 0.9f) };
			asset.BlobShadow = Socket(go, "BlobShadow", 0f).gameObject.AddComponent<Telnolor.HiddenHeart.HHBlobShadow>();
			asset.PawnCollider = go.AddComponent<BoxCollider2D>();
			asset.PawnCollider.size = new Vector2(0.8f, 1.6f);
			asset.PawnCollider.center = new Vector2(0f, 0.8f);
			asset.PawnCollider.enabled = false;
			asset.PawnAnim_WonTheMatch = "Win";
			asset.PawnAnim_Roar = "Skill_Roar";
		}

		// A skill's effect that hurts where it plays (a projectile's package named as Spine data, which
		// the skills play as a damage actor): its "Effect" of a second, whose calc-damage notify at half
		// a second is when the damage is dealt.
		static void DamageEffect(GameObject go)
		{
			var data = new Spine.SkeletonData(go.name);
			data.AddAnimation("Effect", 1f);
			var dataAsset = ScriptableObject.CreateInstance<HHSkeletonDataAsset>();
			dataAsset.SetSkeletonData(data);
			var anim = go.AddComponent<HHSkeletonAnimation>();
			anim.skeletonDataAsset = dataAsset;
			anim.AnimNotifyCollection = new FAnimNotifyEventCollection
			{
				AnimNotifyCollection = new[] { new FAnimNotifyEventCollection.AnimNotifyEventCollection("Effect",
					new FAnimNotifyEvent(0.5f, ScriptableObject.CreateInstance<HHSpineAnimNotifyScriptable_CalcDamage>())) }
			};
			go.AddComponent<HHSpineEmitter>();
		}

		static Transform Socket(GameObject parent, string name, float height)
		{
			var socket = new GameObject(name).transform;
			socket.SetParent(parent.transform, false);
			socket.localPosition = new Vector3(0f, height, 0f);
			return socket;
		}
	}
}
