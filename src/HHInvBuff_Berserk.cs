/*
 * Speeds up a pawn's movement and firing by half again while the buff is active and shows a
 * "_Berserk" skin. On removal it scales both rates back down and restores the default skin.
 * GivenTo makes sure the skin exists on myGamePawn before the base grant runs.
 */
using UnityEngine;

using Telnolor.Engine;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// 狂暴化的buff, 使單位的移動速度和攻速加快
    /// </summary>
    public class HHInvBuff_Berserk : HHInv_BuffBase
    {
        public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
        {
            if (myGamePawn != null && myGamePawn.spineAnimation != null)
            {
                // The skin is generated only when the animation lacks it, so later grants reuse
                // it.
                if (!myGamePawn.spineAnimation.HasReplaceableSkin("_Berserk"))
                {
                    myGamePawn.spineAnimation.GenerateReplaceableSkins("_Berserk");
                }
            }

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
                    // 0.66667 is roughly 1/1.5, so a grant then a removal takes a rate of 1.0 to
                    // 1.5 and back to about 1.0.
                    myHHGamePawn.SpeedRateMultiplier *= 0.66667f;
                    myHHGamePawn.FireRateMultiplier *= 0.66667f;
                    myHHGamePawn.spineAnimation.ResetToDefaultSkin();
                }
                else
                {
                    myHHGamePawn.SpeedRateMultiplier *= 1.5f;
                    myHHGamePawn.FireRateMultiplier *= 1.5f;
                    myHHGamePawn.spineAnimation.SetReplaceableSkin("_Berserk");
                }
            }
        }
    }
}
