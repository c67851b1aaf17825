/*
 * Timed ability that does nothing when given and acts only on removal. A pawn that is being
 * deleted or has no health left has its replication info reset and both health values zeroed. A
 * living pawn is handed to the team game to undo its metamorphosis.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
//===========================================================================
// HHMetamorphosisInventory
//===========================================================================
public class HHMetamorphosisInventory : HHTimedAbilityInventory
{
    public HHMetamorphosisInventory() : base()
    {
    }

    public override void AdjustTimedPower(HHGamePawn Pawn, bool bRemove)
    {
        if (bRemove) {
            // A dead or deleted pawn is not reverted; its family info is reset, it is restored,
            // and both health fields are zeroed so the player reads as dead.
            if (Pawn.bDeleteMe || (Pawn.Health <= 0)) {
                var _myPRI = Pawn.PlayerReplicationInfo as HHPlayerReplicationInfo;
                if (_myPRI != null) {
                    _myPRI.ResetFamilyInfo();
                    _myPRI.Restore();
                    _myPRI.HealthPoint = 0;
                    _myPRI.Health = 0;
                }
            } else if (!Pawn.bDeleteMe && (Pawn.Health > 0)) {
                // Reverting only happens under an HHTeamGame; other game types skip it.
                if (WorldInfo.GameInfo as HHTeamGame != null) {
                    (WorldInfo.GameInfo as HHTeamGame).RevertMetamorphosis(Pawn);
                }
            }
        }
    }
}
}
