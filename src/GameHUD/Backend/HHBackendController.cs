/*
 * Runs the in-game HUD: on start it picks which HUD scene comes next, opens the pause, setting and
 * revival popups as children of this object, supplies a lazily cached list of sounds to preload,
 * and sends the player back to the frontend. The next HUD is chosen first from the runtime type of
 * the world's current game info, and only when that matches none of the three known game types
 * from the current stage's match type. The stage-clear reward, the treasure box UID list, the
 * start time and the held time are kept here as shared state and exposed through properties.
 */
using Telnolor.UnityCommon;
using Telnolor.HiddenHeart.Networks;

using UnityEngine;
using System;
using System.Collections.Generic;
using Telnolor.Core;

using Telnolor.HiddenHeart;

namespace Telnolor.HiddenHeart.GameHUD.Backend
{
    /// <summary>
    /// 인게임 HUD
    /// </summary>
    public class HHBackendController : HHGameHUDControllerBase
    {
        #region Variables
        /// <summary>
        /// Each popup prefab is optional; when one is left null, its popup method returns without
        /// creating anything.
        /// </summary>
        public GameObject _InGamePausePrefab;                                       //< 인게임 일시정지 프리팹
        public GameObject _InGameSettingPrefab;                                     //< 인게임 설정 프리팹
        public GameObject _InGameRevivalPrefab;                                     //< 인게임 부활 프리팹

        /// <summary>
        /// Holds the default DateTime value until something assigns GameStartDateTime.
        /// </summary>
        protected DateTime  _GameStartDateTime      = new DateTime();               //< 인게임 시작 직후에 체크한 시각
        protected int       _HoldTime               = 0;                            //< 인게임 시작시 보유 시간

        // 백엔드에서 올라온 상자 UID
        protected List<long>    _TreasureBoxUIDData         = new List<long>();
        #endregion

        #region Property
        /// <summary>
        /// 스테이지 클리어시 획득 정보
        /// </summary>
        public CYRATIA.Unity.Client.HHProtocol.LeaveGameResponse StageClearReward
        {
            // Stays null until a leave-game response is assigned.
            get;
            set;
        }

        public List<long> TreasureBoxUIDData
        {
            // Returns the same list instance, not a copy, so a caller's adds or clears change this
            // controller's data directly.
            get { return _TreasureBoxUIDData; }
        }

        /// <summary> 인게임 시작 직후에 체크한 시각 </summary>
        public DateTime GameStartDateTime
        {
            get { return _GameStartDateTime; }
            set { _GameStartDateTime = value; }
        }

        /// <summary> 인게임 시작시 보유 시간 </summary>
        public int HoldTime
        {
            get { return _HoldTime; }
            set { _HoldTime = value; }
        }
        #endregion

        #region Unity Callbacks
        protected override void Start()
        {
            // The base Start runs first, and only then is NextScene chosen.
            base.Start();

            // The `as` casts give null on a type mismatch, so the checks are tried in order and
            // the first matching game type wins.
            if( NxSingleton<NxWorldInfo>.instance.GameInfo as HHScenarioGame != null )                  //< 시나리오 게임
            {
                NextScene   = GAMEHUD_SCENE.SCENARIO_HUD;
            }
            else if( NxSingleton<NxWorldInfo>.instance.GameInfo as HHCOOPGame != null )                 //< COOP
            {
                NextScene   = GAMEHUD_SCENE.COOP_HUD;
            }
            else if( NxSingleton<NxWorldInfo>.instance.GameInfo as HHArenaGame != null )                //< ARENA
            {
                NextScene = GAMEHUD_SCENE.ARENA_HUD;
            }
            else
            {
                // Reached when the game info is none of the three types, including when it is
                // null; the stage's integer match type is cast to MatchType.
                MatchType matchType = ( MatchType )NxSingleton<HHNetworkPlayer>.instance.CurrentStage.StageInfo.MatchType;

                if( matchType == MatchType.SOLO_DUNGEON )                                               //< 솔로 던전
                {
                    NextScene   = GAMEHUD_SCENE.SCENARIO_HUD;
                }
                else if( matchType == MatchType.COOP_DUNGEON )                                          //< 쿱 던전
                {
                    NextScene   = GAMEHUD_SCENE.COOP_HUD;
                }
                else if( matchType == MatchType.ARENA )                                                 //< ARENA
                {
                    NextScene = GAMEHUD_SCENE.ARENA_HUD;
                }
                else
                {
                    // Any match type other than the three handled above falls back to the scenario
                    // HUD.
                    NextScene   = GAMEHUD_SCENE.SCENARIO_HUD;                                           //< 시나리오로 셋팅
                }
            }
        }
        #endregion

