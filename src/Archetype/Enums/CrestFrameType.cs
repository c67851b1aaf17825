namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The crest frame of a character (OwnedCharInfo.CrestFrameType, 1 to 5): how many cells its
	/// grid has. HHCrestFrameObject.GetFrameSize gives the columns and rows of each.
	/// </summary>
	public enum CrestFrameType
	{
		None = 0,
		Frame01 = 1,
		Frame02 = 2,
		Frame03 = 3,
		Frame04 = 4,
		Frame05 = 5,
	}
}
