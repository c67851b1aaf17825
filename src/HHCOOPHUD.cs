/*
 * Builds the cooperative-mode team HUD on top of HHTeamHUD. It hides friendly health bars and,
 * after the base assets are created, adds an auto-skill button and a pause button.
 * CreatePlayerPortrait fills the shared PortraitPlayers slots for the local player's squad and
 * places them in one of three fixed bottom-row layouts. It then builds a separate portrait box for
 * teams two and three whenever that team has squads. HUDEnabled_AliancePawn later slides only
 * those two boxes in or out, so it has nothing to move until CreatePlayerPortrait has run.
 */
using UnityEngine;
using System;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine;



using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.HUD;
using Telnolor.HiddenHeart.CameraExtend;

namespace Telnolor.HiddenHeart
{
  public class HHCOOPHUD : HHTeamHUD
  {
    /// <summary>
    /// Box listing team two's squad. It stays null unless team two has squads and its prefab asset
    /// is found, and HUDEnabled_AliancePawn checks for that.
    /// </summary>
    private HHPortraitBoxHelper Portrait2P_BoxPrefab = null;
    /// <summary>
    /// Same role as Portrait2P_BoxPrefab, for team three.
    /// </summary>
    private HHPortraitBoxHelper Portrait3P_BoxPrefab = null;


    /// <summary>
    /// Friendly health bars are turned off in this mode.
    /// </summary>
    public override Boolean bSeeFriendlyHealthBar { get { return false; } }
    // *********************************
    // * Construction
    // *********************************
    public HHCOOPHUD()
      : base()
    {
    }

    // *********************************
    // * Method
    // *********************************
    #region GameHUD asset control

    override protected String[] GameHudAssets()
    {
      // Keys of the prefabs this HUD uses. CreateHUDAsset and CreatePlayerPortrait fetch the
      // button and box prefabs by these same strings, so a renamed key must change in every place.
      return new String[] {
              "GameHUD.TeamHUD.BossApearPrefab",
              "GameHUD.TeamHUD.BossHPGaugePrefab",
              "GameHUD.TeamHUD.PortraitPrefab",
              "GameHUD.TeamHUD.Portrait2P_BoxPrefab",
              "GameHUD.TeamHUD.Portrait3P_BoxPrefab",
              "GameHUD.TeamHUD.AutoSkillButtonPrefab",
              "GameHUD.TeamHUD.PauseButtonPrefab"
      };
    }
    #endregion


