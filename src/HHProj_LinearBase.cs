using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Level;
using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Straight-line projectile that damages each enemy at most once and removes itself after a
	/// fixed lifespan.
	/// </summary>
	public class HHProj_LinearBase : HHProjectile
	{
		[System.ComponentModel.Description("This time (seconds) after the projectile is automatically destroyed.")]
		public const float DefaultLifeSpan = 10.0f;

		protected List<NxActor> HitEnemys = new List<NxActor>();

		public override void Init(Vector3 initDir, NxActor TargetActor, Vector3 InTargetLocation)
		{
			// Set the projectile owner
			myGamePawn = this.Instigator as HHGamePawn;

			if (CheckRadius > 0.0f)
			{
				CheckSize.Set(CheckRadius, Instigator.GetCollisionHeight());
			}
			else
			{
				CheckSize.Set(Instigator.GetCollisionRadius(), Instigator.GetCollisionHeight());
			}

			// Scales speed by 0.75 to 1.0 from the horizontal share of the acceleration direction:
			// 1.0 when it points sideways, 0.75 when straight up or down.
			float accuracy = 0.75f + Mathf.Abs(GlobalMath.CosTab(Mathf.Atan2(Acceleration.y, Acceleration.x))) * 0.25f;

			// set initial velocity if any
			Velocity = initDir.normalized * (Speed * accuracy);

			// Give the projectile some acceleration
			Acceleration = Velocity.normalized * 1024.0f;

			// Show shoot spawn proj FX if any
			if (thisProjectileArchetype != null)
			{
				SpawnProjFlight();
			}

			// Adjust projectile's scale
			var currentScale = originScale3D;

			// Reset position based confirmed movement direction, because the proj may stuck into wall as the player might point it to wall directly.
			if (Acceleration.x > 0.0f)
			{
				originScale3D.x = Mathf.Abs(currentScale.x);
			}
			else if (Acceleration.x < 0.0f)
			{
				originScale3D.x = -Mathf.Abs(currentScale.x);
			}

			SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustProjectileScale(Location));

			// Set the object to automatically be removed.
			LifeSpan = DefaultLifeSpan;
		}

		public override void physProjectile(float deltaTime, int Iterations)
		{
			// Move the projectile outside the level boundary is permitted, once close to boundary just destroy it as we dont need to worry the free types proj, although which itself locates inside the bounds but
			// may incidentally move into level boundary furthermore trigger any of opentent boundary piece. onCollisionEnter method. which raised a invlid cast expection due to the HitNormal(level's boundary nearly overlap with the proj)
			// having NAN value which produce a valid qualtenion when initialize the parent class NxActor component.
			// NOTE: now it's not guaranteed the underlined winding surface is a rectangle, so replacing the bounds checking actor the level mesh it self, this will toally cover the winding like level template mesh.
			if (!NxSingleton<HHLevelManager>.instance.CheckStillInWorld(Location, actorBounds))
			{
				bSuppressExplosionFX = true;
				Shutdown();
				return;
			}

			float TimeTick = deltaTime;
			float SubTimeTick = 0.1f;

			// The frame is split into sub-steps of at most 0.05 s, and no more than 8 steps run;
			// e.g. 0.12 s runs 0.05, 0.035, then 0.035.
			while (TimeTick > 0.0f && Iterations < 8)
			{
				Iterations++;

				if (TimeTick > 0.05f)
				{
					SubTimeTick = Mathf.Min(0.05f, TimeTick * 0.5f);
				}
				else
				{
					SubTimeTick = TimeTick;
				}

				TimeTick -= SubTimeTick;

				Vector3 actorMove = Velocity * SubTimeTick;

				// Check hit
				Vector3 areaOffsetMax = Location + Vector3.right * CheckSize.x + Vector3.up * CheckSize.y * 0.5f + Vector3.Max(actorMove, Vector3.zero);
				Vector3 areaOffsetMin = Location + Vector3.left * CheckSize.x + Vector3.down * CheckSize.y * 0.5f + Vector3.Min(actorMove, Vector3.zero);

				transform.position = Location + actorMove;

				int OverlappingActorNum = HHPhysics.OverlapAreaNonAlloc(this, areaOffsetMin, areaOffsetMax, HHHelper.preallocatedActors);

				for (int i = 0; i < OverlappingActorNum; i++)
				{
					NxActor nxActor = HHHelper.preallocatedActors[i];

					if (nxActor != null && !WorldInfo.GameInfo.OnSameTeam(nxActor, Instigator))
					{
						processTouch(nxActor, nxActor.Location, Velocity.normalized);
					}
				}

				// A touch can destroy or stop the projectile, so the remaining sub-steps are
				// dropped.
				if (bDeleteMe || PhysicsState != EPhysics.PHYS_Projectile)
				{
					return;
				}
			}
		}

		public override void processTouch(GameObject Other, Vector3 HitLocation, Vector3 HitNormal)
		{
			NxActor OtherActor = NxActor.NxGetComponent<NxActor>(NxActor.GetRootTransform(Other.transform));

			// Touches on an actor already hit are ignored so one projectile deals damage once per
			// actor.
			if (OtherActor == null || HitEnemys.Contains(OtherActor))
			{
				return;
			}

			HitEnemys.Add(OtherActor);

			base.processTouch(Other, HitLocation, HitNormal);
		}

		public override void processTouch(NxActor OtherActor, Vector3 HitLocation, Vector3 HitNormal)
		{
			if (OtherActor == null || (HitEnemys.Contains(OtherActor)))
			{
				return;
			}

			HitEnemys.Add(OtherActor);

			base.processTouch(OtherActor, HitLocation, HitNormal);
		}

		public override void Shutdown()
		{
			// The hit list is emptied so a reused projectile can hit the same actors again.
			HitEnemys.Clear();
			base.Shutdown();
		}
	}
}
