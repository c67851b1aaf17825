/*
 * Spawns a one-shot damage effect for a skill at a given location. CreateInstance puts the actor
 * on a hidden GameObject, stores the skill, damage and optional target, and calls OnStart. OnStart
 * plays the projectile archetype's "Effect" animation once from the emitter pool. Damage is dealt
 * in AnimNotify_CalcDamage, the ISpineAnimNotify_CalcDamage callback. It either hits every
 * non-allied projectile target inside the archetype's damage radius or strikes a single actor near
 * the effect. When the Effect animation finishes, AnimEndNotify returns the emitter and destroys
 * the actor. Dispose can play a closing "PowerupOver" animation and removes the hidden GameObject.
 */
using Telnolor.Core;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Engine.Effects;
using Telnolor.Helper;
using Telnolor.Network;
using UnityEngine;
using Telnolor.Pool;
using Telnolor.Timer;

namespace Telnolor.HiddenHeart.Level
{
	public class HHDamageActor : KActor, ISpineAnimNotify_CalcDamage
	{
		public HHDamageActor()
			: base()
		{

		}

		/// <summary>
		/// Overload with no explicit target; Target stays null, so AnimNotify_CalcDamage falls back
		/// to the instigator controller's Enemy.
		/// </summary>
		public static new HHDamageActor CreateInstance(NxActor inOwner, Vector3 location, HHSkillInventory skillInventory, float Damage, string MyDamageType)
		{
			return CreateInstance(inOwner, location, skillInventory, Damage, MyDamageType, null);
		}

		public static HHDamageActor CreateInstance(NxActor inOwner, Vector3 location, HHSkillInventory skillInventory, float Damage, string MyDamageType, NxActor Target)
		{
			// Every archetype link is checked here because OnStart and the damage code dereference
			// them without further checks.
			if( inOwner == null || skillInventory == null || skillInventory.thisSkillInventoryArchetype == null || skillInventory.thisSkillInventoryArchetype.thisProjectileArchetype == null )
			{
				return null;
			}
			// create the actor
			HHDamageActor NewActor = (HHDamageActor)CreateInstance<HHDamageActor>(inOwner);
			if (NewActor == null)
			{
				return null;
			}

			NewActor.thisSkillInventory = skillInventory;
			NewActor.Damage = Damage;
			NewActor.MyDamageType = MyDamageType;
			NewActor.Target = Target;

			// The actor's position, rotation and scale live on this hidden GameObject; every
			// transform override reads cachedTransform, and Dispose destroys it.
			GameObject shield = new GameObject("HHDamageActor");
			shield.hideFlags = HideFlags.HideInHierarchy;
			NewActor.cachedTransform = shield.transform;
			// The position must be set before OnStart, which reads GetLocation for level scale and
			// emitter placement.
			NewActor.cachedTransform.position = location;

			// Do the initial run of the Active event.
			NewActor.OnStart();

			return NewActor;
		}

		// Begin Variables
		private HHSkillInventory thisSkillInventory
		{
			get;
			set;
		}

		/// <summary>
		/// Null-safe shortcut to the skill's archetype; it is used to fill hit info and impact
		/// effects.
		/// </summary>
		private HHSkillInventoryArchetype thisSkillInventoryArchetype
		{
			get
			{
				if (thisSkillInventory != null)
				{
					return thisSkillInventory.thisSkillInventoryArchetype;
				}
				return null;
			}
		}

		private HHProjectileArchetype thisProjectileArchetype
		{
			get
			{
				if (thisSkillInventory != null && thisSkillInventory.thisSkillInventoryArchetype != null)
				{
					return thisSkillInventory.thisSkillInventoryArchetype.thisProjectileArchetype;
				}
				return null;
			}
		}

		/// <summary>
		/// Emitter playing the one-shot "Effect" animation. It is null after AnimEndNotify or
		/// Dispose has returned it to the pool.
		/// </summary>
		private NxEmitterBase P_SpineEffectAnimation = null;

