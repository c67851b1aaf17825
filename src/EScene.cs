namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The game's scenes by build index, as HHEntryGame.GetLoadLevelIndex loads them: Entry is the
	/// entry level (build index 1, after the boot level 0), Frontend the lobby's
	/// (ELVL_FRONTEND, LEVEL.FRONTEND); the Load* scenes follow in order and hold the game of each mode, which the
	/// GameClass option chooses: LoadMaterial the tutorial (TutorialGame), LoadCloth the scenario
	/// (ScenarioGame), LoadParticle co-op (COOPGame, COOPSkirmishGame), LoadLightProbe the ruin
	/// (RuinGame), LoadAIScreen the arena (ArenaGame), LoadWhite WarriorsGame, LoadWaveDefense the wave
	/// defense (WaveGame).
	/// </summary>
	public enum EScene
	{
		Entry = 1,
		Frontend = 2,
		LoadMaterial = 3,
		LoadCloth = 4,
		LoadParticle = 5,
		LoadLightProbe = 6,
		LoadAIScreen = 7,
		LoadWhite = 8,
		LoadWaveDefense = 9,
	}
}
