using System;

using Telnolor.Core;
using Telnolor.Engine;

namespace Telnolor.HiddenHeart.Archetype
{
	/// <summary>
	/// A weapon as the game uses it: the weapon table row with its per-fire-mode columns parsed
	/// once (fire types, intervals, animations, firing notify times, projectiles, muzzle flashes,
	/// damage types). Fire modes are separated by ',' except the firing events (';' per mode,
	/// ',' per event, '|' between time and duration) and the damage types (';' per mode, ',' per
	/// notify).
	/// </summary>
	public class HHGameWeaponArchetype : cgt_WeaponInfo
	{
		/// <summary>The damage type used when the table names none.</summary>
		public const string DefaultDamageType = "HHDmgType_Magic";

		public NxWeapon.EWeaponFireType[] WeaponFireTypes { get; private set; }
		public float[] FireInterval { get; private set; }
		public string[] WeaponFireAnims { get; private set; }
		public WeaponFiringAnimNotifyEvent[][] WeaponFiringEvents { get; private set; }
		public int[] ProjectileIdxs { get; private set; }
		public string[] MuzzleFlashEffects { get; private set; }
		public string[][] DamageTypes { get; private set; }

		/// <summary>
		/// One firing state per fire mode, null for a mode that does not fire.
		/// </summary>
		public object[] FiringStatesArray { get; private set; }

		public HHGameWeaponArchetype()
		{
			Parse();
		}

		public void CopyFrom(cgt_WeaponInfo from)
		{
			this.Idx = from.Idx;
			this.WeaponUID = from.WeaponUID;
			this.bMeleeWeapon = from.bMeleeWeapon;
			this.WeaponFireTypesArray = from.WeaponFireTypesArray;
			this.FireIntervalArray = from.FireIntervalArray;
			this.WeaponFireAnimsArray = from.WeaponFireAnimsArray;
			this.WeaponFiringEventsArray = from.WeaponFiringEventsArray;
			this.ProjectileIdxsArray = from.ProjectileIdxsArray;
			this.MuzzleFlashEffectsArray = from.MuzzleFlashEffectsArray;
			this.DamageTypesArray = from.DamageTypesArray;
			this.DefaultImpactEffectIdx = from.DefaultImpactEffectIdx;
			this.CriticalImpactEffectIdx = from.CriticalImpactEffectIdx;

			Parse();
		}

		/// <summary>
		/// Parses the raw columns; a missing column gives an empty array, so callers can check
		/// Length against a fire mode.
		/// </summary>
		private void Parse()
		{
			WeaponFireTypes = HHHelper.ToEWeaponFireTypes(WeaponFireTypesArray) ?? new NxWeapon.EWeaponFireType[0];
			FireInterval = HHHelper.ToFloatArray(FireIntervalArray) ?? new float[0];
			WeaponFireAnims = Trim(HHHelper.ToStringArray(WeaponFireAnimsArray)) ?? new string[0];
			WeaponFiringEvents = HHHelper.ToWeaponFiringEventArray(WeaponFiringEventsArray) ?? new WeaponFiringAnimNotifyEvent[0][];
			ProjectileIdxs = HHHelper.ToIntArray(ProjectileIdxsArray) ?? new int[0];
			MuzzleFlashEffects = Trim(HHHelper.ToStringArray(MuzzleFlashEffectsArray)) ?? new string[0];
			DamageTypes = HHHelper.ToString2DArray(DamageTypesArray, ';', ',') ?? new string[0][];

			FiringStatesArray = new object[WeaponFireTypes.Length];
			for (int i = 0; i < WeaponFireTypes.Length; ++i)
			{
				FiringStatesArray[i] = (WeaponFireTypes[i] == NxWeapon.EWeaponFireType.EWFT_None) ? null : "WeaponFiring";
			}
		}

		private static string[] Trim(string[] values)
		{
			if (values == null)
				return null;

			for (int i = 0; i < values.Length; ++i)
			{
				values[i] = values[i].Trim();
			}
			return values;
		}

		/// <summary>
		/// The damage type of one firing notify of a fire mode. A notify past the end of its
		/// mode's list takes the mode's last type; a mode without types takes the first mode's.
		/// </summary>
		public string GetDamageType(byte FiringMode, int NotifyIndex)
		{
			string[] modeTypes = null;
			if (FiringMode < DamageTypes.Length)
				modeTypes = DamageTypes[FiringMode];
			if ((modeTypes == null || modeTypes.Length == 0) && DamageTypes.Length > 0)
				modeTypes = DamageTypes[0];
			if (modeTypes == null || modeTypes.Length == 0)
				return DefaultDamageType;

			string damageType = modeTypes[Math.Max(0, Math.Min(NotifyIndex, modeTypes.Length - 1))].Trim();
			return string.IsNullOrEmpty(damageType) ? DefaultDamageType : damageType;
		}

		#region Archetype References
		private HHMaterialImpactEffect _DefaultImpactEffect = null;
		public HHMaterialImpactEffect ImpactEffect
		{
			get
			{
				// Index 0 or below means no effect.
				if (_DefaultImpactEffect == null && DefaultImpactEffectIdx > 0)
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
				if (_CriticalImpactEffect == null && CriticalImpactEffectIdx > 0)
				{
					_CriticalImpactEffect = NxSingleton<HHArchetypeDataManager>.instance.GetMaterialImpactEffect(CriticalImpactEffectIdx);
				}
				return _CriticalImpactEffect;
			}
		}
		#endregion
	}
}
