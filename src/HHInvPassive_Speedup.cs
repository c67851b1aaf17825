/*
 * Sets the pawn's SpeedUpRate to the item's appliedValue while it is held, and resets it to 0 on
 * removal. When another item whose type equals cachedType is offered, its value is added to this
 * one and the pickup is denied, so repeated pickups merge into a single item.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHInvPassive_Speedup
//===========================================================================
public class HHInvPassive_Speedup : HHPassiveInventory
{
    public HHInvPassive_Speedup() : base()
    {
    }

    public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
    {
        base.GivenTo(thisPawn, bDoNotActivate);

        // Assigns rather than adds, so the pawn's rate always equals this item's current total.
        myGamePawn.SpeedUpRate = appliedValue;
    }

    public override void ItemRemovedFromInvManager()
    {
        myGamePawn.SpeedUpRate = 0f;

        base.ItemRemovedFromInvManager();
    }

    public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
    {
        if(InventoryItem.GetType() == cachedType) {
            // Example: 0.1 held plus 0.2 offered gives 0.3, which is pushed straight to the pawn.
            appliedValue = appliedValue + (InventoryItem as HHPassiveInventory).appliedValue;
            myGamePawn.SpeedUpRate = appliedValue;
            // Denying the pickup keeps one item, whose value now includes the offered one.
            return true;
        }
        return false;
    }
}
}
