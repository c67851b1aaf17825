/*
 * Projectiles that take their tuning from a projectile archetype, fly through the level in small
 * substeps and damage actors of other teams on contact or in an area. Assigning
 * thisProjectileArchetype copies speed, radii, damage type, penetration and toss into the
 * projectile, scaled by HHGame.MakePixelPerfectUnit. The archetype must therefore be set before
 * Init, which reads Speed and attaches the flight emitter. Each physics step, physProjectile
 * probes a box ahead of the motion and hands enemy actors to processTouch, which either explodes
 * into ProjectileHurtRadius or deals direct damage. Shutdown, guarded by bShuttingDown, spawns
 * explosion effects unless they are suppressed, returns the flight emitter to the pool and sets
 * bDeleteMe.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Telnolor;
using Telnolor.Helper;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Effects;
using Telnolor.Engine.Controller;
using Telnolor.Network;
using Telnolor.Pool;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart.CameraExtend;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Archetype;

using Newtonsoft.Json;
using System.ComponentModel;

#pragma warning disable 1591 // 1591 = MissingXmlCommentWarning

namespace Telnolor.HiddenHeart
{
	public abstract class HHProjectile : NxProjectile
	{
		#region Fields
		/// <summary>
		/// Backing field for thisProjectileArchetype; write through the property so the derived
		/// movement and damage values are refreshed.
		/// </summary>
		private Archetype.HHProjectileArchetype _thisProjectileArchetype;
		
		[NonSerialized]
		[HideInInspector]
		public NxEmitterBase			PS_ProjFlight;
		
		/// <summary>
		/// When true, processTouch and Explode skip Shutdown, so the projectile keeps flying after
		/// a hit. The archetype setter overwrites this value.
		/// </summary>
		[JsonProperty]
		[Description("if True, Pierce-able when projectile hits something.")]
		public bool						IsPenetration = false;
		#endregion

		protected HHProjectile()
			: base()
		{ }

		#region Properties
		public Archetype.HHSkillInventoryArchetype thisSkillInventoryArchetype
		{ get; set; }

		public HHSkillInventory.TimedInventoryArchetype timedInventoryArchetype
		{ get; set; }
		
		public Archetype.HHProjectileArchetype thisProjectileArchetype
		{
			get { return _thisProjectileArchetype; }
			// Assigning null only clears the field and keeps the values copied earlier. Any
			// nonzero IsPenetration in the archetype counts as true. For example, an archetype
			// Speed of 10 becomes 10 * MakePixelPerfectUnit here.
			set
			{
				_thisProjectileArchetype = value;
				if (_thisProjectileArchetype != null)
				{
					Speed					= _thisProjectileArchetype.Speed * HHGame.MakePixelPerfectUnit;
					CheckRadius				= _thisProjectileArchetype.CheckRadius * HHGame.MakePixelPerfectUnit;
					DamageRadius			= _thisProjectileArchetype.DamageRadius * HHGame.MakePixelPerfectUnit;
					MyDamageType			= _thisProjectileArchetype.MyDamageType;
					
					IsPenetration			= _thisProjectileArchetype.IsPenetration == 0 ? false : true;
					
					TossY					= _thisProjectileArchetype.TossY * HHGame.MakePixelPerfectUnit;
				}
			}
		}
		
		/// <summary>
		/// A skill inventory archetype takes precedence over the projectile archetype. When neither
		/// is set, the default value is returned.
		/// </summary>
		public HHMaterialImpactEffect ImpactEffect
		{
			get
			{
				if (thisSkillInventoryArchetype != null)
					return thisSkillInventoryArchetype.ImpactEffect;
				if (thisProjectileArchetype != null)
					return thisProjectileArchetype.ImpactEffect;

				return default(HHMaterialImpactEffect);
			}
		}
		/// <summary>
		/// Uses the same precedence as ImpactEffect. The projectile archetype's
		/// CriticalImpactEffect is used only when no skill inventory archetype is set.
		/// </summary>
		public HHMaterialImpactEffect CriticalImpactEffect
		{
			get
			{
				if (thisSkillInventoryArchetype != null)
					return thisSkillInventoryArchetype.ImpactEffect;
				if (thisProjectileArchetype != null)
					return thisProjectileArchetype.CriticalImpactEffect;

				return default(HHMaterialImpactEffect);
			}
		}

		/// <summary>
		/// Set by Init from Instigator. It is null when the instigator is not an HHGamePawn.
		/// </summary>
		public HHGamePawn myGamePawn
		{
			get;
			protected set;
		}
		
		public override object InitialState { get { return null; } }
		public override Type StateMachineBehaviourExClass { get { return null; } }
		#endregion

		#region Protected Variables 
		
		/// <summary>
		/// Half-width and full height of the contact probe in physProjectile. actorBounds uses it
		/// as its extents, so that box is twice as tall as the probe.
		/// </summary>
		protected Vector2		CheckSize = Vector2.one;
		
		/// <summary>
		/// The scale captured on awake, including the IsFlip sign. Init and SpawnProjFlight rewrite
		/// its x sign before multiplying it by the level's projectile scale.
		/// </summary>
		protected Vector3		originScale3D = Vector3.one;
		
		#endregion Protected Variables


		#region Unity Callback Methods

		#endregion
		
		
		#region Methods

		#region Represented and overridden functions
		/// <summary>
		/// MomentumTransfer is assigned before base.OnAwake runs. The x scale is negated when
		/// IsFlip is set, and the result is remembered as originScale3D.
		/// </summary>
		protected override void OnAwake()
		{
			MomentumTransfer = 1000.0f;
			
			base.OnAwake();
			
			this.SetScale(IsFlip ? -1 : 1, 1, 1);
			originScale3D = this.Scale3D;
		}
		
		/// <summary>
		/// The supported entry point; the single-argument overload throws. Instigator must be
		/// non-null. The probe width is CheckRadius when it is positive, otherwise the instigator's
		/// collision radius, and the height is always the instigator's collision height. Example:
		/// initDir (3,4,0) with Speed 5 gives Velocity (3,4,0) and Acceleration (614.4,819.2,0). A
		/// zero initDir leaves both at zero.
		/// </summary>
		public virtual void Init(Vector3 initDir, NxActor TargetActor, Vector3 InTargetLocation)
		{
			myGamePawn = Instigator as HHGamePawn;

			if (CheckRadius > 0)
				CheckSize.Set(CheckRadius, Instigator.GetCollisionHeight());
			else
				CheckSize.Set(Instigator.GetCollisionRadius(), Instigator.GetCollisionHeight());

			Velocity		= initDir.normalized * Speed;
			Acceleration	= Velocity.normalized * 1024f;
			
			if (thisProjectileArchetype != null)
				SpawnProjFlight();

			// fix the ProjFlight and ProjImpact scale with LevelScene CurrentScaleForImpactEffect
			if ((PS_ProjFlight as HHSpineEmitter) != null)
			{
				// For Spine flight emitters, the x scale sign follows the horizontal acceleration:
				// positive to the right, negative to the left, unchanged when it is zero.
				Vector3 tmp = originScale3D;
				if (Acceleration.x > 0) originScale3D.x = Mathf.Abs(tmp.x);
				else if (Acceleration.x < 0) originScale3D.x = Mathf.Abs(tmp.x) * -1;
				
				this.SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustProjectileScale(this.Location));
			}
		}
		/// <summary>
		/// Always throws, so callers must use the overload that takes a target.
		/// </summary>
		public override void Init(Vector3 initDir)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Requires thisProjectileArchetype to be non-null. The emitter loops when LifeSpan is 0 or
		/// longer than one emitter cycle. For example, LifeSpan 2 with duration 1.5 loops, while
		/// LifeSpan 1 plays once.
		/// </summary>
		public override void SpawnProjFlight()
		{
			PS_ProjFlight = thisProjectileArchetype.P_ProjFlight;
			if (PS_ProjFlight != null)
			{
				if (LifeSpan == 0 || LifeSpan > PS_ProjFlight.duration)
					PS_ProjFlight.loop = true;
				else
					PS_ProjFlight.loop = false;

				if ((PS_ProjFlight as HHSpineEmitter) != null)
				{
					PS_ProjFlight.transform.parent = transform;

					PS_ProjFlight.transform.position = Location;
					// The asin of the dot with up gives the pitch in the range -90 to 90 degrees.
					// For example, a direction of (1,1) normalized gives 0.707, which is 45
					// degrees. Left and right motion get the same angle; facing comes from the x
					// scale sign.
					PS_ProjFlight.transform.rotation = Quaternion.Euler(0, 0, Mathf.Asin(Vector2.Dot((Vector2)Acceleration.normalized, Vector2.up)) * Mathf.Rad2Deg);
					PS_ProjFlight.startSizeMultiplier = 1;
				}
				else
				{
					PS_ProjFlight.transform.parent = transform;
					
					// Non-Spine emitters get a positive x scale, and the whole projectile is
					// rotated toward the acceleration instead. The child emitter inherits that
					// rotation.
					originScale3D.x = Mathf.Abs(originScale3D.x);
					this.SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustProjectileScale(this.Location)); // allow particle system scale with LevelScene CurrentScaleForImpactEffect
					PS_ProjFlight.transform.position = this.Location;
					
					transform.rotation = HHMathHelper.LookRotation2D(this.Acceleration);
					// Cycling the GameObject through inactive and active runs its OnDisable and
					// OnEnable before ActivateSystem.
					PS_ProjFlight.gameObject.SetActive(false);
					PS_ProjFlight.gameObject.SetActive(true);
				}

				PS_ProjFlight.SetOwner(Instigator);
				PS_ProjFlight.ActivateSystem();
			}
		}
		
		/// <summary>
		/// Does the same work as SpawnProjFlight, but first gives up if the projectile is being
		/// destroyed or has no archetype. Everything runs on the first step of the coroutine.
		/// </summary>
		protected virtual IEnumerator SpawnProjFlightThread()
		{
			if (bDestroyMe || bDeleteMe || bShuttingDown || transform == null || thisProjectileArchetype == null)
				yield break;
			
			PS_ProjFlight = thisProjectileArchetype.P_ProjFlight;
			if (PS_ProjFlight != null)
			{
				if (LifeSpan == 0 || LifeSpan > PS_ProjFlight.duration)
					PS_ProjFlight.loop = true;
				else
					PS_ProjFlight.loop = false;

				if ((PS_ProjFlight as HHSpineEmitter) != null)
				{
					PS_ProjFlight.transform.parent = transform;

					PS_ProjFlight.transform.position = Location;
					PS_ProjFlight.transform.rotation = Quaternion.Euler(0, 0, Mathf.Asin(Vector2.Dot((Vector2)Acceleration.normalized, Vector2.up)) * Mathf.Rad2Deg);
					PS_ProjFlight.startSizeMultiplier = 1;
				}
				else
				{
					PS_ProjFlight.transform.parent = transform;
					
					originScale3D.x = Mathf.Abs(originScale3D.x);
					this.SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustProjectileScale(Location)); // allow particle system scale with LevelScene CurrentScaleForImpactEffect
					PS_ProjFlight.transform.position = Location;
					
					transform.rotation = HHMathHelper.LookRotation2D(Acceleration);
					PS_ProjFlight.gameObject.SetActive(false);
					PS_ProjFlight.gameObject.SetActive(true);
				}

				PS_ProjFlight.SetOwner(Instigator);
				PS_ProjFlight.ActivateSystem();
			}
			yield break;
		}
		
		/// <summary>
		/// Leaving the world shuts the projectile down silently. Steps are at most 0.05 s, and at
		/// most half the remaining time while more than 0.05 s remains. Example: deltaTime 0.08
		/// runs a 0.04 step, then another 0.04 step. Iterations continues from the value passed in,
		/// and any time left once it reaches 8 is not simulated.
		/// </summary>
		public override void physProjectile(float deltaTime, int Iterations)
		{
			// Check if we're flying out of level
			if (!NxSingleton<HHLevelManager>.instance.CheckStillInWorld(Location, actorBounds))
			{
				bSuppressExplosionFX = true; // do not have explode effects if projectile is out of level
				Shutdown();
				return;
			}
			
			float timeUsed = deltaTime;
			float timeStep = 0.1f;
			while (timeUsed > 0 && Iterations < 8)
			{
				Iterations++;
				if (timeUsed > 0.05f)
					timeStep = Mathf.Min(0.05f, timeUsed * 0.5f);
				else
					timeStep = timeUsed;
				
				timeUsed -= timeStep;
	
				Vector3 dirMove				= Velocity * timeStep;
				// The probe box is as wide as CheckSize.x on each side and the corner on the side of
				// the motion is pushed ahead by this step's movement, so the box stretches toward the
				// motion before the transform is moved.
				Vector3 rightUpperLocation	= Location + Vector3.right * CheckSize.x + Vector3.up * CheckSize.y * 0.5f + Vector3.Max(dirMove, Vector3.zero);
				Vector3 leftLowerLocation	= Location + Vector3.left * CheckSize.x + Vector3.down * CheckSize.y * 0.5f + Vector3.Min(dirMove, Vector3.zero);
				// The transform moves after the box is computed from the location before this
				// step.
				transform.Translate(dirMove);

				// The depth range is unbounded, so only x and y decide an overlap. Same-team
				// actors are skipped. Because Shutdown sets bShuttingDown, a non-penetrating
				// projectile stops after the first enemy it touches.
				int countOverlaps = HHPhysics.OverlapAreaNonAlloc(this, leftLowerLocation, rightUpperLocation, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
				for (int i = 0; i < countOverlaps; i++)
				{
					NxActor hotActor = HHHelper.preallocatedActors[i];
					if (hotActor != null)
					{
						if (!WorldInfo.GameInfo.OnSameTeam(hotActor, Instigator))
							processTouch(hotActor, hotActor.Location, Velocity.normalized);
					}
					if (bDeleteMe || bShuttingDown)
						break;
				}
				
				// It is possible for Touch() to destroy this object, so we need to check to ensure it isn't.

				if (bDeleteMe || PhysicsState != EPhysics.PHYS_Projectile)
					break;
			}
		}
		
		/// <summary>
		/// A MaxSpeed of zero or less means no cap. Squared magnitudes avoid a square root.
		/// Example: MaxSpeed 10 with Velocity (12,16), magnitude 20, becomes (6,8).
		/// </summary>
		protected override void BoundProjectileVelocity()
		{
			if (MaxSpeed > 0)
			{
				if (Velocity.sqrMagnitude > MaxSpeed * MaxSpeed)
					Velocity = Velocity.normalized * MaxSpeed;
			}
		}
		
		/// <summary>
		/// Resolves the actor on the collider's root and records it as ImpactedActor, even when
		/// null. With a positive DamageRadius it explodes regardless of team. Otherwise enemies
		/// take Damage truncated to int (12.9 becomes 12), with momentum MomentumTransfer *
		/// HitNormal. A non-penetrating projectile shuts down even when nothing was damaged.
		/// </summary>
		public override void processTouch(GameObject Other, Vector3 HitLocation, Vector3 HitNormal)
		{
			var HisActor = Other.transform.GetRootTransform().NxGetComponent<NxActor>();
			ImpactedActor = HisActor;

			if (DamageRadius > 0)
			{
				Explode(HitLocation, HitNormal);
			}
			else
			{
				if (HisActor != null && !WorldInfo.GameInfo.OnSameTeam(HisActor, Instigator))
				{
					HHHitInfo OptionObject;
					OptionObject.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
					OptionObject.ImpactEffect = ImpactEffect;
					OptionObject.CriticalImpactEffect = CriticalImpactEffect;
					var hitinfo = new NxActor.NxHitInfo()
					{
						collider = Other.collider,
						normal = MomentumTransfer * HitNormal,
						point = Vector3.zero,
						OptionObject = OptionObject
					};
					HisActor.TakeDamage((int)Damage, Instigator.Controller, hitinfo.point, hitinfo.normal, MyDamageType, this, ref hitinfo);
				}

				if (!IsPenetration)
					Shutdown(); // Handle impact with not penetration projectile
			}
		}
		
		/// <summary>
		/// Applies the timed inventory only to a living pawn inside the world, and only when
		/// timedInventoryArchetype is set.
		/// </summary>
		protected virtual void ApplyTimedInventory(HHGamePawn otherPawn)
		{
			if (otherPawn != null && !otherPawn.AtOutsideOfWorld() && otherPawn.Health > 0 && timedInventoryArchetype != null)
				otherPawn.CreateTimedInventory(timedInventoryArchetype, Instigator as HHGamePawn);
		}

		/// <summary>
		/// Area damage needs both Damage and DamageRadius to be positive. SpawnExplosionEffects
		/// sets bSuppressExplosionFX, so the later Shutdown does not spawn the effects again.
		/// </summary>
		public override void Explode(Vector3 HitLocation, Vector3 HitNormal)
		{
			if (Damage > 0 && DamageRadius > 0)
				ProjectileHurtRadius(Damage, DamageRadius, MyDamageType, MomentumTransfer, HitLocation, HitNormal);

			// Handle impact with not penetration projectile
			SpawnExplosionEffects(HitLocation, HitNormal);
			if (!IsPenetration)
				Shutdown();
		}

		/// <summary>
		/// bHurtEntry blocks re-entry while damage is being dealt. ImpactedActor is damaged without
		/// team or bProjTarget checks. Other actors must be enemy projectile targets. The circle
		/// and its depth range of HurtOrigin.z ± DamageRadius use the DamageRadius field, while
		/// InDamageRadius is passed to TakeRadiusDamage. The result reflects only the last actor
		/// damaged.
		/// </summary>
		public override bool ProjectileHurtRadius(float DamageAmount, float InDamageRadius, string DamageType, float Momentum, Vector3 HurtOrigin, Vector3 HitNormal)
		{
			if (bHurtEntry || bShuttingDown)
				return false;
			
			bHurtEntry = true;
			bool bCausedDamage = false;
			
			HHHitInfo OptionObject;
			OptionObject.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
			OptionObject.ImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
			OptionObject.CriticalImpactEffect = thisSkillInventoryArchetype.ImpactEffect;

			if (ImpactedActor != null && ImpactedActor != this)
			{
				ImpactedActor.TakeRadiusDamage(Instigator.Controller, DamageAmount, InDamageRadius, MyDamageType, Momentum, HurtOrigin, true, this, OptionObject);
				if (ImpactedActor != null)
					bCausedDamage = ImpactedActor.bProjTarget;
			}

			Collider2D[] cols = Physics2D.OverlapCircleAll(HurtOrigin, DamageRadius, CommonConstant.msCollisionLayerMask, HurtOrigin.z - DamageRadius, HurtOrigin.z + DamageRadius);
			for (int i = 0, iend = cols.Length; i < iend; i++)
			{
				var HisActor = cols[i].gameObject.transform.GetRootTransform().NxGetComponent<NxActor>();
				if (HisActor != null && HisActor.bProjTarget && (ImpactedActor != HisActor) && HisActor != this && !WorldInfo.GameInfo.OnSameTeam(HisActor, Instigator))
				{
					HisActor.TakeRadiusDamage(Instigator.Controller, DamageAmount, InDamageRadius, MyDamageType, Momentum, HurtOrigin, false, this, OptionObject);
					bCausedDamage = HisActor.bProjTarget;
				}
			}

			bHurtEntry = false;

			return bCausedDamage;
		}

		/// <summary>
		/// Called by physProjectile. Unlike the GameObject overload, momentum follows the velocity
		/// direction. A null actor at a relevant location plays the impact emitter, detached, at
		/// the hit point. A same-team actor gets neither damage nor an effect, but the projectile
		/// still shuts down unless it is penetrating.
		/// </summary>
		public virtual void processTouch(NxActor OtherActor, UnityEngine.Vector3 HitLocation, UnityEngine.Vector3 HitNormal)
		{
			ImpactedActor = OtherActor;
			if (DamageRadius > 0)
			{
				Explode(HitLocation, HitNormal);
			}
			else
			{
				if (ImpactedActor != null && (!WorldInfo.GameInfo.OnSameTeam(ImpactedActor, Instigator)))
				{
					HHHitInfo OptionObject;
					OptionObject.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
					OptionObject.ImpactEffect = ImpactEffect;
					OptionObject.CriticalImpactEffect = CriticalImpactEffect;
					var hitinfo = new NxActor.NxHitInfo()
					{
						collider = ImpactedActor.collider,
						normal = MomentumTransfer * Velocity.normalized,
						point = Vector3.zero,
						OptionObject = OptionObject
					};

					ImpactedActor.TakeDamage((int)Damage, Instigator.Controller, hitinfo.point, hitinfo.normal, MyDamageType, this, ref hitinfo);
				}
				else if (ImpactedActor == null && HHTeamGame.EffectIsRelevant(HitLocation))
				{
					// ImpactEffect
					var emitter = ImpactEffect.P_ImpactEffect;
					if (emitter != null)
					{
						emitter.transform.parent = null;
						if ((emitter as HHSpineEmitter) != null)
						{
							emitter.Location = HitLocation;
							// The integer Random.Range excludes its maximum, so the roll is -45 to
							// 44 degrees.
							emitter.Rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-45, 45));
						}
						else
						{
							emitter.Location = HitLocation;
							emitter.Rotation = Quaternion.identity;
						}
						emitter.SetOwner(Instigator);
						emitter.ActivateSystem();
					}
				}

				if (!IsPenetration)
					Shutdown(); // Handle impact with not penetration projectile
			}
       	}

		public override void SpawnExplosionEffects(Vector3 HitLocation, Vector3 HitNormal)
		{
			// Set first so that Shutdown never spawns a second explosion.
			bSuppressExplosionFX = true;
			
			if (thisProjectileArchetype != null)
			{
				// Spawn Explosion Effect
				var emitter = thisProjectileArchetype.P_ProjExplosion;
				if (emitter != null)
				{
					// The camera shakes only when an explosion emitter exists and a camera
					// instance is alive.
					if (UnityEngine.Object.Equals(HHCamera.instance, null) == false)
						HHCamera.instance.PlayShakeCamera(null, 1, true, 40f, 40f, 10000f, 0.4f);
					
					if ((emitter as HHSpineEmitter) != null)
					{
						emitter.loop = false;
						(emitter as HHSpineEmitter).CustomRenderQueue = 3010;
						emitter.transform.position = HitLocation;
						
						emitter.transform.parent = null;
					}
					else
					{
						emitter.transform.parent = null;
						emitter.transform.position = HitLocation;
						// Non-Spine explosions are yawed 180 degrees when the projectile is
						// flipped.
						emitter.transform.rotation = Quaternion.Euler(emitter.transform.rotation.eulerAngles + Vector3.up * (IsFlip ? 180 : 0));
					}
					
					emitter.SetOwner(Instigator);
					emitter.ActivateSystem();
				}


				// Sound effect
				if (thisProjectileArchetype.ExplosionSound != null && Telnolor.Helper.Singleton<HHPlayerSetting>.instance.VolumeSFX > 0)
					this.PlayClipAtPoint(thisProjectileArchetype.ExplosionSound, this.Location, Telnolor.Helper.Singleton<HHPlayerSetting>.instance.VolumeSFX);
			}
		}

		/// <summary>
		/// The emitter is detached before release so it stops following this transform. The
		/// reference is cleared even without a pool, so a second call does nothing.
		/// </summary>
		public override void HideProjectile()
		{
			// Destroy projectile's flight effect
			if (PS_ProjFlight != null)
			{
				// NxReleaseEmitter
				PS_ProjFlight.transform.parent = null;
				if (NxSingleton<NxEmitterPool>.instance)
					NxSingleton<NxEmitterPool>.instance.ReleaseEmitter(PS_ProjFlight);
				
				PS_ProjFlight = null;
			}
		}

		/// <summary>
		/// Runs once; later calls return immediately.
		/// </summary>
		public override void Shutdown()
		{
			if (bShuttingDown)
				return;
			bShuttingDown = true;

			if (!bSuppressExplosionFX)
				SpawnExplosionEffects(transform.position, Vector3.up);
			HideProjectile();

			if(!bDeleteMe)
				bDeleteMe = true;
		}
		#endregion


		#region Protected Callback Methods
		
		#endregion Protected Callback Methods (OnGUI/ OnTriggerXXX/ OnCollisionXXXX)


		#region Protected Methods

		#endregion

		#endregion
		
		
		#region Properties
		/// <summary>
		/// Rebuilt on every read. Example: Location (100,50,7) with CheckSize (10,20) gives center
		/// (100,50,0), min (90,30,0) and max (110,70,0); z collapses to zero.
		/// </summary>
		public override Bounds actorBounds
		{
			get
			{
				_actorBounds.center = this.Location.Get2D();
				_actorBounds.extents = CheckSize;
				
				// AABB
				_actorBounds.min = _actorBounds.center - _actorBounds.extents;
				_actorBounds.max = _actorBounds.center + _actorBounds.extents;
				_actorBounds.size = _actorBounds.extents * 2;
				
				return _actorBounds;
			}
		}
		#endregion
	} // class HHProjectile : NxProjectile
} // namespace Telnolor.HiddenHeart
