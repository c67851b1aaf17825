namespace Telnolor.HiddenHeart.GameHUD
{
	/// <summary>
	/// Where a screen prefab is anchored on the HUD root (HHGameHUDControllerBase.AlignPosition);
	/// CENTER, the default, adds no offset.
	/// </summary>
	public enum ALIGN_TYPE
	{
		CENTER = 0,
		TOP,
		BOTTOM,
		LEFT,
		RIGHT,
		LEFT_TOP,
		RIGHT_TOP,
		LEFT_BOTTOM,
		RIGHT_BOTTOM,
	}
}
