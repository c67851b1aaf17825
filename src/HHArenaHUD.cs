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
	/// right, slot 1 to 5. Once the match has begun it follows the game by itself: each time the
	/// squads' participant index moves on, the fighters of that slot slide in (each slot once); the
	/// backend arena HUD (HHArenaHUD_UI) gets the seconds left until the next fighter enters (0,
	/// the "start" sprite, when one enters; hidden when nobody is left to enter) and the two team
	/// scores whenever they change.
	/// </summary>
	public class HHArenaHUD : HHTeamHUD
	{
		public const string PortraitArenaAssetName = "GameHUD.TeamHUD.PortraitArenaPrefab";
		/// <summary>The rumble panel has five slots a side, numbered 1 to 5.</summary>
		public const byte MaxParticipantIndex = 5;

		protected HHPortraitArenaHelper _PortraitArenaPrefab;
		public HHPortraitArenaHelper PortraitArenaPrefab { get { return _PortraitArenaPrefab; } }

		bool bPortraitCreated;
		byte lastEnteredParticipantIndex;
		int lastEnterTimer = -1;
		bool bEnterTimerShown;
		int lastBlueScore = -1;
		int lastRedScore = -1;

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
		/// their slot enters.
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
		}

		/// <summary>
		/// Slides in the fighters of a slot (1 to 5) on both sides; a slot already entered, or one
		/// before it, is ignored, so each slot enters once.
		/// </summary>
		public void EnterRumblePawn(byte ParticipantIndex)
		{
			if (_PortraitArenaPrefab == null || ParticipantIndex < 1 || ParticipantIndex > MaxParticipantIndex || ParticipantIndex <= lastEnteredParticipantIndex)
				return;

			lastEnteredParticipantIndex = ParticipantIndex;
			_PortraitArenaPrefab.EnterRumblePawn(ParticipantIndex);
		}

		protected override void OnUpdate(float deltaTime)
		{
			base.OnUpdate(deltaTime);

			HHArenaGame game = WorldInfo != null ? WorldInfo.GameInfo as HHArenaGame : null;
			if (game == null || GRI == null || !GRI.bMatchHasBegun || GRI.bMatchIsOver)
				return;

			UpdateParticipants(game);
			UpdateEnterTimer(game);
			UpdateTeamScore(game);
		}

		void UpdateParticipants(HHArenaGame game)
		{
			if (!bPortraitCreated)
				return;

			byte index = System.Math.Max(CurrentParticipantIndexOf(game.teamBlue), CurrentParticipantIndexOf(game.teamRed));
			if (index > lastEnteredParticipantIndex)
			{
				bool bFirst = lastEnteredParticipantIndex == 0;
				EnterRumblePawn(index);
				// A fighter who comes in after the first shows the "start" sprite of the countdown.
				if (!bFirst)
				{
					HHArenaHUD_UI ui = HudController as HHArenaHUD_UI;
					if (ui != null)
					{
						ui.EnterTimer(0);
						lastEnterTimer = 0;
						bEnterTimerShown = true;
					}
				}
			}
		}

		void UpdateEnterTimer(HHArenaGame game)
		{
			HHArenaHUD_UI ui = HudController as HHArenaHUD_UI;
			HHArenaGameStateMachine stateMachine = game.GetComponent<HHArenaGameStateMachine>();
			if (ui == null || stateMachine == null)
				return;

			int maxCount = Mathf.Max(ParticipateMemberCountOf(game.teamBlue), ParticipateMemberCountOf(game.teamRed));
			bool bPending = lastEnteredParticipantIndex > 0 && lastEnteredParticipantIndex < maxCount;
			if (bPending)
			{
				int remained = Mathf.Clamp((int)Mathf.Ceil(stateMachine.participateCoolTimer), 0, 99);
				// The zero of an entry stays up until the next second is counted.
				if (remained > 0 && remained != lastEnterTimer)
				{
					ui.EnterTimer(remained);
					lastEnterTimer = remained;
					bEnterTimerShown = true;
				}
			}
			else if (bEnterTimerShown && lastEnterTimer != 0)
			{
				ui.HideEnterTimer();
				bEnterTimerShown = false;
				lastEnterTimer = -1;
			}
		}

		void UpdateTeamScore(HHArenaGame game)
		{
			HHArenaHUD_UI ui = HudController as HHArenaHUD_UI;
			if (ui == null || game.teamBlue == null || game.teamRed == null)
				return;

			int blue = (int)game.teamBlue.Score;
			int red = (int)game.teamRed.Score;
			if (blue != lastBlueScore || red != lastRedScore)
			{
				lastBlueScore = blue;
				lastRedScore = red;
				ui.UpdateTeamScore(blue, red);
			}
		}

		static NxAIController SquadMembersOf(HHArenaTeamInfo team)
		{
			return (team != null && team.Squads != null) ? team.Squads.SquadMembers : null;
		}

		static byte CurrentParticipantIndexOf(HHArenaTeamInfo team)
		{
			HHArenaSquadAI squad = (team != null) ? team.Squads as HHArenaSquadAI : null;
			return (squad != null) ? squad.currentParticipantIndex : (byte)0;
		}

		static int ParticipateMemberCountOf(HHArenaTeamInfo team)
		{
			return (team != null) ? team.ParticipateMemberCount() : 0;
		}
	}
}
