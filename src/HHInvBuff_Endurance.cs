/*
 * Raises the physical and magical defense multipliers by the same percentage while the buff is
 * active, and lowers both by it on removal. GivenTo takes the percentage from the archetype,
 * raises it to at least 1, and sets it before the base grant runs.
 */
using UnityEngine;

using Telnolor.Engine;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// 身體硬化, 增加角色防御
    /// </summary>
    public class HHInvBuff_Endurance : HHInv_BuffBase
    {
        [Newtonsoft.Json.JsonProperty]
        public float appliedRate;

        public float getApplideRate
        {
            get
            {
                return appliedRate * 0.01f;
            }
        }

        public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
        {
            if (thisTimedInventoryArchetype != null)
            {
                appliedRate = thisTimedInventoryArchetype.appliedValue;
            }

            // With an appliedValue of 0 this still gives 1, which adds 0.01 to each multiplier.
            appliedRate = Mathf.Max(1.0f, appliedRate);
            base.GivenTo(thisPawn, bDoNotActivate);
        }

        public override void AdjustTimedPower(NxGamePawn Pawn, bool bRemove)
        {
            base.AdjustTimedPower(Pawn, bRemove);
            HHGamePawn myHHGamePawn = Pawn as HHGamePawn;
            if (myHHGamePawn != null)
            {
                if (bRemove)
                {
                    // Both multipliers always move by the same amount, for example 0.3 for an
                    // appliedValue of 30.
                    myHHGamePawn.PhysicDefensePowerRateMultiplier -= getApplideRate;
                    myHHGamePawn.MagicDefensePowerRateMultiplier -= getApplideRate;
                }
                else
                {
                    myHHGamePawn.PhysicDefensePowerRateMultiplier += getApplideRate;
                    myHHGamePawn.MagicDefensePowerRateMultiplier += getApplideRate;
                }

                // Each multiplier is floored at 0 separately.
                myHHGamePawn.PhysicDefensePowerRateMultiplier = Mathf.Max(0, myHHGamePawn.PhysicDefensePowerRateMultiplier);
                myHHGamePawn.MagicDefensePowerRateMultiplier = Mathf.Max(0, myHHGamePawn.MagicDefensePowerRateMultiplier);
            }
        }
    }
}
