using Telnolor.Network;

namespace Telnolor.HiddenHeart.Message
{
    /// <summary>
    /// The time left of a match with a time limit (HHGameReplicationInfo): its switch the seconds
    /// left. At 3, 2 and 1 minutes and 30 seconds the text is the EHHGameMessage's name as a key of
    /// the localized texts; the last ten seconds are shown as their count. The HUD shows the text.
    /// </summary>
    public class HHTimerMessage : HHLocalizedMessage
    {
        public override string GetString(int Switch, NxPlayerReplicationInfo RelatedPRI_1, NxPlayerReplicationInfo RelatedPRI_2, string OptionalObject)
        {
            string key = System.Enum.IsDefined(typeof(EHHGameMessage), Switch) ? ((EHHGameMessage)Switch).ToString() : Switch.ToString();
            return base.GetString(Switch, RelatedPRI_1, RelatedPRI_2, key);
        }
    }
}
