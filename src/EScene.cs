namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The game's scenes by build index, as HHEntryGame.GetLoadLevelIndex loads them: Entry is the
	/// first scene (build index 0, NxWorldInfo.GameLevel.ELVL_BOOT), Frontend the lobby's
	/// (ELVL_FRONTEND); the Load* scenes follow in order and hold the game of each mode, which the
	/// GameClass option chooses: LoadMaterial the tutorial (TutorialGame), LoadCloth the scenario
	/// (ScenarioGame), LoadParticle co-op (COOPGame, COOPSkirmishGame), LoadLightProbe the ruin
	/// (RuinGame), LoadAIScreen the arena (ArenaGame), LoadWhite WarriorsGame.
	/// </summary>
	public enum EScene
	{
		Entry = 0,
		Frontend = 1,
		LoadMaterial = 2,
		LoadCloth = 3,
		LoadParticle = 4,
		LoadLightProbe = 5,
		LoadAIScreen = 6,
		LoadWhite = 7,
	}
}
