/*
 * Ranged version of the attack command. It keeps a minimum distance band below the cached weapon
 * range, with 2.75 as the threshold between two rules for short and long weapons.
 */
using UnityEngine;

using NxHelper = Telnolor.Helper.NxHelper;

namespace Telnolor.HiddenHeart
{
    public class HHAICmd_Attack_Range : HHAICmd_Attack_Base
    {
        /// <summary>
        /// Short weapons under 2.75 search from range minus the pawn's own collision radius up to
        /// the range. Longer ones search from range minus 2.75 and add 2.75 to the spot distance.
        /// For example, range 5 gives 2.25 to 5, and range 2 with radius 0.5 gives 1.5 to 2.
        /// </summary>
        public override Vector3 FindBestSpotForAttack()
        {
            if (AIOwner != null)
            {
                if (cachedWeaponRange < 2.75f)
                {
                    return AIOwner.FindBestSpotForAttack(AIOwner.Enemy, cachedWeaponRange - AIOwner.GetCollisionRadius(), cachedWeaponRange, AIOwner.defaultSpotDistance(Enemy));
                }
                else
                {
                    return AIOwner.FindBestSpotForAttack(AIOwner.Enemy, cachedWeaponRange - 2.75f, cachedWeaponRange, 2.75f + AIOwner.defaultSpotDistance(Enemy));
                }
            }

            return NxHelper.outOfTheWay;
        }

        /// <summary>
        /// The too-close threshold matches the spot search: the pawn's collision radius for short
        /// weapons and 2.75 for longer ones. Both cases then test the weapon range for the two
        /// range arguments.
        /// </summary>
        public override bool CanAttackEnoughClose(Telnolor.Core.NxActor Other)
        {
            if (AIOwner != null && Other != null)
            {
                if (cachedWeaponRange < 2.75f)
                {
                    return !AIOwner.TooCloseToAttack(Other, AIOwner.GetCollisionRadius()) && AIOwner.CanAttackEnoughClose(Other, cachedWeaponRange, cachedWeaponRange);
                }
                else
                {
                    return !AIOwner.TooCloseToAttack(Other, 2.75f) && AIOwner.CanAttackEnoughClose(Other, cachedWeaponRange, cachedWeaponRange);
                }
            }

            return false;
        }

        /// <summary>
        /// Scores a candidate goal spot against the target's collision radius, with the weapon
        /// range for both range arguments, and applies no minimum-distance check.
        /// </summary>
        public override bool CanAttackEnoughClose(Telnolor.Core.NxActor Other, Vector3 GoalLocation)
        {
            if (AIOwner != null && Other != null)
            {
                if (cachedWeaponRange < 2.75f)
                {
                    return AIOwner.CanAttackEnoughClose(GoalLocation, Other.GetCollisionRadius(), cachedWeaponRange, cachedWeaponRange);
                }
                else
                {
                    return AIOwner.CanAttackEnoughClose(GoalLocation, Other.GetCollisionRadius(), cachedWeaponRange, cachedWeaponRange);
                }
            }

            return false;
        }
    }
}
