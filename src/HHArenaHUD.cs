using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.HiddenHeart.CameraExtend;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Backend;
using Telnolor.HiddenHeart.HUD;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The arena (rumble) HUD: instead of the three squad portraits it shows the rumble panel
	/// (HHPortraitArenaHelper) with the player's fighters on the left and the opponent's on the
	/// right, slot 1 to 5. The game's messages drive it: the rumble bell (HHRumbleBellMessage) slides
	/// in the fighters of a participant index (each index once) and gives the backend arena HUD
	/// (HHArenaHUD_UI) the seconds left until the next fighters enter (0, the "start" sprite, when
	/// they enter; hidden when nobody is left to enter); the arena's game message
	/// (HHArenaGameMessage) gives it the two team scores after each kill.
	/// </summary>
	public class HHArenaHUD : HHTeamHUD
	{
		public const string PortraitArenaAssetName = "GameHUD.TeamHUD.PortraitArenaPrefab";
		/// <summary>The rumble panel has five slots a side, numbered 1 to 5.</summary>
		public const byte MaxParticipantIndex = 5;

		protected HHPortraitArenaHelper _PortraitArenaPrefab;
		public HHPortraitArenaHelper PortraitArenaPrefab { get { return _PortraitArenaPrefab; } }

		byte lastEnteredParticipantIndex;
		/// <summary>A participant index that entered before the fighters had their slots (the match's first bell).</summary>
		byte pendingParticipantIndex;
		bool bPortraitCreated;

		protected override string[] GameHudAssets()
		{
			return new string[] {
				PortraitArenaAssetName,
			};
		}

		protected override void CreateHUDPortraitAsset()
		{
			// The arena has no single squad portraits (PortraitPlayers stays null), only the panel.
			HHGameHUDAssetManager mgr = NxMonoSingleton<HHGameHUDAssetManager>.instance;
			GameObject asset = mgr.asset(PortraitArenaAssetName);
			if (asset != null)
			{
				GameObject go = Instantiate(asset, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
				go.SetActive(true);
				_PortraitArenaPrefab = go.GetComponent<HHPortraitArenaHelper>();
				if (_PortraitArenaPrefab != null)
					_PortraitArenaPrefab.Init(GRI, HHCamera.instance.UICamera);
			}
		}

		/// <summary>
		/// Gives every fighter of both teams its slot of the panel; they stay out of view until
		/// their slot enters; an index that entered before this enters now.
		/// </summary>
		public override void CreatePlayerPortrait()
		{
			HHArenaGame game = WorldInfo.GameInfo as HHArenaGame;
			if (_PortraitArenaPrefab == null || game == null)
				return;

			HHGameHUDHelper itemInforHelper = NxSingleton<HHGameHUDHelper>.instance;
			HHGameHUDAssetManager mgr = NxMonoSingleton<HHGameHUDAssetManager>.instance;
			HHSpriteAssets GradeSpriteAssets = mgr.asset<HHSpriteAssets>("GameHUD.TeamHUD.GradeSpriteAssets");

			// Blue is always the local player's team (team 0), red the opponent.
			for (NxAIController pc = SquadMembersOf(game.teamBlue); pc != null; pc = pc.NextSquadMember)
			{
				HHAIPlayerController aiPC = pc as HHAIPlayerController;
				int slot = (aiPC != null) ? aiPC.GetSlotIndex() : 0;
				if (slot < 1 || slot > MaxParticipantIndex)
					continue;
				_PortraitArenaPrefab.Add(slot - 1, itemInforHelper.GetTexture(HHGameHUDHelper.GetPortraitPath(aiPC.GetCID())), aiPC, GradeSpriteAssets);
			}

			for (NxAIController pc = SquadMembersOf(game.teamRed); pc != null; pc = pc.NextSquadMember)
			{
				HHAIPlayerController aiPC = pc as HHAIPlayerController;
				int slot = (aiPC != null) ? aiPC.GetSlotIndex() : 0;
				if (slot < 1 || slot > MaxParticipantIndex)
					continue;
				_PortraitArenaPrefab.AddOpponent(slot - 1, itemInforHelper.GetTexture(HHGameHUDHelper.GetPortraitPath(aiPC.GetCID())), aiPC, GradeSpriteAssets);
			}

			lastEnteredParticipantIndex = 0;
			bPortraitCreated = true;
			if (pendingParticipantIndex > 0)
				EnterRumblePawn(pendingParticipantIndex);
		}

		/// <summary>
		/// Slides in the fighters of a slot (1 to 5) on both sides; a slot already entered, or one
		/// before it, is ignored, so each slot enters once.
		/// </summary>
		public void EnterRumblePawn(byte ParticipantIndex)
		{
			if (_PortraitArenaPrefab == null || ParticipantIndex < 1 || ParticipantIndex > MaxParticipantIndex || ParticipantIndex <= lastEnteredParticipantIndex)
				return;
			if (!bPortraitCreated)
			{
				pendingParticipantIndex = ParticipantIndex;
				return;
			}

			lastEnteredParticipantIndex = ParticipantIndex;
			_PortraitArenaPrefab.EnterRumblePawn(ParticipantIndex);
		}

		/// <summary>The backend arena HUD shows the seconds left until the next fighters enter (0: the "start" sprite).</summary>
		public void EnterTimer(int remainedTime)
		{
			HHArenaHUD_UI ui = HudController as HHArenaHUD_UI;
			if (ui != null)
				ui.EnterTimer(remainedTime);
		}

		/// <summary>The entry countdown is hidden: nobody is left to enter, or the match is over.</summary>
		public void HideEnterTimer()
		{
			HHArenaHUD_UI ui = HudController as HHArenaHUD_UI;
			if (ui != null)
				ui.HideEnterTimer();
		}

		/// <summary>The score board shows the two teams' scores (blue: the player's team).</summary>
		public void UpdateTeamScore(int BlueTeamScore, int RedTeamScore)
		{
			HHArenaHUD_UI ui = HudController as HHArenaHUD_UI;
			if (ui != null)
				ui.UpdateTeamScore(BlueTeamScore, RedTeamScore);
		}

		static NxAIController SquadMembersOf(HHArenaTeamInfo team)
		{
			return (team != null && team.Squads != null) ? team.Squads.SquadMembers : null;
		}
	}
}