    override protected void CreateHUDAsset()
    {
      // The base assets are created first, and the two buttons below are added after them.
      base.CreateHUDAsset(); // Default Create
      {
        var GameHUDAssetManagerHelper = HHGameHUDAssetManager.instance;

        {
          var TObject = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.AutoSkillButtonPrefab");
          if (TObject != null)
          {
            // Each prefab is spawned at NxHelper.outOfTheWay and activated before Init hands it
            // the UI camera and its click handler.
            var gameObject = UnityEngine.Object.Instantiate(TObject, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
            gameObject.SetActive(true);
            _AutoSkillButtonPrefab = gameObject.GetComponent<HHSpriteButtonHelper>();
            _AutoSkillButtonPrefab.Init(GRI, HHCamera.instance.UICamera, OnClicked_AutoSkill, Singleton<HHPlayerSetting>.instance.ToggleAutoBattle);

            // The co-op auto-skill button is left disabled after Init receives the saved
            // ToggleAutoBattle value.
            _AutoSkillButtonPrefab.bDisable = true;
          }
        }
        {
          var TObject = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.PauseButtonPrefab");

          if (TObject != null)
          {
            var gameObject = UnityEngine.Object.Instantiate(TObject, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
            gameObject.SetActive(true);
            _PauseButtonPrefab = gameObject.GetComponent<HHSpriteButtonHelper>();
            // The pause button's last Init argument is fixed to false, where the auto-skill button
            // passes the saved setting.
            _PauseButtonPrefab.Init(GRI, HHCamera.instance.UICamera, OnClicked_Pause, false);
          }
        }
      }
    }

    #region Display Player Potrait

    override public void CreatePlayerPortrait()
    {
      // Counts the squad members placed, and that count picks the layout below.
      Int32 PartnerIndex = 0;
      var filledIndices = new System.Collections.Generic.List<int>();
      var TGameHUDHelper = NxSingleton<HHGameHUDHelper>.instance;
      var GameHUDAssetManagerHelper = HHGameHUDAssetManager.instance;
      var PartnerScaleSpriteAssets = GameHUDAssetManagerHelper.asset<HHSpriteAssets>("GameHUD.TeamHUD.GradeSpriteAssets");

      for (var pc = myPC.Squad != null ? myPC.Squad.SquadMembers : null; pc != null; pc = pc.NextSquadMember)
      {
        var TPC = pc as HHAIPlayerController;

        // Slot indices are one-based, so slot 1 fills PortraitPlayers[0].
        var _SquadIndex = TPC.GetSlotIndex() - 1;
        PortraitPlayers[_SquadIndex].SetActive(true);
        // The portrait texture comes from the member's CID path, and every portrait shares the
        // same grade sprites.
        PortraitPlayers[_SquadIndex].Init(GRI, HHCamera.instance.UICamera, TGameHUDHelper.GetTexture(HHGameHUDHelper.GetPortraitPath(TPC.GetCID())), TPC, PartnerScaleSpriteAssets);

        filledIndices.Add(_SquadIndex);
        PartnerIndex++;
      }
      // Squad members are met newest first, so the slots are put back in slot order.
      filledIndices.Sort();

      Vector2 offset = Vector2.zero;
      // All layouts share one bottom row 1.2 units up; only x changes between them.
      offset.y = 1.2f;

      // The layout positions the portraits filled above, in slot order.
      if (PartnerIndex == 1)
      {
        // A single portrait keeps x at 0, so it sits centred.
        PortraitPlayers[filledIndices[0]].SetAlign(EAlignVertical.Bottom, EAlignHorizontal.Custom, offset);
        PortraitPlayers[filledIndices[0]].SlideIn();
        PortraitPlayers[filledIndices[0]].bDisable = true;

      }
      else if (PartnerIndex == 2)
      {
        // Two portraits sit symmetrically at -0.585 and 0.585, with the lower slot on the left.
        offset.x = -0.585f;
        PortraitPlayers[filledIndices[0]].SetAlign(EAlignVertical.Bottom, EAlignHorizontal.Custom, offset);
        PortraitPlayers[filledIndices[0]].SlideIn();
        PortraitPlayers[filledIndices[0]].bDisable = true;

        offset.x = 0.585f;
        PortraitPlayers[filledIndices[1]].SetAlign(EAlignVertical.Bottom, EAlignHorizontal.Custom, offset);
        PortraitPlayers[filledIndices[1]].SlideIn();
        PortraitPlayers[filledIndices[1]].bDisable = true;

      }
      else if (PartnerIndex == 3)
      {
        // Three portraits spread to -1.65, 0 and 1.65, with the lowest slot leftmost.
        offset.x = -1.65f;
        PortraitPlayers[filledIndices[0]].SetAlign(EAlignVertical.Bottom, EAlignHorizontal.Custom, offset);
        PortraitPlayers[filledIndices[0]].SlideIn();
        PortraitPlayers[filledIndices[0]].bDisable = true;

        offset.x = 0.0f;
        PortraitPlayers[filledIndices[1]].SetAlign(EAlignVertical.Bottom, EAlignHorizontal.Custom, offset);
        PortraitPlayers[filledIndices[1]].SlideIn();
        PortraitPlayers[filledIndices[1]].bDisable = true;

        offset.x = 1.65f;
        PortraitPlayers[filledIndices[2]].SetAlign(EAlignVertical.Bottom, EAlignHorizontal.Custom, offset);
        PortraitPlayers[filledIndices[2]].SlideIn();
        PortraitPlayers[filledIndices[2]].bDisable = true;

      }

      //2P

      GameObject TObject = null;
      // Teams two and three each get a compact box instead of individual portraits.
      HHTeamInfo TeamInfo = WorldInfo.GameInfo.GetTeam((byte)ETeam.E_Two) as HHTeamInfo;
      if (TeamInfo != null && TeamInfo.Squads != null)
      {
        TObject = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.Portrait2P_BoxPrefab");
        if (TObject != null)
        {
          var gameObject = UnityEngine.Object.Instantiate(TObject, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
          gameObject.SetActive(true);
          Portrait2P_BoxPrefab = gameObject.GetComponent<HHPortraitBoxHelper>();
          Portrait2P_BoxPrefab.Init(GRI, HHCamera.instance.UICamera);
        }

        for (var pc = TeamInfo.Squads.SquadMembers; pc != null; pc = pc.NextSquadMember)
        {
          var TPC = pc as HHAIPlayerController;

          // Each member is added under its zero-based slot, with the same texture lookup and grade
          // sprites as the main portraits.
          Portrait2P_BoxPrefab.Add(TPC.GetSlotIndex() - 1, TGameHUDHelper.GetTexture(HHGameHUDHelper.GetPortraitPath(TPC.GetCID())), TPC, PartnerScaleSpriteAssets);
        }


      }

      //3P
      TeamInfo = WorldInfo.GameInfo.GetTeam((byte)ETeam.E_Three) as HHTeamInfo;
      if (TeamInfo != null && TeamInfo.Squads != null)
      {
        TObject = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.Portrait3P_BoxPrefab");
        if (TObject != null)
        {
          var gameObject = UnityEngine.Object.Instantiate(TObject, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
          gameObject.SetActive(true);
          Portrait3P_BoxPrefab = gameObject.GetComponent<HHPortraitBoxHelper>();
          Portrait3P_BoxPrefab.Init(GRI, HHCamera.instance.UICamera);
        }

        for (var pc = TeamInfo.Squads.SquadMembers; pc != null; pc = pc.NextSquadMember)
        {
          var TPC = pc as HHAIPlayerController;

          Portrait3P_BoxPrefab.Add(TPC.GetSlotIndex() - 1, TGameHUDHelper.GetTexture(HHGameHUDHelper.GetPortraitPath(TPC.GetCID())), TPC, PartnerScaleSpriteAssets);
        }
      }

    }


    /// <summary>
    /// Shows or hides only the team two and three boxes; the local squad portraits are not touched
    /// here.
    /// </summary>
    override public void HUDEnabled_AliancePawn(Boolean isEnabled)
    {
      if (isEnabled)
      {
        if (Portrait2P_BoxPrefab != null)
        {
          Portrait2P_BoxPrefab.SlideIn();
        }
        if (Portrait3P_BoxPrefab != null)
        {
          Portrait3P_BoxPrefab.SlideIn();
        }
      }
      else
      {
        if (Portrait2P_BoxPrefab != null)
        {
          Portrait2P_BoxPrefab.SlideOut();
        }

        if (Portrait3P_BoxPrefab != null)
        {
          Portrait3P_BoxPrefab.SlideOut();
        }
      }

    }
    #endregion
  }
}
