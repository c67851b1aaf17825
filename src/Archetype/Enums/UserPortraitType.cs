namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The UserPortraitType column of the portrait table: a portrait or a portrait border
	/// (the board around it).
	/// </summary>
	public enum UserPortraitType
	{
		Portrait = 0,
		PortraitBorder = 1,
		PORTRAIT_BOARD = PortraitBorder,
	}
}
