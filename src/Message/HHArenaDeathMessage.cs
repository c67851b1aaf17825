using Telnolor.Network;

namespace Telnolor.HiddenHeart.Message
{
    /// <summary>
    /// A fighter of the arena fell (NxGameInfo.Killed): the HUD shows the fighter who scored it and
    /// the fallen one ("Killer > Victim", by their names); a fall that nobody scored shows nothing.
    /// </summary>
    public class HHArenaDeathMessage : HHLocalizedMessage
    {
        public override string GetString(int Switch, NxPlayerReplicationInfo RelatedPRI_1, NxPlayerReplicationInfo RelatedPRI_2, string OptionalObject)
        {
            if (RelatedPRI_1 == null || RelatedPRI_2 == null || RelatedPRI_1 == RelatedPRI_2)
                return string.Empty;
            return string.Format("{0} > {1}", RelatedPRI_1.PlayerName, RelatedPRI_2.PlayerName);
        }
    }
}
