/*
 * Moves a projectile along its launch direction in short substeps and checks a swept box each
 * substep for actors not on the instigator's team, damaging or exploding on the first one found.
 * Init sets the velocity, the acceleration, the check size, a scale flipped to face the direction
 * of travel, and a fixed lifespan. physProjectile removes the projectile, without explosion
 * effects, once it leaves the world bounds. Both processTouch overloads follow one rule: a
 * positive DamageRadius means Explode, otherwise the projectile damages an enemy and then shuts
 * down.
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
	[ActorMenuItem(Shortcut = "/Archetype/Projectile/Tracer")]
	public class HHProj_Tracer : HHProjectile {
		private float DefaultLifeSpan=4f;

		public override void Init(Vector3 initDir, NxActor TargetActor, Vector3 InTargetLocation) {
			
			myGamePawn = Instigator as HHGamePawn;
			// When CheckRadius is zero or negative, the box is sized from the instigator's
			// collision height; a height of 2 gives CheckSize (2,2), which is a box 4 wide and 2
			// tall around the projectile.
			CheckSize = (CheckRadius <= 0f) ? (Vector2.one * Instigator.GetCollisionHeight()) : (Vector2.one * CheckRadius);
			Velocity = initDir.normalized * Speed;
			Acceleration = Velocity.normalized * AccelRate;
			if (thisProjectileArchetype != null) {
				SpawnProjFlight();
			}
			// A shot with x exactly zero keeps the archetype's sign.
			if (Acceleration.x > 0f) {
				originScale3D.x = Mathf.Abs(originScale3D.x);
			}
			else {
				if (Acceleration.x < 0f) {
					originScale3D.x = (0f - Mathf.Abs(originScale3D.x));
				}
			}
			SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustProjectileScale(Location));
			// Overrides any lifespan set by the archetype on every Init.
			LifeSpan=DefaultLifeSpan;

		}

		public override void physProjectile(float deltaTime, int Iterations) {
			if (!NxSingleton<HHLevelManager>.instance.CheckStillInWorld(Location, actorBounds)) {
				bSuppressExplosionFX=true;
				Shutdown();
				return;
			}
			float remainingTime = deltaTime;
			float substepTime = 0.1f;
			Vector3 substepStart = base.Location;
			// The velocity from before the substeps, kept for the correction at the end.
			Vector3 velocity = base.Velocity;
			// A tick of 0.12 splits into substeps of 0.05, then 0.035 (half of the 0.07 left),
			// then the final 0.035; after 8 iterations any time still left is dropped.
			while (remainingTime > 0f && Iterations < 8) {
				Iterations++;
				if (remainingTime > 0.05f) {
					substepTime = Mathf.Min(0.05f, remainingTime * 0.5f);
				}
				else {
					substepTime = remainingTime;
				}
				remainingTime -= substepTime;
				substepStart = base.Location;
				// base.Velocity is not changed inside the loop, so every substep moves at the same
				// rate.
				Vector3 substepMove = base.Velocity * substepTime;
				// The box's corners are pushed ahead by this substep's movement so fast
				// shots cannot skip past a target.
				Vector3 topRightCorner = base.Location + Vector3.right * CheckSize.x + Vector3.up * CheckSize.y * 0.5f + Vector3.Max(substepMove, Vector3.zero);
				Vector3 bottomLeftCorner = base.Location + Vector3.left * CheckSize.x + Vector3.down * CheckSize.y * 0.5f + Vector3.Min(substepMove, Vector3.zero);
				// The corners were taken from the position before this move, so the box spans both
				// the start and the sweep.
				base.transform.Translate(substepMove);
				// Results go into a shared preallocated buffer; only the first hitCount entries
				// are valid for this query.
				int hitCount = HHPhysics.OverlapAreaNonAlloc(bottomLeftCorner, topRightCorner, HHHelper.preallocatedActors);
				for (int i = 0; i < hitCount; i++) {
					NxActor nxActor = HHHelper.preallocatedActors[i];
					if (nxActor != null && !base.WorldInfo.GameInfo.OnSameTeam(nxActor, Instigator)) {
						processTouch(nxActor, nxActor.Location, Vector3.up);
						break;
					}
				}
				// processTouch may have exploded or shut the projectile down, so it stops moving.
				if (bShuttingDown || base.bDeleteMe || PhysicsState != EPhysics.Projectile) {
					return;
				}
			}
		
			// Velocity is rebuilt from the last substep's displacement; substepTime is that substep's
			// length, never zero because the loop ran at least once when deltaTime > 0.
			Velocity = (Location-substepStart)*1f/substepTime;
			// When the rebuilt y speed dropped or the old one was non-negative, the change is
			// carried one step further: an old y of 2 and a rebuilt y of 1 gives a y of 0.
			if (Velocity.y < velocity.y || velocity.y >= 0f) {
				Velocity = 2f * Velocity - velocity;
			}
		}

		public override void processTouch(GameObject Other, Vector3 HitLocation, Vector3 HitNormal) {
			// Resolves the root actor so that a hit on a child collider counts for the owning
			// actor; ImpactedActor is recorded even when the projectile explodes.
			NxActor nxActor = NxActorBase.NxGetComponent<NxActor>(NxActorBase.GetRootTransform(Other.transform));
			ImpactedActor = nxActor;
			if (DamageRadius > 0f) {
				Explode(HitLocation, HitNormal);
			}
			else {
				if (nxActor != null && !base.WorldInfo.GameInfo.OnSameTeam(nxActor, Instigator)) {
					HHHitInfo hHHitInfo;
					hHHitInfo.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
					hHHitInfo.ImpactEffect = ImpactEffect;
					hHHitInfo.CriticalImpactEffect = CriticalImpactEffect;
					// The point stays zero and normal carries the knockback: MomentumTransfer
					// along the flight direction, so 5 while moving right gives (5,0,0).
					NxActor.NxHitInfo nxHitInfo=new NxActor.NxHitInfo(){
						collider = Other.collider,
						normal = MomentumTransfer * Velocity.normalized,
						point = Vector3.zero,
						OptionObject = hHHitInfo
					};
					nxActor.TakeDamage((int)Damage, Instigator.Controller, nxHitInfo.point, nxHitInfo.normal, MyDamageType , this, ref nxHitInfo);
				}
				// Ends the shot even when the touched object was a teammate or had no actor.
				Shutdown();
			}
		}

		/// <summary>
		/// The overload physProjectile calls; it is the same as the GameObject one, minus the
		/// lookup.
		/// </summary>
		public override void processTouch(NxActor OtherActor, Vector3 HitLocation, Vector3 HitNormal) {
			ImpactedActor = OtherActor;
			if (DamageRadius > 0f) {
				Explode(HitLocation, HitNormal);
			}
			else {
				if ((OtherActor != null) && !base.WorldInfo.GameInfo.OnSameTeam(OtherActor, Instigator)) {					
					HHHitInfo hHHitInfo;
					hHHitInfo.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
					hHHitInfo.ImpactEffect = ImpactEffect;
					hHHitInfo.CriticalImpactEffect = CriticalImpactEffect;
					NxActor.NxHitInfo hitInfo = new NxActor.NxHitInfo(){
						collider = OtherActor.collider,
						normal = MomentumTransfer * Velocity.normalized,
						point = Vector3.zero,
						OptionObject = hHHitInfo,
					};
					OtherActor.TakeDamage((int)Damage, Instigator.Controller, hitInfo.point, hitInfo.normal, MyDamageType , this, ref hitInfo);
				}
				Shutdown();
			}
		}
	}
}
