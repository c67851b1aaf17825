/*
 * Moves a projectile in a straight line from its spawn point to a target point over a time
 * computed in Init, touching the chosen enemy when it arrives or earlier if its box overlaps that
 * enemy. Init takes an explicit target point, or else the enemy's mid-height, or else where the
 * current velocity would carry the projectile over the default lifespan. physProjectile adds each
 * deltaTime to MoveAccum and places the projectile by interpolating with the fraction MoveAccum /
 * MoveLength. Other actors inside the box are ignored.
 */
using UnityEngine;
using Telnolor;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Effects;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.SpineExtends;

namespace Telnolor.HiddenHeart {
	[ActorMenuItem(Shortcut = "/Archetype/Projectile/TracerBase")]
	public class HHProj_TracerBase : HHProjectile {
		private Vector3 _TargetLocation=Vector3.zero;

		private Vector3 _StartLocation=Vector3.zero;

		private NxActor _Enemy;

		private float DefaultLifeSpan=4f;

		/// <summary>
		/// Travel time in deltaTime units; MoveAccum below is the time elapsed, and their ratio is
		/// the interpolation fraction.
		/// </summary>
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

		public NxActor Enemy {
			get {
				return _Enemy;
			}
			protected set {
				_Enemy=value;
			}
		}

		public override void Init(Vector3 initDir, NxActor TargetActor, Vector3 InTargetLocation) {
			// Runs first because the code below reads Location, Velocity and Acceleration.
			base.Init(initDir, TargetActor, InTargetLocation);
			StartLocation=Location;
			Enemy=TargetActor;
			// A zero vector is taken to mean that no target point was given.
			if (InTargetLocation.IsZero()) {
				if(Enemy!=null) {
					TargetLocation = (Enemy).Location+Vector3.up*(Enemy).GetCollisionHeight()*0.5f;
				}
				else {
					TargetLocation = transform.position+Velocity*DefaultLifeSpan;
				}
			}else {
				TargetLocation = InTargetLocation;
			}
			// The factor is 0.75 plus a quarter of the absolute CosTab value; if that value is 1,
			// a distance of 10 at Speed 5 gives a MoveLength of 2.
			float num = 0.75f+Mathf.Abs(GlobalMath.CosTab(Mathf.Atan2(Acceleration.y, Acceleration.x)))*0.25f;
			MoveLength=Vector3.Distance(StartLocation, TargetLocation)/(Speed*num);
			// A zero distance, or a target at the origin, ends the shot at once with no explosion
			// effects.
			if (MoveLength <= 0f || TargetLocation.IsZero()) {
				bSuppressExplosionFX=true;
				Shutdown();
			}
		}

		public override void physProjectile(float deltaTime, int Iterations) {
			if (!NxSingleton<HHLevelManager>.instance.CheckStillInWorld(Location, actorBounds)) {
				bSuppressExplosionFX=true;
				Shutdown();
				return;
			}
			// Arrival that was detected on an earlier tick but not yet handled.
			if (MoveAccum / MoveLength >= 1f) {
				processTouch(this.Enemy, TargetLocation, Velocity.normalized);
				return;
			}
			MoveAccum+=deltaTime;
			Vector3 vector = Vector3.Lerp(StartLocation, TargetLocation, MoveAccum / MoveLength);
			// Lerp clamps at 1, so the projectile lands exactly on the target before touching.
			if (MoveAccum / MoveLength >= 1f) {
				transform.position = vector;
				processTouch(this.Enemy, TargetLocation, Velocity.normalized);
				return;
			}
			// The top-right corner comes from the new position, and the bottom-left from Location
			// read before the position is updated.
			Vector3 vector2 = vector+Vector3.right*CheckSize.x+Vector3.up*CheckSize.y*0.5f;
			Vector3 point = Location+Vector3.left*CheckSize.x+Vector3.down*CheckSize.y*0.5f;
			transform.position = vector;
			int num = HHPhysics.OverlapAreaNonAlloc(this, point, vector2, HHHelper.preallocatedActors);
			for (int i = 0; i < num; i++) {
				NxActor nxActor = HHHelper.preallocatedActors[i];
				// Only the stored Enemy counts, and the flight direction is passed as the normal.
				if (nxActor != null && this.Enemy == nxActor) {
					processTouch(nxActor, nxActor.Location, Velocity.normalized);
					break;
				}
			}
		}

		/// <summary>
		/// Never deals damage directly; it records the root actor when there is one, then explodes
		/// or shuts down.
		/// </summary>
		public override void processTouch(GameObject Other, Vector3 HitLocation, Vector3 HitNormal) {
			if (Other != null) {
				ImpactedActor=NxActorBase.NxGetComponent<NxActor>(NxActorBase.GetRootTransform(Other.transform));
			}
			if (DamageRadius > 0f) {
				Explode(HitLocation, HitNormal);
			} else {
				Shutdown();
			}
		}
	}
}
