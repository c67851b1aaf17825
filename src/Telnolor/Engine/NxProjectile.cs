using Telnolor.Core;
using UnityEngine;

namespace Telnolor.Engine
{
	/// <summary>
	/// A shot in flight, spawned by its Instigator. Each frame it moves by its physics state: flying
	/// (PHYS_Projectile: its acceleration adds to its velocity, capped by BoundProjectileVelocity, then
	/// physProjectile moves it and touches what it meets) or falling (PHYS_Falling: physFalling). What
	/// it touches is processTouch; it explodes (hurting what is within DamageRadius), and Shutdown ends
	/// it: its effects go and it is marked bDeleteMe, after which it is destroyed. After LifeSpan
	/// seconds (if set) it ends without exploding.
	/// </summary>
	public class NxProjectile : NxActor, IProjectile
	{
		/// <summary>Speed at launch.</summary>
		public float Speed;
		/// <summary>Speed limit (0: none).</summary>
		public float MaxSpeed;
		/// <summary>Acceleration along the launch direction.</summary>
		public float AccelRate;
		public float Damage;
		/// <summary>Radius of the explosion's damage (0: it hurts only what it hits).</summary>
		public float DamageRadius;
		/// <summary>Push given to what it hurts.</summary>
		public float MomentumTransfer;
		public string MyDamageType;
		/// <summary>Half-width of the box in which it touches actors.</summary>
		public float CheckRadius;
		/// <summary>Extra upward speed of a tossed (arcing) shot.</summary>
		public float TossY;
		/// <summary>How many times a falling shot may bounce before it explodes.</summary>
		public int Bounces;
		/// <summary>Downward acceleration of a falling shot.</summary>
		public float GravityY = -9.81f;

		/// <summary>What it hit last.</summary>
		public NxActor ImpactedActor;

		protected bool bShuttingDown;
		/// <summary>Shutdown shows no explosion (it exploded already, or it left the world).</summary>
		protected bool bSuppressExplosionFX;
		/// <summary>Radius damage is being dealt (blocks re-entry).</summary>
		protected bool bHurtEntry;
		protected Bounds _actorBounds;

		/// <summary>The shot has ended and waits to be destroyed.</summary>
		public override bool bDestroyMe { get { return bShuttingDown || bDeleteMe; } }

		protected override void OnAwake()
		{
			base.OnAwake();
			PhysicsState = EPhysics.PHYS_Projectile;
			bProjTarget = false;
		}

		/// <summary>Starts the shot along initDir at its speed and acceleration.</summary>
		public virtual void Init(Vector3 initDir)
		{
			Vector3 dir = initDir.normalized;
			Velocity = Speed * dir;
			Acceleration = AccelRate * dir;
			SpawnProjFlight();
		}

		/// <summary>Shows the flight effect; the base shot has none.</summary>
		public virtual void SpawnProjFlight()
		{
		}

		protected override void OnUpdate(float deltaTime)
		{
			base.OnUpdate(deltaTime);
			if (bDeleteMe)
			{
				FinishDestroy();
				return;
			}

			switch (PhysicsState)
			{
			case EPhysics.PHYS_Projectile:
				Velocity += Acceleration * deltaTime;
				BoundProjectileVelocity();
				physProjectile(deltaTime, 0);
				break;
			case EPhysics.PHYS_Falling:
				physFalling(deltaTime, 0);
				break;
			default:
				break;
			}

			if (bDeleteMe)
				FinishDestroy();
		}

		/// <summary>Its time (LifeSpan) is out: it ends without exploding.</summary>
		protected override void LifeSpanExpired()
		{
			bSuppressExplosionFX = true;
			Shutdown();
			FinishDestroy();
		}

		void FinishDestroy()
		{
			if (this != null && gameObject != null)
				Destroy(gameObject);
		}

		/// <summary>Keeps the speed within MaxSpeed.</summary>
		protected virtual void BoundProjectileVelocity()
		{
			if (MaxSpeed > 0f && Velocity.sqrMagnitude > MaxSpeed * MaxSpeed)
				Velocity = Velocity.normalized * MaxSpeed;
		}

		/// <summary>Flies by its velocity and touches the first actor it meets.</summary>
		public virtual void physProjectile(float deltaTime, int Iterations)
		{
			Location += Velocity * deltaTime;
			TouchOverlappingActors();
		}

		/// <summary>Falls: gravity bends its velocity, it moves by it and touches the first actor it meets.</summary>
		public virtual void physFalling(float deltaTime, int Iterations)
		{
			Vector3 v = Velocity;
			v.y += GetGravityY() * deltaTime;
			Velocity = v;
			Location += Velocity * deltaTime;
			TouchOverlappingActors();
		}

