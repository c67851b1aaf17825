/*
 * Places a timed trap for a skill at a given location. CreateInstance puts it on a hidden
 * GameObject and calls OnStart, which plays the archetype's explosion package "Effect" animation
 * once. It then schedules two timers: a one-shot LifeSpan timer that destroys the trap, and a
 * repeating timer about 30 times a second that runs OnTakeDamage. When Effect finishes, a looping
 * "Powerup" animation starts if the package has one; otherwise the trap is destroyed then. Team
 * queries defer to the owner, so the trap sides with its owner in damage checks. Dispose plays an
 * optional "PowerupOver", returns both emitters, removes the GameObject and clears both timers.
 */
using System;
using Telnolor.Core;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Engine.Effects;
using Telnolor.Helper;
using Telnolor.Network;
using UnityEngine;
using Telnolor.Pool;
using Telnolor.Timer;

namespace Telnolor.HiddenHeart.Level
{
	public class HHMouseTrapActor : KActor
	{
		public HHMouseTrapActor()
			: base()
		{

		}
		/// <summary>
		/// LifeSpan is the maximum lifetime in seconds; Damage is applied whole on each hit.
		/// </summary>
		public static HHMouseTrapActor CreateInstance(NxActor inOwner, Vector3 location, HHSkillInventoryArchetype thisSkillInventoryArchetype,float LifeSpan,int Damage,string MyDamageType)
		{
			if( inOwner == null || thisSkillInventoryArchetype == null || thisSkillInventoryArchetype.thisProjectileArchetype == null )
			{
				return null;
			}
			// create the actor
			HHMouseTrapActor NewActor = (HHMouseTrapActor)CreateInstance<HHMouseTrapActor>(inOwner);
			if (NewActor == null)
			{
				return null;
			}

			NewActor.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
			NewActor.Damage = Damage;
			NewActor.MyDamageType = MyDamageType;

			GameObject shield = new GameObject("HHMouseTrapActor");
			shield.hideFlags = HideFlags.HideInHierarchy;
			NewActor.cachedTransform = shield.transform;
			NewActor.cachedTransform.position = location;

			// Do the initial run of the Active event.
			NewActor.OnStart();
			// A one-shot timer that ends the trap after LifeSpan, unless AnimEndNotify destroys it
			// sooner.
			NxSingleton<NxTimer>.instance.SetTimer(LifeSpan, false, NewActor.OnTimesUp);
			// Repeats every 0.033333335 seconds and passes that same fixed value as deltaTime.
			NxSingleton<NxTimer>.instance.SetTimer<float>(0.033333335f, true, NewActor.OnTakeDamage, 0.033333335f);
			// An immediate call with 0 arms the countdown: DamageTimer 0 deals no damage, then
			// resets to 1, so the first timer tick can hit.
			NewActor.OnTakeDamage(0f);
			return NewActor;
		}

		// Begin Variables
		private HHSkillInventoryArchetype thisSkillInventoryArchetype
		{
			get;
			set;
		}

		private HHProjectileArchetype thisProjectileArchetype
		{
			get
			{
				if (thisSkillInventoryArchetype != null)
				{
					return thisSkillInventoryArchetype.thisProjectileArchetype;
				}
				return null;
			}
		}

		private NxEmitterBase P_SpineEffectAnimation = null;

		/// <summary>
		/// Looping Powerup emitter started in AnimEndNotify; it is released only in Dispose.
		/// </summary>
		private NxEmitterBase P_PowerupEmitter = null;

		private int Damage
		{
			get;
			set;
		}

		private Transform cachedTransform = null;
		//直徑預設為1米
		float DamageRadius = 1f;

		/// <summary>
		/// Countdown that gates damage: hits land only on ticks where it is at least 1.
		/// </summary>
		private float DamageTimer = 0f;

		private bool bHasPowerupOverAnimation
		{
			get;
			set;
		}

		/// <summary>
		/// Decides whether the trap outlives its Effect animation.
		/// </summary>
		private bool bHasPowerupAnimation
		{
			get;
			set;
		}
		string MyDamageType;
		string ProjExplosionPackage
		{
			get;
			set;
		}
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

