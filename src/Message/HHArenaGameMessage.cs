using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.Network;

namespace Telnolor.HiddenHeart.Message
{
    /// <summary>
    /// The arena's game message (HHArenaGame): a kill scored by team 0 or 1 is 4 or 5 (6 or 7 when it
    /// broke a tie), its text the two team scores packed as (score0 &lt;&lt; 16) | score1, which the arena
    /// HUD's score board shows; 2 and 3 are the match won and lost, which end the entry countdown. The
    /// team game's other switches (the start banner) are HHGameMessage's.
    /// </summary>
    public class HHArenaGameMessage : HHGameMessage
    {
        public override void ClientReceive(NxPlayerController P, int Switch, NxPlayerReplicationInfo RelatedPRI_1, NxPlayerReplicationInfo RelatedPRI_2, string OptionalObject)
        {
            HHArenaHUD HUD = P != null ? P.MyHUD as HHArenaHUD : null;
            if (HUD == null)
                return;

            switch (Switch)
            {
                case 2:
                case 3:
                    HUD.HideEnterTimer();
                    break;
                case 4:
                case 5:
                case 6:
                case 7:
                    int scores = OptionalObject.ToIntegerEx();
                    HUD.UpdateTeamScore(scores >> 16, scores & 0xFFFF);
                    break;
                default:
                    base.ClientReceive(P, Switch, RelatedPRI_1, RelatedPRI_2, OptionalObject);
                    break;
            }
        }
    }
}