		private NxActor Target
		{
			get;
			set;
		}

		private float Damage
		{
			get;
			set;
		}

		/// <summary>
		/// Null after Dispose, after which the transform overrides would throw.
		/// </summary>
		private Transform cachedTransform = null;
		//直徑預設為1米
		float DamageRadius = 1f;
		/// <summary>
		/// Selects radius damage when true or single-target damage when false; set once in OnStart.
		/// </summary>
		private bool bApplyRadiusDamage;
		/// <summary>
		/// Set in OnStart when the effect package contains a "PowerupOver" animation; Dispose plays
		/// it if so.
		/// </summary>
		private bool bHasPowerupOverAnimation
		{
			get;
			set;
		}

		string MyDamageType;
		string ProjFlightPackage
		{
			get;
			set;
		}
		/// <summary>
		/// Search radius for the single-target mode, taken from HHTeamGame.Unit100 in OnStart.
		/// </summary>
		float defaultCheckRadius;
		// End Variables

		public override Transform GetTransform()
		{
			return cachedTransform;
		}

		public override Vector3 GetLocation()
		{
			return cachedTransform.position;
		}

		public override void SetLocation(Vector3 newLocation)
		{
			cachedTransform.position = newLocation;
		}

		public override Quaternion GetRotation()
		{
			return cachedTransform.rotation;
		}

		public override void SetRotation(Vector3 newRotation)
		{
			cachedTransform.rotation = Quaternion.Euler(newRotation);
		}

		public override Vector3 GetScale()
		{
			return cachedTransform.localScale;
		}

		public override void SetScale(Vector3 newScale)
		{
			cachedTransform.localScale = newScale;
		}

		private void OnStart()
		{
			// Inherits the instigator's time dilation, or 1 when there is no instigator.
			CustomTimeDilation = Instigator ? Instigator.CustomTimeDilation : 1f;

			float levelScale = HHLevelManager.instance.AdjustProjectileScale(GetLocation());
			// Example: levelScale 2 with PASSBY motion gives scale (-2, 2, 2), a horizontal
			// mirror; any other motion gives (2, 2, 2).
			SetScale(levelScale * (thisSkillInventory.thisSkillInventoryArchetype.thisProjectileArchetype.Motion == HHDamageAtSourceProjFlightType.PASSBY ? new Vector3(-1f, 1f, 1f) : Vector3.one));

			ProjFlightPackage = thisSkillInventory.thisSkillInventoryArchetype.thisProjectileArchetype.ProjFlightPackage;
			P_SpineEffectAnimation = NxEmitterPool.instance.GetEmitter(ProjFlightPackage);
			if (P_SpineEffectAnimation != null)
			{
				P_SpineEffectAnimation.AddSystemFinishedEvent(AnimEndNotify);
				P_SpineEffectAnimation.SetOwner(this);
				// Parented to the hidden transform so the effect follows the actor.
				P_SpineEffectAnimation.transform.parent = GetTransform();
				// Mirrors the effect when the owner faces the other way: -1 if IsFlip, otherwise
				// 1.
				P_SpineEffectAnimation.startSizeMultiplier = (Owner.IsFlip == false) ? 1 : -1;
				P_SpineEffectAnimation.transform.position = GetLocation();

				P_SpineEffectAnimation.loop = false;
				P_SpineEffectAnimation.SetAnimName("Effect");

				P_SpineEffectAnimation.ActivateSystem();
				bHasPowerupOverAnimation = P_SpineEffectAnimation.HasAnimation("PowerupOver");
			}

			defaultCheckRadius = HHTeamGame.Unit100;
			// An archetype radius of 0 makes DamageRadius 0, so bApplyRadiusDamage is false and
			// single-target mode is used.
			DamageRadius = thisProjectileArchetype.DamageRadius * HHGame.MakePixelPerfectUnit;
			// An empty or null damage type falls back to magic damage.
			if (string.IsNullOrEmpty(MyDamageType))
			{
				MyDamageType = "HHDmgType_Magic";
			}
			bApplyRadiusDamage = DamageRadius > 0;
		}

