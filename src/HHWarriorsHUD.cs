using UnityEngine;

namespace Telnolor.HiddenHeart
{
    // HHWarriorsHUD
    public class HHWarriorsHUD : HHTeamHUD
    {
    }
}
