/*
 * Builds the scenario-stage team HUD. After HHTeamHUD's assets it adds auto-skill and pause
 * buttons, a boss sign, an earned-treasure box, ambush and go-sign animations, an optional
 * consumable-item panel and a minimap of the stage's battle zones. The ally-circle and
 * enemy-selection hooks return null, so no marker is created for those calls. The minimap is a
 * linked list built once by InitMiniMap, and MinimapCurrent walks it as NextBattleZone is called.
 * HideMinimap and ShowMinimap slide every node together, and ShowMinimap does nothing while a boss
 * HP gauge exists.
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
  public class HHScenarioGameHUD : HHTeamHUD
  {
    #region Variables
    /// <summary>
    /// Exposed through EarnedTreasureBoxPrefab; it stays null until CreateHUDAsset finds its asset.
    /// </summary>
    protected HHEarnedTreasureBoxHelper _EarnedTreasureBoxPrefab = null;  // 스테이지 -- 화면 좌측 하단 - 이벤트로 획득한 아이템 표시 
    #endregion

    #region Property
    /// <summary>
    /// Friendly health bars are off in scenario stages.
    /// </summary>
    public override Boolean bSeeFriendlyHealthBar { get { return false; } }

    public HHEarnedTreasureBoxHelper EarnedTreasureBoxPrefab { get { return _EarnedTreasureBoxPrefab; } }
    #endregion

    #region Mehtod
    //아군 Aliance
    override public SpriteRenderer SetAlianceCircle(NxActor Actor, float CollisionSize2D, Color TeamColor)
    {
      //이니시에이터 타겟 제거시 Actor.AddAliance 로 호출 날라오고 새로 만들면 실제로는 Actor와 연결 끊긴 객체에 생성하게 됨.
      return null;


    }

    //적군 Selection
    override public SpriteRenderer SetSelectionEnemyIndicator(NxActor Actor, float CollisionSize2D, Color TeamColor)
    {
      //이니시에이터 타겟 제거시 Actor.AddSelection 로 호출 날라오고 새로 만들면 실제로는 Actor와 연결 끊긴 객체에 생성하게 됨.
      //이펙트로 대체함.
      return null;
    }

    #endregion

    #region GameHUD asset control

    override protected String[] GameHudAssets()
    {
      // Keys of every prefab and sprite asset this HUD fetches. Each lookup in CreateHUDAsset and
      // InitMiniMap uses one of these strings.
      return new String[] {
              "GameHUD.TeamHUD.BossSignPrefab",
              "GameHUD.TeamHUD.EarnedTreasureBoxPrefab",
              "GameHUD.TeamHUD.AmbushPrefab",
              "GameHUD.TeamHUD.BossApearPrefab",
              "GameHUD.TeamHUD.BossHPGaugePrefab",
              "GameHUD.TeamHUD.GoSignPrefab",
              "GameHUD.TeamHUD.PortraitPrefab",
              "GameHUD.TeamHUD.MiniMap_ZonePrefab",
              "GameHUD.TeamHUD.MiniMap_DotPrefab",
              "GameHUD.TeamHUD.MiniMap_BossPrefab",
              "GameHUD.TeamHUD.MiniMap_BkgndPrefab",
              "GameHUD.TeamHUD.AutoSkillButtonPrefab",
              "GameHUD.TeamHUD.PauseButtonPrefab" ,
              "GameHUD.TeamHUD.PlayConsumableItemInfoPrefab" ,
              "GameHUD.TeamHUD.PlayConsumableItemSpriteAssets" 
      };
    }
    #endregion

    #region HUD Creator

    override protected void CreateHUDAsset()
    {
      base.CreateHUDAsset(); // Default Create
      {
        var GameHUDAssetManagerHelper = HHGameHUDAssetManager.instance;

        {
          var TObject = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.AutoSkillButtonPrefab");
          if (TObject != null)
          {
            var gameObject = UnityEngine.Object.Instantiate(TObject, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
            gameObject.SetActive(true);
            _AutoSkillButtonPrefab = gameObject.GetComponent<HHSpriteButtonHelper>();
            _AutoSkillButtonPrefab.Init(GRI, HHCamera.instance.UICamera, OnClicked_AutoSkill, Singleton<HHPlayerSetting>.instance.ToggleAutoBattle);

            // The button starts disabled. The search below enables it only when the prefab has a
            // child named Lock, matched ignoring case, and that child is hidden.
            _AutoSkillButtonPrefab.bDisable = true;

            // 자동전투 해금 조건 충족시 자동전투 활성화.
            for (int i = 0; i < _AutoSkillButtonPrefab.transform.childCount; ++i)
            {
              var tmpObject = _AutoSkillButtonPrefab.transform.GetChild(i);
              if (String.Equals(tmpObject.name, "Lock", StringComparison.OrdinalIgnoreCase) == true)
              {
                tmpObject.gameObject.SetActive(false);
                _AutoSkillButtonPrefab.bDisable = false;

                // Only the first matching Lock child is handled.
                break;
              }
            }
          }
        }
        {
          var TObject = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.PauseButtonPrefab");

          if (TObject != null)
          {
            var gameObject = UnityEngine.Object.Instantiate(TObject, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
            gameObject.SetActive(true);
            _PauseButtonPrefab = gameObject.GetComponent<HHSpriteButtonHelper>();
            _PauseButtonPrefab.Init(GRI, HHCamera.instance.UICamera, OnClicked_Pause, false);
          }
        }

        {//Boss singPrefab
          var TObject = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.BossSignPrefab");
          if (TObject != null)
          {
            var gameObject = UnityEngine.Object.Instantiate(TObject, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
            gameObject.SetActive(true);
            _BossSignPrefab = gameObject.GetComponent<HHBossIndicatorHelper>();//그냥 색 바꾸는 용도임
          }
        }

        {
          var TObject = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.EarnedTreasureBoxPrefab");
          if (TObject != null)
          {
            var gameObject = UnityEngine.Object.Instantiate(TObject, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
            gameObject.SetActive(true);
            _EarnedTreasureBoxPrefab = gameObject.GetComponent<HHEarnedTreasureBoxHelper>();
            // The treasure box is given the base HUD's DamageSpriteCollections as well as GRI and
            // the UI camera.
            _EarnedTreasureBoxPrefab.Init(DamageSpriteCollections, GRI, HHCamera.instance.UICamera);
          }
        }

        {//Ambush - BackgroundAnim
          var TObject = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.AmbushPrefab");
          if (TObject != null)
          {
            var gameObject = UnityEngine.Object.Instantiate(TObject, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
            // The ambush and go-sign animations are initialised and then left inactive.
            // ShowAmbushEvent turns the ambush on, and its end callback turns it off again.
            _AmbushEvent = gameObject.GetComponent<HHAnimatorHelper>();
            _AmbushEvent.Init(GRI, HHCamera.instance.UICamera);
            gameObject.SetActive(false);
          }
        }
        {//GoSign - BackgroundAnim
          var TObject = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.GoSignPrefab");

          if (TObject != null)
          {
            var gameObject = UnityEngine.Object.Instantiate(TObject, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
            _GoSingPrefab = gameObject.GetComponent<HHAnimatorHelper>();
            _GoSingPrefab.Init(GRI, HHCamera.instance.UICamera);
            gameObject.SetActive(false);
          }
        }

        {//스테이지 시작 조우 아이템
          if (
            NxSingleton<HHNetworkPlayer>.instance.CurrentStage.EnterConsumableItem != null
            && NxSingleton<HHNetworkPlayer>.instance.CurrentStage.EnterConsumableItem.Count > 0
            )
          {
            // The item panel is built only when the stage was entered with at least one consumable
            // item. A null or empty list skips it, and the timer then stays where it was.
            var TObject = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.PlayConsumableItemInfoPrefab");
            if (TObject != null)
            {
              var TPlayConsumableItemSpriteAssets = GameHUDAssetManagerHelper.asset<HHSpriteAssets>("GameHUD.TeamHUD.PlayConsumableItemSpriteAssets");

              var gameObject = UnityEngine.Object.Instantiate(TObject, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
              var PlayConsumableItemInfo = gameObject.GetComponent<HHUIPlayConsumableItemInfo>();
              PlayConsumableItemInfo.Init(GRI, HHCamera.instance.UICamera, NxSingleton<HHNetworkPlayer>.instance.CurrentStage.EnterConsumableItem, TPlayConsumableItemSpriteAssets);
              gameObject.SetActive(true);

              //덥어 써버리나 상관 없음.
              Vector2 offset = DisplayGameTimePrefab.currenttOffset;
              // Only y is replaced; the game timer keeps its current x offset and is re-aligned at
              // y = -1.25.
              offset.y = -1.25f;
              DisplayGameTimePrefab.SetAlign(offset);
            }
          }
        }

        //Battle zone Minimap
        InitMiniMap();
      }
    }

    #endregion


    #region Ambush
    override public void ShowAmbushEvent()
    {
      if (_AmbushEvent != null)
      {
        // Play receives the end callback before the object is activated.
        _AmbushEvent.Play(OnAnimEnd_AmbushEvent, "Ambush");
        _AmbushEvent.gameObject.SetActive(true);
      }
    }

    private void OnAnimEnd_AmbushEvent(HHAnimatorHelper AnimatorHelper)
    {
      // Hides the ambush object once its animation ends, so the next ShowAmbushEvent starts from
      // inactive.
      if (AnimatorHelper != null) AnimatorHelper.gameObject.SetActive(false);
    }
    #endregion

    #region Minimap

    /// <summary>
    /// Holds every minimap node InitMiniMap added, and HideMinimap and ShowMinimap walk all of it.
    /// </summary>
    private NxLinkedList<HHMinimapHelper> MinimapQueue; //전투 zone + 방
    /// <summary>
    /// Cursor into MinimapQueue for the zone in progress. NextBattleZone moves it two nodes for
    /// each cleared zone.
    /// </summary>
    private NxLinkedList<HHMinimapHelper> MinimapCurrent;
    /// <summary>
    /// Background strip, created only for stages whose zone count is not 1.
    /// </summary>
    private HHMinimapHelper minimapBkgnd;

    override public void HideMinimap()
    {
      for (var zone = MinimapQueue; zone != null; zone = zone.Next)
      {
        zone.Node.SlideOut();
      }

      if (minimapBkgnd != null) minimapBkgnd.SlideOut();
    }
    override public void ShowMinimap()
    {
      // While a boss HP gauge exists, the minimap stays hidden.
      if (BossHPGaugeHelper != null) return;

      for (var zone = MinimapQueue; zone != null; zone = zone.Next)
      {
        zone.Node.SlideIn();
      }

      if (minimapBkgnd != null) minimapBkgnd.SlideIn();

    }


    /// <summary>
    /// With isEnable true, the current node idles and the next two nodes play their active
    /// animation. With false, the current node is deactivated and the cursor advances two nodes,
    /// idling both and activating the second. Two steps match the dot-plus-battle-room pair
    /// InitMiniMap adds per zone.
    /// </summary>
    override public void NextBattleZone(Boolean isEnable)
    {
      base.NextBattleZone(isEnable);

      if (isEnable)
      {
        MinimapCurrent.Node.PlayIdleAnim();
        MinimapCurrent.Next.Node.PlayActiveAnim();
        MinimapCurrent.Next.Next.Node.PlayActiveAnim();

      }
      else
      {
        MinimapCurrent.Node.Deactive();
        MinimapCurrent = MinimapCurrent.Next;
        MinimapCurrent.Node.PlayIdleAnim();

        MinimapCurrent = MinimapCurrent.Next;
        MinimapCurrent.Node.PlayIdleAnim();
        MinimapCurrent.Node.Active();
      }
    }

    /// <summary>
    /// Lays the nodes out in a top-centre row 0.4 units below the edge and 0.4 apart. With one
    /// zone, only the boss node is made, centred. Otherwise the background goes in, then the boss
    /// node at x = (zoneCount - 1) * 0.4, then dot and battle-room pairs stepping left. For
    /// example, with zoneCount 3: boss at 0.8, dot at 0.4, battle at 0.0, dot at -0.4, battle at
    /// -0.8.
    /// </summary>
    private void InitMiniMap()
    {
      var GameHUDAssetManagerHelper = HHGameHUDAssetManager.instance;



      var AnimationAsset = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.MiniMap_ZonePrefab");
      var DotAsset = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.MiniMap_DotPrefab");
      var BossAsset = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.MiniMap_BossPrefab");
      var BkgndAsset = GameHUDAssetManagerHelper.asset("GameHUD.TeamHUD.MiniMap_BkgndPrefab");
      var zoneCount = NxSingleton<HHLevelManager>.instance.BattleZoneInfosCount;
      var offset = Vector2.zero;
      offset.y = -0.4f;

      var count = 0;
      {
        if (zoneCount == 1)//전투가 없는 스테이지
        {
          var gameObject = UnityEngine.Object.Instantiate(BossAsset, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
          var MiniMap = gameObject.GetComponent<HHMinimapHelper>();
          MiniMap.Init(GRI, HHCamera.instance.UICamera);
          MiniMap.SetAlign(EAlignVertical.Top, EAlignHorizontal.Center, offset);
          gameObject.SetActive(true);
          MiniMap.SlideIn();

          MinimapQueue = MinimapQueue.Add(MiniMap);
        }
        else//전투가 있는 스테이지
        {
          //Bkgnd
          {//용이 있는 방
            var gameObject = UnityEngine.Object.Instantiate(BkgndAsset, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
            var MiniMap = gameObject.GetComponent<HHMinimapHelper>();
            MiniMap.Init(GRI, HHCamera.instance.UICamera);
            MiniMap.SetAlign(EAlignVertical.Top, EAlignHorizontal.Center, offset);
            gameObject.SetActive(true);
            MiniMap.SlideIn();
            minimapBkgnd = MiniMap;
          }

          // This starting x leaves the row symmetric about the centre once every pair is placed.
          offset.x = (zoneCount - 1) * 0.4f;
          {//용이 있는 전투 방
            var gameObject = UnityEngine.Object.Instantiate(BossAsset, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
            var MiniMap = gameObject.GetComponent<HHMinimapHelper>();
            MiniMap.Init(GRI, HHCamera.instance.UICamera);
            MiniMap.SetAlign(EAlignVertical.Top, EAlignHorizontal.Center, offset);
            gameObject.SetActive(true);
            MiniMap.SlideIn();

            MinimapQueue = MinimapQueue.Add(MiniMap);
            offset.x -= 0.4f;
            // The boss room counts as one zone, so the loop below adds zoneCount - 1
            // dot-and-battle pairs.
            count++;
          }

          //일반 방
          do
          {
            {//방
              var gameObject = UnityEngine.Object.Instantiate(DotAsset, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
              var MiniMap = gameObject.GetComponent<HHMinimapHelper>();
              MiniMap.Init(GRI, HHCamera.instance.UICamera);
              MiniMap.SetAlign(EAlignVertical.Top, EAlignHorizontal.Center, offset);
              gameObject.SetActive(true);
              MiniMap.SlideIn();

              MinimapQueue = MinimapQueue.Add(MiniMap);
              offset.x -= 0.4f;

            }
            {//전투 방
              var gameObject = UnityEngine.Object.Instantiate(AnimationAsset, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
              var MiniMap = gameObject.GetComponent<HHMinimapHelper>();
              MiniMap.Init(GRI, HHCamera.instance.UICamera);
              MiniMap.SetAlign(EAlignVertical.Top, EAlignHorizontal.Center, offset);
              gameObject.SetActive(true);
              MiniMap.SlideIn();

              MinimapQueue = MinimapQueue.Add(MiniMap);
              offset.x -= 0.4f;

              count++;
            }

          } while (count < zoneCount);
        }
      }

      // The cursor starts at the list head, which is idled and marked active as the first zone.
      MinimapCurrent = MinimapQueue;
      MinimapCurrent.Node.PlayIdleAnim();
      MinimapCurrent.Node.Active();



    }
    #endregion

  }
}
