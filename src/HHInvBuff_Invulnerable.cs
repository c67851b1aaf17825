/*
 * Marks a pawn invulnerable while the buff is active and clears the flag on removal. Granting the
 * buff also disposes an HHInvDebuff_Stunned the pawn carries.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// 霸体王, 使单位进入免疫的状态
    /// </summary>
    public class HHInvBuff_Invulnerable : HHInv_BuffBase
    {
        public override void AdjustTimedPower(NxGamePawn Pawn, bool bRemove)
        {
            base.AdjustTimedPower(Pawn, bRemove);
            HHGamePawn myHHGamePawn = Pawn as HHGamePawn;
            if (myHHGamePawn != null)
            {
                if (bRemove)
                {
                    // Removal sets the flag to false outright rather than restoring any earlier
                    // value.
                    myHHGamePawn.bIsInvulnerable = false;
                }
                else
                {
                    myHHGamePawn.bIsInvulnerable = true;

                    if (myHHGamePawn.InvManager != null)
                    {
                        //让角色站起来
                        HHInvDebuff_Stunned Stunned = Pawn.InvManager.FindInventoryType<HHInvDebuff_Stunned>(false);
                        // Only the single instance returned by the lookup is disposed.
                        if (Stunned != null)
                        {
                            Stunned.Dispose();
                        }
                    }
                }
            }
        }
    }
}
