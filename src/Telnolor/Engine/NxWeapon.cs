using System;
using Telnolor.Core;
using Telnolor.Engine.Inventory;
using UnityEngine;

namespace Telnolor.Engine
{
	/// <summary>
	/// A pawn's weapon, an inventory item held by the pawn (its Instigator). It has fire modes (0, 1,
	/// ...): each has a firing state and a fire type (instant hit, projectile, custom). StartFire marks
	/// the mode's fire pending in the inventory manager (BeginFire), EndFire clears it; each shot is
	/// FireAmmunition, which uses the ammunition and fires the current mode by its type. The weapon's
	/// reach is WeaponRange; a melee weapon hits what is in reach around its holder.
	/// </summary>
	public class NxWeapon : NxInventory
	{
		public enum EWeaponFireType
		{
			/// <summary>Hits at once along a trace.</summary>
			EWFT_InstantHit = 0,
			/// <summary>Spawns a projectile.</summary>
			EWFT_Projectile = 1,
			/// <summary>Fires in the weapon's own way (CustomFire).</summary>
			EWFT_Custom = 2,
			/// <summary>The mode does not fire.</summary>
			EWFT_None = 3,
			/// <summary>A computer-controlled character's fire: instant hit for melee and instant-hit weapons, else a projectile.</summary>
			ST_AIAutoFire = 4,
		}

		protected object[] _FiringStatesArray;
		protected EWeaponFireType[] _WeaponFireTypes;

		/// <summary>The fire mode that is firing (or last fired).</summary>
		public int CurrentFireMode;
		/// <summary>How far the weapon reaches.</summary>
		public float WeaponRange = 1f;
		public bool bMeleeWeapon;
		/// <summary>The first fire mode hits instantly.</summary>
		public bool bInstantHit;
		/// <summary>Seconds to put the weapon in hand.</summary>
		public float EquipTime = 0.33f;
		/// <summary>Seconds to put the weapon away.</summary>
		public float PutDownTime = 0.33f;

		/// <summary>One firing state a fire mode (null: the mode cannot fire).</summary>
		public virtual object[] FiringStatesArray { get { return _FiringStatesArray; } }

		/// <summary>The fire type of each fire mode.</summary>
		public virtual EWeaponFireType[] WeaponFireTypes { get { return _WeaponFireTypes; } }

		// --- holding ---
		/// <summary>The holder has put the weapon in hand; the base has nothing to show.</summary>
		public virtual void Activate()
		{
		}

		/// <summary>Attaches the weapon to its holder (at that socket) and tells the holder it is its weapon.</summary>
		public virtual void AttachWeaponTo(string SocketName)
		{
			if (Instigator != null)
			{
				CustomTimeDilation = Instigator.CustomTimeDilation;
				Instigator.WeaponChanged(this);
			}
		}

		/// <summary>Takes the weapon off its holder: it no longer fires.</summary>
		public virtual void DetachWeapon()
		{
			ForceEndFire();
		}

		/// <summary>The weapon's look leaves the holder (the base has no mesh): it only stops firing.</summary>
		public virtual void DetachWeaponMesh()
		{
			DetachWeapon();
		}

		/// <summary>The muzzle flashes leave the weapon.</summary>
		public virtual void DetachMuzzleFlash()
		{
			StopMuzzleFlash();
		}

		/// <summary>The holder died while holding the weapon: it stops firing.</summary>
		public virtual void HolderDied()
		{
			StopMuzzleFlash();
			ForceEndFire();
		}

		// --- ammunition (the base has unlimited ammunition) ---
		public virtual void ConsumeAmmo(byte FireModeNum)
		{
		}

		public virtual bool HasAmmo(byte FireModeNum, int Amount)
		{
			return true;
		}

		public virtual bool HasAnyAmmo()
		{
			return true;
		}

		// --- firing ---
		/// <summary>The holder starts firing in that mode.</summary>
		public virtual void StartFire(byte FireModeNum)
		{
			BeginFire(FireModeNum);
		}

		/// <summary>The holder stops firing in that mode.</summary>
		public virtual void StopFire(byte FireModeNum)
		{
			EndFire(FireModeNum);
		}

		/// <summary>Marks the mode's fire pending.</summary>
		public virtual void BeginFire(byte FireModeNum)
		{
			SetPendingFire(FireModeNum);
		}

		/// <summary>Ends firing in that mode: its fire is no longer pending.</summary>
		public virtual void EndFire(byte FireModeNum)
		{
			ClearPendingFire(FireModeNum);
		}

		/// <summary>Ends the fire of every mode that is pending.</summary>
		public virtual void ForceEndFire()
		{
			if (InvManager == null || InvManager.PendingFire == null)
				return;
			for (int i = 0; i < InvManager.PendingFire.Length; i++)
			{
				if (InvManager.PendingFire[i] != 0)
					EndFire((byte)i);
			}
		}

		/// <summary>The holder's attack is over: the weapon is done firing for now.</summary>
		public virtual void HandleFinishedFiring()
		{
			StopMuzzleFlash();
		}

		/// <summary>The weapon fires when the fire button is released rather than pressed (the base does not).</summary>
		public virtual bool FireOnRelease()
		{
			return false;
		}

		public bool PendingFire(byte FireModeNum)
		{
			return InvManager != null && InvManager.IsPendingFire(this, FireModeNum);
		}

		public void SetPendingFire(byte FireModeNum)
		{
			if (InvManager != null)
				InvManager.SetPendingFire(this, FireModeNum);
		}

