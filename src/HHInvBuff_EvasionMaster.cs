/*
 * Adds a percentage from the archetype to a pawn's AdjustEvasionRate while the buff is active and
 * subtracts it on removal. GivenTo copies the percentage and floors it at 0 before the base grant
 * runs.
 */
using UnityEngine;

using Telnolor.Engine;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// 閃避大师, 提高单位闪避
    /// </summary>
    public class HHInvBuff_EvasionMaster : HHInv_BuffBase
    {
        [Newtonsoft.Json.JsonProperty]
        public float appliedRate;

        public float getApplideRate
        {
            get
            {
                // For example, an appliedRate of 15 gives 0.15.
                return appliedRate * 0.01f;
            }
        }

        public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
        {
            if (thisTimedInventoryArchetype != null)
            {
                appliedRate = thisTimedInventoryArchetype.appliedValue;
            }

            appliedRate = Mathf.Max(appliedRate, 0);
            base.GivenTo(thisPawn, bDoNotActivate);
        }

        public override void AdjustTimedPower(NxGamePawn Pawn, bool bRemove)
        {
            base.AdjustTimedPower(Pawn, bRemove);
            HHGamePawn myHHGamePawn = Pawn as HHGamePawn;
            if (myHHGamePawn != null)
            {
                // Removal uses the current appliedRate, so the rate must be unchanged since the
                // grant for the two changes to cancel.
                if (bRemove)
                {
                    myHHGamePawn.AdjustEvasionRate -= getApplideRate;
                }
                else
                {
                    // Unlike the accuracy, attack and defense buffs, the result is not clamped
                    // after the change.
                    myHHGamePawn.AdjustEvasionRate += getApplideRate;
                }
            }
        }
    }
}