		protected override void Dispose(bool disposing)
		{
			// The disposed flag makes this cleanup run only once.
			if (!disposed)
			{
				if (disposing)
				{
					// 檢查是否還有剛剛失效延遲播放的停用階段，如果有則直接播放。
					if (bHasPowerupOverAnimation && NxEmitterPool.instance)
					{
						// A fresh emitter plays the closing animation at the current spot. It is
						// not parented, because the hidden GameObject is destroyed below.
						var NewEmitter = NxEmitterPool.instance.GetEmitter(ProjFlightPackage) as HHSpineEmitter;
						if (NewEmitter != null)
						{
							// Combines the actor's x scale with the owner's facing. Example:
							// PASSBY gives x = -1; with the owner flipped, the result is -1 × -1 =
							// 1.
							NewEmitter.startSizeMultiplier = GetScale().x * ((Owner.IsFlip == false) ? 1 : -1);
							NewEmitter.transform.position = GetLocation();
							NewEmitter.loop = false;
							NewEmitter.SetAnimName("PowerupOver");
							NewEmitter.ActivateSystem();
						}
					}
					// Skipped when AnimEndNotify has already released the emitter.
					if (P_SpineEffectAnimation != null)
					{
						// Unsubscribes before release so a reused pooled emitter cannot call back
						// into this disposed actor.
						P_SpineEffectAnimation.RemoveSystemFinishedEvent(AnimEndNotify);
						P_SpineEffectAnimation.transform.parent = null;
						if (NxEmitterPool.instance)
						{
							NxEmitterPool.instance.ReleaseEmitter(P_SpineEffectAnimation);
						}
						P_SpineEffectAnimation = null;
					}

					if (cachedTransform != null)
					{
						Destroy(cachedTransform.gameObject);
						cachedTransform = null;
					}
				}
			}
			// The base dispose runs on every call, including repeated ones.
			base.Dispose(disposing);
		}

