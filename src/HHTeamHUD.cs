/*
 * Runs the team-mode in-game HUD on top of HHGameHUD. The Start coroutine requests a fixed set of
 * asset keys plus any keys from GameHudAssets, waits for the loader to finish, builds object pools
 * and the game-time widget, then creates three hidden portraits before setting bReady. IsReady
 * also waits for the backend HUD singleton. Game events arrive through public methods: hits,
 * deaths, squad changes, boss appearance, waves and match start. Each either takes or returns
 * pooled elements, or instantiates a one-shot animator that destroys itself when its animation
 * ends. Each frame, OnUpdate re-reads the owning controller and pawn and then calls DrawHUD.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.NxHUD;
using Telnolor.Network;
using Telnolor.Engine.Controller;
using Telnolor.Pool;
using Telnolor.HiddenHeart.CameraExtend;
using Telnolor.HiddenHeart.HUD;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Helper;
using Telnolor.HiddenHeart.GameHUD.Backend;
using Telnolor.HiddenHeart.GameHUD.Frontend;
using Backend = Telnolor.HiddenHeart.GameHUD.Backend;

namespace Telnolor.HiddenHeart
{
    // HHTeamHUD

    public class HHTeamHUD : HHGameHUD
    {
        public static readonly Color GrayColor = new Color(160f / 255f, 160f / 255f, 160f / 255f, 192f / 255f);
        public static readonly Color DarkGrayColor = new Color(83f / 255f, 83f / 255f, 83f / 255f, 255f / 255f);
        /// <summary>
        /// Unity's Color constructor does not clamp its channels, so these "Linear" values keep
        /// channels above 1 (3f here, 10f in BlueLinearColor) exactly as given.
        /// </summary>
        public static readonly Color RedLinearColor = new Color(3f, 0f, 0.05f, 0.8f);
        public static readonly Color RoseColor = new Color(225f / 255f, 37f / 255f, 43f / 255f, 255f / 255f); // 진분홍
        public static readonly Color WineColor = new Color(76f / 255f, 8f / 255f, 5f / 255f, 255f / 255f); // 자주색
        public static readonly Color BlueLinearColor = new Color(0.5f, 0.8f, 10f, 0.8f); // 파랑선형
        public static readonly Color DMLinearColor = new Color(1f, 1f, 1f, 0.5f);
        public static readonly Color WhiteLinearColor = new Color(1f, 1f, 1f, 1f);
        public static readonly Color GoldLinearColor = new Color(1f, 1f, 0f, 1f); // 금색
        public static readonly Color SilverLinearColor = new Color(0.75f, 0.75f, 0.75f, 1f); // 은색
        public static readonly Color BluevioletColor = new Color(138f / 255f, 43f / 255f, 226f / 255f, 255f / 255f); // 청보라
        public static readonly Color BananaColor = new Color(251f / 255f, 243f / 255f, 162f / 255f, 255f / 255f); // 노랑
        public static readonly Color BlackColor = new Color(0f / 255f, 0f / 255f, 0f / 255f, 255f / 255f); // 검정
        public static readonly Color GoldColor = new Color(255f / 255f, 184f / 255f, 10f / 255f, 255f / 255f); // 금색 
        public static readonly Color LightGoldColor = new Color(255f / 255f, 255f / 255f, 128f / 255f, 255f / 255f);
        public static readonly Color LightGreenColor = new Color(128f / 255f, 255f / 255f, 128f / 255f, 1);

        /// <summary>
        /// Members take the implicit values 0 to 3. In this class only Custom is passed for
        /// horizontal alignment and Bottom for vertical.
        /// </summary>
        [System.FlagsAttribute]
        public enum EAlignHorizontal
        {
            Left,
            Center,
            Right,
            Custom,
        }
        [System.FlagsAttribute]
        public enum EAlignVertical
        {
            Top,
            Center,
            Bottom,
            Custom,
        }
        /// <summary>
        /// Written through HUDEnabled_HPGauge; nothing in this class reads it.
        /// </summary>
        public bool ShowHealthBar = true;

        /// <summary>
        /// Both fields are re-derived from Owner in OnAwake and again on every OnUpdate, so they
        /// are null whenever the owner is not an HHPlayerController.
        /// </summary>
        protected HHGamePawn myGamePawn;
        protected HHPlayerController myPC;
        protected HHGameReplicationInfo GRI { get; set; }
        /// <summary>
        /// This class always returns true; being virtual, a subclass can return its own value.
        /// </summary>
        public virtual bool bSeeFriendlyHealthBar { get { return true; } }

        HHBackendHudBase _hudController;
        /// <summary>
        /// Lazily caches HHBackendHudBase.instance. While the singleton is null the lookup is
        /// retried on every access, so callers and IsReady see null until it exists.
        /// </summary>
        protected HHBackendHudBase HudController
        {
            get 
            {
                if (_hudController == null)
                    _hudController = HHBackendHudBase.instance;

                return _hudController;
            }
        }

        HHBackendController _BackendHudCtrl;
        /// <summary>
        /// Same lazy cache, but the singleton is cast with "as". If it is not an
        /// HHBackendController the field stays null and is looked up again on every access.
        /// </summary>
        protected HHBackendController BackendHudCtrl
        {
            get
            {
                if (_BackendHudCtrl == null)
                    _BackendHudCtrl = HHGameHUDControllerBase.instance as HHBackendController;
                
                return _BackendHudCtrl;
            }
        }

        /// <summary>
        /// Three entries, indexed by squad slot index minus one. Stays null if the portrait asset
        /// was not found.
        /// </summary>
        protected HHPortraitHelper[] PortraitPlayers;
        /// <summary>
        /// This pool and the other pools below stay null until CreateHUDAsset runs, and remain null
        /// if their asset did not load; the public accessors check for that.
        /// </summary>
        NxObjectPool<Backend.HHHPGauge> HPGaugePools;        
                                
        /// <summary>
        /// Set by CreteBossHp; each call replaces it with the newest gauge.
        /// </summary>
        HHBossHPGaugeHelper _BossHPGaugeHelper;
        /// <summary>
        /// This class never assigns either field; NextBattleZone only acts on _GoSingPrefab once it
        /// is non-null.
        /// </summary>
        protected HHAnimatorHelper _GoSingPrefab;
        protected HHAnimatorHelper _AmbushEvent;

        NxObjectPool<SpriteRenderer> selectionCirclePools;

        NxObjectPool<HHDisplayHitHelper> DisplayHitHelperPools;
        NxObjectPool<SpriteRenderer> SpriteRendererPools;

        protected HHSpriteAssets DamageSpriteCollections;
        protected HHDisplayGameTimeHelper _DisplayGameTimePrefab;
        public HHDisplayGameTimeHelper DisplayGameTimePrefab { get { return _DisplayGameTimePrefab; } }

        protected HHBossIndicatorHelper _BossSignPrefab;
        public HHBossIndicatorHelper BossSignPrefab { get { return _BossSignPrefab; } }

        NxObjectPool<HHPawnIndicatorHelper> PawnIndicatorPools;
        /// <summary>
        /// Returns null before CreateHUDAsset has built the pool.
        /// </summary>
        public HHPawnIndicatorHelper GetPawnIndicator()
        {
            if (PawnIndicatorPools != null)
                return PawnIndicatorPools.GetElement();

            return null;
        }
        public void ReleasePawnIndicator(HHPawnIndicatorHelper go)
        {
            if (PawnIndicatorPools != null)
                PawnIndicatorPools.ReleaseElement(go, true);
        }

        protected HHSpriteButtonHelper _PauseButtonPrefab;
        public HHSpriteButtonHelper PauseButtonPrefab { get { return _PauseButtonPrefab; } }

        protected HHSpriteButtonHelper _AutoSkillButtonPrefab;
        public HHSpriteButtonHelper AutoSkillButtonPrefab { get { return _AutoSkillButtonPrefab; } }

        /// <summary>
        /// True only after Start has set bReady and the backend HUD singleton has been found.
        /// </summary>
        public override bool IsReady
        {
            get
            {
                if (bReady && HudController != null)
                    return true;

                return false;
            }
        }

        protected override void OnAwake()
        {
            // Keeps the screen awake for the life of the HUD; OnDestroy hands the timeout back to
            // HHPlayerSetting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            // The controller and pawn are read before base.OnAwake runs.
            myPC = Owner as HHPlayerController;
            myGamePawn = (myPC != null) ? myPC.myGamePawn : null;
            
            base.OnAwake();

            // All eight slots are allocated, so indexes 0 to 7 are never null.
            LocalMessages = new HudLocalizedMessage[8];
            LocalMessages[0] = new HudLocalizedMessage();
            LocalMessages[1] = new HudLocalizedMessage();
            LocalMessages[2] = new HudLocalizedMessage();
            LocalMessages[3] = new HudLocalizedMessage();
            LocalMessages[4] = new HudLocalizedMessage();
            LocalMessages[5] = new HudLocalizedMessage();
            LocalMessages[6] = new HudLocalizedMessage();
            LocalMessages[7] = new HudLocalizedMessage();

            // Null if the world's GRI is another type; this value is passed into every widget Init
            // below.
            GRI = WorldInfo.GRI as HHGameReplicationInfo;
        }

        protected override IEnumerator Start()
        {
            // Initial state and OnStart run before any asset is requested.
            SetInitialState();
            OnStart();

            HHGameHUDAssetManager hudAssetLoader = NxMonoSingleton<HHGameHUDAssetManager>.instance;
            hudAssetLoader.LoadGameHudAssetsStartup("GameHUD.TeamHUD.HealthBar"
                , "GameHUD.TeamHUD.PawnIndicatorPrefab"
                , "GameHUD.TeamHUD.SelectionCirclePrefab"
                , "GameHUD.TeamHUD.DisplayDamagePrefab"
                , "GameHUD.TeamHUD.DamageSpriteAssets"
                , "GameHUD.TeamHUD.SpriteRendererPrefab"
                , "GameHUD.TeamHUD.GameTimePrefab"
                , "GameHUD.TeamHUD.StartMatchPrefab"
                , "GameHUD.TeamHUD.Border"
                , "GameHUD.TeamHUD.GradeSpriteAssets"
                );

            // The second batch comes from the virtual GameHudAssets, which returns null in this
            // class.
            hudAssetLoader.LoadGameHudAssetsStartup(GameHudAssets());

            // Polls once per frame. If loading never completes, bReady is never set and IsReady
            // stays false.
            while (!hudAssetLoader.IsLoadCompleted)
                yield return null;

            // Pools are built first and portraits one frame later. bReady is set last, so IsReady
            // is false until both are done.
            CreateHUDAsset();

            yield return null;

            CreateHUDPortraitAsset();

            bReady = true;

            yield break;
        }

        /// <summary>
        /// Subclasses return extra asset keys to load at startup.
        /// </summary>
        protected virtual string[] GameHudAssets()
        {
            return null;
        }

        /// <summary>
        /// Instantiates three copies of one portrait prefab, parked at NxHelper.outOfTheWay and
        /// hidden. CreatePlayerPortrait later activates and positions the ones it uses.
        /// </summary>
        protected virtual void CreateHUDPortraitAsset()
        {
            HHGameHUDAssetManager mgr = NxMonoSingleton<HHGameHUDAssetManager>.instance;

            GameObject asset = mgr.asset("GameHUD.TeamHUD.PortraitPrefab");
            if (asset != null) 
            {
                PortraitPlayers = new HHPortraitHelper[3];
                GameObject go = Instantiate(asset, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
                PortraitPlayers[0] = go.GetComponent<HHPortraitHelper>();
                PortraitPlayers[0].SetActive(false);

                go = Instantiate(asset, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
                PortraitPlayers[1] = go.GetComponent<HHPortraitHelper>();
                PortraitPlayers[1].SetActive(false);

                go = Instantiate(asset, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
                PortraitPlayers[2] = go.GetComponent<HHPortraitHelper>();
                PortraitPlayers[2].SetActive(false);
            }
        }

        /// <summary>
        /// Each pool exists only if its asset was found; the second argument is passed to
        /// NxObjectPool as given.
        /// </summary>
        protected virtual void CreateHUDAsset()
        {
            HHGameHUDAssetManager mgr = NxMonoSingleton<HHGameHUDAssetManager>.instance;
            GameObject asset = mgr.asset("GameHUD.TeamHUD.HealthBar");
            if (asset != null)
            {
                HPGaugePools = new NxObjectPool<Backend.HHHPGauge>(asset, 5);
            }

            asset = mgr.asset("GameHUD.TeamHUD.PawnIndicatorPrefab");
            if (asset != null)
            {
                PawnIndicatorPools = new NxObjectPool<HHPawnIndicatorHelper>(asset, 5);
            }

            asset = mgr.asset("GameHUD.TeamHUD.SelectionCirclePrefab");
            if (asset != null)
            {
                selectionCirclePools = new NxObjectPool<SpriteRenderer>(asset, 6);
            }

            asset = mgr.asset("GameHUD.TeamHUD.DisplayDamagePrefab");
            if (asset != null)
            {
                DisplayHitHelperPools = new NxObjectPool<HHDisplayHitHelper>(asset, 6);
            }

            // Damage sprites are fetched before the game-time widget because its Init takes them.
            DamageSpriteCollections = mgr.asset<HHSpriteAssets>("GameHUD.TeamHUD.DamageSpriteAssets");
            asset = mgr.asset("GameHUD.TeamHUD.SpriteRendererPrefab");
            if (asset != null)
            {
                SpriteRendererPools = new NxObjectPool<SpriteRenderer>(asset, 12);
            }
            
            asset = mgr.asset("GameHUD.TeamHUD.GameTimePrefab");
            if (asset != null)
            {
                // The game-time widget is a single instance, activated at once and driven later by
                // HUDEnabled_GameTime.
                GameObject go = Instantiate(asset, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
                go.SetActive(true);
                _DisplayGameTimePrefab = go.GetComponent<HHDisplayGameTimeHelper>();
                _DisplayGameTimePrefab.Init(DamageSpriteCollections, GRI, HHCamera.instance.UICamera);
            }

            // The border texture goes to the camera only when it loaded.
            Texture2D tex = mgr.asset<Texture2D>("GameHUD.TeamHUD.Border");
            if (tex != null)
                HHCamera.instance.SetWarningTexture(tex);
        }

        protected override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            // Refreshing here means DrawHUD sees the owner's current pawn in the same frame.
            myPC = Owner as HHPlayerController;
            myGamePawn = (myPC != null) ? myPC.myGamePawn : null;

            DrawHUD();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Undoes the NeverSleep setting made in OnAwake.
            Singleton<HHPlayerSetting>.instance.ResetSleepTimeout();
        }

        public void ResetHUD()
        {
            if (HudController != null)
                HudController.Reset();
        }

        /// <summary>
        /// Walks the squad's linked list through NextSquadMember. It needs myPC and PortraitPlayers
        /// to be set, and each member to be an HHAIPlayerController with slot index 1 to 3.
        /// Example: with members in slots 3 then 1, filledIndices becomes [2,0] and is sorted to
        /// [0,2]; index is 2, so portrait 0 goes to x = -0.585 and portrait 2 to x = 0.585.
        /// </summary>
        public virtual void CreatePlayerPortrait()
        {
            int index = 0;
            List<int> filledIndices = new List<int>();
            HHGameHUDHelper itemInforHelper = NxSingleton<HHGameHUDHelper>.instance;
            HHGameHUDAssetManager mgr = NxMonoSingleton<HHGameHUDAssetManager>.instance;
            HHSpriteAssets GradeSpriteAssets = mgr.asset<HHSpriteAssets>("GameHUD.TeamHUD.GradeSpriteAssets");
            
            NxAIController Squad = (myPC.Squad != null) ? myPC.Squad.SquadMembers : null;
            while (Squad != null)
            {
                HHAIPlayerController aiPC = Squad as HHAIPlayerController;
                // Slot indices are 1-based; portrait array indices are 0-based.
                int localIndex = aiPC.GetSlotIndex() - 1;
                PortraitPlayers[localIndex].SetActive(true);
                PortraitPlayers[localIndex].Init(GRI
                    , HHCamera.instance.UICamera
                    , itemInforHelper.GetTexture(HHGameHUDHelper.GetPortraitPath(aiPC.GetCID()))
                    , aiPC
                    , GradeSpriteAssets
                    );
                filledIndices.Add(localIndex);
                ++index;
                Squad = Squad.NextSquadMember;
            }
            // Squad members are met newest first, so the slots are put back in slot order.
            filledIndices.Sort();

            // Every layout shares the same vertical offset of 1.2, and the x offsets are symmetric
            // around 0.
            Vector2 posAdjust=Vector2.zero;
            posAdjust.y = 1.2f;
            // The layout targets the portraits filled above, in slot order.
            // With 0 or more than 3 members, nothing is aligned or slid in.
            if (index == 1)
            {
                PortraitPlayers[filledIndices[0]].SetAlign(EAlignVertical.Bottom, EAlignHorizontal.Custom, posAdjust);
                PortraitPlayers[filledIndices[0]].SlideIn();
            }
            else if (index == 2)
            {
                posAdjust.x = -0.585f;
                PortraitPlayers[filledIndices[0]].SetAlign(EAlignVertical.Bottom, EAlignHorizontal.Custom, posAdjust);
                PortraitPlayers[filledIndices[0]].SlideIn();

                posAdjust.x = 0.585f;
                PortraitPlayers[filledIndices[1]].SetAlign(EAlignVertical.Bottom, EAlignHorizontal.Custom, posAdjust);
                PortraitPlayers[filledIndices[1]].SlideIn();
            }
            else if (index == 3)
            {
                posAdjust.x = -1.65f;
                PortraitPlayers[filledIndices[0]].SetAlign(EAlignVertical.Bottom, EAlignHorizontal.Custom, posAdjust);
                PortraitPlayers[filledIndices[0]].SlideIn();

                posAdjust.x = 0f;
                PortraitPlayers[filledIndices[1]].SetAlign(EAlignVertical.Bottom, EAlignHorizontal.Custom, posAdjust);
                PortraitPlayers[filledIndices[1]].SlideIn();

                posAdjust.x = 1.65f;
                PortraitPlayers[filledIndices[2]].SetAlign(EAlignVertical.Bottom, EAlignHorizontal.Custom, posAdjust);
                PortraitPlayers[filledIndices[2]].SlideIn();
            }
        }

        /// <summary>
        /// Returns null while the pool is missing.
        /// </summary>
        public Backend.HHHPGauge GetHPGauge()
        {
            if (HPGaugePools == null)
                return null;

            return HPGaugePools.GetElement();
        }

        /// <summary>
        /// The gauge is detached before it is returned to the pool. Nothing happens if the pool was
        /// never built.
        /// </summary>
        public void ReleaseHPGauge(Backend.HHHPGauge item)
        {
            if (HPGaugePools != null) 
            {
                if (item != null)
                    item.Detach();
                HPGaugePools.ReleaseElement(item, true);
            }
        }

        public void DisplayBossName(int CID, bool isEnabled)
        {
            if (HudController != null)
                HudController.DisplayBossName(CID, isEnabled);
        }

        /// <summary>
        /// The minimap hook does nothing in this class. The boss-appear animation is a one-shot: it
        /// is initialized, activated, played, and then destroyed by OnAnimEnd_AutoDestroy.
        /// </summary>
        public void BossEmerge()
        {
            HideMinimap();

            HHGameHUDAssetManager mgr = NxMonoSingleton<HHGameHUDAssetManager>.instance;
            GameObject asset = mgr.asset("GameHUD.TeamHUD.BossApearPrefab");
            if (asset != null)
            {
                GameObject go = Instantiate(asset, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
                HHAnimatorHelper helper = go.GetComponent<HHAnimatorHelper>();
                helper.Init(GRI, HHCamera.instance.UICamera);
                go.SetActive(true);
                helper.Play(OnAnimEnd_AutoDestroy);
            }
        }

        public HHBossHPGaugeHelper BossHPGaugeHelper { get { return _BossHPGaugeHelper; } protected set { _BossHPGaugeHelper = value; } }
        /// <summary>
        /// Ignores a null pawn or a pawn with no myPRI. Each call instantiates a new gauge, and the
        /// field then refers to the latest one. The health source is the Func&lt;float&gt; that
        /// FindFunction returns for "GetHealth" on the pawn's PlayerReplicationInfo.
        /// </summary>
        public void CreteBossHp(HHGamePawn pawn)
        {
            if (pawn == null || pawn.myPRI == null)
                return;

            HHGameHUDAssetManager mgr = NxMonoSingleton<HHGameHUDAssetManager>.instance;
            GameObject asset = mgr.asset("GameHUD.TeamHUD.BossHPGaugePrefab");
            if (asset != null)
            {
                GameObject go = Instantiate(asset, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
                _BossHPGaugeHelper = go.GetComponent<HHBossHPGaugeHelper>();
                _BossHPGaugeHelper.Init(GRI, HHCamera.instance.UICamera, (pawn.PlayerReplicationInfo).FindFunction<System.Func<float>>("GetHealth"));
                // The boss gauge always uses this fixed dark red, 169/255 on red only.
                _BossHPGaugeHelper.color = new Color(169.0f / 255.0f, 0.0f / 255.0f, 0.0f / 255.0f, 255.0f / 255.0f);
                go.SetActive(true);
                _BossHPGaugeHelper.SlideIn();
            }
        }
        
        /// <summary>
        /// Slides the boss gauge out and moves the boss sign to NxHelper.outOfTheWay; the pawn
        /// argument is not read.
        /// </summary>
        public void DiedBoss(HHGamePawn pawn)
        {
            if (_BossHPGaugeHelper != null)
                _BossHPGaugeHelper.SlideOut();
            
            if (BossSignPrefab != null)
                BossSignPrefab.transform.position =  NxHelper.outOfTheWay;
        }
        
        public void DisableBossHp()
        {
            if (_BossHPGaugeHelper != null)
                _BossHPGaugeHelper.SlideOut();
        }
        
        /// <summary>
        /// Returns the pawn's selection circle, HP gauge and indicator to their pools; a null pawn
        /// is ignored.
        /// </summary>
        public void Died(HHGamePawn pawn)
        {
            if (pawn != null)
            {
                if (selectionCirclePools != null)
                    selectionCirclePools.ReleaseElement(pawn.AllianceIndicator, true);
                ReleaseHPGauge(pawn.HpHudObject);
                ReleasePawnIndicator(pawn.PawnIndicator);                
            }
        }

        /// <summary>
        /// The three-argument form always throws; hits must go through the six-argument overload
        /// below.
        /// </summary>
        public override void DisplayHit(Vector3 HitDir, int Damage, string damageType)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The pooled helper receives the sprite pool, the damage sprites and OnFinishedDisplayHit,
        /// which puts the helper back in the pool when it is done.
        /// </summary>
        public void DisplayHit(Vector3 HitLocation, int Damage, string damageType, Vector3 Momentum, HUDDamageType.EHUDDamageType HUDDmgType, bool bDamageAbsorbRateWhenDuringSkill)
        {
            HHDisplayHitHelper helper = DisplayHitHelperPools.GetElement();
            if (helper != null)
            {
                helper.DisplayHit(SpriteRendererPools
                    , DamageSpriteCollections
                    , OnFinishedDisplayHit
                    , HitLocation, Damage, damageType, Momentum, HUDDmgType, bDamageAbsorbRateWhenDuringSkill
                    );
            }
        }

        /// <summary>
        /// Plays the match-start animation with the same one-shot pattern as BossEmerge.
        /// </summary>
        public void GameStart()
        {
            HHGameHUDAssetManager mgr = NxMonoSingleton<HHGameHUDAssetManager>.instance;
            GameObject asset = mgr.asset("GameHUD.TeamHUD.StartMatchPrefab");
            if (asset != null)
            {
                GameObject go = Instantiate(asset, NxHelper.outOfTheWay, Quaternion.identity) as GameObject;
                HHAnimatorHelper helper = go.GetComponent<HHAnimatorHelper>();
                helper.Init(GRI, HHCamera.instance.UICamera);
                go.SetActive(true);
                helper.Play(OnAnimEnd_AutoDestroy);
            }
        }

        /// <summary>
        /// Destroys the helper's whole GameObject, not just the component.
        /// </summary>
        protected void OnAnimEnd_AutoDestroy(HHAnimatorHelper AnimatorHelper)
        {
            if (AnimatorHelper != null)
                Destroy(AnimatorHelper.gameObject);
        }

        /// <summary>
        /// Increments the count on GRI and records the GUID in the backend list. Each step runs
        /// only when its target exists.
        /// </summary>
        public void AddTreasureBoxCount(long TreasureBoxGUID)
        {
            if (GRI != null)
                GRI.AddTreasureBoxCount();

            if (BackendHudCtrl != null)
                BackendHudCtrl.TreasureBoxUIDData.Add(TreasureBoxGUID);
        }

        /// <summary>
        /// Activates or hides the sign and replays it when enabled. It is played with a null
        /// callback, so it is kept rather than destroyed.
        /// </summary>
        public virtual void NextBattleZone(bool isEnable)
        {
            if (_GoSingPrefab != null)
            {
                _GoSingPrefab.SetActive(isEnable);
                if (isEnable)
                    _GoSingPrefab.Play(null);
            }
        }

        /// <summary>
        /// Empty here; HHAmbushMessage calls it on the client.
        /// </summary>
        public virtual void ShowAmbushEvent()
        {
        }

        public void UpdateWave(int currentWaveIdx, int totalWaveCount)
        {
            if (HudController != null)
                HudController.UpdateWave(currentWaveIdx, totalWaveCount);
        }

        /// <summary>
        /// Switches the backend HUD, the health-bar flag and the game timer together. Portraits and
        /// buttons have their own switches below.
        /// </summary>
        public void HUDEnabled(bool isEnabled)
        {
            if (HudController != null)
                HudController.HUDEnabled(isEnabled);            
            
            HUDEnabled_HPGauge(isEnabled);
            HUDEnabled_GameTime(isEnabled);
        }

        public void HUDEnabled_HPGauge(bool isEnabled)
        {
            ShowHealthBar = isEnabled;
        }

        public void HUDEnabled_GameTime(bool isEnabled)
        {
            if (_DisplayGameTimePrefab != null)
            {
                if (isEnabled)
                    _DisplayGameTimePrefab.SlideIn();
                else
                    _DisplayGameTimePrefab.SlideOut();
            }
        }

        /// <summary>
        /// Only portraits whose IsValid returns true are slid in or out. A null PortraitPlayers
        /// gives a length of 0.
        /// </summary>
        public virtual void HUDEnabled_MyPawn(bool isEnabled)
        {
            int len = (PortraitPlayers != null) ? PortraitPlayers.Length : 0;
            for (int i=0; i<len; ++i)
            {
                if (PortraitPlayers[i].IsValid())
                {
                    if (isEnabled)
                        PortraitPlayers[i].SlideIn();
                    else
                        PortraitPlayers[i].SlideOut();
                }
            }
        }

        public virtual void HUDEnabled_AliancePawn(bool isEnabled)
        {
        }
        
        public void HUDEnabled_AutoButton(bool isEnabled)
        {
            if (AutoSkillButtonPrefab != null)
            {
                if (isEnabled)
                    AutoSkillButtonPrefab.SlideIn();
                else
                    AutoSkillButtonPrefab.SlideOut();
            }
        }

        public void HUDEnabled_PauseButton(bool isEnabled)
        {
            if (PauseButtonPrefab != null)
            {
                if (isEnabled)
                    PauseButtonPrefab.SlideIn();
                else
                    PauseButtonPrefab.SlideOut();
            }
        }

        public virtual void HideMinimap()
        {
        }

        public virtual void ShowMinimap()
        {
        }

        /// <summary>
        /// Takes a circle from the pool, resets its hideFlags, parents it to the actor at
        /// Actor.Location, and scales it uniformly. For example, CollisionSize2D 1.5 gives a scale
        /// of (1.5, 1.5, 1.5). Returns null with no actor, no pool, or no element from the pool.
        /// </summary>
        public virtual SpriteRenderer SetAlianceCircle(NxActor Actor, float CollisionSize2D, Color TeamColor)
        {
            if (Actor == null || selectionCirclePools == null)
                return null;

            SpriteRenderer cachedSpRd = selectionCirclePools.GetElement();
            if (cachedSpRd != null)
            {
                cachedSpRd.gameObject.hideFlags = HideFlags.None;
                cachedSpRd.transform.parent = Actor.transform;
                cachedSpRd.transform.position = Actor.Location;
                cachedSpRd.transform.localScale = Vector3.one * CollisionSize2D;
                cachedSpRd.color = TeamColor;
            }

            return cachedSpRd;
        }

        /// <summary>
        /// Enemy indicators come from the same circle pool, so Died releases either kind the same
        /// way.
        /// </summary>
        public virtual SpriteRenderer SetSelectionEnemyIndicator(NxActor Actor, float CollisionSize2D, Color TeamColor)
        {
            return SetAlianceCircle(Actor, CollisionSize2D, TeamColor);
        }

        /// <summary>
        /// Called by a hit helper when it finishes, returning it to its pool.
        /// </summary>
        private void OnFinishedDisplayHit(HHDisplayHitHelper DisplayHitHelper)
        {
            if (DisplayHitHelperPools != null)
                DisplayHitHelperPools.ReleaseElement(DisplayHitHelper, true);
        }

        protected virtual void OnClicked_Pause(HHSpriteButtonHelper clickedButton)
        {
            // Ignores the click in any of these cases: a loading scene exists, there is no owner,
            // world or game info, the world has not started, no match is in progress, or the
            // controller is not in the Playing state.
            if (HHLoadingScene.instance != null || PlayerOwner == null || PlayerOwner.WorldInfo == null || PlayerOwner.WorldInfo.GameInfo == null
                || PlayerOwner.WorldInfo.bStartup == false
                || PlayerOwner.WorldInfo.GameInfo.MatchIsInProgress() == false
                || PlayerOwner.IsInState(NxControllerStateMachine.EControllerState.Playing) == false)
                return;

            if (BackendHudCtrl != null)
                BackendHudCtrl.InGamePause();
        }

        protected void OnClicked_AutoSkill(HHSpriteButtonHelper clickedButton)
        {
            // Copies the button's toggle state straight into the auto-battle setting.
            Singleton<HHPlayerSetting>.instance.ToggleAutoBattle = clickedButton.ToggleState;
        }

        public virtual void WarningLowHealth()
        {
            HHCamera.instance.PlayWarning();
        }
    }
}
