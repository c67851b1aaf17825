using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.Network;

namespace Telnolor.HiddenHeart.Message
{
    /// <summary>
    /// The arena's bell (HHArenaGameStateMachine): its switch the seconds left until the next
    /// fighters enter, 0 when they enter (its text then the participant index that entered; the
    /// first message of the match brings in index 1 with the whole period), -1 when nobody is left to
    /// enter. The arena HUD slides in the fighters of that index and shows the countdown.
    /// </summary>
    public class HHRumbleBellMessage : HHLocalizedMessage
    {
        public override void ClientReceive(NxPlayerController P, int Switch, NxPlayerReplicationInfo RelatedPRI_1, NxPlayerReplicationInfo RelatedPRI_2, string OptionalObject)
        {
            HHArenaHUD HUD = P != null ? P.MyHUD as HHArenaHUD : null;
            if (HUD == null)
                return;

            if (Switch < 0)
            {
                HUD.HideEnterTimer();
                return;
            }

            if (!string.IsNullOrEmpty(OptionalObject))
                HUD.EnterRumblePawn((byte)OptionalObject.ToIntegerEx());
            HUD.EnterTimer(Switch);
        }
    }
}
