/*
 * Gold variant of the treasure box, adding nothing to HHTreasureBoxInventory. Its distinct runtime
 * type is what the dropped pickup records as InventoryClass.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;
using Telnolor.HiddenHeart.HUD;
using Telnolor.HiddenHeart.Level;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHTreasureBoxInv_Gold
//===========================================================================
public class HHTreasureBoxInv_Gold : HHTreasureBoxInventory
{
    public HHTreasureBoxInv_Gold() : base()
    {
    }
}
}
