namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>
	/// Base of the frontend's popups (a frontend part shown over a screen). Each popup registers
	/// itself in the frontend controller's OpenedPopupList and takes itself out when destroyed;
	/// what they share otherwise is what HHFrontendBase gives, so the base adds nothing.
	/// </summary>
	public class HHPopupBase : HHFrontendBase
	{
	}
}
