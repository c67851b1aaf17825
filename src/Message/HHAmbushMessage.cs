/*
 * When the receiving controller's HUD is an HHTeamHUD, client-side receipt triggers its ambush
 * display; other HUDs and null controllers are ignored.
 */
using Telnolor.Engine.Controller;
using Telnolor.Engine.NxHUD;
using Telnolor.Network;
using UnityEngine;

namespace Telnolor.HiddenHeart.Message
{
    public class HHAmbushMessage : HHLocalizedMessage
    {
        public override void ClientReceive(NxPlayerController P, int Switch, NxPlayerReplicationInfo RelatedPRI_1, NxPlayerReplicationInfo RelatedPRI_2, string OptionalObject)
        {
            if (P != null && P.MyHUD as HHTeamHUD != null)
                (P.MyHUD as HHTeamHUD).ShowAmbushEvent();
        }
    }
}
