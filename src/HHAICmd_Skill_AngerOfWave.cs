/*
 * Ranged skill command that picks its attack spot and its in-range tests from SkillRange, using a
 * 2.75 clearance. Below that range the AI's own collision radius serves as the clearance. A spot
 * is chosen to suit, and the AI checks whether it is close enough from where it stands or from a
 * goal.
 */
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	public class HHAICmd_Skill_AngerOfWave : HHAICmd_Skill_RangeAttack
	{
		public override Vector3 FindBestSpotForAttack()
		{
            if (AIOwner != null)
            {
                // Example: SkillRange 2 with radius 0.5 searches at range 1.5 with offset 0.5 plus
                // the default distance. SkillRange 5 searches at 2.25 with offset 2.75 plus the
                // default distance.
                if (this.SkillRange < 2.75f)
                {
                    return AIOwner.FindBestSpotForAttack(AIOwner.Enemy, this.SkillRange - AIOwner.GetCollisionRadius(), HHTeamGame.WithinVerticalMeleeAttackRange, AIOwner.GetCollisionRadius() + AIOwner.defaultSpotDistance(base.Enemy));
                }
                return AIOwner.FindBestSpotForAttack(AIOwner.Enemy, this.SkillRange - 2.75f, HHTeamGame.WithinVerticalMeleeAttackRange, 2.75f + AIOwner.defaultSpotDistance(base.Enemy));
            }
            // The outOfTheWay sentinel signals that no owner is present, so no spot can be found.
            return Helper.NxHelper.outOfTheWay;
		}

		public override bool CanAttackEnoughClose(Core.NxActor Other)
		{
			bool result;
            if (this.AIOwner != null && Other != null)
            {
                if (this.SkillRange < 2.75f)
                {
                    // The attack needs three things: the AI is not inside its clearance, the
                    // target is within SkillRange and vertical melee range, and the pawn overlaps
                    // no other pawn.
                    result = (!this.AIOwner.TooCloseToAttack(Other, this.AIOwner.GetCollisionRadius()) && this.AIOwner.CanAttackEnoughClose(Other, this.SkillRange, HHTeamGame.WithinVerticalMeleeAttackRange) && !HHAIController.CheckOverlappedPawn(this.AIOwner.myGamePawn));
                }
                else
                {
                    result = (!this.AIOwner.TooCloseToAttack(Other, 2.75f) && this.AIOwner.CanAttackEnoughClose(Other, this.SkillRange, HHTeamGame.WithinVerticalMeleeAttackRange) && !HHAIController.CheckOverlappedPawn(this.AIOwner.myGamePawn));
                }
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
			if (this.AIOwner != null && Other != null)
			{
				// Both branches make the same call, so from a goal location only the full
				// SkillRange and the target's radius decide the result.
				if (this.SkillRange < 2.75f)
				{
					result = this.AIOwner.CanAttackEnoughClose(GoalLocation, Other.GetCollisionRadius(), this.SkillRange, HHTeamGame.WithinVerticalMeleeAttackRange);
				}
				else
				{
					result = this.AIOwner.CanAttackEnoughClose(GoalLocation, Other.GetCollisionRadius(), this.SkillRange, HHTeamGame.WithinVerticalMeleeAttackRange);
				}
			}
			else
			{
				result = false;
			}
			return result;
		}
	}
}
