namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// What a crest item is: a crest piece that goes into the frame, or a gem (enchant material
	/// that goes into no frame). The CrestItemType column of the crest table.
	/// </summary>
	public enum CrestItemType
	{
		None = 0,
		Crest = 1,
		Gem = 2,
	}
}