		public virtual float GetGravityY()
		{
			return GravityY;
		}

		/// <summary>It has landed on something (hitObject, with that surface normal): it explodes there.</summary>
		protected virtual void processLanded(Vector3 hitNormal, GameObject hitObject, float deltaTime, int Iterations)
		{
			Explode(Location, hitNormal);
		}

		void TouchOverlappingActors()
		{
			float radius = CheckRadius > 0f ? CheckRadius : GetCollisionRadius();
			for (IActor it = AllActors; it != null && !bDeleteMe && !bShuttingDown; it = it.NextActor)
			{
				NxActor other = it as NxActor;
				if (other == null || other == this || other == Instigator || other.bDeleteMe || !other.bProjTarget)
					continue;
				Vector3 offset = other.Location - Location;
				offset.z = 0f;
				float reach = radius + other.GetCollisionRadius();
				if (offset.sqrMagnitude <= reach * reach)
				{
					Vector3 normal = offset.sqrMagnitude > 0f ? -offset.normalized : -Velocity.normalized;
					processTouch(other.gameObject, other.Location, normal);
				}
			}
		}

		/// <summary>It touched Other: an actor that is not its instigator is hit, and the shot explodes.</summary>
		public virtual void processTouch(GameObject Other, Vector3 HitLocation, Vector3 HitNormal)
		{
			if (Other == null)
				return;
			NxActor actor = Other.GetComponent<NxActor>();
			if (actor != null && actor == Instigator)
				return;
			ImpactedActor = actor;
			if (actor != null && DamageRadius <= 0f && Damage > 0f)
			{
				var hitInfo = new NxHitInfo { point = HitLocation, normal = HitNormal, collider = Other.GetComponent<Collider>() };
				actor.TakeDamage((int)Damage, Instigator != null ? Instigator.Controller : null, HitLocation, MomentumTransfer * Velocity.normalized, MyDamageType, this, ref hitInfo);
			}
			Explode(HitLocation, HitNormal);
		}

		/// <summary>Explodes: hurts what is within DamageRadius, shows its explosion and ends.</summary>
		public virtual void Explode(Vector3 HitLocation, Vector3 HitNormal)
		{
			if (Damage > 0f && DamageRadius > 0f)
				ProjectileHurtRadius(Damage, DamageRadius, MyDamageType, MomentumTransfer, HitLocation, HitNormal);
			SpawnExplosionEffects(HitLocation, HitNormal);
			Shutdown();
		}

		/// <summary>Hurts every other actor that can be hit within InDamageRadius of HurtOrigin; true when one was hurt.</summary>
		public virtual bool ProjectileHurtRadius(float DamageAmount, float InDamageRadius, string DamageType, float Momentum, Vector3 HurtOrigin, Vector3 HitNormal)
		{
			if (bHurtEntry)
				return false;
			bHurtEntry = true;
			bool bCausedDamage = false;
			var controller = Instigator != null ? Instigator.Controller : null;
			for (IActor it = AllActors; it != null; it = it.NextActor)
			{
				NxActor other = it as NxActor;
				if (other == null || other == this || other.bDeleteMe || !other.bProjTarget)
					continue;
				float reach = InDamageRadius + other.GetCollisionRadius();
				if ((other.Location - HurtOrigin).sqrMagnitude > reach * reach)
					continue;
				other.TakeRadiusDamage(controller, DamageAmount, InDamageRadius, DamageType, Momentum, HurtOrigin, other == ImpactedActor, this, null);
				bCausedDamage = true;
			}
			bHurtEntry = false;
			return bCausedDamage;
		}

		/// <summary>Shows the explosion; the base shot has none to show, so only marks it shown.</summary>
		public virtual void SpawnExplosionEffects(Vector3 HitLocation, Vector3 HitNormal)
		{
			bSuppressExplosionFX = true;
		}

		/// <summary>Takes the flight effect away; the base shot has none.</summary>
		public virtual void HideProjectile()
		{
		}

		/// <summary>Ends the shot once: its explosion (unless suppressed) and flight effect go, and it is marked for destruction.</summary>
		public virtual void Shutdown()
		{
			if (bShuttingDown)
				return;
			bShuttingDown = true;
			if (!bSuppressExplosionFX)
				SpawnExplosionEffects(Location, Vector3.up);
			HideProjectile();
			bDeleteMe = true;
		}

		/// <summary>A shot destroyed from outside ends first (its flight effect goes back to its pool).</summary>
		public override void OnPreDestroy()
		{
			if (!bShuttingDown)
			{
				bSuppressExplosionFX = true;
				Shutdown();
			}
			base.OnPreDestroy();
		}
	}
}
