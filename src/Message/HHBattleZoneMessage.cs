using Telnolor.Engine.Controller;
using Telnolor.Network;

namespace Telnolor.HiddenHeart.Message
{
    /// <summary>
    /// The battle zones' message (HHTeamGame.BroadcastBattleZoneMessage): its switch an
    /// HHControllerCommandProxy.EBattlezoneOperationType, its text the zone index and count packed
    /// as (index &lt;&lt; 16) | count. A cleared zone shows the HUD's "go" sign and lights the way on
    /// the minimap; arriving in the next zone hides the sign and moves the minimap on. The wave
    /// message (BroadcastWaveMessage) comes with no text and the wave and wave count packed in
    /// its switch; the HUD shows them.
    /// </summary>
    public class HHBattleZoneMessage : HHLocalizedMessage
    {
        public override void ClientReceive(NxPlayerController P, int Switch, NxPlayerReplicationInfo RelatedPRI_1, NxPlayerReplicationInfo RelatedPRI_2, string OptionalObject)
        {
            HHTeamHUD HUD = P != null ? P.MyHUD as HHTeamHUD : null;
            if (HUD == null)
                return;

            if (string.IsNullOrEmpty(OptionalObject))
            {
                HUD.UpdateWave(Switch >> 16, Switch & 0xFFFF);
                return;
            }

            switch ((HHControllerCommandProxy.EBattlezoneOperationType)Switch)
            {
                case HHControllerCommandProxy.EBattlezoneOperationType.End:
                    HUD.NextBattleZone(true);
                    break;
                case HHControllerCommandProxy.EBattlezoneOperationType.ZoneMoved:
                    HUD.NextBattleZone(false);
                    break;
            }
        }
    }
}
