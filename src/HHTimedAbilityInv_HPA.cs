/*
 * Timed ability that raises AbsorbHealthRate by stat times 0.00001 while held. On give, the rate
 * is rebuilt from the saved copy plus the bonus, or the bonus is added to the current rate when
 * there is no saved copy; on removal the bonus is subtracted. An offered item whose type equals
 * cachedType is refused, while other HHTimedAbilityInv_HPA items have their stat merged into this
 * one and are allowed through.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHTimedAbilityInv_HPA
//===========================================================================
public class HHTimedAbilityInv_HPA : HHTimedAbilityInventory
{
    /// <summary>
    /// Scaled by 0.00001, so a stat of 5000 adds 0.05 to the rate.
    /// </summary>
    protected int stat;
    public HHTimedAbilityInv_HPA() : base()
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
            // Subtracts the whole accumulated stat, including any amount merged in through
            // DenyPickupQuery.
            _myPRI.AbsorbHealthRate -= (stat * 0.00001f);
        } else {
            var _SavedPRI = _myPRI.savedPlayerReplicationInfo;
            if (_SavedPRI != null) {
                _myPRI.AbsorbHealthRate = _SavedPRI.AbsorbHealthRate + (stat * 0.00001f);
            } else {
                _myPRI.AbsorbHealthRate += (stat * 0.00001f);
            }
        }
    }

    public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
    {
        if(InventoryItem.GetType() == cachedType) {
            // Refused outright without merging; the merge below applies only to other items
            // castable to HHTimedAbilityInv_HPA.
            return true;
        }

        var _myPRI = this.Instigator.PlayerReplicationInfo as HHPlayerReplicationInfo;
        if (_myPRI != null) {
            var _HPAInventory = InventoryItem as HHTimedAbilityInv_HPA;
            if(_HPAInventory != null) {
                _myPRI.AbsorbHealthRate += (_HPAInventory.stat * 0.00001f);
                // Both the live rate and stat grow by the same amount, so the later subtraction on
                // removal matches what was added.
                stat += (_HPAInventory.stat);
            }
        }
        return false;
    }
}
}
