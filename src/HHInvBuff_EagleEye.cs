/*
 * Adds a percentage to a pawn's AdjustAccuracyRate while the buff is active and subtracts it on
 * removal. The percentage is copied from the archetype in GivenTo before the base grant runs.
 */
using UnityEngine;

using Telnolor.Engine;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// 鷹之眼的buff, 让单位提高命中的percent
    /// </summary>
    public class HHInvBuff_EagleEye : HHInv_BuffBase
    {
        [Newtonsoft.Json.JsonProperty]
        public float appliedRate;

        public float getApplideRate
        {
            get
            {
                // Converts percent to fraction, so an appliedValue of 10 adds 0.1.
                return appliedRate * 0.01f;
            }
        }

        public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
        {
            if (thisTimedInventoryArchetype != null)
            {
                appliedRate = thisTimedInventoryArchetype.appliedValue;
            }

            // Negative values are raised to 0, so this buff can add nothing but never lowers
            // accuracy.
            appliedRate = Mathf.Max(appliedRate, 0);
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
                    myHHGamePawn.AdjustAccuracyRate -= getApplideRate;
                }
                else
                {
                    myHHGamePawn.AdjustAccuracyRate += getApplideRate;
                }

                // The floor keeps the accuracy adjustment from dropping below zero after a
                // removal.
                myHHGamePawn.AdjustAccuracyRate = Mathf.Max(myHHGamePawn.AdjustAccuracyRate, 0);
            }
        }
    }
}
