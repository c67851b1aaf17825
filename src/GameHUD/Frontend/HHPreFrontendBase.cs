namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	/// <summary>
	/// Base of the pre-frontend screens (logo, login, gate, notice, asset patch), which run under
	/// the entry level's HHPreFrontendController.
	/// </summary>
	public class HHPreFrontendBase : HHHUDBase
	{
		/// <summary>
		/// The HUD controller as the pre-frontend controller; null until it exists (the asset
		/// patcher waits for it) and under any other controller.
		/// </summary>
		protected HHPreFrontendController PreFrontend
		{
			get { return HudCtrl as HHPreFrontendController; }
		}
	}
}
