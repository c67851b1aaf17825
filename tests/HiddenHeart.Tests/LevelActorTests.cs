using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.CameraExtend;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.SpineExtends;
using UnityEngine;
using Xunit;

namespace HiddenHeart.Tests
{
	public class LevelActorTests
	{
		// Stage 1-2 (open once 1-1 is won with auto battle): the server's map places the level's areas
		// in its first zone (AreaInfo), and the level manager puts their prefabs there. The damage area
		// hurts the squad every second from the start, while the enemies are still untouched; the
		// shrine area on the way in gives the squad its berserk (speed x1.5); the healing shrine at
		// the first slot heals a hurt pawn from its pool of 100, which that empties, and then turns
		// itself off; the felled box carrier drops its trap, out of which the monster trapped in it
		// comes; the camera follows the squad into the next zone; the felled squad's loss turns the
		// camera gray (the revival stone that 1-1's box gave is not used: the revival popup's End).
		[Fact]
		public void TheAreasOfAZoneActOnTheSquadAndTheShrineStopsWhenItsPoolIsEmptyAndATrapOpens()
		{
			string printed = Player.RunStart(Player.PastTheTutorial +
				"click 1\nwait 1\nclick btnEnter\nwait 6\nclick AutoSkillButtonPrefab(Clone)\nwait 90\nclick btnExit\nwait 5\n" +
				"click 2\nwait 1\nclick btnEnter\nwait 5\nshow\nwait 8\nshow\nwait 8\nshow\nconsole KillSquad\nwait 5\nclick btnEnd\nwait 1\nshow\nquit\n");

			string[] shown = printed.Substring(printed.LastIndexOf("scene 4 Scenario")).Split("\nHHScenarioGame [state ");
			Assert.Contains("\nHHHealingShrine(Clone) [pool 100]\n", shown[1]);
			Assert.Contains(Regex.Matches(shown[1], @"\nHHAIPlayerPawn \[hp (\d+)/(\d+)\]\n"), m => int.Parse(m.Groups[1].Value) < int.Parse(m.Groups[2].Value));
			Assert.Equal(3, Regex.Matches(shown[1], @"\nHHAIPawn \[hp 330/330\]\n").Count);

			Assert.Equal(3, Regex.Matches(shown[2], @"\nHHAIPlayerPawn \[hp \d+/\d+\] \[speed x1.5\]\n").Count);
			Assert.Contains("\nHHHealingShrine(Clone) [pool 0, off]\n", shown[2]);
			// Once the first zone is won: its three monsters and the trapped one (made after the trap),
			// and the next zone's two when that has begun.
			Assert.DoesNotContain("\nHHDroppedTrap\n", shown[1]);
			Assert.Contains("\nHHDroppedTrap\nHHAIPawn [hp ", shown[3]);
			Assert.Contains(Regex.Matches(shown[3], @"\nHHAIPawn \[hp \d+/\d+\][^\n]*\n").Count, new[] { 4, 6 });

			// The player controller frames the squad: the view of the first zone, then of the next one.
			Assert.Contains("\n  Main Camera [at 0.00 0.00] [view 7.00 4.00, size 4.50]\n", shown[1]);
			Assert.Matches(@"\n  Main Camera \[at -?0\.\d\d -?0\.\d\d\] \[view 4\d\.\d\d ", shown[3]);

			Assert.StartsWith("MatchOver]", shown[4]);
			Assert.DoesNotContain("[grayscale]", shown[1]);
			Assert.DoesNotContain("[grayscale]", shown[2]);
			Assert.Contains("\nHHPostProcess [grayscale]\n", shown[3]);
			Assert.DoesNotContain("Exception", printed);
		}

		static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
		}

		// The physics area gives the ground inside its collider its own friction (what a walking
		// pawn brakes by); outside it, and once the area is off, the world's ground friction holds.
		[Fact]
		public void PhysicsAreaGivesItsFrictionInsideItsCollider()
		{
			Player.Boot(null, new StringWriter());
			var go = new GameObject("HHPhysicsArea");
			go.transform.position = new Vector3(5f, 2f, 0f);
			go.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(-1f, -1f), new Vector2(1f, -1f), new Vector2(1f, 1f), new Vector2(-1f, 1f) };
			go.AddComponent<HHPhysicsArea>().Friction = 100f;
			PlayerLoop.RunFrame();

