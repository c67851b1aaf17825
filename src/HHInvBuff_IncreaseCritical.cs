/*
 * Adds a percentage from the archetype to a pawn's AdjustCriticalRate while the buff is active and
 * takes it back on removal. GivenTo copies the value and floors it at 0 before the base grant
 * runs.
 */
using UnityEngine;

using Telnolor.Engine;

namespace Telnolor.HiddenHeart
{
    public class HHInvBuff_IncreaseCritical : HHInv_BuffBase
    {
        [Newtonsoft.Json.JsonProperty]
        public float appliedRate;   //单位增益的比率

        public float getApplideRate
        {
            get
            {
                // For example, an appliedRate of 20 yields 0.2.
                return appliedRate * 0.01f;
            }
        }

        public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
        {
            if (thisTimedInventoryArchetype != null)
            {
                appliedRate = thisTimedInventoryArchetype.appliedValue;
            }

            // Negative archetype values become 0, and the buff then has no effect.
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
                    myHHGamePawn.AdjustCriticalRate -= getApplideRate;
                }
                else
                {
                    // The critical adjustment is left unclamped after either change.
                    myHHGamePawn.AdjustCriticalRate += getApplideRate;
                }
            }
        }
    }
}