		/// <summary>
		/// The team overrides defer to the owner, so OnSameTeam(this, …) in OnTakeDamage compares
		/// against the owner's side.
		/// </summary>
		public override NxTeamInfo GetTeam()
		{
			if (Owner != null)
			{
				return Owner.GetTeam();
			}
			return base.GetTeam();
		}

		public override byte GetTeamNum()
		{
			if (Owner != null)
			{
				return Owner.GetTeamNum();
			}
			return base.GetTeamNum();
		}

		public override bool IsSameTeam(IActor Other)
		{
			if (Owner != null)
			{
				return Owner.IsSameTeam(Other);
			}
			return base.IsSameTeam(Other);
		}

		public override bool IsSameTeam(ITeamInfo Other)
		{
			if (Owner != null)
			{
				return Owner.IsSameTeam(Other);
			}
			return base.IsSameTeam(Other);
		}
		private void OnStart()
		{
			CustomTimeDilation = Instigator ? Instigator.CustomTimeDilation : 1f;

			// Unlike HHDamageActor, the trap uses the archetype's explosion package, not its
			// flight package.
			ProjExplosionPackage = thisSkillInventoryArchetype.thisProjectileArchetype.ProjExplosionPackage;
			P_SpineEffectAnimation = NxEmitterPool.instance.GetEmitter(ProjExplosionPackage);
			if (P_SpineEffectAnimation != null)
			{
				P_SpineEffectAnimation.AddSystemFinishedEvent(AnimEndNotify);
				P_SpineEffectAnimation.SetOwner(this);
				P_SpineEffectAnimation.transform.parent = GetTransform();
				P_SpineEffectAnimation.startSizeMultiplier = (Owner.IsFlip == false) ? 1 : -1;
				P_SpineEffectAnimation.transform.position = GetLocation();

				P_SpineEffectAnimation.loop = false;
				P_SpineEffectAnimation.SetAnimName("Effect");

				P_SpineEffectAnimation.ActivateSystem();
				// Both flags are read from the Effect emitter; they stay false if the pool
				// returned none.
				bHasPowerupAnimation = P_SpineEffectAnimation.HasAnimation("Powerup");
				bHasPowerupOverAnimation = P_SpineEffectAnimation.HasAnimation("PowerupOver");
			}

			// The radius is converted from archetype units by MakePixelPerfectUnit; 0 gives a
			// zero-size overlap circle.
			DamageRadius = thisProjectileArchetype.DamageRadius * HHGame.MakePixelPerfectUnit;
			if (string.IsNullOrEmpty(MyDamageType))
			{
				MyDamageType = "HHDmgType_Magic";
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// 檢查是否還有剛剛失效延遲播放的停用階段，如果有則直接播放。
					if (bHasPowerupOverAnimation && NxEmitterPool.instance)
					{
						var NewEmitter = NxEmitterPool.instance.GetEmitter(ProjExplosionPackage) as HHSpineEmitter;
						if (NewEmitter != null)
						{
							// No owner-facing mirror is applied to the closing animation here.
							NewEmitter.startSizeMultiplier = 1f;
							NewEmitter.transform.position = GetLocation();
							NewEmitter.loop = false;
							NewEmitter.SetAnimName("PowerupOver");
							NewEmitter.ActivateSystem();
						}
					}

					// The finished Effect emitter is kept until now; AnimEndNotify does not
					// release it.
					if (P_SpineEffectAnimation != null)
					{
						P_SpineEffectAnimation.RemoveSystemFinishedEvent(AnimEndNotify);
						P_SpineEffectAnimation.transform.parent = null;
						if (NxEmitterPool.instance)
						{
							NxEmitterPool.instance.ReleaseEmitter(P_SpineEffectAnimation);
						}
						P_SpineEffectAnimation = null;
					}

					if (P_PowerupEmitter != null)
					{
						if (NxEmitterPool.instance)
						{
							NxEmitterPool.instance.ReleaseEmitter(P_PowerupEmitter);
						}
						P_PowerupEmitter = null;
					}

					if (cachedTransform != null)
					{
						Destroy(cachedTransform.gameObject);
						cachedTransform = null;
					}
					// Clears both timers so neither fires into a disposed actor.
					ClearTimer<float>(OnTakeDamage);
					ClearTimer(OnTimesUp);
				}
			}
			base.Dispose(disposing);
		}