			Assert.Equal(100f, HHPhysicsArea.GetFriction(new Vector3(5.5f, 2.5f, 0f)));
			Assert.Equal(HHTeamGame.worldGroundFriction, HHPhysicsArea.GetFriction(new Vector3(2f, 2f, 0f)));
			go.SetActive(false);
			Assert.Equal(HHTeamGame.worldGroundFriction, HHPhysicsArea.GetFriction(new Vector3(5.5f, 2.5f, 0f)));
		}

		// Colour over lifetime tints its sprites along its gradient (halfway through its second,
		// halfway from red to blue); a run that does not loop ends after its duration.
		[Fact]
		public void ColorOverLifetimeTintsItsSpritesAlongItsGradient()
		{
			Player.Boot(null, new StringWriter());
			var go = new GameObject("Glow");
			var sprite = go.AddComponent<SpriteRenderer>();
			var tint = go.AddComponent<HHColorOverLifetime>();
			tint.Duration = 1f;
			tint.bLoop = false;
			tint._Gradient = new Gradient();
			tint._Gradient.SetKeys(new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.blue, 1f) }, new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
			tint.thisSpriteRenderers = new[] { sprite };

			PlayerLoop.RunFrames(15);
			Assert.True(tint.IsActive);
			Assert.Equal(0.5f, sprite.color.r, 2);
			Assert.Equal(0.5f, sprite.color.b, 2);
			PlayerLoop.RunFrames(20);
			Assert.False(tint.IsActive);
		}

		// The selection circle sits under its owner, sized by the owner's radius (3: twice the size),
		// tinted green when the owner has no team; it rises when adjusted, and after deselecting
		// plays its deselect once and then its idle loop.
		[Fact]
		public void SelectionCircleFollowsItsOwnerAndPlaysItsAnimations()
		{
			Player.Boot(null, new StringWriter());
			var data = new Spine.SkeletonData("SelectionCircle");
			foreach (string anim in new[] { "Idle", "Selected", "Deselected" }) data.AddAnimation(anim, 0.5f);
			var dataAsset = ScriptableObject.CreateInstance<HHSkeletonDataAsset>();
			dataAsset.SetSkeletonData(data);
			var owner = new GameObject("Owner").AddComponent<Telnolor.Core.NxActor>();
			owner.transform.position = new Vector3(4f, 1f, 0f);
			owner.SetCollisionSize(3f, 2f);

			HHActorSelectionCircle circle;
			HHSkeletonAnimation ring;
			using (PlayerLoop.DeferAwake())
			{
				var go = new GameObject("SelectionCircle");
				ring = go.AddComponent<HHSkeletonAnimation>();
				ring.skeletonDataAsset = dataAsset;
				circle = go.AddComponent<HHActorSelectionCircle>();
				circle.IdleAnimName = "Idle";
				circle.SelectedAnimName = "Selected";
				circle.DeselectedAnimName = "Deselected";
			}
			circle.SetOwner(owner);
			Assert.Same(owner.transform, circle.transform.parent);
			Assert.True(new Vector3(2f, 2f, 2f) == circle.transform.localScale);
			Assert.Equal(Color.green, new Color(ring.skeleton.R, ring.skeleton.G, ring.skeleton.B, ring.skeleton.A));
			circle.AdjustLocation(0.5f);
			Assert.True(new Vector3(4f, 1.5f, 0f) == circle.transform.position);

			circle.Select();
			Assert.Equal("Selected", ring.GetCurrentAnimationTrack().Animation.Name);
			circle.Deselect();
			Assert.Equal("Deselected", ring.GetCurrentAnimationTrack().Animation.Name);
			PlayerLoop.RunFrames(30);
			Assert.Equal("Idle", ring.GetCurrentAnimationTrack().Animation.Name);
		}

		// The UV animation scrolls its material's texture from its start offset at its rate (0.5 a
		// second: halfway to its end after a second); after its one run it stops, back at the start.
		[Fact]
		public void UVAnimationScrollsItsTextureAndStopsAfterItsRun()
		{
			Player.Boot(null, new StringWriter());
			HHUVAnimaion uv;
			Material material = new Material((Shader)null);
			using (PlayerLoop.DeferAwake())
			{
				var go = new GameObject("Scroll");
				go.AddComponent<MeshRenderer>().materials = new[] { material };
				uv = go.AddComponent<HHUVAnimaion>();
				Set(uv, "uvEnd", new Vector2(1f, 0f));
				Set(uv, "uvAnimationRate", new Vector2(0.5f, 0f));
				Set(uv, "uvAnimXLoopCount", 1);
			}
			uv.ActivateSystem();
			bool finished = false;
			uv.OnSystemFinished += _ => finished = true;

			PlayerLoop.RunFrames(30);
			Assert.True(uv.isPlaying);
			Assert.Equal(0.5f, material.GetTextureOffset("_MainTex").x, 2);
			PlayerLoop.RunFrames(40);
			Assert.True(finished);
			Assert.False(uv.isPlaying);
			Assert.Equal(0f, material.GetTextureOffset("_MainTex").x, 2);
		}

		// The per-object camera hands the shaders the glow buffer (a texture of half the screen that
		// its hidden camera draws the glowing layers into) and its size, as its camera renders.
		[Fact]
		public void PerObjectCameraGivesTheShadersItsGlowBuffer()
		{
			Player.Boot(null, new StringWriter());
			var go = new GameObject("Glow Camera");
			var camera = go.AddComponent<Camera>();
			go.AddComponent<HHPerObjectCamera>().SetParams(camera, 1 << 8);
			Assert.Null(Shader.GetGlobalTexture("_GlobalGlowBufferTexture"));
			PlayerLoop.RunFrame();

			var buffer = (RenderTexture)Shader.GetGlobalTexture("_GlobalGlowBufferTexture");
			Assert.Equal(Screen.width / 2, buffer.width);
			Assert.Equal(Screen.height / 2, buffer.height);
			Assert.True(new Vector4(buffer.width, buffer.height, 0f, 0f) == Shader.GetGlobalVector("_GlobalGlowBufferTextureSize"));
		}

		// The game's camera: a shake moves it up and down and settles it back; a flash shows its
		// strength while on and is gone after its loops; the warning pulses red for three seconds.
		[Fact]
		public void CameraShakesFlashesAndWarns()
		{
			Player.Boot(null, new StringWriter());
			var go = new GameObject("Main Camera");
			go.AddComponent<Camera>();
			go.AddComponent<HHCameraShake>();
			var camera = go.AddComponent<HHCamera>();
			PlayerLoop.RunFrame();

			camera.PlayShakeCamera(null, 1, true, 50f, 50f, 10000f, 0.4f);
			PlayerLoop.RunFrame();
			Assert.NotEqual(0f, go.transform.localPosition.y);
			Assert.Equal(0f, go.transform.localPosition.x);
			PlayerLoop.RunSeconds(2f);
			Assert.True(Vector3.zero == go.transform.localPosition);

			camera.PlayFlash(null, Color.white, 0.8f, 0.1f, 0.1f, 1);
			PlayerLoop.RunFrame();
			Assert.True(HHPostProcess.instance.bFlashEffect);
			Assert.Equal(0.8f, HHPostProcess.instance.FlashAmount);
			PlayerLoop.RunSeconds(1f);
			Assert.False(HHPostProcess.instance.bFlashEffect);

			camera.PlayWarning();
			PlayerLoop.RunSeconds(0.3f);
			Assert.True(HHPostProcess.instance.bWarningFilter);
			Assert.Equal(1f, HHPostProcess.instance.WarningColor.r);
			Assert.InRange(HHPostProcess.instance.WarningColor.a, 0.01f, 1f);
			PlayerLoop.RunSeconds(3f);
			Assert.False(HHPostProcess.instance.bWarningFilter);
		}
	}
}
