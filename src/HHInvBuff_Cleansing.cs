/*
 * Acts as a one-shot item: on grant it walks the pawn's debuff inventory and disposes each debuff
 * whose DefualtTimeRemaining is above zero, then disposes itself.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// 解除負面状态
    /// </summary>
    public class HHInvBuff_Cleansing : HHTimedInventory
    {
        public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
        {
            base.GivenTo(thisPawn, bDoNotActivate);

            if (thisPawn != null && thisPawn.InvManager != null)
            {
                NxLinkedList<HHInv_DebuffBase> listHHInv_DebuffBases = thisPawn.InvManager.GetInventorys<HHInv_DebuffBase>();
                for (NxLinkedList<HHInv_DebuffBase> walkingList = listHHInv_DebuffBases; walkingList != null; walkingList = walkingList.Next)
                {
                    // Debuffs with a zero or negative DefualtTimeRemaining are left in place.
                    if (walkingList.Node != null && walkingList.Node.DefualtTimeRemaining > 0)
                    {
                        walkingList.Node.Dispose();
                    }
                }
            }

            // Disposing itself here means the cleansing never stays in the inventory as a timed
            // effect.
            Dispose();
        }
    }
}
