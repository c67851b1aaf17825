namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The game mode of a match, shared with the server (the number is what the protocol and the
	/// stage table, cgt_StageInfo.MatchType, carry). The game's code names one mode in several
	/// ways; those names are aliases of one value, so that a squad set up under one name (the
	/// ready popups' EasyMatch, Cooperate, MT_Arena ...) is found under another (the games'
	/// MT_Scenario, ECOOPArena, Arena ...). HHNetworkPlayer keeps squads and expeditions under
	/// SCENARIO, COOP, ARENA and LADDER, and maps A1V1 and ENDLESS to SCENARIO, A2V2 and FREE_5v5
	/// to COOP. The scenes that only load a test level (Material ... White) have values of their own.
	/// </summary>
	public enum MatchType
	{
		NONE = 0,
		None = NONE,

		// Single-player stages (world map, ruin and wave stages go through the scenario ready popup;
		// the tutorial plays with the scenario squad).
		SCENARIO = 1,
		MT_Scenario = SCENARIO,
		SCENARIO_PLAY = SCENARIO,
		SCENARIO_EASY = SCENARIO,
		EasyMatch = SCENARIO,
		Single = SCENARIO,
		INDIVIDUAL = SCENARIO,
		SOLO_DUNGEON = SCENARIO,
		Normal = SCENARIO,
		normal = SCENARIO,
		Array = SCENARIO,
		HarmonyOfManyMmo = SCENARIO,
		Wave = SCENARIO,
		Tutorial = SCENARIO,

		// Co-operative skirmish against a raid boss.
		COOP = 2,
		ECOOPArena = COOP,
		Cooperate = COOP,
		COOP_EASY = COOP,
		COOP_DUNGEON = COOP,
		Multi = COOP,
		MultiDungeon = COOP,
		Adventure_COOP = COOP,

		// Player against player.
		ARENA = 3,
		MT_Arena = ARENA,
		Arena = ARENA,
		ArenaMatch = ARENA,
		DeathMatch = ARENA,

		LADDER = 4,
		A1V1 = 5,
		A2V2 = 6,
		ENDLESS = 7,
		FREE_5v5 = 8,
		Raid = 9,
		IntroduceRaid = 10,
		Adventure = 11,
		Tournament = 13,
		ResultCheck = 14,
		Ranking = 15,
		Practice = 16,
		FriendshipBattle = 17,
		PunitivePractice = 18,
		EliteMode = 19,

		// Test levels that HHEntryGame.GetLoadLevelIndex loads.
		Material = 100,
		Cloth = 101,
		Particle = 102,
		LightProbe = 103,
		AIScreen = 104,
		White = 105,
	}
}