		public void ClearPendingFire(byte FireModeNum)
		{
			if (InvManager != null)
				InvManager.ClearPendingFire(this, FireModeNum);
		}

		/// <summary>True when no fire mode is pending.</summary>
		public virtual bool ReadyToFire(bool bFinished)
		{
			if (InvManager == null || InvManager.PendingFire == null)
				return true;
			for (int i = 0; i < InvManager.PendingFire.Length; i++)
			{
				if (InvManager.PendingFire[i] != 0)
					return false;
			}
			return true;
		}

		public virtual void SetCurrentFireMode(byte FiringModeNum)
		{
			CurrentFireMode = FiringModeNum;
		}

		/// <summary>Seconds between two shots of that mode.</summary>
		public virtual float GetFireInterval(byte FireModeNum)
		{
			return 1f;
		}

		/// <summary>
		/// Fires one shot of the current mode: uses its ammunition, then hits, spawns a projectile or
		/// fires in the weapon's own way, by the mode's fire type.
		/// </summary>
		public virtual void FireAmmunition()
		{
			byte mode = (byte)CurrentFireMode;
			ConsumeAmmo(mode);

			EWeaponFireType[] fireTypes = WeaponFireTypes;
			EWeaponFireType fireType = fireTypes != null && CurrentFireMode >= 0 && CurrentFireMode < fireTypes.Length ? fireTypes[CurrentFireMode] : (bInstantHit ? EWeaponFireType.EWFT_InstantHit : EWeaponFireType.EWFT_Projectile);
			switch (fireType)
			{
			case EWeaponFireType.EWFT_InstantHit:
				InstantFire();
				break;
			case EWeaponFireType.EWFT_Projectile:
				ProjectileFire();
				break;
			case EWeaponFireType.EWFT_Custom:
				CustomFire();
				break;
			case EWeaponFireType.ST_AIAutoFire:
				if (bMeleeWeapon || bInstantHit)
					InstantFire();
				else
					ProjectileFire();
				break;
			default:
				break;
			}
		}

		/// <summary>Hits what the trace from InstantFireStartTrace to InstantFireEndTrace meets first.</summary>
		public virtual void InstantFire()
		{
			if (Instigator == null)
				return;
			Vector3 start = InstantFireStartTrace();
			Vector3 end = InstantFireEndTrace(start);
			Vector3 dir = end - start;
			float length = dir.magnitude;
			if (length <= 0f)
				return;
			dir /= length;

			NxActor best = null;
			float bestDistance = float.MaxValue;
			for (IActor it = NxActor.AllActors; it != null; it = it.NextActor)
			{
				NxActor actor = it as NxActor;
				if (actor == null || actor == this || actor == Instigator || actor.bDeleteMe || !actor.bProjTarget || Instigator.IsSameTeam(actor))
					continue;
				Vector3 toActor = actor.Location - start;
				float along = Vector3.Dot(toActor, dir);
				if (along < 0f || along > length + actor.GetCollisionRadius())
					continue;
				float off = (toActor - dir * along).magnitude;
				if (off <= actor.GetCollisionRadius() && along < bestDistance)
				{
					best = actor;
					bestDistance = along;
				}
			}

			Vector3 hitLocation = best != null ? start + dir * bestDistance : end;
			if (best != null)
			{
				var hitInfo = new NxActor.NxHitInfo { point = hitLocation, normal = -dir };
				best.TakeDamage(1, Instigator.Controller, hitLocation, dir, null, this, ref hitInfo);
			}
			WeaponFired(CurrentFireMode, hitLocation);
		}

		/// <summary>Spawns the current mode's projectile; the base weapon has none.</summary>
		public virtual IProjectile ProjectileFire()
		{
			WeaponFired(CurrentFireMode, Vector3.zero);
			return null;
		}

		/// <summary>Fires in the weapon's own way; the base weapon has no own way.</summary>
		public virtual void CustomFire()
		{
		}

		/// <summary>A shot was fired (for effects).</summary>
		public virtual void WeaponFired(int FiringMode, Vector3 HitLocation)
		{
			CauseMuzzleFlash();
		}

		/// <summary>Where instant-hit traces start: the holder's location.</summary>
		public virtual Vector3 InstantFireStartTrace()
		{
			return Instigator != null ? Instigator.Location : Location;
		}

		/// <summary>Where instant-hit traces end: WeaponRange ahead of the holder along its facing.</summary>
		public virtual Vector3 InstantFireEndTrace(Vector3 StartTrace)
		{
			Vector3 facing = Instigator != null ? Instigator.Rotation * Vector3.right : Vector3.right;
			return StartTrace + facing * WeaponRange;
		}

		/// <summary>Where projectiles start: the holder's location (aimed along AimDir).</summary>
		public virtual Vector3 GetPhysicalFireStartLoc(Vector3 AimDir)
		{
			return Instigator != null ? Instigator.Location : Location;
		}

		/// <summary>Other is within reach of the holder and the weapon is ready.</summary>
		public virtual bool CanAttack(NxActor Other)
		{
			if (Other == null || Instigator == null)
				return false;
			float reach = WeaponRange + Other.GetCollisionRadius();
			return ReadyToFire(false) && (Other.Location - Instigator.Location).sqrMagnitude <= reach * reach;
		}

		// --- effects (the base weapon has no muzzle flash to show) ---
		public virtual void CauseMuzzleFlash()
		{
		}

		public virtual void StopMuzzleFlash()
		{
		}
	}
}
