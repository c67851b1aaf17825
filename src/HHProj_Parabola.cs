/*
 * Drives a tossed projectile that arcs under gravity and bounces on a fixed ground height. Init
 * picks that height from the instigator, then the target actor, then a non-zero target point, then
 * its own position. It also sets a randomised upward toss and an acceleration along the launch
 * direction. Each falling tick, physFalling advances in sub-steps and touches the first
 * overlapping actor that is not on the instigator's team. When a step reaches the ground it snaps
 * to it and hands off to processLanded, which reflects and damps the velocity and explodes the
 * projectile once too many bounces have happened or it has almost stopped.
 */
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Level;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	public class HHProj_Parabola : HHProjectile
	{
		/// <summary>
		/// Y height treated as the ground; a step that would end at or below it is snapped to this
		/// height and counts as a landing.
		/// </summary>
		private float GroundLevel;
		/// <summary>
		/// Landings over this projectile's life; processLanded compares it with Bounces to end the
		/// flight.
		/// </summary>
		private int BounceCount;

		protected override void OnAwake()
		{
			base.OnAwake();

			// physFalling keeps running only while this state is PHYS_Falling and returns as soon
			// as it changes.
			PhysicsState = EPhysics.PHYS_Falling;
		}


		// Use this for initialization
		public override void Init(Vector3 initDir, NxActor TargetActor, Vector3 InTargetLocation)
		{
			// Record the ground's level if available
			if (Instigator != null)
			{
				GroundLevel = Instigator.Location.y;
			}
			else if (TargetActor != null)
			{
				GroundLevel = TargetActor.Location.y;
			}
			else if (!MathHelperInternal.IsZero(InTargetLocation))
			{
				GroundLevel = InTargetLocation.y;
			}
			else
			{
				GroundLevel = Location.y;
			}

			// Set the projectile owner
			myGamePawn = this.Instigator as HHGamePawn;

			// Without an instigator the check box uses CheckRadius for both its width and its
			// height.
			CheckSize = new Vector2(CheckRadius, Instigator != null ? Instigator.GetCollisionHeight() : CheckRadius);

			// Reads the acceleration left from before this call, so it has to run before
			// Acceleration is reassigned below.
			float accuracy = 0.75f + Mathf.Abs(GlobalMath.CosTab(Mathf.Atan2(Acceleration.y, Acceleration.x))) * 0.25f;

			// set initial velocity if any
			Velocity = initDir.normalized * (Speed * accuracy);

			// Randomises the toss by -25% to +25%: with Random.value in [0,1] the result is TossY
			// times 0.75 to 1.25, so a toss of 100 becomes 75 to 125.
			TossY = TossY + Random.value * TossY * 0.5f - TossY * 0.25f;
			// Adds the randomised toss plus a fixed lift of 300 pixel-perfect units to the upward
			// speed, writing the backing field directly.
			_Velocity.y += TossY + 300.0f * HHGame.MakePixelPerfectUnit;

			// Acceleration follows the launch direction including the toss, so it keeps pushing
			// along that tilted line during flight.
			Acceleration = AccelRate * Velocity.normalized;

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
				// Makes the sprite face the horizontal direction of travel; a purely vertical
				// acceleration keeps the existing sign.
				originScale3D.x = Mathf.Abs(currentScale.x);
			}
			else if (Acceleration.x < 0.0f)
			{
				originScale3D.x = -Mathf.Abs(currentScale.x);
			}

			SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustProjectileScale(Location));
		}

		public override void physFalling(float deltaTime, int Iterations)
		{
			// Kept so that Acceleration is restored after the loop when the projectile is still
			// falling.
			Vector3 Up = Acceleration;

			float TimeTick = deltaTime;
			float SubTimeTick = 0.1f;
			Vector3 OldLocation = Location;
			int NumBounces = 0;

			while (TimeTick > 0.0f && Iterations < 8)
			{
				Iterations++;

				// Long frames are split into sub-steps of at most 0.05 s by halving the remaining
				// time. For example, 0.12 s runs as 0.05, then 0.035, then the last 0.035. There
				// are at most eight iterations in total, counting those already done.
				if (TimeTick > 0.05f)
				{
					SubTimeTick = Mathf.Min(0.05f, TimeTick * 0.5f);
				}
				else
				{
					SubTimeTick = TimeTick;
				}

				TimeTick -= SubTimeTick;

				OldLocation = Location;
				Vector3 VelocityOld = Velocity;
				Velocity = VelocityOld + Acceleration * SubTimeTick;
				// Gravity acts only on y, on top of the constant acceleration.
				_Velocity.y += GetGravityY() * SubTimeTick;

				Vector3 actorMove = Velocity * SubTimeTick;

				// Check hit
				Vector2 areaOffsetMax = Location + Vector3.up * CheckSize.y - Vector3.right * CheckSize.x * (Velocity.x > 0.0f ? 1 : -1) + actorMove;
				Vector2 areaOffsetMin = Location + Vector3.right * 2.0f * CheckSize.x * (Velocity.x > 0.0f ? 1 : -1) + actorMove;

				int OverlappingActorNum = HHPhysics.OverlapAreaNonAlloc(this, areaOffsetMax, areaOffsetMin, HHHelper.preallocatedActors);

				if (OverlappingActorNum > 0)
				{
					for (int i = 0; i < OverlappingActorNum; i++)
					{
						var nxActor = HHHelper.preallocatedActors[i];

						if (nxActor != null && !WorldInfo.GameInfo.OnSameTeam(nxActor, Instigator))
						{
							// Only the first enemy found is touched in each sub-step, always with
							// a straight-up normal.
							processTouch(nxActor, nxActor.Location, Vector3.up);
							break;
						}
					}

					// If the touch did not end the projectile it keeps moving through the target;
					// otherwise the rest of the frame's time is dropped.
					if (!bShuttingDown && !bDeleteMe)
					{
						transform.Translate(actorMove);
					}
					else
					{
						TimeTick = 0.0f;
					}
				}
				else if (actorMove.y + Location.y <= GroundLevel)
				{
					// Landing: y is snapped to GroundLevel, and the velocity is derived from the
					// distance actually moved in this sub-step.
					actorMove = Location + actorMove;
					actorMove.y = GroundLevel;

					transform.position = actorMove;

					// Calculate velocity
					Velocity = (Location - OldLocation) / SubTimeTick;

					/** Don't landing on the ground too many times... */
					processLanded(Vector3.up, null, TimeTick, Iterations);

					if (bDeleteMe || PhysicsState != EPhysics.PHYS_Falling)
					{
						return;
					}

					// The first two landings in a frame give back their sub-step time so motion
					// continues after the bounce; later landings use it up, which bounds the loop.
					if (NumBounces < 2)
					{
						TimeTick += SubTimeTick;
					}

					NumBounces++;
				}
				else
				{
					// Move the actor
					transform.Translate(actorMove);
				}

				if (bDeleteMe || PhysicsState != EPhysics.PHYS_Falling)
				{
					return;
				}
			}

			// Restore acceleration.
			Acceleration = Up;
		}

		protected override void processLanded(Vector3 hitNormal, GameObject hitObject, float deltaTime, int Iterations)
		{
			ImpactedActor = null;

			if (bDeleteMe)
			{
				return;
			}

			BounceCount++;
			// Reflects the velocity about the normal and keeps 75% of it; with an upward normal,
			// (100,-200) becomes (75,150).
			Velocity = 0.75f * (Vector3.Dot(Velocity, hitNormal) * hitNormal * -2.0f + Velocity);
			// Upward speed above 4 is pulled halfway toward 4, so 150 becomes 77.
			if (Velocity.y > 4.0f)
			{
				_Velocity.y = 0.5f * (4.0f + Velocity.y);
			}

			// More landings than Bounces, or a near-zero speed, ends the flight: physics stops,
			// the object is marked for deletion and it explodes where it is.
			if (Velocity.magnitude < 0.001f || BounceCount > Bounces)
			{
				PhysicsState = EPhysics.PHYS_None;
				bDeleteMe = true;

				Explode(Location, hitNormal);
			}
		}
	}
}