		private void ApplyTimedInventory(HHGamePawn otherPawn, HHSkillInventory.TimedInventoryArchetype timedInventoryArchetype)
		{
			// Only pawns inside the world and still alive receive the timed inventory, and the
			// instigator pawn is credited as its source.
			if (otherPawn != null && !otherPawn.AtOutsideOfWorld() && otherPawn.Health > 0)
			{
				otherPawn.CreateTimedInventory(timedInventoryArchetype, Instigator as HHGamePawn);
			}
		}
		// animation(Actor) end
		public void AnimEndNotify(NxEmitterBase thisEmitter)
		{
			// With a Powerup animation, the trap stays active and keeps damaging until OnTimesUp.
			if (bHasPowerupAnimation && NxEmitterPool.instance)
			{
				var NewEmitter = NxEmitterPool.instance.GetEmitter(ProjExplosionPackage) as HHSpineEmitter;
				if (NewEmitter != null)
				{
					NewEmitter.startSizeMultiplier = 1f;

					NewEmitter.transform.position = GetLocation();
					// Loops until Dispose releases it.
					NewEmitter.loop = true;
					// show powerup on
					NewEmitter.SetAnimName("Powerup");
					NewEmitter.ActivateSystem();
					P_PowerupEmitter = NewEmitter;
				}
			}
			else
			{
				// Without a Powerup animation, the trap ends with its Effect animation, possibly
				// before LifeSpan.
				NxDestroy();
			}

		}

		private void OnTimesUp()
		{
			NxDestroy();
		}

		private void OnTakeDamage(float deltaTime)
		{
			NxGameInfo GameInfo = NxSingleton<NxWorldInfo>.instance.GameInfo;
			// Outside an active match it neither damages nor advances DamageTimer.
			if (GameInfo == null || !GameInfo.MatchIsInProgress())
			{
				return;
			}
			Engine.Controller.NxController eventInstigator = Instigator.Controller;

			int Num = HHPhysics.OverlapCircleNonAlloc(GetLocation(), DamageRadius, HHHelper.preallocatedActors, float.MinValue, float.MaxValue);
			for (int Index = 0; Index < Num; Index++)
			{
				// Each actor in the circle that is not on the owner's team is checked.
				if (!GameInfo.OnSameTeam(this, HHHelper.preallocatedActors[Index]))
				{
					if (DamageTimer >= 1f && Damage > 0)
					{
						HHHitInfo BaseHitInfo = new HHHitInfo();
						BaseHitInfo.thisSkillInventoryArchetype = thisSkillInventoryArchetype;
						BaseHitInfo.ImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
						BaseHitInfo.CriticalImpactEffect = thisSkillInventoryArchetype.ImpactEffect;
						NxActor.NxHitInfo hitInfo;
						hitInfo.collider = null;
						hitInfo.normal = (GetLocation() - HHHelper.preallocatedActors[Index].Location).normalized;
						hitInfo.point = Vector3.zero;
						hitInfo.OptionObject = BaseHitInfo;
						// The momentum points from the trap to the victim and is scaled by 100;
						// the hit info carries no collider.
						HHHelper.preallocatedActors[Index].TakeDamage(Damage, eventInstigator, hitInfo.point, (HHHelper.preallocatedActors[Index].Location - GetLocation()) * 100, MyDamageType, Owner, ref hitInfo);
					}
				}
			}
			// Trace: after a reset to 1, the next tick hits and drops the timer to about 0.967.
			// After roughly 29 more ticks it reaches 0 or below and resets to 1. This gives about
			// one hit per second per enemy inside the radius.
			DamageTimer -= deltaTime;
			if (DamageTimer <= 0f)
			{
				DamageTimer = 1f;
			}
		}
	}
}
