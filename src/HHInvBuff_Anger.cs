/*
 * Raises a pawn's attack multiplier by a percentage taken from the buff's archetype while the buff
 * is active, and takes the same amount off when it ends. GivenTo fixes the percentage before it
 * hands control to the base class. AdjustTimedPower then applies or removes that percentage on the
 * HHGamePawn.
 */
using UnityEngine;

using Telnolor.Engine;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// 大怒吼的buff, 让单位攻击增加
    /// </summary>
    public class HHInvBuff_Anger : HHInv_BuffBase
    {
        [Newtonsoft.Json.JsonProperty]
        public float appliedRate;   //单位增益的比率

        /// <summary>
        /// Converts the stored percentage to a fraction, so an appliedRate of 25 becomes 0.25.
        /// </summary>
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

            // Values below 1 are raised to 1, so the buff always adds at least 0.01.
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
                    myHHGamePawn.AttackPowerRateMultiplier -= getApplideRate;
                }
                else
                {
                    myHHGamePawn.AttackPowerRateMultiplier += getApplideRate;
                }

                // The floor keeps the multiplier from going negative after a removal.
                myHHGamePawn.AttackPowerRateMultiplier = Mathf.Max(0, myHHGamePawn.AttackPowerRateMultiplier);
            }
        }
    }
}
