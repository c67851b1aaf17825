/*
 * A backend HUD that reports the Array match type to its base.
 */
namespace Telnolor.HiddenHeart.GameHUD.Backend
{
    public class HHScenarioHUD : HHBackendHudBase
    {
        protected override MatchType CurrentMatchType { get { return MatchType.Array; } }
    }
}
