/*
 * Moves a projectile in a straight line to an explicit target point over a time derived from
 * distance and Speed, then spawns an area actor at that point instead of damaging anything on its
 * path. There are no overlap or world-bounds checks, so arrival is the only trigger, and
 * processTouch always spawns effects and then shuts down. SpawnProjFlight attaches and orients the
 * flight effect. SpawnExplosionEffects shakes the camera and creates an HHMouseTrapActor, at most
 * once per projectile because it sets bSuppressExplosionFX.
 */
using UnityEngine;
using Telnolor;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Effects;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart.CameraExtend;

namespace Telnolor.HiddenHeart {
	[ActorMenuItem(Shortcut = "/Archetype/Projectile/TracerExt")]
	public class HHProj_TracerExt : HHProjectile {
		private Vector3 _TargetLocation=Vector3.zero;

		private Vector3 _StartLocation=Vector3.zero;

		protected float MoveLength;

		protected float MoveAccum;

		public Vector3 TargetLocation {
			get {
				return _TargetLocation;
			}
			set {
				_TargetLocation=value;
			}
		}

		public Vector3 StartLocation {
			get {
				return _StartLocation;
			}
			set {
				_StartLocation=value;
			}
		}

		public override void Init(Vector3 initDir, NxActor TargetActor, Vector3 InTargetLocation) {
			base.Init(initDir, TargetActor,InTargetLocation);
			StartLocation = this.Location;
			// There is no fallback here; a zero target makes Init shut the projectile down below.
			TargetLocation = InTargetLocation;
			float num = 0.75f+Mathf.Abs(GlobalMath.CosTab(Mathf.Atan2(Acceleration.y, Acceleration.x)))*0.25f;
			MoveLength = Vector3.Distance(StartLocation, TargetLocation)/(Speed*num);
			if (MoveLength <= 0f || TargetLocation.IsZero() ) {
				bSuppressExplosionFX=true;
				Shutdown();
			}
		}

		public override void physProjectile(float deltaTime, int Iterations) {

			// The previous Lerp already clamped the position onto the target, so the touch comes
			// one tick after arrival.
			if (MoveAccum / MoveLength >= 1f) {
				// The cast picks the NxActor overload.
				processTouch((NxActor)null, TargetLocation, Velocity.normalized);
				return;
			}
			MoveAccum+=deltaTime;
			transform.position = Vector3.Lerp(StartLocation, TargetLocation, MoveAccum / MoveLength);
		}

		public override void processTouch(NxActor OtherActor, Vector3 HitLocation, Vector3 HitNormal) {
			// Ignores DamageRadius and the touched actor entirely.
			SpawnExplosionEffects(HitLocation, HitNormal);
			Shutdown();
		}

		public override void SpawnProjFlight() {
			PS_ProjFlight=thisProjectileArchetype.P_ProjFlight;
			if (PS_ProjFlight != null) {
				// A LifeSpan of 0 counts as unlimited; a LifeSpan of 4 with an effect duration of
				// 1.5 loops the effect.
				if (LifeSpan == 0f || LifeSpan>PS_ProjFlight.duration) {
					PS_ProjFlight.loop = true;
				}else {
					PS_ProjFlight.loop=false;
				}
				// The angle is in radians; multiplying by 57.29578 converts it to degrees for
				// Euler.
				float num = Mathf.Atan2(Acceleration.y, Acceleration.x);
				if ((PS_ProjFlight as HHSpineEmitter)!=null) {
					PS_ProjFlight.transform.parent = transform;
					PS_ProjFlight.transform.position = Location;
					PS_ProjFlight.transform.rotation = Quaternion.Euler(0f, 0f, num * 57.29578f);
					PS_ProjFlight.startSizeMultiplier=1;
				}else {
					PS_ProjFlight.transform.parent = transform;
					PS_ProjFlight.transform.position = Location;
					// Particle systems take the angle in radians as startRotation; any other
					// effect turns the projectile itself instead.
					if (PS_ProjFlight as HHParticleSystem ) {
						(PS_ProjFlight as HHParticleSystem).cachedParticleSystem.startRotation=num;
					}else {
						transform.rotation = HHMathHelper.LookRotation2D(Acceleration);
					}
					// Toggling the active state makes the effect's OnDisable and OnEnable run
					// again before activation.
					PS_ProjFlight.gameObject.SetActive(false);
					PS_ProjFlight.gameObject.SetActive(true);
					
				}
				PS_ProjFlight.SetOwner(this.Instigator);
				PS_ProjFlight.ActivateSystem();
			}
		}

		public override void SpawnExplosionEffects(Vector3 HitLocation, Vector3 HitNormal) {
			// Returns if effects were already spawned or suppressed, or if the pawn or skill
			// archetype is missing.
			if (bSuppressExplosionFX || myGamePawn == null ||  thisSkillInventoryArchetype == null) {
				return;
			}
			if (HHCamera.instance != null) {
				HHCamera.instance.PlayShakeCamera(null, 1, true, 30f, 30f, 10000f, 0.4f);
			}
			// Set before creating the trap so that any later call returns early.
			bSuppressExplosionFX = true;
			// The value passed is FixedDamage plus (grade + player level) * 0.01, so FixedDamage
			// 1, grade 3 and level 7 give 1.1.
			HHMouseTrapActor.CreateInstance(myGamePawn, HitLocation, thisSkillInventoryArchetype, (thisSkillInventoryArchetype.FixedDamage + (myGamePawn.GetGrade() + myGamePawn.GetPlayerLevel())*0.01f),(int)Damage, MyDamageType);
		}
	}
}
