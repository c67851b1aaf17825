/*
 * Extends cgt_ProjectileArchetype with runtime helpers. It maps Motion and IsPenetration to a
 * projectile class and spawns a local projectile of the matching type. Flight and explosion
 * emitters and the explosion sound are resolved from package names on each access. Impact effects
 * are looked up by index and cached once found. CopyFrom copies the base fields from another
 * archetype.
 */
using UnityEngine;
using System;
using System.ComponentModel;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine.Effects;
using Telnolor.Pool;

using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.Archetype
{
	public class HHProjectileArchetype : cgt_ProjectileArchetype
	{
		private System.Type _ProjectileClass = null;

		/// <summary>
		/// True only when both IsPenetration and Motion equal 1.
		/// </summary>
		public bool bRequireLinear { get { return (IsPenetration == 1 && Motion == 1); } }
		public System.Type ProjectileClass
		{
			get 
			{
				// Once computed or assigned, the class is kept, so later changes to Motion or
				// IsPenetration do not change it.
				if(_ProjectileClass != null)
				{
					return _ProjectileClass;
				}
				
				switch((ProjectileMotionType)Motion)
				{
				case ProjectileMotionType.Linear:
					if(IsPenetration == 0)
						_ProjectileClass = typeof(HHProj_TracerBase);
					else
						_ProjectileClass = typeof(HHProj_LinearBase);
					break;
				case ProjectileMotionType.Parabola:
			    	_ProjectileClass = typeof(HHProj_ParabolaBase);
					break;
				default:
					_ProjectileClass = typeof(HHProj_TracerBase);
					break;
				}
				
				return _ProjectileClass;
			}
			set{_ProjectileClass = value;}
		}

        public HHProjectile SpawnProjectile(Vector3 position, Quaternion rotation, global::Telnolor.Core.NxActor Owner)
        {
            HHProjectile NewProjectile = null;

			// Repeats the mapping instead of reading ProjectileClass, so a class assigned through
			// that setter does not affect what is spawned here; NetworkViewID.unassigned is passed
			// as the view ID.
			switch((ProjectileMotionType)Motion)
			{
			case ProjectileMotionType.Linear:
				if(IsPenetration == 0)
                    NewProjectile = NxHelper.SpawnLocal<HHProj_TracerBase>(position, rotation, Owner, NetworkViewID.unassigned);
				else
                    NewProjectile = NxHelper.SpawnLocal<HHProj_LinearBase>(position, rotation, Owner, NetworkViewID.unassigned);
				break;
			case ProjectileMotionType.Parabola:
                NewProjectile = NxHelper.SpawnLocal<HHProj_ParabolaBase>(position, rotation, Owner, NetworkViewID.unassigned);
				break;
			default:
                NewProjectile = NxHelper.SpawnLocal<HHProj_TracerBase>(position, rotation, Owner, NetworkViewID.unassigned);
				break;
			}

            return NewProjectile;
        }
		
		#region Archetype References
		// Effect
		public NxEmitterBase P_ProjFlight{get{return NxSingleton<NxEmitterPool>.instance.GetEmitter(ProjFlightPackage);}}
		public NxEmitterBase P_ProjExplosion{get{return NxSingleton<NxEmitterPool>.instance.GetEmitter(ProjExplosionPackage);}}
		
		// Sound
		[Description("Sound made when projectile is explode.")]
		public AudioClip ExplosionSound 
		{
			get
			{
				// A null or empty package name means the projectile has no explosion sound.
				if(string.IsNullOrEmpty(ExplosionSoundPackage) == true)
					return null;
				
				return NxSingleton<Telnolor.AssetBundleHelper.NxSoundAssetManager>.instance.asset(ExplosionSoundPackage);
			}
		}
		#endregion		
		
		private HHMaterialImpactEffect _DefaultImpactEffect = null;
		public HHMaterialImpactEffect ImpactEffect
		{
			get
			{
				// An index of zero or below means no effect; while the lookup yields null, it is
				// retried on every read.
				if(_DefaultImpactEffect == null && DefaultImpactEffectIdx > 0)
				{
					_DefaultImpactEffect = NxSingleton<HHArchetypeDataManager>.instance.GetMaterialImpactEffect(DefaultImpactEffectIdx);
				}
					
				return _DefaultImpactEffect;
			}
		}
		
		private HHMaterialImpactEffect _CriticalImpactEffect = null;
		public HHMaterialImpactEffect CriticalImpactEffect
		{
			get
			{
				if(_CriticalImpactEffect == null && CriticalImpactEffectIdx > 0)
				{
					_CriticalImpactEffect = NxSingleton<HHArchetypeDataManager>.instance.GetMaterialImpactEffect(CriticalImpactEffectIdx);
				}
					
				return _CriticalImpactEffect;
			}
		}
		
		/// <summary>
		/// Only the base fields are copied. The cached projectile class and impact effects stay as
		/// they were, even if Motion or the effect indices change.
		/// </summary>
		public void CopyFrom(cgt_ProjectileArchetype from)
		{
			this.Idx = from.Idx;
			this.ProjectileUID = from.ProjectileUID;
		
			this.IsPenetration = from.IsPenetration;
			this.Speed = from.Speed;
			this.Motion = from.Motion;
			this.CheckRadius = from.CheckRadius;
			this.DamageRadius = from.DamageRadius;
			this.MyDamageType = from.MyDamageType;

			this.DefaultImpactEffectIdx = from.DefaultImpactEffectIdx;
			this.CriticalImpactEffectIdx = from.CriticalImpactEffectIdx;
			
			this.ProjFlightPackage = from.ProjFlightPackage;
			this.EventSoundPackages = from.EventSoundPackages;

			this.ProjExplosionPackage = from.ProjExplosionPackage;
			this.ExplosionSoundPackage = from.ExplosionSoundPackage;
			
			this.TossY = from.TossY;
		}
	}
}
