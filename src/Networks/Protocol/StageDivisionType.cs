namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// How a stage is played (cgt_StageInfo.StageDivision): 1 a plain stage, 2 a stronghold with a
	/// clear grade (StageDivision.GAMBIT), 3 the endless map whose squad is registered by itself.
	/// </summary>
	public enum StageDivisionType
	{
		None = 0,
		Common = 1,
		Stronghold = 2,
		InfinityMap = 3,
	}

	/// <summary>The stage divisions by their server names; GAMBIT is StageDivisionType.Stronghold.</summary>
	public enum StageDivision
	{
		GAMBIT = (int)StageDivisionType.Stronghold,
	}
}
