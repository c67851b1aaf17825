/*
 * Moves a projectile along a curved path from its spawn point to a target point over a fixed time,
 * instead of by velocity and gravity. Init resolves the target and derives travel times from
 * Speed. It also places a curve centre TossY below the midpoint. Each falling tick adds elapsed
 * time and interpolates the position, and once the full time has passed it touches the enemy.
 * OnUpdate turns either the flight effect or the whole transform to follow Velocity.
 */
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.SpineExtends;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	public class HHProj_ParabolaBase : HHProjectile
	{
		#region Fields

		[System.ComponentModel.Description("This time (seconds) after the projectile is automatically destroyed.")]
		public const float DefaultLifeSpan = 1.0f;

		private NxActor _Enemy = null;
		private Vector3 _TargetLocation = Vector3.zero;

		/// <summary>
		/// Seconds the curve takes: the 2D distance from spawn to target divided by Speed, with
		/// elapsed time kept in MoveAccum.
		/// </summary>
		protected float MoveLength;
		protected float MoveAccum;

		protected Vector3 center = Vector3.zero;
		protected Vector3 riseRelCenter = Vector3.zero;
		protected Vector3 setRelCenter = Vector3.zero;

		/// <summary>
		/// z gets its own linear timing, separate from the curve; XZTarget holds the start z in x
		/// and the target z in y.
		/// </summary>
		protected float XZMoveLength = 0.0f;
		protected float XZMoveAccum = 0.0f;
		protected Vector2 XZTarget = Vector2.zero;
		#endregion

		public Vector3 TargetLocation
		{
			get { return _TargetLocation; }
			set { _TargetLocation = value; }
		}

		public NxActor Enemy
		{
			get { return _Enemy; }
			protected set { _Enemy = value; }
		}

		protected override void OnAwake()
		{
			base.OnAwake();

			PhysicsState = EPhysics.PHYS_Falling;
		}

		// Use this for initialization
		public override void Init(Vector3 initDir, NxActor TargetActor, Vector3 InTargetLocation)
		{
			base.Init(initDir, TargetActor, InTargetLocation);

			Enemy = TargetActor;

			// A zero target point falls back to the enemy's location, and stays zero when there is
			// no enemy.
			TargetLocation = MathHelperInternal.IsZero(InTargetLocation) ?
				(Enemy != null ? Enemy.Location : InTargetLocation) :
				InTargetLocation;

			// Compute transforms from initial conditions
			MoveLength = (transform.position - TargetLocation).Size2D() / Speed;
			MoveAccum = 0.0f;

			XZTarget.x = transform.position.z;
			XZTarget.y = TargetLocation.z;
			// Equal start and target z give a length of zero, and physFalling then snaps straight
			// to the target z.
			XZMoveLength = Mathf.Abs(XZTarget.x - XZTarget.y) / Speed;
			XZMoveAccum = 0.0f;

			center = (transform.position + TargetLocation) * 0.5f;
			// Lowering the centre by TossY makes the slerped path bow above the straight line
			// between start and target.
			center.y -= TossY;
			riseRelCenter = transform.position - center;
			setRelCenter = TargetLocation - center;

			// Adjust projectile's scale
			SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustProjectileScale(Location));
		}

		protected override void OnUpdate(float deltaTime)
		{
			base.OnUpdate(deltaTime);
			if (bDeleteMe || bShuttingDown)     // when hitting a wall or something...
			{
				return;
			}

			// Rotation follows only a non-zero Velocity. A Spine emitter rotates just the flight
			// effect by the velocity's angle above horizontal, from -90 to 90 degrees. Any other
			// effect rotates the whole projectile instead.
			if (!MathHelperInternal.IsZero(Velocity) && PS_ProjFlight != null)
			{
				if (PS_ProjFlight as HHSpineEmitter != null)
				{
					PS_ProjFlight.transform.rotation = Quaternion.Euler(0.0f, 0.0f, Mathf.Asin(Vector2.Dot(Velocity.normalized, Vector2.up)) * Mathf.Rad2Deg);
					SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustProjectileScale(Location));
				}
				else
				{
					transform.rotation = HHMathHelper.LookRotation2D(Velocity);
				}
			}
		}

		public override void physFalling(float deltaTime, int Iterations)
		{
			// Once MoveAccum reaches MoveLength, every tick calls processTouch with the enemy, or
			// with the projectile's own location when there is no enemy.
			if (MoveAccum / MoveLength >= 1.0f)
			{
				processTouch(Enemy, Enemy != null ? Enemy.Location : Location, Vector3.up);
			}
			else
			{
				// Accumulate time
				MoveAccum += deltaTime;
				XZMoveAccum += deltaTime;

				// Perform the time-dependant parametric interpolation
				Vector3 currentLocation = Vector3.Slerp(riseRelCenter, setRelCenter, MoveAccum / MoveLength) + center;

				// Adjust z-location: z movement is linear, without parametric interpolation
				if (XZMoveLength > 0.0f)
				{
					// Mathf.Lerp clamps its factor, so z holds at the target once XZMoveAccum
					// passes XZMoveLength.
					currentLocation.z = Mathf.Lerp(XZTarget.x, XZTarget.y, XZMoveAccum / XZMoveLength);
				}
				else
				{
					currentLocation.z = XZTarget.y;
				}

				// Actuall update location
				transform.position = currentLocation;
			}
		}
	}
}
