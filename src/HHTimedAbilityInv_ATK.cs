/*
 * Timed ability that, when given, sets AttackPower to savedPlayerReplicationInfo's AttackPower
 * times amp. Only the give call of AdjustTimedPower acts, and it returns early when the pawn, its
 * replication info or the saved copy is missing.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHTimedAbilityInv_ATK
//===========================================================================
public class HHTimedAbilityInv_ATK : HHTimedAbilityInventory
{
    /// <summary>
    /// Multiplier on the saved stat; the default 1 copies the saved value unchanged.
    /// </summary>
    protected float amp = 1f;
    public HHTimedAbilityInv_ATK() : base()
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
                _myPRI.AttackPower = _SavedPRI.AttackPower * amp;
            }
        }
    }
}
}
