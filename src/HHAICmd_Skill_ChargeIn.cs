/*
 * Charge skill that measures everything against the cached weapon range and the vertical melee
 * limit. The attack spot is searched at that range, offset only by the AI's collision radius.
 */
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	public class HHAICmd_Skill_ChargeIn : HHAICmd_Skill_MeleeAttack
	{
		public override Vector3 FindBestSpotForAttack()
		{
			if (this.AIOwner != null)
			{
                return this.AIOwner.FindBestSpotForAttack(this.AIOwner.Enemy, this.cachedWeaponRange, HHTeamGame.WithinVerticalMeleeAttackRange, this.AIOwner.GetCollisionRadius());
			}
            return Helper.NxHelper.outOfTheWay;
		}

		public override bool CanAttackEnoughClose(Core.NxActor Other)
		{
			bool result;
			// A zero clearance means no distance counts as too close, so the range checks alone
			// decide.
			if (this.AIOwner != null && Other != null)
			{
				result = (!this.AIOwner.TooCloseToAttack(Other, 0f) && this.AIOwner.CanAttackEnoughClose(Other, this.cachedWeaponRange, HHTeamGame.WithinVerticalMeleeAttackRange));
			}
			else
			{
				result = false;
			}
			return result;
		}

		public override bool CanAttackEnoughClose(Core.NxActor Other, Vector3 GoalLocation)
		{
			bool result;
			// From a goal location, only the target's radius, the weapon range and the vertical
			// limit count.
			if (this.AIOwner != null && Other != null)
			{
                result = this.AIOwner.CanAttackEnoughClose(GoalLocation, Other.GetCollisionRadius(), this.cachedWeaponRange, HHTeamGame.WithinVerticalMeleeAttackRange);
			}
			else
			{
				result = false;
			}
			return result;
		}
	}
}
