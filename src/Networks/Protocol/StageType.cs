namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The kind of a stage (cgt_StageInfo.StageType, the StageType fields of the protocol). The
	/// world map's themes are Normal (theme 1) to Theme10, in order; HHWorldMapScene opens the
	/// theme of the current stage when it lies in that range.
	/// </summary>
	public enum StageType
	{
		STT_None = 0,
		Normal = 1,
		Theme2 = 2,
		Theme3 = 3,
		Theme4 = 4,
		Theme5 = 5,
		Theme6 = 6,
		Theme7 = 7,
		Theme8 = 8,
		Theme9 = 9,
		Theme10 = 10,
		ExpeditionMap = 11,
		RUIN = 12,
		ST_Arena = 13,
		Unknown = 255,
	}
}
