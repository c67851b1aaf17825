using Telnolor.Engine.Controller;
using Telnolor.Network;

namespace Telnolor.HiddenHeart.Message
{
    /// <summary>
    /// The team game's message (HHTeamGame.BroadcastGameMessage), its switch an
    /// HHControllerCommandProxy.EGameOperationType: the match's start plays the HUD's start banner,
    /// the boss's entrance its boss banner.
    /// </summary>
    public class HHGameMessage : HHLocalizedMessage
    {
        public override void ClientReceive(NxPlayerController P, int Switch, NxPlayerReplicationInfo RelatedPRI_1, NxPlayerReplicationInfo RelatedPRI_2, string OptionalObject)
        {
            HHTeamHUD HUD = P != null ? P.MyHUD as HHTeamHUD : null;
            if (HUD == null)
                return;

            switch ((HHControllerCommandProxy.EGameOperationType)Switch)
            {
                case HHControllerCommandProxy.EGameOperationType.MatchStarted:
                    HUD.GameStart();
                    break;
                case HHControllerCommandProxy.EGameOperationType.MatchInProgress_BossEnterance:
                    HUD.BossEmerge();
                    break;
            }
        }
    }
}
