namespace Telnolor.HiddenHeart.GameHUD
{
	/// <summary>
	/// The screens of the HUD. The order is relied on: values below 6 are the pre-frontend screens
	/// (switched inside the entry HUD), values below MAIN take their prefabs from the entry set,
	/// the idle and session checks apply after MAP, a lobby button opens only screens after EXIT,
	/// and GAME and after are the in-game HUDs. NONE (0) means no pending change.
	/// </summary>
	public enum GAMEHUD_SCENE
	{
		NONE = 0,

		// pre-frontend (entry level)
		LOGO,
		LOGIN,
		GATE,
		NOTICE,
		PATCH,

		// frontend level
		FRONTEND,
		MAP,
		EXIT,
		LOBBY,
		WORLD_MAP,
		ADVENTURE,
		SHOP,
		GACHA_SHOP,
		ARENA_SHOP,
		ARENA_READY,
		INVENTORY,
		SQUAD_MANAGEMENT,
		FRIEND_MANAGEMENT,
		REFINERY,
		MISSION_ROOM,
		MESSAGE_BOX,
		COOP_LIST,

		// game levels (team set)
		MAIN,
		GAME,
		SCENARIO_HUD,
		COOP_HUD,
		ARENA_HUD,
		INGAME_RESULT,
	}
}
