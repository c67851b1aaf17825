/*
 * Summoned AI pawn that reports itself as summoned. When its resources are released, it disposes
 * each timed inventory item and hands its pawn indicator and HP gauge back to the local team HUD,
 * then calls the base release.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.Pool;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart
{
    public class HHAISummonPawn : HHAIPawn
    {
        #region TelnolorFactory
        #endregion

        #region  Monobehaviour
        #endregion

        #region AI
        #endregion


        public HHAISummonPawn()
        {
        }

        #region SM
        #endregion

        #region Renderer
        #endregion



        //--------------------------------------->
        // virtuals
        //---------------------------------------<

        public override bool IsSummoned
        {
            get { return true; }
        }

        public override void ReleaseResources()
        {
            if (InvManager != null)
            {
                // Walks the list returned by GetInventorys through Next until null, skipping
                // entries whose Node is null.
                var timedInventorys = InvManager.GetInventorys<HHTimedInventory>();
                for (var iter = timedInventorys; null != iter; iter = iter.Next)
                {
                    if (null != iter.Node)
                    {
                        iter.Node.Dispose();
                    }
                }
            }

            // With no local player controller or team HUD, the indicator and gauge are not
            // released here and keep their references.
            HHTeamHUD teamHUD = HHNetworkPlayer.LocalPC != null ? HHNetworkPlayer.LocalPC.MyTeamHUD : null;
            if (teamHUD != null)
            {
                if (PawnIndicator != null)
                {
                    teamHUD.ReleasePawnIndicator(PawnIndicator);
                    // Nulled after release, so a second ReleaseResources call does not hand the
                    // same object back again.
                    PawnIndicator = null;
                }

                if (HpHudObject != null)
                {
                    teamHUD.ReleaseHPGauge(HpHudObject);
                    HpHudObject = null;
                }
            }


            base.ReleaseResources();
        }

    }

}
