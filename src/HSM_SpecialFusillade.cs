/*
 * Ranged skill that fires one projectile per notify event, from the weapon muzzle socket named for
 * that notify index, and needs no target.
 */
using Telnolor.Helper;
using Telnolor.Core;
using Spine;
using UnityEngine;

namespace Telnolor.HiddenHeart {
	public class HSM_SpecialFusillade : HSM_SpecialRangedAttack {
		public HSM_SpecialFusillade() : base () {}
		public override bool RequireTarget { get { return false; } }

		protected override void NotifyEvent(int NotifyIndex, float AnimCurrentTime) {

			HHTeamGame MyGame = NxWorldInfo.instance.GameInfo as HHTeamGame;
			// Fires only with a team game, a projectile archetype that has a class, and a weapon.
			if (MyGame == null || thisProjectileArchetype == null || thisProjectileArchetype.ProjectileClass == null || HHPawnOwner.myWeapon == null)
				return;
			
			ProjectileFire(GetDamageType(NotifyIndex), HHPawnOwner.myWeapon.GetMuzzleFlashSockets(GetMuzzleFlashSocketName(NotifyIndex)));
			// Only shots that pass the checks above advance SequencialIdx.
			++SequencialIdx;
		}
	}
}