        #region Overriden
        protected override void OnEscapeButton()
        {
            // Escape opens the pause popup only in the scenario or COOP HUD; the arena and every
            // other scene ignore it.
            if ( CUR_SCENE == GAMEHUD_SCENE.SCENARIO_HUD || CUR_SCENE == GAMEHUD_SCENE.COOP_HUD )
            {
                InGamePause();
            }
        }
        #endregion

        #region IngamePopups
        public void InGamePause()
        {
            if( _InGamePausePrefab == null )
                return;

            // Each call instantiates a new child, so repeated calls stack several pause popups.
            GameObject go = NGUITools.AddChild( gameObject, _InGamePausePrefab );
        }

        public void InGameSetting()
        {
            if( _InGameSettingPrefab == null )
                return;

            GameObject go = NGUITools.AddChild( gameObject, _InGameSettingPrefab );
            // The new popup's local position is copied from the prefab's world position.
            go.transform.localPosition = _InGameSettingPrefab.transform.position;
        }

        public void InGameRevival()
        {
            if( _InGameRevivalPrefab == null )
                return;

            GameObject go = NGUITools.AddChild( gameObject, _InGameRevivalPrefab );
        }
        #endregion

        #region Sounds
        protected override string[] PreLoadSoundLists
        {
            get
            {
                // The array is built on the first read and then reused; all three branches yield
                // the same two click sounds, so the match type does not change the result.
                if( _PreLoadSoundLists == null )
                {
                    int matchType = NxSingleton<HHNetworkPlayer>.instance.CurrentStage.StageInfo.MatchType;
                    if( matchType == ( int )MatchType.COOP_DUNGEON )
                    {
                        _PreLoadSoundLists = new string[] { "Sounds.Sounds.SFX_UI_Click_01", "Sounds.Sounds.SFX_UI_Click_03" };    //< 공용HUD에 들어있는 사운드 프리로드
                    }
                    else if( matchType == ( int )MatchType.ARENA )
                    {
                        _PreLoadSoundLists = new string[] { "Sounds.Sounds.SFX_UI_Click_01", "Sounds.Sounds.SFX_UI_Click_03" };    //< 공용HUD에 들어있는 사운드 프리로드
                    }
                    else
                    {
                        _PreLoadSoundLists = new string[] { "Sounds.Sounds.SFX_UI_Click_01", "Sounds.Sounds.SFX_UI_Click_03" };    //< 공용HUD에 들어있는 사운드 프리로드
                    }
                }

                return _PreLoadSoundLists;
            }
        }
        #endregion

        #region FrontendChange
        public void LoadFrontend()
        {
            // NONE passes no particular scene to return to.
            LoadFrontend( GAMEHUD_SCENE.NONE );
        }

        public void LoadFrontend( GAMEHUD_SCENE returnScene )
        {
            // A missing resource, or one that is not a GameObject, yields null here and falls
            // through to the loading indicator.
            GameObject loadingPrefab = Resources.Load( "GameHUD/HHFrontendLoading") as GameObject;

            if( loadingPrefab != null )
            {
                Instantiate( loadingPrefab );
            }
            else                                                                                    //< 프리팹을 불러올수 없는 상황
            {
                FBLoadingIndicator.instance.Play();
            }

            // The return scene is stored before the level load starts.
            NxSingleton<HHNetworkPlayer>.instance.FrontendReturnScene = returnScene;        //< 리턴할 씬을 체크
            NxSingleton<NxWorldInfo>.instance.LoadLevel( ( int )LEVEL.FRONTEND );           //< 프론트엔드로 이동
        }
        #endregion
    }
}