		public void AnimNotify_CalcDamage(HHSpineAnimNotifyScriptable_CalcDamage animNotifyData, HHSkeletonAnimation thisSkeletonAnimation,Spine.TrackEntry trackEntry)
		{
			// The controller is needed as the damage instigator in every branch, so nothing
			// happens without it.
			if (Instigator == null || Instigator.Controller == null)
			{
				
				return;
			}
			if (CameraExtend.HHCamera.instance != null)
			{
				CameraExtend.HHCamera.instance.PlayShakeCamera(null, CameraExtend.fwdHHCameraShakeBreakFormat.Normal, true, 35f, 35f, 10000f, 0.4f);
			}
			Vector3 targetPosV3 = GetLocation();
			if(bApplyRadiusDamage)
			{
				// Fills the shared preallocatedActors buffer; only the first EnemyCount entries
				// are valid for this call.
				int EnemyCount = HHPhysics.OverlapCircleNonAlloc(targetPosV3, DamageRadius, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
				if (EnemyCount > 0)
				{
					HHHitInfo BaseHitInfo = new HHHitInfo();
					BaseHitInfo.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
					BaseHitInfo.ImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
					BaseHitInfo.CriticalImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
					for (int EnemyProccessIndex = 0; EnemyProccessIndex < EnemyCount; EnemyProccessIndex++)
					{
						NxActor TargetHitPawn = HHHelper.preallocatedActors[EnemyProccessIndex];
						// Skips null entries, non-projectile targets, the actor itself and
						// anything on the instigator's team.
						if (TargetHitPawn != null && TargetHitPawn.bProjTarget && TargetHitPawn != this && !WorldInfo.GameInfo.OnSameTeam(TargetHitPawn, Instigator))
						{
							TargetHitPawn.TakeRadiusDamage(Instigator.Controller, Damage, DamageRadius, MyDamageType, 1000, targetPosV3, false, Owner, BaseHitInfo);
						}
					}
				}
			}
			else
			{
				if(Target==null)
				{
					// Falls back to the controller's current enemy on each notify when no target
					// was given at creation.
					Target = Instigator.Controller.Enemy;
				}
				// Squared 2D distance check against defaultCheckRadius, so the explicit target is
				// hit only when it is near the effect.
				if (Target != null && MathHelperInternal.SizeSquared2D(Target.Location - GetLocation()) <= MathHelperInternal.Squared(defaultCheckRadius))
				{
					HHHitInfo BaseHitInfo = new HHHitInfo();
					BaseHitInfo.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
					BaseHitInfo.ImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
					BaseHitInfo.CriticalImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
					NxActor.NxHitInfo hitInfo;
					hitInfo.collider = Target.collider;
					hitInfo.normal = (GetLocation() - Target.Location).normalized;
					hitInfo.point = Vector3.zero;
					hitInfo.OptionObject = BaseHitInfo;
					// The momentum points from the effect toward the target and is scaled by 100;
					// Damage is truncated to int.
					Target.TakeDamage((int)Damage, Instigator.Controller, hitInfo.point, (Target.Location - GetLocation()) * 100f, MyDamageType, Owner, ref hitInfo);
				}
				else
				{
					// When the target is missing or out of range, it searches the same radius
					// around the effect.
					int EnemyCount = HHPhysics.OverlapCircleNonAlloc(targetPosV3, defaultCheckRadius, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
					if (EnemyCount > 0)
					{
						HHHitInfo BaseHitInfo = new HHHitInfo();
						BaseHitInfo.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
						BaseHitInfo.ImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
						BaseHitInfo.CriticalImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
						for (int EnemyProccessIndex = 0; EnemyProccessIndex < EnemyCount; EnemyProccessIndex++)
						{
							NxActor TargetHitPawn = HHHelper.preallocatedActors[EnemyProccessIndex];
							if (TargetHitPawn != this && TargetHitPawn != null && !WorldInfo.GameInfo.OnSameTeam(TargetHitPawn, Instigator))
							{
								NxActor.NxHitInfo hitInfo;
								hitInfo.collider = TargetHitPawn.collider;
								hitInfo.normal = (GetLocation() - TargetHitPawn.Location).normalized;
								hitInfo.point = Vector3.zero;
								hitInfo.OptionObject = BaseHitInfo;
								TargetHitPawn.TakeDamage((int)Damage, Instigator.Controller, hitInfo.point, (TargetHitPawn.Location - GetLocation()) * 100f, MyDamageType, Owner, ref hitInfo);
								// Only the first qualifying actor in buffer order is damaged.
								break;
							}
						}
					}
				}
			}
			// The sound plays on every notify whether or not anything was hit, and only when the
			// SFX volume is above zero.
			if (thisProjectileArchetype.ExplosionSound != null && Singleton<HHPlayerSetting>.instance.VolumeSFX > 0f)
			{
				AudioSource.PlayClipAtPoint(thisProjectileArchetype.ExplosionSound, GetLocation(), Singleton<HHPlayerSetting>.instance.VolumeSFX);
			}//播放音效
		}

		// animation(Actor) end
		public void AnimEndNotify(NxEmitterBase thisEmitter)
		{
			// Reacts only to the actor's own Effect emitter; other emitters finishing are ignored.
			if (P_SpineEffectAnimation != null && P_SpineEffectAnimation == thisEmitter)
			{
				P_SpineEffectAnimation.RemoveSystemFinishedEvent(AnimEndNotify);
				P_SpineEffectAnimation.transform.parent = null;
				if (NxEmitterPool.instance)
				{
					NxEmitterPool.instance.ReleaseEmitter(P_SpineEffectAnimation);
				}
				P_SpineEffectAnimation = null;
				// The actor's lifetime ends when the Effect animation ends.
				NxDestroy();
			}

		}
	}
}
