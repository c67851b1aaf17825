/*
 * Timed ability that, when given, sets MovementSpeed from the saved copy's _MovementSpeed times
 * amp. Only the give call of AdjustTimedPower changes anything, and it returns early without a
 * pawn, replication info or saved copy.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHTimedAbilityInv_MSPD
//===========================================================================
public class HHTimedAbilityInv_MSPD : HHTimedAbilityInventory
{
    /// <summary>
    /// Multiplier on the saved speed; the default 1 restores it exactly.
    /// </summary>
    protected float amp = 1f;

    public HHTimedAbilityInv_MSPD() : base()
    {
    }

    public override void AdjustTimedPower(HHGamePawn Pawn, bool bRemove)
    {
        if (Pawn == null) {
            return;
        }

        var _myPRI = Pawn.myPRI;
        if (_myPRI == null) {
            return;
        }

        if (bRemove) {
        } else {
            var _SavedPRI = _myPRI.savedPlayerReplicationInfo;
            if (_SavedPRI != null) {
                _myPRI.MovementSpeed = _SavedPRI._MovementSpeed * amp;
            }
        }
    }
}
}
