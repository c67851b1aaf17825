/*
 * Sets up and runs the team-match rules on top of HHGame, covering the match from start-up through
 * asset preloading, level loading, spawning, combat and the end of the match. OnAwake and OnStart
 * set the pixel-to-world scale and turn it into shared static distances that other gameplay code
 * reads. The loading coroutines (PreloadPackage, StartupPackage, LoadLevel and the PlayMaker
 * loaders) share the preload and dynamic package lists: each pass loads one batch of bundles and
 * clears the lists, GenerateCharacterPool gathers more entries into them, and a second pass loads
 * those. Spawning goes through RestartPlayer and SpawnDefaultPawnFor, which pick a pawn class from
 * the controller type and its replication info. Team membership is split at team number 10.
 * Several entry points (Revival, OnTimerReqEndMatch, AllowBulletTime) hand work to whichever state
 * machine is current.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Telnolor.Engine;
using Telnolor.Core;
using Telnolor.Engine.Controller;
using Telnolor.Network;

using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Message;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.Pool;
using Telnolor.HiddenHeart.PlayMaker;

using Telnolor.Helper;
using Telnolor.Helper.Music;

using Telnolor.AssetBundleHelper;
using Telnolor.Engine.Message;
using Telnolor.Level;
using Telnolor.Pool;
using Telnolor.Engine.Configurations;

namespace Telnolor.HiddenHeart
{
    /// <summary>
    /// HHTeamGame.
    /// </summary>
	public class HHTeamGame : HHGame
    {
        /// <summary>
        /// Shared switch copied from the configured DefaultPlayerHasSkillBenefit each time OnAwake
        /// runs, so the value seen by other code is whatever the most recently awakened game
        /// loaded.
        /// </summary>
        public static bool PlayerHasSkillBenefit;

        /// <summary>
        /// Value loaded from configuration, which becomes PlayerHasSkillBenefit in OnAwake.
        /// </summary>
        [NxConfigAttribute]
        bool DefaultPlayerHasSkillBenefit;

        #region Variable

        /// <summary>
        /// Starts at 50 and is rescaled in OnStart to 50 times MakePixelPerfectUnit, so it is in
        /// world units after start-up.
        /// </summary>
        public static float LocalAvoidanceRadius = 50f;

        /// <summary>
        /// OnStart sets this to overlapDepth. Until OnStart runs, it and sqrStoppingDistance keep
        /// these starting values.
        /// </summary>
        public static float stoppingDistance = 0.1f;
        /// <summary>
        /// Squared copy of stoppingDistance, set in OnStart so distance checks can compare squared
        /// magnitudes without a square root. For example, if overlapDepth were 0.1, this would be
        /// 0.01.
        /// </summary>
        public static float sqrStoppingDistance = 0.1f;

        /// <summary>
        /// Unit100 and Unit50 are 100 and 50 pixels expressed in world units once OnStart has
        /// rescaled them.
        /// </summary>
        public static float Unit100 = 100f;
        public static float Unit50 = 50f;

        /// <summary>
        /// Rescaled in OnStart to 10 pixels in world units. stoppingDistance is copied from it.
        /// </summary>
        public static float overlapDepth = 10f;

        /// <summary>
        /// Rescaled in OnStart to 30 pixels in world units.
        /// </summary>
        public static float WithinVerticalMeleeAttackRange = 30f;

        public static float worldGroundFriction = 25f;

        /// <summary>
        /// Stored as a fraction after InitGame, which reads the option as a whole percentage and
        /// multiplies it by 0.01, so an option of 50 becomes 0.5. If the option is absent, InitGame
        /// sets it to 0, replacing this starting value.
        /// </summary>
        static float _DamageAbsorbRateWhenDuringSkill = 50f;

        #endregion

        #region Accessor

        /// <summary>
        /// Gets the Type of the default pawn class.
        /// </summary>
        /// <value>The type of the default pawn class.</value>
        override protected System.Type DefaultPawnClass { get { return typeof(HHAIPlayerPawn); } }
		
		/// <summary>
		/// Gets the Type of the HUD class.
		/// </summary>
		/// <value>The type of the HUD class.</value>
		override protected System.Type HUDTypeClass { get { return typeof(HHTeamHUD); } }

        /// <summary>
        /// Gets the name of the game message class.
        /// </summary>
        /// <value>The name of the game message class.</value>
		override protected string GameMessageClassName { get { return "Telnolor.HiddenHeart.Message.HHGameMessage"; } }
		
		/// <summary>
		/// Gets the name of the death message class.
		/// </summary>
		/// <value>The name of the death message class.</value>
		override protected string DeathMessageClassName { get { return "Telnolor.HiddenHeart.Message.HHDeathMessage"; } }
		
		/// <summary>
		/// Gets the Type HHAIController Class.
		/// </summary>
		/// <value>The Type of the AIController Class.</value>
		virtual public System.Type AIControllerClass { get { return typeof(HHAIController); } }
		
		/// <summary>
		/// Gets the Type HHAIPlayerController Class.
		/// </summary>
		/// <value>The Type of the AIPlayerController Class.</value>
		virtual public System.Type AIPlayerControllerClass { get { return typeof(HHAIPlayerController); } }
		
		/// <summary>
		/// Gets the Type HHAIPawn Class.
		/// </summary>
		/// <value>The Type of the AIPawn Class.</value>
		virtual public System.Type AIPawnClass { get { return typeof(HHAIPawn); } }

        /// <summary>
        /// Gets the Type HHAIBossController Class.
        /// </summary>
        /// <value>The Type of the AIBossController Class.</value>
        virtual public System.Type AIBossControllerClass { get { return typeof(HHAIBossController); } }

        /// <summary>
        /// Gets the Type HHAIBossPawn Class.
        /// </summary>
        /// <value>The Type of the AIBossPawn Class.</value>
        virtual public System.Type AIBossPawnClass { get { return typeof(HHAIBossPawn); } }

        /// <summary>
        /// Gets the Type HHAIPlayerPawn Class.
        /// </summary>
        /// <value>The Type of the AIPlayerPawn Class.</value>
        virtual public System.Type AIPlayerPawnClass { get { return typeof(HHAIPlayerPawn); } }

        /// <summary>
        /// Gets or sets the damage absorb rate when during skill.
        /// </summary>
        /// <value>The damage absorb rate when during skill.</value>
        public static float DamageAbsorbRateWhenDuringSkill { get { return _DamageAbsorbRateWhenDuringSkill; } private set { _DamageAbsorbRateWhenDuringSkill = value; } }

        /// <summary>
        /// Gets or sets the my team info.
        /// </summary>
        /// <value>My team info.</value>
        public HHTeamInfo myTeamInfo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Telnolor.HiddenHeart.HHTeamGame"/> received leave game.
        /// </summary>
        /// <value><c>true</c> if'b received leave game; otherwise, <c>false</c>.</value>
        public bool bReceivedLeaveGame { get; set; }

        /// <summary>
        /// Gets or sets the end game reason.
        /// </summary>
        /// <value>The end game reason.</value>
        public string EndGameReason { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Telnolor.HiddenHeart.HHTeamGame"/> player win.
        /// </summary>
        /// <value><c>true</c> if'b player win; otherwise, <c>false</c>.</value>
        public bool bPlayerWin { get; set; }

        /// <summary>
        /// Gets or sets the winner PRI.
        /// </summary>
        /// <value>The winner PRI.</value>
        public HHPlayerReplicationInfo WinnerPRI { get; set; }

        /// <summary>
        /// Gets the type of the current match.
        /// </summary>
        /// <value>The type of the current match.</value>
        public virtual MatchType CurrentMatchType { get { return MatchType.NONE; } }

        /// <summary>
        /// Gets the type of the state machine behaviour ex class.
        /// </summary>
        /// <value>The type of the state machine behaviour ex class.</value>
        public override System.Type StateMachineBehaviourExClass { get { return typeof(HHTeamGameStateMachine); } }

        #endregion

        #region Original

        /// <summary>
        /// Transform of the cached scene camera, filled lazily by EffectIsRelevant together with
        /// NxGameInfo.cacheSceneCamera.
        /// </summary>
        public static Transform cacheSceneCameraTransform;

        /// <summary>
        /// The enemy color.
        /// </summary>
        [NxConfigAttribute]
        protected Color EnemyColor = Color.red;

        /// <summary>
        /// Character families whose spine pools GenerateCharacterPool builds. Only the dynamic list
        /// is filled by the level and PlayMaker gatherers shown here, and LoadLevel and
        /// GatherPlayMakerResources clear both lists.
        /// </summary>
        protected List<HHFamilyInfo> PreloadFamilyInfos = new List<HHFamilyInfo>();
        protected List<HHFamilyInfo> DynamicloadFamilyInfos = new List<HHFamilyInfo>();

        /// <summary>
        /// Knockdown duration bounds in seconds. InitGame may replace them from the
        /// KnockdownDurationMin and KnockdownDurationMax options.
        /// </summary>
        [HideInInspector]
        public float KnockdownDurationMin = 0.5f;
        [HideInInspector]
        public float KnockdownDurationMax = 3f;

        /// <summary>
        /// InitGame reads this from the integer option bUseGlobalCoolTime: any non-zero value means
        /// true and 0 means false. If the option is absent, the current value is kept.
        /// </summary>
        [NxConfigAttribute]
        [HideInInspector]
        public bool bUseGlobalCoolTime = true;

        /// <summary>
        /// InitGame always rewrites this from the GlobalCoolTime option and falls back to 3, not to
        /// the current field value.
        /// </summary>
        [HideInInspector]
        public int GlobalCoolTime = 3;

        /// <summary>
        /// Colours indexed by team index, read by GetTeamColor. Indexes past the end of the array
        /// give red.
        /// </summary>
        [NxConfigAttribute]
        protected Color[] TeamColors;

        /// <summary>
        /// Candidate tracks from which PlayMusic() picks one at random.
        /// </summary>
        [NxConfigAttribute]
        protected string[] BackgroundMusics;

        /// <summary>
        /// Configured blend duration. LoadDataUsingGameInfoConfig gives the character pool a fixed
        /// 1/30 second and does not read this field.
        /// </summary>
        [NxConfigAttribute]
        [HideInInspector]
        protected float CharacterAnimBlendDuration;

        /// <summary>
        /// Configured value that LoadDataUsingGameInfoConfig copies into the static
        /// msPendingBlendOutTime, so code without a game reference can read it.
        /// </summary>
        [NxConfigAttribute]
        protected float PendingBlendOutTime = 0f;
        static public float msPendingBlendOutTime;

        /// <summary>
        /// Set by InitGame from the ActiveSkillBulletApply option (default false). When it is
        /// false, AllowBulletTime always returns false.
        /// </summary>
        [NxConfigAttribute]
        [HideInInspector]
        public bool bActiveSkillBulletApply;

        /// <summary>
        /// Configured flag that is only stored here.
        /// </summary>
        [NxConfigAttribute]
        [HideInInspector]
        public bool bUseJiggle;

        /// <summary>
        /// The startup sound packages.
        /// </summary>
        [NxConfigAttribute]
        public string[] StartupSoundPackages;

        /// <summary>
        /// Track played by PlayBosszoneBGM. Nothing plays when it is empty.
        /// </summary>
        [NxConfigAttribute]
        protected string BosszoneBGM;

        /// <summary>
        /// Type names that CreateLocalizedMessageInstance resolves and instantiates. Null or empty
        /// entries are skipped.
        /// </summary>
        [NxConfigAttribute]
        protected string[] LocalizedMessageClassNames;

        /// <summary>
        /// Order matters: the skill-benefit flag and the pixel scale are set before base.OnAwake
        /// runs, and the localized messages and pool settings are loaded afterwards. The
        /// bullet-time manager is given the world info singleton so it can work with world time.
        /// </summary>
        protected override void OnAwake()
        {
            PlayerHasSkillBenefit = DefaultPlayerHasSkillBenefit;
            
            // A half-height of 3.6 world units means the whole screen is 7.2 units tall. Dividing
            // that by TargetScreenHeight gives world units per pixel: for example, a 720-pixel
            // target gives 0.01, so 100 pixels is 1 world unit.
            this.orthographicSize = 3.6f;
            MakePixelPerfectUnit = this.orthographicSize * 2 / TargetScreenHeight;

            base.OnAwake();

            Singleton<HHBulletTimeManager>.instance.WorldInfo = NxSingleton<NxWorldInfo>.instance;

            LoadDataUsingGameInfoConfig();
        }

        /// <summary>
        /// Loads the data using game info config.
        /// </summary>
        protected bool LoadDataUsingGameInfoConfig()
        {
            // Registers the configured localized message types, fixes the character pool's
            // animation blend at 1/30 second (one frame at 30 fps), and publishes
            // PendingBlendOutTime statically. It always returns true.
            CreateLocalizedMessageInstance();

            NxSingleton<HHSpineCharacterPool>.instance.CharacterAnimBlendDuration = 1f / 30f;

            msPendingBlendOutTime = this.PendingBlendOutTime;

            return true;
        }

        /// <summary>
        /// Creates the localized message instance.
        /// </summary>
        protected override void CreateLocalizedMessageInstance()
        {
            // Resolves each configured name to a type and keeps only concrete subclasses of
            // NxLocalizedMessage. A name that does not resolve, an abstract type or an unrelated
            // type is skipped without an error.
            System.Type kParentType = typeof(NxLocalizedMessage);

            int nCount = LocalizedMessageClassNames != null ? LocalizedMessageClassNames.Length : 0;
            for (int i = 0; i < nCount; ++i)
            {
                System.Type kType = !string.IsNullOrEmpty(LocalizedMessageClassNames[i]) ? LocalizedMessageClassNames[i].GetTypeClass() : null;
                if (kType != null && !kType.IsAbstract == true && kType.IsSubclassOf(kParentType) == true)
                {
                    string kInterfaceName = kType.FullName;

                    // Instances are keyed by the type's full name, so a type listed twice is
                    // created only once and the first registration wins.
                    if (!LocalizedMessageInstances.ContainsKey(kInterfaceName))
                    {
                        NxLocalizedMessage localizedMessage = System.Activator.CreateInstance(kType) as NxLocalizedMessage;
                        if (localizedMessage != null)
                        {
                            LocalizedMessageInstances.Add(kInterfaceName, localizedMessage);
                            // The instance is boxed into an object so that the configuration
                            // loader and the string mapper can fill it through ref. Configuration
                            // values are applied first, and the localized strings are mapped
                            // afterwards.
                            object instance = localizedMessage;
                            NxSingleton<NxConfigureFileManager>.instance.SetConfigure(kType, ref instance);
                            kType.MappingLocalizedString(ref instance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ons the start.
        /// </summary>
        override protected void OnStart()
        {
            // 50 은 한픽셀의 게임 유닛을 말한다.
            HHTeamGame.LocalAvoidanceRadius = 50 * MakePixelPerfectUnit;
            // Every value below is a pixel count multiplied by MakePixelPerfectUnit, so it becomes
            // world units. With 0.01 units per pixel, Unit100 is 1.0, Unit50 is 0.5 and
            // overlapDepth is 0.1. The screen size and cull distance are cached on HHGame in the
            // same units.
            HHTeamGame.Unit100 = 100 * MakePixelPerfectUnit;
            HHTeamGame.Unit50 = 50 * MakePixelPerfectUnit;
            HHTeamGame.overlapDepth = 10 * MakePixelPerfectUnit;
            HHTeamGame.WithinVerticalMeleeAttackRange = 30 * MakePixelPerfectUnit;

            HHGame.cachedScreenWidth = Screen.width * MakePixelPerfectUnit;
            HHGame.cachedScreenHeight = Screen.height * MakePixelPerfectUnit;
            HHGame.VisibleCullDistance = 100 * MakePixelPerfectUnit;

            // Stopping distance reuses overlapDepth, and its square is computed here after
            // overlapDepth has been rescaled. Computing it earlier would square the unscaled
            // value.
            HHTeamGame.stoppingDistance = HHTeamGame.overlapDepth;
            HHTeamGame.sqrStoppingDistance = HHTeamGame.stoppingDistance * HHTeamGame.stoppingDistance;

            // Gravity is configured per pixel and converted to world units. The vector form points
            // along +Y, scaled by that value, so the sign of DefaultWorldGravityY sets the
            // direction.
            HHGame.WorldGravityY = DefaultWorldGravityY * MakePixelPerfectUnit;
            HHGame.WorldGravity = Vector3.up * HHGame.WorldGravityY;
            
            // The player settings are told which match type is starting before base.OnStart runs.
            HHPlayerSetting.instance.MatchStarting(this.CurrentMatchType);


            base.OnStart();
        }

        /// <summary>
        /// Creates the HH-specific replication info as a ScriptableObject instance instead of the
        /// base type.
        /// </summary>
        override protected void SpawnGameReplicationInfo()
        {
            GameReplicationInfo = ScriptableObject.CreateInstance<HHGameReplicationInfo>();
        }

        /// <summary>
        /// Reads match tuning from the options string after the base has parsed its own options.
        /// For example, the option DamageAbsorbRateWhenDuringSkill=30 gives 0.3, GoalScore=-5 is
        /// clamped to 0, and BulletTimeScale falls back to 0.25 when absent.
        /// </summary>
        public override void InitGame(string Options, ref string ErrorMessage)
        {
            base.InitGame(Options, ref ErrorMessage);

            this.KnockdownDurationMin = NxGameInfo.GetFloatOption(Options, "KnockdownDurationMin", this.KnockdownDurationMin);
            this.KnockdownDurationMax = NxGameInfo.GetFloatOption(Options, "KnockdownDurationMax", this.KnockdownDurationMax);

            DamageAbsorbRateWhenDuringSkill = NxGameInfo.GetIntOption(Options, "DamageAbsorbRateWhenDuringSkill", 0) * 0.01f;

            GlobalCoolTime = NxGameInfo.GetIntOption(Options, "GlobalCoolTime", 3);
            GoalScore = Mathf.Max(0, NxGameInfo.GetIntOption(Options, "GoalScore", GoalScore));

            bUseGlobalCoolTime = NxGameInfo.GetIntOption(Options, "bUseGlobalCoolTime", bUseGlobalCoolTime ? 1 : 0) == 0 ? false : true;

            bActiveSkillBulletApply = NxGameInfo.GetBoolOption(Options, "ActiveSkillBulletApply", false);
            HHBulletTimeManager.BulletTimeScale = NxGameInfo.GetFloatOption(Options, "BulletTimeScale", 0.25f);

            // A fresh UnityRandom is installed only when no RandomSeed option was given. With the
            // option present, this method leaves NxWorldInfo.Random unchanged.
            if (NxGameInfo.HasOption(Options, "RandomSeed") == false)
                NxWorldInfo.Random = new UnityRandom();
        }
        
        /// <summary>
        /// Restarts the player at a specific location.
        /// </summary>
        /// <param name="NewPlayer">New player.</param>
        /// <param name="StartSpotLocation">Start spot location.</param>
        /// <param name="StartSpotRotation">Start spot rotation.</param>
        /// <param name="PawnNetViewID">Pawn net view I.</param>
        override public void RestartPlayer(NxController NewPlayer, Vector3 StartSpotLocation, Quaternion StartSpotRotation, NetworkViewID PawnNetViewID)
        {
            // Nothing happens for a null controller or when the current state lists RestartPlayer
            // as ignored. A state machine that derives from NxGameInfoStateMachine can take over
            // the restart by returning true from RestartPlayerEx.
            if (NewPlayer == null || currentState.IsIgnoreMethod("RestartPlayer"))
                return;

            if (currentState as NxGameInfoStateMachine && (currentState as NxGameInfoStateMachine).RestartPlayerEx(NewPlayer, StartSpotLocation, StartSpotRotation, PawnNetViewID) == true)
                return;

            // An existing pawn is reused. A pawn is spawned only when the controller has none, and
            // if spawning fails the controller is made Inactive instead of being left without a
            // pawn.
            if (NewPlayer.Pawn == null)
            {
                NewPlayer.Pawn = SpawnDefaultPawnFor(NewPlayer, StartSpotLocation, StartSpotRotation);
            }

            if (NewPlayer.Pawn == null)
            {
                NewPlayer.GotoState(NxControllerStateMachine.EControllerState.Inactive);
                return;
            }

            // Both the pawn and its controller are moved to the start spot before Possess. The
            // teleport effect, default inventory and player defaults are applied after possession,
            // so they act on a possessed pawn.
            NewPlayer.Pawn.SetLocation(StartSpotLocation);
            NewPlayer.SetLocation(StartSpotLocation);
            NewPlayer.Pawn.LastStartSpot = null;
            NewPlayer.Pawn.LastStartTime = Time.time;
            NewPlayer.Possess(NewPlayer.Pawn);
            NewPlayer.Pawn.PlayTeleportEffect(true, true);
            AddDefaultInventory(NewPlayer.Pawn);
            SetPlayerDefaults(NewPlayer.Pawn);
        }

        /// <summary>
        /// Restart without an explicit location. A non-zero SavedLocation wins over the level's
        /// player start. With a zero SavedLocation and no player start found, the method returns
        /// without spawning anything.
        /// </summary>
        override public void RestartPlayer(NxController NewPlayer, NetworkViewID PawnNetViewID)
        {
            // AI controllers have their queued commands cleared, so the restarted pawn does not
            // carry out orders left from before.
            if (NewPlayer as HHAIController)
            {
                (NewPlayer as HHAIController).ResetCommandList();
            }

            HHLevelZonePlayerStart startSpot = FindPlayerStart(NewPlayer);

            if(NewPlayer.SavedLocation.IsZero() == false)
                startSpot = null;
            else
            if(startSpot == null)
                return;

            // Uses the start spot's position when one was chosen, otherwise the saved location,
            // which the check above guarantees is non-zero.
            Vector3 startLocation = startSpot != null ? startSpot.position : NewPlayer.SavedLocation;

            if(NewPlayer.Pawn == null)
            {
                NewPlayer.Pawn = SpawnDefaultPawnFor(NewPlayer, startLocation, Quaternion.identity);
            }

            if(NewPlayer.Pawn == null)
            {
                NewPlayer.GotoState(NxControllerStateMachine.EControllerState.Inactive);
            }
            else
            {
                // The pawn's scale is multiplied by the start spot's x and y scale and stored as
                // originScale3D, so later code has the spawned scale as its base. For example,
                // scale (1, 1) at a spot scaled (-1, 1) becomes (-1, 1). Without a spot the scale
                // is unchanged.
                Vector3 k = NewPlayer.Pawn.Scale3D;
                k.x *= startSpot != null ? startSpot.scale.x : 1f;
                k.y *= startSpot != null ? startSpot.scale.y : 1f;
                (NewPlayer.Pawn as HHGamePawn).originScale3D = k;
                NewPlayer.Pawn.Scale3D = k;

                NewPlayer.Pawn.SetLocation(startLocation);
                NewPlayer.SetLocation(startLocation);
                NewPlayer.Pawn.LastStartTime = Time.time;
                NewPlayer.Possess(NewPlayer.Pawn);
                NewPlayer.Pawn.PlayTeleportEffect(true, true);

                AddDefaultInventory(NewPlayer.Pawn);

                SetPlayerDefaults(NewPlayer.Pawn);
			}
        }

        /// <summary>
        /// Hands the pawn to the base mutator, if there is one, to adjust before play.
        /// </summary>
        public void ModifyPlayer(NxGamePawn PlayerPawn)
        {
            if (BaseMutator != null)
                BaseMutator.ModifyPlayer(PlayerPawn);
        }

        /// <summary>
        /// Asks the mutator whether the pawn's skills are silenced. Without an HHMutator the answer
        /// is false.
        /// </summary>
        public bool SliencedSkill(HHGamePawn PlayerPawn)
        {
            if ((BaseMutator as HHMutator) != null)
                return (BaseMutator as HHMutator).SliencedSkill(PlayerPawn);
            return false;
        }


        /// <summary>
        /// Gathers the preload packages.
        /// </summary>
        override public void GatherPreloadPackages()
        {
            // Only empties the preload list. The package lists are filled elsewhere, for example
            // by LoadLevel and GenerateCharacterPool.
            PreloadPackages.Clear();

        }


        /// <summary>
        /// Preloads the package.
        /// </summary>
        override public IEnumerator PreloadPackage()
        {
            // Coroutine that runs in two passes. The first loads the preload and dynamic bundles,
            // builds emitter pools for the emitter assets among them, loads sounds, and then
            // clears every list. GenerateCharacterPool then refills the lists with the
            // animation-event resources of the queued families, and the second pass loads those.
            // bLoadedPreloadAsset becomes true only after both passes.
            bTryLoadPreloadAsset = true;
            yield return null;

            NxAssetLoader assetLoader = NxSingleton<NxAssetLoader>.instance;

            // The loader is polled once per frame until the queued bundles finish. Emitter pools
            // are built only after that, because they need the loaded assets.
            assetLoader.EnqueueLoadAssets(PreloadPackages, EAssetPackageFlag.Preload);
            while (!assetLoader.IsLoadCompleted) yield return null;

            NxEmitterPool EmitterPool = NxSingleton<NxEmitterPool>.instance;
            for (int i = 0, n = PreloadPackages.Count; i < n; ++i)
            {
                if (PreloadPackages[i].IsEmitterAsset())
                {
                    EmitterPool.GenerateEmitterPool(PreloadPackages[i]);
                    yield return null;
                }
            }

            assetLoader.EnqueueLoadAssets(DynamicLoadPackages, EAssetPackageFlag.Dynamic);
            while (!assetLoader.IsLoadCompleted) yield return null;

            for (int i = 0, n = DynamicLoadPackages.Count; i < n; ++i)
            {
                if (DynamicLoadPackages[i].IsEmitterAsset())
                {
                    EmitterPool.GenerateEmitterPool(DynamicLoadPackages[i]);
                    yield return null;
                }
            }

            // Sounds are skipped entirely when the effects volume is 0, both here and in the
            // second pass.
            NxSoundAssetManager soundPool = NxSingleton<NxSoundAssetManager>.instance;
            if (HHPlayerSetting.instance.VolumeSFX > 0)
            {
                soundPool.LoadSoundAssetsPreload(PreloadSoundPackages);
                soundPool.LoadSoundAssets(DynamicLoadSoundPackages);
            }

            // The lists are cleared before GenerateCharacterPool so that the second pass sees only
            // what character-pool gathering adds.
            PreloadPackages.Clear();
            PreloadSoundPackages.Clear();
            DynamicLoadPackages.Clear();
            DynamicLoadSoundPackages.Clear();

            IEnumerator _enumerator = GenerateCharacterPool();
            while (_enumerator.MoveNext()) yield return null;

            // Second pass. Every entry gathered for the characters gets an emitter pool, without
            // the IsEmitterAsset check used in the first pass. The completion wait still runs when
            // nothing was queued.
            int PreloadPackagesCount = PreloadPackages.Count;
            if (PreloadPackagesCount > 0)
                assetLoader.EnqueueLoadAssets(PreloadPackages, EAssetPackageFlag.Preload);

            while (!assetLoader.IsLoadCompleted) yield return null;
            
            EmitterPool = NxSingleton<NxEmitterPool>.instance;
            for (int i = 0; i < PreloadPackagesCount; ++i)
            {
                EmitterPool.GenerateEmitterPool(PreloadPackages[i]);
                yield return null;
            }

            int DynamicLoadPackagesCount = DynamicLoadPackages.Count;
            if (DynamicLoadPackagesCount > 0)
            {
                assetLoader.EnqueueLoadAssets(DynamicLoadPackages, EAssetPackageFlag.Dynamic);
                while (!assetLoader.IsLoadCompleted) yield return null;

                for (int i = 0; i < DynamicLoadPackagesCount; ++i)
                {
                    EmitterPool.GenerateEmitterPool(DynamicLoadPackages[i]);
                    yield return null;
                }
            }

            if (HHPlayerSetting.instance.VolumeSFX > 0)
            {
                if (PreloadSoundPackages.Count > 0)
                    soundPool.LoadSoundAssetsPreload(PreloadSoundPackages);

                if (DynamicLoadSoundPackages.Count > 0)
                    soundPool.LoadSoundAssets(DynamicLoadSoundPackages);
            }

            bLoadedPreloadAsset = true;
		}

        /// <summary>
        /// False while GenerateCharacterPool is running and true once it has finished all families.
        /// </summary>
        protected bool bCompleteGenerateCharacterPool { get; set; }
        /// <summary>
        /// For each family, GenerateCharacterPool gathers the anim-event assets and sounds into the
        /// matching preload or dynamic lists, then builds a spine pool sized by the family's
        /// ReferenceCount. It yields after each step so that the work is spread over frames.
        /// Callers must load the lists it fills afterwards.
        /// </summary>
        protected IEnumerator GenerateCharacterPool()
        {
            bCompleteGenerateCharacterPool = false;
            
            HHSpineCharacterPool spineCharacterPool = NxSingleton<HHSpineCharacterPool>.instance;

            for (int i = 0, PreloadFamilyInfosCount = PreloadFamilyInfos.Count; i < PreloadFamilyInfosCount; ++i)
            {
                spineCharacterPool.GatherAnimEventResoures(PreloadFamilyInfos[i].SpineModelName, ref PreloadPackages, ref PreloadSoundPackages);
                yield return null;

                spineCharacterPool.GenerateSpineCharacterPool(PreloadFamilyInfos[i].SpineModelName, PreloadFamilyInfos[i].ReferenceCount);
                yield return null;
            }

            for (int i = 0, DynamicloadFamilyInfosCount = DynamicloadFamilyInfos.Count; i < DynamicloadFamilyInfosCount; ++i)
            {
                spineCharacterPool.GatherAnimEventResoures(DynamicloadFamilyInfos[i].SpineModelName, ref DynamicLoadPackages, ref DynamicLoadSoundPackages);
                yield return null;

                spineCharacterPool.GenerateSpineCharacterPool(DynamicloadFamilyInfos[i].SpineModelName, DynamicloadFamilyInfos[i].ReferenceCount);
                yield return null;
            }

            bCompleteGenerateCharacterPool = true;
        }

        /// <summary>
        /// Startups the package.
        /// </summary>
        override public IEnumerator StartupPackage()
        {
            // Loads the start-up bundles, builds their emitter pools plus the common footstep dust
            // pool, then loads the overlay effects of the skills listed by the archetype data. The
            // footstep pool is created only when there are start-up packages. Start-up sounds are
            // loaded only when the effects volume is above 0.
            bLoadedStartupPackage = false;
            NxAssetLoader assetLoader = NxSingleton<NxAssetLoader>.instance;

            NxEmitterPool EmitterPool = NxSingleton<NxEmitterPool>.instance;
            if (StartupPackages != null && StartupPackages.Length > 0)
            {
                assetLoader.EnqueueLoadAssets(StartupPackages, EAssetPackageFlag.Startup);
                while (!assetLoader.IsLoadCompleted) yield return null;

                for (int i = 0, StartupPackagesLength = StartupPackages.Length; i < StartupPackagesLength; ++i)
                {
                    if (StartupPackages[i].IsEmitterAsset())
                    {
                        EmitterPool.GenerateEmitterPool(StartupPackages[i]);
                        yield return null;
                    }
                }
                EmitterPool.GenerateEmitterPool("Effects.Common.Footstep_Dusts");
                yield return null;
            }
            
            List<string> OverlayEffectPackages = NxSingleton<HHArchetypeDataManager>.instance.GetCuriousSkillOverlayEffects();
            if (OverlayEffectPackages != null && OverlayEffectPackages.Count > 0)
            {
                assetLoader.EnqueueLoadAssets(OverlayEffectPackages, EAssetPackageFlag.Startup);
                while (!assetLoader.IsLoadCompleted) yield return null;

                // Every overlay effect package gets an emitter pool, without an emitter-asset
                // check.
                for (int i = 0, OverlayEffectPackagesLength = OverlayEffectPackages.Count; i < OverlayEffectPackagesLength; ++i)
                {
                    EmitterPool.GenerateEmitterPool(OverlayEffectPackages[i]);
                    yield return null;
                }
            }


            if (HHPlayerSetting.instance.VolumeSFX > 0 && StartupSoundPackages != null && StartupSoundPackages.Length > 0)
            {
                NxSoundAssetManager soundPool = NxSingleton<NxSoundAssetManager>.instance;
                soundPool.LoadSoundAssetsStartup(StartupSoundPackages);
            }

            // Setting this flag marks the end of start-up loading. Callers waiting on it continue
            // from here.
            bLoadedStartupPackage = true;


            yield break;
        }

        /// <summary>
        /// The pool's completion flag is cleared before the coroutine starts, so anything waiting
        /// on it cannot see a true value left from an earlier run. Regular, turret and boss
        /// controllers are pooled using the overridable AI controller class properties.
        /// </summary>
        virtual public void CreateControllerPool(int poolSize, int TurretPoolSize)
        {
            NxSingleton<HHAIControllerPool>.instance.bCompleteCreatePoolCoroutine = false;

            StartCoroutine(NxSingleton<HHAIControllerPool>.instance.CreatePoolCoroutine(AIControllerClass, poolSize, TurretPoolSize, AIBossControllerClass));
        }


        /// <summary>
        /// Creates the player controller.
        /// </summary>
        override public void CreatePlayerController()
        {
            // Builds the local team from the network player's main squad. Nothing happens when
            // there is no squad. Team 0 is created, the local player controller becomes its squad
            // leader, and each valid squad member gets an AI player controller added to the team
            // as a bot.
            HHGameHUDHelper GameHUD = NxSingleton<HHGameHUDHelper>.instance;
            HHNetworkPlayer NetworkPlayer = NxSingleton<HHNetworkPlayer>.instance;

            SquadMemberInfo[] TeamSquadMembers = NetworkPlayer.GetMainSquads(CurrentMatchType);

            if (TeamSquadMembers != null)
            {
                HHTeamInfo myTeamInfo = CreateTeam(0) as HHTeamInfo;
                this.myTeamInfo = myTeamInfo;

                HHPlayerController playerController = NxHelper.SpawnLocal<HHPlayerController>(NxHelper.outOfTheWay, Quaternion.identity, null);
                if (playerController != null)
                {
                    GenericPlayerInitialization(playerController);
                    playerController.Squad = myTeamInfo.Squads;
                    myTeamInfo.Squads.SquadLeaderPC = playerController;
                    playerController.SetTeam(myTeamInfo);
                }

                for (int i = 0, TeamSquadMembersLength = TeamSquadMembers.Length; i < TeamSquadMembersLength; ++i)
                {
                    // Empty slots and members with CID 0 are skipped.
                    if (TeamSquadMembers[i] == null || TeamSquadMembers[i].CID == 0) continue;

                    HHAIPlayerController remoteController = NxHelper.SpawnLocal<HHAIPlayerController>(NxHelper.outOfTheWay, Quaternion.identity, null);
                    if (remoteController != null)
                    {
                        remoteController.bIsPlayer = true;
                        HHPlayerReplicationInfo playerReplicationInfo = remoteController.CreatePRI(NetworkViewID.unassigned) as HHPlayerReplicationInfo;

                        // Squad slots are numbered from 1 here, while the network player's squad
                        // PRI index starts at 0. For example, SlotIndex 1 is stored at index 0.
                        NetworkPlayer.SetSquadPRI(CurrentMatchType, NetworkPlayer.UserUID, (byte)(TeamSquadMembers[i].SlotIndex - 1), remoteController.PlayerReplicationInfo as HHPlayerReplicationInfo);

                        HHCharacterInfoArchetype characterInfoArchetype = NxSingleton<HHArchetypeDataManager>.instance.GetCharacterInfoArchetype(TeamSquadMembers[i].CID);
                        // A CID without character archetype data leaves this member's controller
                        // spawned but not named, teamed or added to the team.
                        if (characterInfoArchetype == null)
                            // Data error
                            continue;

                        // OwnerPlayerName holds the local user's name, and PlayerName holds the
                        // character's display name.
                        playerReplicationInfo.OwnerPlayerName = NetworkPlayer.PlayerName;

                        playerReplicationInfo.PlayerName = characterInfoArchetype.Name;
                        playerReplicationInfo.PawnAppearanceType = HHGamePawnActor.EPawnAppearanceType.EPawnAppearanceType_WalkIn;

                        remoteController.PlayerReplicationInfo.Team = myTeamInfo;

                        // The member in slot 1 is linked to the local player controller as its
                        // remoteController. KillSquad does not kill that controller.
                        if (TeamSquadMembers[i].SlotIndex == 1)
                            playerController.remoteController = remoteController;

                        myTeamInfo.AddBot(remoteController);
                        // Requesting the portrait texture here loads it before the HUD needs it.
                        GameHUD.GetTexture(HHGameHUDHelper.GetPortraitPath(playerReplicationInfo.CID));
                    }
                }
            }
        }
        
        /// <summary>
        /// Wraps base team creation. The team gets its colour through GetTeamColor and gets a squad
        /// only when a squad AI class is configured.
        /// </summary>
        override public NxTeamInfo CreateTeam(int TeamIndex)
        {
            HHTeamInfo TeamInfo = base.CreateTeam(TeamIndex) as HHTeamInfo;

            TeamInfo.SetTeamColor(GetTeamColor(TeamIndex));

            if (SquadAIClass != null)
            {
                TeamInfo.CreateSquad(SquadAIClass);
            }
            
            return TeamInfo;
        }

        /// <summary>
        /// Team numbers below 10 form one side and numbers of 10 and above form the other. For
        /// example, teams 0 and 3 are allies, while 3 and 12 are not. Outside team games, and when
        /// either team is null, nobody is on the same team.
        /// </summary>
        override public bool OnSameTeam(ITeamInfo A, ITeamInfo B)
        {
            if (isTeamGame == false)
                return false;

            if (A == null || B == null)
                return false;

            if (A.GetTeamNum() < 10 && B.GetTeamNum() < 10)
                return true;

            if (A.GetTeamNum() >= 10 && B.GetTeamNum() >= 10)
                return true;

            return false;
        }

        /// <summary>
        /// Same split at team number 10, applied to actors.
        /// </summary>
        override public bool OnSameTeam(IActor A, IActor B)
        {
            if (isTeamGame == false)
                return false;

            if (A == null || B == null)
                return false;

            if (A.GetTeamNum() < 10 && B.GetTeamNum() < 10)
                return true;

            if (A.GetTeamNum() >= 10 && B.GetTeamNum() >= 10)
                return true;

            return false;
        }

        /// <summary>
        /// Gets the color of the team.
        /// </summary>
        /// <returns>The team color.</returns>
        /// <param name="TeamIndex">Team index.</param>
		public Color GetTeamColor(int TeamIndex)
        {
            // For an existing team with no colour (Color.clear counts as unset), the colour is
            // taken from TeamColors by index, or red when the index is past the end, and stored on
            // the team, so later calls return the stored colour. Without a team, the colour is
            // returned but not stored.
            NxTeamInfo team = base.GetTeam(TeamIndex);
            if (team != null)
            {
                if (team.TeamColor == Color.clear)
                {
                    if (TeamColors.Length > TeamIndex)
                    {
                        team.TeamColor = TeamColors[TeamIndex];
                    }
                    else
                    {
                        team.TeamColor = Color.red;
                    }
                }
                return team.TeamColor;
            }
            if (TeamIndex < TeamColors.Length)
            {
                return TeamColors[TeamIndex];
            }
            return Color.red;
        }


        #region Load level

        /// <summary>
        /// Loads the level.
        /// </summary>
        override public IEnumerator LoadLevel()
        {
            // Coroutine that loads the stage's grid map through the level manager, then gathers
            // and loads the level's dynamic bundles and sounds. It then builds the character pools
            // and loads what they gathered, builds the pools for the shared HHGame emitter
            // packages, loads PlayMaker and generates the level. bWasLevelLoaded is set to true
            // both on success and when the level manager refuses the map, so waiters are not left
            // stuck either way.
            string GridMapData = string.Empty;

            bWasLevelLoaded = false;

            HHNetworkPlayer networkPlayer = NxSingleton<HHNetworkPlayer>.instance;
            if (networkPlayer != null)
            {
                GridMapData = networkPlayer.CurrentStage.GridMapData;
            }

            HHLevelManager LevelManager = NxSingleton<HHLevelManager>.instance;

            if (!LevelManager.LoadLevel(GridMapData, networkPlayer.CurrentStage.CurrentStageType))
            {
                bWasLevelLoaded = true;
                yield break;
            }


            yield return null;

            // All six lists are emptied so that no entries from an earlier load are loaded again.
            // The level gatherer then fills only the dynamic lists.
            PreloadPackages.Clear();
            PreloadSoundPackages.Clear();
            PreloadFamilyInfos.Clear();
            DynamicLoadPackages.Clear();
            DynamicLoadSoundPackages.Clear();
            DynamicloadFamilyInfos.Clear();

            LevelManager.GatherPreloadResources(ref DynamicLoadPackages, ref DynamicLoadSoundPackages, ref DynamicloadFamilyInfos);
            yield return null;


            NxAssetLoader assetLoader = NxSingleton<NxAssetLoader>.instance;

            assetLoader.EnqueueLoadAssets(DynamicLoadPackages, EAssetPackageFlag.Dynamic);
            while (!assetLoader.IsLoadCompleted) yield return null;

            #region EMITTER
            // Yields after every entry, including those that are not emitters, so one frame is
            // used per package.
            int DynamicLoadPackagesCount = DynamicLoadPackages.Count;
            NxEmitterPool EmitterPool = NxSingleton<NxEmitterPool>.instance;
            for (int i = 0; i < DynamicLoadPackagesCount; ++i)
            {
                if (DynamicLoadPackages[i].IsEmitterAsset())
                {
                    EmitterPool.GenerateEmitterPool(DynamicLoadPackages[i]);
                }
                yield return null;
            }
            #endregion EMITTER

            NxSoundAssetManager soundPool = NxSingleton<NxSoundAssetManager>.instance;
            if (HHPlayerSetting.instance.VolumeSFX > 0)
                soundPool.LoadSoundAssets(DynamicLoadSoundPackages);

            PreloadPackages.Clear();
            PreloadSoundPackages.Clear();
            DynamicLoadPackages.Clear();
            DynamicLoadSoundPackages.Clear();

            {
                IEnumerator _enumerator = GenerateCharacterPool();
                while (_enumerator.MoveNext()) yield return null;
            }


            // Loads what GenerateCharacterPool gathered. Each of these gets an emitter pool
            // without the emitter-asset check.
            DynamicLoadPackagesCount = DynamicLoadPackages.Count;
            if (DynamicLoadPackagesCount > 0)
            {
                assetLoader.EnqueueLoadAssets(DynamicLoadPackages, EAssetPackageFlag.Dynamic);
                while (!assetLoader.IsLoadCompleted) yield return null;

                EmitterPool = NxSingleton<NxEmitterPool>.instance;
                for (int i = 0; i < DynamicLoadPackagesCount; ++i)
                {
                    EmitterPool.GenerateEmitterPool(DynamicLoadPackages[i]);
                    yield return null;
                }
            }

            // Unlike the volume checks above, this sound load depends on the ToggleSFX setting,
            // and it waits until the sound manager reports completion.
            if (HHPlayerSetting.instance.ToggleSFX)
            {
                if (DynamicLoadSoundPackages.Count > 0)
                    soundPool.LoadSoundAssets(DynamicLoadSoundPackages);

                while (!soundPool.IsLoadSoundCompleted) yield return null;
            }

            #region EMITTER
            // Emitter packages registered globally on HHGame are pooled here and cleared at the
            // end, so the next level starts with an empty list.
            EmitterPool = NxSingleton<NxEmitterPool>.instance;
            for (int i = 0, n = HHGame.EmitterPackages.Count; i < n; ++i)
            {
                EmitterPool.GenerateEmitterPool(HHGame.EmitterPackages[i]);
                yield return null;
            }
            #endregion EMITTER

            yield return null;


            {
                // PlayMaker is loaded before the level is generated.
                IEnumerator _enumerator = LoadPlayMaker();
                while (_enumerator.MoveNext()) yield return null;
            }


            {
                IEnumerator _enumerator = LevelManager.GenerateLevel();
                while (_enumerator.MoveNext()) yield return null;
            }

            HHGame.EmitterPackages.Clear();

            bWasLevelLoaded = true;
        }

        /// <summary>
        /// Resets all the package and family lists and lets the PlayMaker gatherer fill the dynamic
        /// ones. This must run before LoadResourcePlayMaker, which loads those lists.
        /// </summary>
        override protected IEnumerator GatherPlayMakerResources()
        {
            PreloadPackages.Clear();
            PreloadSoundPackages.Clear();
            PreloadFamilyInfos.Clear();
            DynamicLoadPackages.Clear();
            DynamicLoadSoundPackages.Clear();
            DynamicloadFamilyInfos.Clear();

            playMakerGatherPreloadResources.GatherPreloadResources(ref DynamicLoadPackages, ref DynamicLoadSoundPackages, ref DynamicloadFamilyInfos);

            yield break;
        }


        /// <summary>
        /// Runs the same two-pass load as LoadLevel over the lists filled by
        /// GatherPlayMakerResources: the bundles, emitter pools and sounds, then the character
        /// pools and the extra entries they gathered. Unlike LoadLevel, it does not wait for the
        /// sounds to finish loading.
        /// </summary>
        override protected IEnumerator LoadResourcePlayMaker()
        {
            NxAssetLoader assetLoader = NxSingleton<NxAssetLoader>.instance;

            assetLoader.EnqueueLoadAssets(DynamicLoadPackages, EAssetPackageFlag.Dynamic);
            while (!assetLoader.IsLoadCompleted) yield return null;

            #region EMITTER
            int DynamicLoadPackagesCount = DynamicLoadPackages.Count;
            NxEmitterPool EmitterPool = NxSingleton<NxEmitterPool>.instance;
            for (int i = 0; i < DynamicLoadPackagesCount; ++i)
            {
                if (DynamicLoadPackages[i].IsEmitterAsset())
                {
                    EmitterPool.GenerateEmitterPool(DynamicLoadPackages[i]);
                }
                yield return null;
            }
            #endregion EMITTER


            NxSoundAssetManager soundPool = NxSingleton<NxSoundAssetManager>.instance;
            if (HHPlayerSetting.instance.VolumeSFX > 0)
                soundPool.LoadSoundAssets(DynamicLoadSoundPackages);

            PreloadPackages.Clear();
            PreloadSoundPackages.Clear();
            DynamicLoadPackages.Clear();
            DynamicLoadSoundPackages.Clear();


            {
                IEnumerator _enumerator = GenerateCharacterPool();
                while (_enumerator.MoveNext()) yield return null;
            }


            DynamicLoadPackagesCount = DynamicLoadPackages.Count;
            if (DynamicLoadPackagesCount > 0)
            {
                assetLoader.EnqueueLoadAssets(DynamicLoadPackages, EAssetPackageFlag.Dynamic);
                while (!assetLoader.IsLoadCompleted) yield return null;

                EmitterPool = NxSingleton<NxEmitterPool>.instance;
                for (int i = 0; i < DynamicLoadPackagesCount; ++i)
                {
                    EmitterPool.GenerateEmitterPool(DynamicLoadPackages[i]);
                    yield return null;
                }
            }

            if (HHPlayerSetting.instance.ToggleSFX && DynamicLoadSoundPackages.Count > 0)
                soundPool.LoadSoundAssets(DynamicLoadSoundPackages);

            yield break;
        }

        #endregion


        /// <summary>
        /// Plays the music.
        /// </summary>
        override public void PlayMusic()
        {
            // Does nothing when the music volume is 0 or no tracks are configured. A song player
            // component is added to the world info if missing, and then the level manager plays a
            // random track.
            if (HHPlayerSetting.instance.VolumeBGM <= 0) return;

            if (BackgroundMusics == null || BackgroundMusics.Length == 0) return;

            NxSongPlayer songPlayer = NxWorldInfo.GetComponentHelper<NxSongPlayer>();
            if (songPlayer == null)
            {
                songPlayer = NxWorldInfo.AddComponentHelper<NxSongPlayer>();
            }

            int n = BackgroundMusics.Length;
            // If the randomly chosen entry is empty, the next entry is tried once, wrapping
            // around. For example, with 3 tracks and index 2 empty, index 0 is tried. If that is
            // also empty, no music plays.
            int index = UnityEngine.Random.Range(0, n);

            if (string.IsNullOrEmpty(BackgroundMusics[index]))
                index = (index + 1) % n;

            if (!string.IsNullOrEmpty(BackgroundMusics[index]))
            {
                NxSingleton<HHLevelManager>.instance.PlayMusic(BackgroundMusics[index]);
            }
        }

        /// <summary>
        /// Plays one named track, as long as the music volume is above 0. The song player component
        /// is created first if it is missing.
        /// </summary>
        override public void PlayMusic(string BackgroundMusic)
        {
            if (HHPlayerSetting.instance.VolumeBGM <= 0) return;

            NxSongPlayer songPlayer = NxWorldInfo.GetComponentHelper<NxSongPlayer>();
            if (songPlayer == null)
            {
                songPlayer = NxWorldInfo.AddComponentHelper<NxSongPlayer>();
            }

            NxSingleton<HHLevelManager>.instance.PlayMusic(BackgroundMusic);
        }

        /// <summary>
        /// Switches to the configured boss-zone track when one is set.
        /// </summary>
        virtual public void PlayBosszoneBGM()
        {
            if (string.IsNullOrEmpty(BosszoneBGM)) return;

            PlayMusic(BosszoneBGM);
        }

        /// <summary>
        /// Starts the match.
        /// </summary>
        override public void StartMatch()
        {
            // Music starts before the base match start. The PlayMaker broadcaster and the HUD are
            // notified afterwards, and game message switch 10 is broadcast.
            PlayMusic();

            base.StartMatch();

            if(playMakerEventBroadcaster.instance != null)
                playMakerEventBroadcaster.instance.MatchStarting();

            BroadcastGameMessage(10, null, null, string.Empty);


            // 모든 준비가 끝나면 플레이어 프로필 표시 시작
            HHTeamHUD HUD = HHNetworkPlayer.LocalPC.MyHUD as HHTeamHUD;
            // The local controller's HUD is cast to HHTeamHUD, and the squad portraits are created
            // once the match has started.
            HUD.CreatePlayerPortrait();
        }

        #region override

        /// <summary>
        /// Gets the default type of the player class.
        /// </summary>
        /// <returns>The default player class.</returns>
        /// <param name="C">C.</param>
        override public System.Type GetDefaultPlayerClass(NxController C)
        {
            // Uses the same order of checks as SpawnDefaultPawnFor(NxController, ...): no HH
            // replication info, then the player controller, then AI player controllers, boss,
            // destructible, turret, summon, and finally the generic AI pawn. A change to one
            // method needs the same change in the other.
            HHPlayerReplicationInfo replicationInfo = C.PlayerReplicationInfo as HHPlayerReplicationInfo;
            if (replicationInfo == null)
                return AIPawnClass;

            if (C as HHPlayerController)
            {
                return DefaultPawnClass;
            }
            else
            if (C as HHAIPlayerController)
            {
                return AIPlayerPawnClass;
            }
            
            if (replicationInfo.IsBoss)
            {
                return AIBossPawnClass;
            }
            else
            if (replicationInfo.PawnType == HHGamePawnActor.EPawnType.EPawnType_Destructible)
            {
                return typeof(HHDestructiblePawn);
            }
            else
            if (replicationInfo.PawnType == HHGamePawnActor.EPawnType.EPawnType_Turret)
            {
                return typeof(HHTurretPawn);
            }
            else
            if (replicationInfo.PawnType == HHGamePawnActor.EPawnType.EPawnType_Summon)
            {
                return typeof(HHAISummonPawn);
            }
            else
            if (C as HHAIController)
            {
                return AIPawnClass;
            }

            return AIPawnClass;
        }

        /// <summary>
        /// Ses the spawn default pawn for.
        /// </summary>
        /// <returns>The default pawn for.</returns>
        /// <param name="DefaultPlayerClass">Default player class.</param>
        /// <param name="StartSpotLocation">Start spot location.</param>
        /// <param name="StartSpotRotation">Start spot rotation.</param>
        public HHGamePawn SpawnDefaultPawnFor(System.Type DefaultPlayerClass, Vector3 StartSpotLocation, Quaternion StartSpotRotation)
        {
            // Spawns a pawn of the given class at the location. The result is null when no class
            // is given or the spawn fails. No replication info is attached here.
            if (DefaultPlayerClass == null)
                return null;

            HHGamePawn playerPawn = null;

            playerPawn = NxHelper.SpawnLocal<HHGamePawn>(DefaultPlayerClass, StartSpotLocation, StartSpotRotation, null);
            if (playerPawn == null)
                return null;

            return playerPawn;
        }

        /// <summary>
        /// Ses the spawn default pawn for.
        /// </summary>
        /// <returns>The default pawn for.</returns>
        /// <param name="NewPlayer">New player.</param>
        /// <param name="StartSpotLocation">Start spot location.</param>
        /// <param name="StartSpotRotation">Start spot rotation.</param>
        override public NxGamePawn SpawnDefaultPawnFor(NxController NewPlayer, Vector3 StartSpotLocation, Quaternion StartSpotRotation)
        {
            // Chooses the pawn type from the controller type and the replication info, in a fixed
            // priority. The local player controller and AI player controllers both get
            // HHAIPlayerPawn. The pawn receives the controller's replication info, and the result
            // is null if the spawn failed.
            NxGamePawn playerPawn = null;
            HHPlayerReplicationInfo replicationInfo = NewPlayer.PlayerReplicationInfo as HHPlayerReplicationInfo;

            if (replicationInfo == null)
            {
                playerPawn = NxHelper.SpawnLocal<HHAIPawn>(StartSpotLocation, StartSpotRotation, NewPlayer);
            }
            else if (NewPlayer as HHPlayerController)
            {
                playerPawn = NxHelper.SpawnLocal<HHAIPlayerPawn>(StartSpotLocation, StartSpotRotation, NewPlayer);
            }
            else if (NewPlayer as HHAIPlayerController)
            {
                playerPawn = NxHelper.SpawnLocal<HHAIPlayerPawn>(StartSpotLocation, StartSpotRotation, NewPlayer);
            }
            else if (replicationInfo.IsBoss)
            {
                playerPawn = NxHelper.SpawnLocal<HHAIBossPawn>(StartSpotLocation, StartSpotRotation, NewPlayer);
            }
            else if (replicationInfo.PawnType == HHGamePawnActor.EPawnType.EPawnType_Destructible)
            {
                playerPawn = NxHelper.SpawnLocal<HHDestructiblePawn>(StartSpotLocation, StartSpotRotation, NewPlayer);
            }
            else if (replicationInfo.PawnType == HHGamePawnActor.EPawnType.EPawnType_Turret)
            {
                playerPawn = NxHelper.SpawnLocal<HHTurretPawn>(StartSpotLocation, StartSpotRotation, NewPlayer);
            }
            else if (replicationInfo.PawnType == HHGamePawnActor.EPawnType.EPawnType_Summon)
            {
                playerPawn = NxHelper.SpawnLocal<HHAISummonPawn>(StartSpotLocation, StartSpotRotation, NewPlayer);
            }
            else if (NewPlayer as HHAIController)
            {
                playerPawn = NxHelper.SpawnLocal<HHAIPawn>(StartSpotLocation, StartSpotRotation, NewPlayer);
            }
            else
            {
                playerPawn = NxHelper.SpawnLocal<HHAIPawn>(StartSpotLocation, StartSpotRotation, NewPlayer);
            }

            if (playerPawn == null)
                return null;

            playerPawn.PlayerReplicationInfo = NewPlayer.PlayerReplicationInfo;

            return playerPawn;
        }

        /// <summary>
        /// Preventes the death.
        /// </summary>
        /// <returns><c>true</c>, if death was preventesed, <c>false</c> otherwise.</returns>
        /// <param name="KilledPawn">Kill pawn.</param>
        /// <param name="Killer">Killer.</param>
        /// <param name="damageType">Damage type.</param>
        /// <param name="HitLocation">Kill location.</param>
        override public bool PreventDeath(NxGamePawn KilledPawn, NxController Killer, string damageType, Vector3 HitLocation)
        {
            // Returns false at once while the state ignores Killed. Otherwise a resurrection
            // inventory is tried first, and a metamorphosis-on-death inventory is used only when
            // the pawn has no resurrection inventory. If either saves the pawn, the base check is
            // skipped.
            if (currentState.IsIgnoreMethod("Killed"))
                return false;

            bool isResurrected = false;

            if (KilledPawn != null && KilledPawn.InvManager != null)
            {
                HHResurrectionInventory resurrectionInventory = KilledPawn.InvManager.FindInventoryType<HHResurrectionInventory>();
                if (resurrectionInventory != null)
                {
                    isResurrected = resurrectionInventory.Resurrection(this, damageType, HitLocation);
                }
                else
                {
                    HHMetamorphosisInv_OnDeath metamorphosisInventory = KilledPawn.InvManager.FindInventoryType<HHMetamorphosisInv_OnDeath>();
                    if (metamorphosisInventory != null)
                    {
                        isResurrected = metamorphosisInventory.Metamorphosis(this);
                    }
                }
            }

            return isResurrected || base.PreventDeath(KilledPawn, Killer, damageType, HitLocation);
        }

        /// <summary>
        /// While the state ignores Killed, nothing is counted. Otherwise deaths are counted only
        /// for player controllers with replication info, a kill is scored whenever there is a
        /// killed controller, and the inventory is dropped. PlayMaker, the bullet-time manager and
        /// the kill notifications are then informed, in that order.
        /// </summary>
        override public void Killed(NxController Killer, NxController KilledPlayer, NxGamePawn KilledPawn, string damageType)
        {
            if (currentState.IsIgnoreMethod("Killed"))
                return;

            if (KilledPlayer != null && KilledPlayer.bIsPlayer == true && KilledPlayer.PlayerReplicationInfo != null)
            {
                KilledPlayer.PlayerReplicationInfo.Deaths += 1;
            }

            if (KilledPlayer != null)
            {
                ScoreKill(Killer, KilledPlayer);
            }

            DiscardInventory(KilledPawn, Killer);

            playMakerEventBroadcaster.NotifyPawnDead(KilledPlayer, damageType);

            HHBulletTimeManager.Killed(KilledPawn);
			
			NotifyKilled(Killer, KilledPlayer, KilledPawn, damageType);
        }

        /// <summary>
        /// Left empty, so deaths produce no broadcast messages in this game.
        /// </summary>
        override protected void BroadcastDeathMessage(NxController Killer, NxController Other, string damageType)
        { }

        /// <summary>
        /// Broadcasts the Battle Zone message.
        /// </summary>
        public void BroadcastBattleZoneMessage(int Switch, int currentBattleZoneIdx = 0, int totalBattleZoneCount = 0, string optionalObject = "")
        {
            // The zone index and the zone count are packed into one integer sent as text: the
            // index in the upper 16 bits and the count in the lower 16. For example, zone 2 of 5
            // gives (2 << 16) | 5 = 131077. The switch value is passed through unchanged.
            BroadcastLocalized("Telnolor.HiddenHeart.Message.HHBattleZoneMessage", Switch, null, null, ((currentBattleZoneIdx << 16) | totalBattleZoneCount).ToString());
        }

        /// <summary>
        /// Broadcasts the ambush message with switch 0.
        /// </summary>
        public void BroadcastAmbushMessage()
        {
            BroadcastLocalized("Telnolor.HiddenHeart.Message.HHAmbushMessage", 0, null, null, string.Empty);
        }

        /// <summary>
        /// Broadcasts the wave message.
        /// </summary>
        /// <param name="currentWaveIdx">Current wave idx.</param>
        /// <param name="totalWaveCount">Total wave count.</param>
        public void BroadcastWaveMessage(int currentWaveIdx, int totalWaveCount)
        {
            // With more than one wave, the wave index and wave count are packed into the switch
            // value using the same 16-bit split, so wave 1 of 3 gives 65539. A single wave is
            // shown as an ambush message instead.
            if (totalWaveCount > 1)
                BroadcastLocalized("Telnolor.HiddenHeart.Message.HHBattleZoneMessage", ((currentWaveIdx << 16) | totalWaveCount), null, null, string.Empty);
            else
                BroadcastLocalized("Telnolor.HiddenHeart.Message.HHAmbushMessage", 0, null, null, string.Empty);
        }

        /// <summary>
        /// Checks the no one lives.
        /// </summary>
        /// <returns><c>true</c>, if no one lives was checked, <c>false</c> otherwise.</returns>
        virtual public bool CheckNoOneLives()
        {
            // Returns true when no pawn on the teams numbered below 10 is alive. Summoned pawns
            // are not counted, and an empty pawn list also gives true.
            for (NxGamePawn pawn = NxGamePawn.AllPawns; pawn != null; pawn = pawn.NextPawn)
            {
                if (pawn as HHGamePawn && (pawn as HHGamePawn).IsSummoned)
                    continue;

                if (pawn.Health > 0 && pawn.GetTeamNum() < 10)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Bullet time is turned off before the base end-of-game handling runs.
        /// </summary>
        public override void PerformEndGameHandling()
        {
            HHBulletTimeManager.Deactivate();

            base.PerformEndGameHandling();
        }

        /// <summary>
        /// Zero damage returns at once. A burrowed pawn takes 75% of the damage, truncated to an
        /// integer, so 10 becomes 7. The dark swarm reduction and the base reduction run only while
        /// the damage stays above 0, so negative values go through only the burrow scaling.
        /// </summary>
        public override void ReduceDamage(ref int Damage, NxGamePawn injured, NxController instigatedBy, Vector3 HitLocation, ref Vector3 Momentum, string DamageType, NxActor DamageCauser)
        {
            if (Damage == 0)
                return;

            if (injured as HHGamePawn && (injured as HHGamePawn).bBurrowed)
                Damage = (int)(Damage * 0.75f);

            if (Damage > 0)
                HHDarkSwarmActor.ReduceDamage(ref Damage, injured, instigatedBy, HitLocation, ref Momentum, DamageType, DamageCauser);

            if (Damage > 0)
                base.ReduceDamage(ref Damage, injured, instigatedBy, HitLocation, ref Momentum, DamageType, DamageCauser);
        }

        /// <summary>
        /// 적 죽이기
        /// </summary>
        [NxConsoleCommand]
        virtual public void KillEnemy()
        {
            // Console command that makes every controller not on the local player's side kill its
            // pawn, except boss controllers and boss pawns. It does nothing without world info or
            // a local player controller.
            if (WorldInfo == null) return;

            NxPlayerController LocalPC = HHNetworkPlayer.LocalPC;
            if (LocalPC == null) return;

            for (NxController C = NxController.AllControllers; C != null; C = C.Next)
            {
                if (C as HHAIBossController || C.Pawn as HHAIBossPawn)
                    continue;

                if (!OnSameTeam(C, LocalPC))
                {
                    KillBot(C);
                }
            }
        }

        /// <summary>
        /// Console command like KillEnemy, but bosses are included.
        /// </summary>
        [NxConsoleCommand]
        virtual public void KillBots()
        {
            if (WorldInfo == null) return;

            NxPlayerController LocalPC = HHNetworkPlayer.LocalPC;
            if (LocalPC == null) return;

            for (NxController C = NxController.AllControllers; C != null; C = C.Next)
            {
                if (!OnSameTeam(C, LocalPC))
                {
                    KillBot(C);
                }
            }
        }

		/// <summary>
		/// Console command that kills the local player's own side, except the controller linked as
		/// the local player's remoteController (the slot-1 member).
		/// </summary>
		[NxConsoleCommand]
        virtual public void KillSquad()
        {
            if (WorldInfo == null) return;

            HHPlayerController LocalPC = HHNetworkPlayer.LocalPC;
            if (LocalPC == null) return;
			
            for (NxController C = NxController.AllControllers; C != null; C = C.Next)
            {
                if (OnSameTeam(C, LocalPC) && C != LocalPC.remoteController)
                {
                    KillBot(C);
                }
            }
        }

        /// <summary>
        /// Only a controller that is alive and has a pawn with health above 0 is made to suicide,
        /// so dead or pawnless controllers are skipped.
        /// </summary>
        virtual protected void KillBot(NxController bot)
        {
            if (bot != null && !bot.IsDead() && bot.Pawn != null && bot.Pawn.Health > 0) bot.Pawn.Suicide();
        }

        /// <summary>
        /// Empty here, so summoning does nothing unless a subclass overrides it.
        /// </summary>
        virtual public void SummonFriend(HHPlayerReplicationInfo friendPRI)
        {       
        }
        #endregion

        /// <summary>
        /// Empty here, so a failed stage does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void EndGameStageFailed()
        {
        }

        public Color GetEnemyColor()
        {
            return EnemyColor;
        }


        /// <summary>
        /// Stores the current revival setting. Revival changes it and passes the change to the
        /// state.
        /// </summary>
        public bool RevivalPawn { get; set; }
        /// <summary>
        /// Does nothing when the value is unchanged. Otherwise the value is stored and the current
        /// state's Revival function is invoked, if the state provides one.
        /// </summary>
        public void Revival(bool bRevival)
        {
            if (RevivalPawn == bRevival)
                return;

            RevivalPawn = bRevival;

            if (currentState != null)
            {
                System.Action func = currentState.FindFunction<System.Action>("Revival");
                if (func != null)
                {
                    func.Invoke();
                }
            }
        }

        /// <summary>
        /// Every living, non-deleted player pawn has its timed inventory items disposed. It then
        /// plays the victory animation, but only if it is not in a special move and is allowed to
        /// play it.
        /// </summary>
        public void PlayWonTheMatch()
        {
            for (NxGamePawn pawn = NxGamePawn.AllPawns; pawn != null; pawn = pawn.NextPawn)
            {
                HHGamePawn playerPawn = pawn as HHGamePawn;

                if (playerPawn != null && pawn.bDeleteMe == false && pawn.Health > 0 && pawn.bIsPlayer)
                {
                    if (playerPawn.InvManager != null)
                    {
                        NxLinkedList<HHTimedInventory> inventoryList = null;
                        inventoryList = playerPawn.InvManager.GetInventorys<HHTimedInventory>();
                        while (inventoryList != null)
                        {
                            if (inventoryList.Node != null) inventoryList.Node.Dispose();
                            inventoryList = inventoryList.Next;
                        }
                    }

                    if (playerPawn.IsDoingASpecialMove() == false && playerPawn.CanWonTheMatchAnimation() == true)
                    {
                        playerPawn.PlayWonTheMatchAnimation();
                    }
                }
            }
                       
        }


        /// <summary>
        /// Tells every AI controller, in turn, that the given controller and its pawn have gone
        /// away. A null controller is ignored.
        /// </summary>
        virtual public void NotifyControllerDisappeared(NxController Controller)
        {
            if (Controller == null) return;

            HHAIController HHController = null;

            for (NxController C = NxController.AllControllers; C != null; C = C.Next)
            {
                HHController = C as HHAIController;
                if (HHController != null)
                {
                    HHController.NotifyControllerDisappeared(Controller, Controller.Pawn);
                }
            }
        }

        /// <summary>
        /// Holds the boss controller most recently reported by NotifyBossPawnSpawned. It is null if
        /// that controller is not an HHAIBossController.
        /// </summary>
        public HHAIBossController BossController { get; set; }
        /// <summary>
        /// Stores the boss controller and pushes the BossSpawnScene state on top of the current
        /// state.
        /// </summary>
        public void NotifyBossPawnSpawned(NxController BossController)
        {
            this.BossController = BossController as HHAIBossController;

            this.PushStateExt(HHGameStateMachine.EHHGameState.BossSpawnScene);
        }
        

        /// <summary>
        /// Requests the end of the match right away, or after the given delay through a one-shot
        /// timer.
        /// </summary>
        virtual public void NotifyBossDeathAnimEnd(NxController BossController, float delayTime)
        {
            if(delayTime > 0f)
            {
                SetTimer(delayTime, false, "OnTimerReqEndMatch");
            }
            else
            {
                OnTimerReqEndMatch();
            }

        }

        /// <summary>
        /// If the current state has no ReqEndMatch function, the request is retried every 0.5
        /// seconds until a state provides one. The timer is then cleared. With no current state,
        /// nothing happens and no retry is scheduled.
        /// </summary>
        virtual public void OnTimerReqEndMatch()
        {
            if (currentState != null)
            {
                System.Action func = currentState.FindFunction<System.Action>("ReqEndMatch");
                if (func != null)
                {
                    func.Invoke();
                    ClearTimer("OnTimerReqEndMatch");
                }
                else
                {
                    SetTimer(0.5f, false, "OnTimerReqEndMatch");
                }
            }

        }

		/// <summary>
		/// Caches the main camera on first use, then checks whether the point lies inside the
		/// camera's view plus VisibleCullDistance on each axis. For example, with orthographic size
		/// 3.6 and a 16:9 aspect, the horizontal half-width is 6.4 plus the cull distance.
		/// </summary>
		public static bool EffectIsRelevant(Vector3 SpawnLocation)
        {
            if (NxGameInfo.cacheSceneCamera == null)
            {
                NxGameInfo.cacheSceneCamera = Camera.main;
                cacheSceneCameraTransform = NxGameInfo.cacheSceneCamera.transform;
            }

            if (Mathf.Abs(SpawnLocation.x - HHTeamGame.cacheSceneCameraTransform.position.x) < NxGameInfo.cacheSceneCamera.orthographicSize * NxGameInfo.cacheSceneCamera.aspect + HHGame.VisibleCullDistance)
            {
                if (Mathf.Abs(SpawnLocation.y - HHTeamGame.cacheSceneCameraTransform.position.y) < NxGameInfo.cacheSceneCamera.orthographicSize + HHGame.VisibleCullDistance)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the battle zone.
        /// </summary>
        override public IEnumerator StartBattleZone()
        {
            // Clears the level manager's completion flag, waits for its battle-zone coroutine to
            // finish, and then forces a garbage collection.
            HHLevelManager LevelManager = NxSingleton<HHLevelManager>.instance;
            LevelManager.bCompleteStartBattleZone = false;
            yield return LevelManager.StartBattleZone();
            System.GC.Collect();
        }

        /// <summary>
        /// Metamorphosis pawn's character.
        /// </summary>
        /// <param name="OwnerPawn"></param>
        /// <param name="CharacterStatInfo"></param>
        /// <param name="LifeSpan">Value 0 is unlimited time.</param>
        /// <returns></returns>
        public bool Metamorphosis(HHGamePawn OwnerPawn, cgt_CharacterInfo CharacterStatInfo, float LifeSpan)
        {
            // Replaces the pawn with a new one built from the given character stats, at the same
            // spot. It returns false for missing inputs, a pawn with no controller, no HH
            // replication info, or a target with the same CID as the current one. With LifeSpan
            // above 0 the current stats are saved first so that RevertMetamorphosis can restore
            // them, and a timed inventory limits how long the new form lasts. A LifeSpan of 0
            // makes the change permanent.
            if (OwnerPawn == null || CharacterStatInfo == null)
                return false;

            NxController kOwnerController = OwnerPawn.Controller;
            if (kOwnerController == null)
                return false;

            HHPlayerReplicationInfo kSourcePlayerReplicationInfo = kOwnerController.PlayerReplicationInfo as HHPlayerReplicationInfo;
            if (kSourcePlayerReplicationInfo == null || CharacterStatInfo.CID == kSourcePlayerReplicationInfo.CID)
                return false;
                        
            Vector3 kSavedOwnerPawnLocation = OwnerPawn.Location;
            Quaternion kSavedOwnerPawnRotation = OwnerPawn.Rotation;
            
            kSourcePlayerReplicationInfo.PawnAppearanceType = HHGamePawnActor.EPawnAppearanceType.EPawnAppearanceType_SpawnAt;
            kSourcePlayerReplicationInfo.ResetFamilyInfo();

            if(LifeSpan > 0f)
            {
                kSourcePlayerReplicationInfo.Save();
            }

            // Plays an explosion effect sized by the pawn's collision width. Players get the light
            // aura and everyone else gets the dark aura.
            var monsterBoomEffect = NxSingleton<NxEmitterPool>.instance.GetEmitter("Effects.Common.P_BlackMonsterExplosion");
            if (monsterBoomEffect != null)
            {
                monsterBoomEffect.transform.position = OwnerPawn.Location;

                monsterBoomEffect.startSizeMultiplier = OwnerPawn.CollisionSize2D.x / 1f;
                monsterBoomEffect.ActivateSystem();
            }

            if (kOwnerController.bIsPlayer)
            {
                var monsterBoomEffect2 = NxSingleton<NxEmitterPool>.instance.GetEmitter("Effects.Common.P_MagicAura_B_Runic");
                if (monsterBoomEffect2 != null)
                {
                    monsterBoomEffect2.transform.position = OwnerPawn.Location;

                    monsterBoomEffect2.startSizeMultiplier = OwnerPawn.CollisionSize2D.x / 1f;
                    monsterBoomEffect2.ActivateSystem();
                }
            }
            else
            {
                var monsterBoomEffectDark = NxSingleton<NxEmitterPool>.instance.GetEmitter("Effects.Common.P_DarkMagicAura_B_Runic");
                if (monsterBoomEffectDark != null)
                {
                    monsterBoomEffectDark.transform.position = OwnerPawn.Location;

                    monsterBoomEffectDark.startSizeMultiplier = OwnerPawn.CollisionSize2D.x / 1f;
                    monsterBoomEffectDark.ActivateSystem();
                }
            }

            if (kOwnerController as NxAIController != null)
            {
                (kOwnerController as NxAIController).ResetCommandList();
            }

            // The old pawn is detached and flagged for death and deletion before RestartPlayer,
            // because RestartPlayer spawns a new pawn only when the controller has none. The stats
            // are overwritten first, so the new pawn is created from them.
            OwnerPawn.DetachFromController();
            OwnerPawn.bPlayDeath = true;
            OwnerPawn.bDeleteMe = true;

            kSourcePlayerReplicationInfo.OverrideWith(CharacterStatInfo);

            RestartPlayer(kOwnerController, kSavedOwnerPawnLocation, kSavedOwnerPawnRotation, NetworkViewID.unassigned);
                        
            HHGamePawn kNewPawn = kOwnerController.Pawn as HHGamePawn;
            // Spawn protection is 3, or 5 for a boss. The check runs after OverrideWith, so it
            // uses the new character's boss flag.
            kNewPawn.SpawnProtection(3 + (kSourcePlayerReplicationInfo.IsBoss == true ? 2 : 0));

            if(LifeSpan > 0f)
            {
                HHMetamorphosisInventory metamorphosisInventory = kNewPawn.InvManager.CreateInventoryExt<HHMetamorphosisInventory>();
                metamorphosisInventory.DefualtTimeRemaining = LifeSpan;
                metamorphosisInventory.ClientSetTimeRemaining(LifeSpan);
            }

            // The AI attack counter is reset so the new form starts its attack timing from zero.
            if (kOwnerController as HHAIController != null)
            {
                (kOwnerController as HHAIController).AttackCounter = 0f;
            }
            
            return true;
        }

        /// <summary>
        /// Revert pawn's character.
        /// </summary>
        /// <param name="OwnerPawn"></param>
        public void RevertMetamorphosis(HHGamePawn OwnerPawn)
        {
            // Swaps the pawn back to the stats saved by Metamorphosis. It does nothing when there
            // is no saved copy or the saved CID matches the current one. Timed inventories on the
            // old pawn are disposed, and the pawn is respawned at the same spot with 3 seconds of
            // protection. Unlike Metamorphosis, the old pawn is flagged for deletion only after
            // the new one exists.
            if (OwnerPawn == null)
                return;

            NxController kOwnerController = OwnerPawn.Controller;
            if (kOwnerController == null)
                return;

            HHPlayerReplicationInfo kSourcePlayerReplicationInfo = kOwnerController.PlayerReplicationInfo as HHPlayerReplicationInfo;
            if (kSourcePlayerReplicationInfo == null || kSourcePlayerReplicationInfo.savedPlayerReplicationInfo == null || kSourcePlayerReplicationInfo.savedPlayerReplicationInfo.CID == kSourcePlayerReplicationInfo.CID)
                return;
            
            Vector3 kSavedOwnerPawnLocation = OwnerPawn.Location;
            Quaternion kSavedOwnerPawnRotation = OwnerPawn.Rotation;

            kSourcePlayerReplicationInfo.PawnAppearanceType = HHGamePawnActor.EPawnAppearanceType.EPawnAppearanceType_SpawnAt;

            if (OwnerPawn.InvManager != null)
            {
                NxLinkedList<HHTimedInventory> inventoryList = null;
                inventoryList = OwnerPawn.InvManager.GetInventorys<HHTimedInventory>();
                while (inventoryList != null)
                {
                    if (inventoryList.Node != null) inventoryList.Node.Dispose();
                    inventoryList = inventoryList.Next;
                }
            }

            if (kOwnerController as NxAIController != null)
            {
                (kOwnerController as NxAIController).ResetCommandList();
            }

            OwnerPawn.DetachFromController();
            
            // The family info is reset before Restore, so the restored stats start from empty
            // family data.
            kSourcePlayerReplicationInfo.ResetFamilyInfo();
            kSourcePlayerReplicationInfo.Restore();

            RestartPlayer(kOwnerController, kSavedOwnerPawnLocation, kSavedOwnerPawnRotation, NetworkViewID.unassigned);
            
            HHGamePawn kNewPawn = kOwnerController.Pawn as HHGamePawn;
            kNewPawn.SpawnProtection(3f);

            if (kOwnerController as HHAIController != null)
            {
                (kOwnerController as HHAIController).AttackCounter = 0f;
            }

            OwnerPawn.bPlayDeath = true;
            OwnerPawn.bDeleteMe = true;
        }

        /// <summary>
        /// Return this.
        /// </summary>
        /// <returns></returns>
        public HHAIBossPawn GetBossPawn()
        {
            // Returns the first boss pawn in the pawn list, or null when there is none.
            for ( NxGamePawn pawn = NxGamePawn.AllPawns ; pawn != null ; pawn = pawn.NextPawn )
            {
                if ( pawn as HHAIBossPawn != null )
                {
                    return pawn as HHAIBossPawn;
                }
            }
            return null;
        }

        #endregion


        /// <summary>
        /// The current state as a team-game state machine, or null when it is another kind.
        /// </summary>
        HHTeamGameStateMachine CurrentSM { get { return currentState as HHTeamGameStateMachine; } }

        /// <summary>
        /// Bullet time is allowed only when the ActiveSkillBulletApply option was enabled and the
        /// current state is a team-game state machine, which then decides for the pawn.
        /// </summary>
        public bool AllowBulletTime(NxGamePawn OwnerPawn)
        {
            if(bActiveSkillBulletApply && CurrentSM != null)
            {
                return CurrentSM.AllowBulletTime(OwnerPawn);
            }
            return false;
        }
    }
}
