/*
 * Timed ability that raises HealthRecoveryRatePerSec by stat times 0.00001 while held. On give,
 * the rate is set from the saved copy's AutoHealingRatePerSec plus the bonus, or the bonus is
 * added to the current rate when there is no saved copy; on removal the bonus is subtracted. An
 * offered item whose type equals cachedType is refused, while other HHTimedAbilityInv_HPR items
 * have their stat merged in and the pickup is allowed.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHTimedAbilityInv_HPR
//===========================================================================
public class HHTimedAbilityInv_HPR : HHTimedAbilityInventory
{
    /// <summary>
    /// Scaled by 0.00001, so a stat of 2000 adds 0.02 per second.
    /// </summary>
    protected int stat;
    public HHTimedAbilityInv_HPR() : base()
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
            // Removes the full accumulated bonus, merged stats included.
            _myPRI.HealthRecoveryRatePerSec -= (stat * 0.00001f);
        } else {
            var _SavedPRI = _myPRI.savedPlayerReplicationInfo;
            if (_SavedPRI != null) {
                _myPRI.HealthRecoveryRatePerSec = _SavedPRI.AutoHealingRatePerSec + (stat * 0.00001f);
            } else {
                _myPRI.HealthRecoveryRatePerSec += (stat * 0.00001f);
            }
        }
    }

    public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
    {
        if(InventoryItem.GetType() == cachedType) {
            // Refused without merging; only other items castable to HHTimedAbilityInv_HPR reach
            // the merge below.
            return true;
        }

        var _myPRI = this.Instigator.PlayerReplicationInfo as HHPlayerReplicationInfo;
        if (_myPRI != null) {
            var _HPRInventory = InventoryItem as HHTimedAbilityInv_HPR;
            if(_HPRInventory != null) {
                _myPRI.HealthRecoveryRatePerSec += (_HPRInventory.stat * 0.00001f);
                // The rate and stat rise together, keeping the removal subtraction equal to the
                // total added.
                stat += (_HPRInventory.stat);
            }
        }
        return false;
    }
}
}
