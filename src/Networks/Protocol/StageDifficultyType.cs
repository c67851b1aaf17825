namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// A stage's difficulty (cgt_StageInfo.GameDifficulty): Normal 1, Hard 2 and the third one,
	/// which the world map calls Master and the ready popup Hell.
	/// </summary>
	public enum StageDifficultyType
	{
		None = 0,
		Normal = 1,
		Hard = 2,
		Hell = 3,
		Master = Hell,
	}
}
