/*
 * Melee version of the attack command. It supplies the spot search and the two range tests that
 * the base ProcessState and MoveToEnemy call, using the cached weapon range together with the
 * game's vertical melee limit.
 */
using UnityEngine;

using NxHelper = Telnolor.Helper.NxHelper;

namespace Telnolor.HiddenHeart
{
    public class HHAICmd_Attack_Melee : HHAICmd_Attack_Base
    {
        /// <summary>
        /// Without an owner it returns NxHelper.outOfTheWay as the "no spot" result.
        /// </summary>
        public override Vector3 FindBestSpotForAttack()
        {
            if (AIOwner != null)
            {
                return AIOwner.FindBestSpotForAttack(AIOwner.Enemy, cachedWeaponRange, HHTeamGame.WithinVerticalMeleeAttackRange, AIOwner.defaultSpotDistance(Enemy));
            }

            return NxHelper.outOfTheWay;
        }

        /// <summary>
        /// In reach here needs three things: no minimum-distance violation (threshold 0), the
        /// target within weapon and vertical melee range, and the pawn not overlapping another
        /// pawn.
        /// </summary>
        public override bool CanAttackEnoughClose(Telnolor.Core.NxActor Other)
        {
            if (AIOwner != null && Other != null)
            {
                return !AIOwner.TooCloseToAttack(Other, 0.0f) &&
                        AIOwner.CanAttackEnoughClose(Other, cachedWeaponRange, HHTeamGame.WithinVerticalMeleeAttackRange) &&
                        !HHAIController.CheckOverlappedPawn(AIOwner.myGamePawn);
            }

            return false;
        }

        /// <summary>
        /// Tests a candidate goal spot instead of the current position, widening by the target's
        /// collision radius. The too-close and overlap checks are not applied here.
        /// </summary>
        public override bool CanAttackEnoughClose(Telnolor.Core.NxActor Other, Vector3 GoalLocation)
        {
            if (AIOwner != null && Other != null)
            {
                return AIOwner.CanAttackEnoughClose(GoalLocation, Other.GetCollisionRadius(), cachedWeaponRange, HHTeamGame.WithinVerticalMeleeAttackRange);
            }

            return false;
        }

        /// <summary>
        /// Adds the enemy's instance ID to the base description when there is an enemy.
        /// </summary>
        public override string ToString()
        {
            if (AIOwner != null && AIOwner.Enemy != null)
            {
                return string.Format("HHAICmd_Attack_Melee({0}) Parent = {1}", AIOwner.Enemy.GetInstanceID(), base.ToString());
            }

            return base.ToString();
        }
    }
}
