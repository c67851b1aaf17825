/*
 * Game-mode object built on NxGameInfo that names the concrete replication, controller, pawn, HUD,
 * squad AI, team and state machine types, parks shared singletons on awake, and loads assets
 * through coroutines that enqueue package names with NxAssetLoader and poll until it finishes.
 * GatherGamePawnResources walks archetype data for a character ID (family model, sounds, weapon
 * effects, projectiles, skills and, recursively, minion and transformation IDs) to fill the
 * preload lists. Each frame OnUpdate records clicks and LateUpdate runs the idle and session
 * checks, which log out after ten minutes without input or in pause and refresh the server session
 * every thirty minutes. FindBestSpot searches a spiral of grid cells for an unreserved location,
 * and OnDestroy empties pools and asset caches before unloading unused assets.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Telnolor;
using Telnolor.AssetBundleHelper;
using Telnolor.Core;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Frontend;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.PlayMaker;
using Telnolor.HiddenHeart.Pool;
using Telnolor.Helper.Music;
using Telnolor.PolyNav2D;
using Telnolor.Pool;
using Telnolor.UnityCommon;
using CYRATIA.Unity.Client;
using System.Linq;
using Telnolor.Helper.MiniJson;
using System.Text;
using System.IO;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Hidden Heart game info, b'cos its a command pattern, so i have to avoid to make too big object like PolyNav by extern them outside this class, tho they can be acessible anytime
	/// 
	/// This act as facade to controllable variable or statistic... to make sure we tweak stuff directly from script is effective... even at game runtime
	/// </summary>
	public class HHGame : NxGameInfo
	{
		/// <summary>
		/// Reference resolution; OnAwake caps wider screens to this size.
		/// </summary>
		public const float TargetScreenWidth = 1280f;
		public const float TargetScreenHeight = 720f;

		/// <summary>
		/// These overrides hand the base game info the concrete classes for replication info,
		/// player controller, default pawn, HUD, squad AI and team, so the shared framework builds
		/// game-specific objects.
		/// </summary>
		protected override Type GameReplicationInfoClass { get {return typeof(HHGameReplicationInfo);} }
		protected override Type PlayerControllerClass { get {return typeof(HHPlayerController);} }
		protected override Type DefaultPawnClass { get {return typeof(HHGamePawn);} }
		protected override Type HUDTypeClass { get {return typeof(HHGameHUD);} }
		public override Type SquadAIClass { get {return typeof(HHSquadAI);} }
		protected override Type TeamInfoClass { get {return typeof(HHTeamInfo);} }
		
		/// <summary>
		/// Static so any code can read gravity without a game instance; GetGravityY and GetGravity
		/// return these values.
		/// </summary>
		public static float WorldGravityY {get; protected set;}
		public static Vector3 WorldGravity {get; protected set;}

		[NxConfig]
		protected float DefaultWorldGravityY = -980f;
		private float _orthographicSize = 5f;
		public float orthographicSize { get {return _orthographicSize;} protected set {_orthographicSize = value;} }

		/// <summary>
		/// Setting MakePixelPerfectUnit also rescales MakeUU2PixelPerfectUU by 100, e.g. 0.01 gives
		/// 1.0 and 0.02 gives 2.0, so the two always stay in that ratio when set through this
		/// property.
		/// </summary>
		private static float _MakePixelPerfectUnit = .01f;
		public static float MakePixelPerfectUnit { 
			get {return _MakePixelPerfectUnit;}
			protected set {_MakePixelPerfectUnit = value; MakeUU2PixelPerfectUU = value * 100.0f;}
		}
		private static float _MakeUU2PixelPerfectUU = 1.0f;
		public static float MakeUU2PixelPerfectUU { get {return _MakeUU2PixelPerfectUU;} set {_MakeUU2PixelPerfectUU = value;} }
		/// <summary>
		/// Read once, when the type is first initialized; the static value does not follow later
		/// resolution changes unless the setter is called.
		/// </summary>
		private static float _cachedScreenWidth = Screen.width;
		public static float cachedScreenWidth { get {return _cachedScreenWidth;} protected set {_cachedScreenWidth = value;} }
		private static float _cachedScreenHeight = Screen.height;
		public static float cachedScreenHeight { get {return _cachedScreenHeight;} protected set {_cachedScreenHeight = value;} }
		
		public static float VisibleCullDistance = 100.0f;

		/// <summary>
		/// Package name lists; GatherPreloadPackages empties PreloadPackages and PreloadPackage
		/// hands it to the asset loader.
		/// </summary>
		public List<string> PreloadPackages = new List<string>();
		public List<string> PreloadSoundPackages = new List<string>();
		public List<string> DynamicLoadPackages = new List<string>();
		public List<string> DynamicLoadSoundPackages = new List<string>();
		/// <summary>
		/// Static and shared by every GatherGamePawnResources call, so it accumulates emitter
		/// package names across characters and minions; nothing in this class clears it.
		/// </summary>
		protected static List<string> EmitterPackages = new List<string>();
		public static Material BlobShadowMaterial = null;

		private HHNetworkPlayer _NetPlayer;

		private HHGameHUDControllerBase _HUDCtrl;

		protected HHLevelManager LevelManager {get; set;}

        #region "state machine"
        public override Type StateMachineBehaviourExClass { get { return typeof(HHGameStateMachine); } }
        #endregion

        /// <summary>
        /// Caps the resolution before base setup runs, then moves the shared singletons to
        /// NxHelper.outOfTheWay so only one instance of each exists away from the scene.
        /// </summary>
        protected override void OnAwake () {
			if (Screen.width > 1280) {
				Screen.SetResolution (1280, 720, true);
			}
			base.OnAwake();
			/// move other object outside, so its single instance
			NxMonoSingleton<HHGameHUDAssetManager>.instance.SetLocation(NxHelper.outOfTheWay);
			NxMonoSingleton<Telnolor.HiddenHeart.PlayMaker.playMakerEventBroadcaster>.instance.SetLocation(this.transform.position);
			// Adds the song player component only when none exists, so repeated awakes do not
			// stack duplicates.
			NxSongPlayer _NxSongPlayer = NxWorldInfo.GetComponentHelper<NxSongPlayer>();
			if(_NxSongPlayer == null){
				_NxSongPlayer = NxWorldInfo.AddComponentHelper<NxSongPlayer>();
			}
			NxMonoSingleton<HHSpineAfterimagePool>.instance.SetLocation(NxHelper.outOfTheWay);
			NxSingleton<HHArchetypeDataManager>.instance.SetLocation(NxHelper.outOfTheWay);
			NxSingleton<HHSpineCharacterPool>.instance.SetLocation(NxHelper.outOfTheWay);
			NxSingleton<HHAIControllerPool>.instance.SetLocation(NxHelper.outOfTheWay);
			NxSingleton<HHZoneAmbientSoundPlayer>.instance.SetLocation(NxHelper.outOfTheWay);
			NxSingleton<HHLevelManager>.instance.SetLocation(NxHelper.outOfTheWay);
			NxSingleton<HHPlayTakeHitEffectHelper>.instance.SetLocation(NxHelper.outOfTheWay);
            // Seeds the last-input time so the ten-minute idle check in UpdateInputTimeCheck
            // counts from startup, not from an unset value.
            NetPlayer.LastInputTime = DateTime.UtcNow;
		}

        /// <summary>
        /// Runs after every Update, so the idle check sees the click time recorded by
        /// UpdateInputTime in the same frame.
        /// </summary>
        void LateUpdate() {
            UpdateInputTimeCheck();
			UpdateSessionChecck();
        }

		protected override void OnUpdate (float deltaTime)
		{
			base.OnUpdate (deltaTime);
            UpdateInputTime();
		}

		public override void Login (NxController Controller)
		{
		}
		
		public override void Login (NxController Controller, NetworkViewID pawnViewID)
		{
		}
		
		public override void RestartPlayer (NxController Controller, NetworkViewID PawnNetViewID)
		{
		}
		
		public override void StartHumans ()
		{
			// Walks the global linked list of controllers through Next.
			for(NxController C = NxController.AllControllers; C != null; C = C.Next)
			{
				HHPlayerController pPHC = C as HHPlayerController;
				// Only human controllers that have no pawn yet are candidates for spawning.
				if(pPHC != null && pPHC.Pawn == null)
				{
					// Returning stops the whole walk, so no later controller is spawned either
					// once the game has ended.
					if(bGameEnded)// if we are tearing down the match in cleanupLevel, we wouldn't want to spawn
						return;
					// RestartPlayer has an empty body in this class, so this only spawns if a
					// subclass fills it in.
					if(pPHC.CanRestartPlayer())
						RestartPlayer(C, NetworkViewID.unassigned);
				}
			}
		}
		
		public override void StartBots ()
		{
			for(NxController C = NxController.AllControllers; C != null; C = C.Next)
			{
				// Picks AI controllers that count as players (bots); the 'as' result is tested by
				// Unity object truthiness.
				if(C.bIsPlayer && C as NxAIController)
				{
					// In standalone play each bot is restarted and counted on its team only if a
					// pawn was actually created; otherwise bots are sent to their dead state.
					if(NxHelper.isStandAlone())
					{
						RestartPlayer(C, NetworkViewID.unassigned);
						if(C.Pawn != null){
							C.GetTeam().AddTeamMember();
						}
					}
					else
					{
						// Since we dont have a team now :P
						C.GotoState(C.DeadStateName);
					}
				}
			}
		}
		
		public override void GenericPlayerInitialization (NxController C)
		{
			var HHPC = C as NxPlayerController;
			// Only player controllers get a HUD, and always of the type given by HUDTypeClass.
			if(HHPC)
			{
				HHPC.SetHUD(HUDTypeClass);
			}
		}
		
		public bool bWasLevelLoaded {get; set;}
		public bool bPengingLevelLoad {get; set;}
		/// <summary>
		/// Default level load just marks the level loaded and finishes at once; richer loading
		/// belongs in overrides.
		/// </summary>
		public virtual IEnumerator LoadLevel ()
		{
			bWasLevelLoaded = true;
			yield break;
		}

		virtual protected void CreateLevelFromAssetbundle (String leveName, String Theme)
		{
		}

		/// <summary>
		/// Default implementation returns the player location unchanged.
		/// </summary>
		public virtual Vector3 GetLocationOutsideOfScreen (Vector3 PlayerLocation)
		{

			return PlayerLocation;
		}

		public PolyNav2D.PolyNav2D polyNav
		{
			// Resolves the current PolyNav2D on each access; FindBestSpot treats null as having no
			// navigation and gives up.
			get { return PolyNav2D.PolyNav2D.current; }
		}

		/// <summary>
		/// Steps each inner enumerator by hand and yields null per step, so every inner step costs
		/// one frame and the values the inner routines yield are not passed on; gathering always
		/// finishes before loading starts.
		/// </summary>
		protected IEnumerator LoadPlayMaker (){
			IEnumerator _enumerator = GatherPlayMakerResources();
			while(_enumerator.MoveNext()){yield return null;}
			_enumerator = LoadResourcePlayMaker();
			while(_enumerator.MoveNext()){yield return null;}
			yield break;
		}
		
		protected virtual IEnumerator GatherPlayMakerResources (){
			yield break;
		}
		
		protected virtual IEnumerator LoadResourcePlayMaker (){
			yield break;
		}
		
		public virtual void GatherPreloadPackages ()
		{
			// Base version only empties the list; with no packages added, PreloadPackage completes
			// immediately.
			PreloadPackages.Clear();
		}

		override public IEnumerator PreloadPackage(){
			// The blob shadow material is copied from Resources once and kept in a static field,
			// so later games reuse it; if the resource is missing it stays null and the load is
			// tried again next time.
			if(BlobShadowMaterial == null){
				Material oriMat = Resources.Load<Material>("BlobShadow/BlobShadow");
				if(oriMat != null){
					BlobShadowMaterial = new Material(oriMat);
				}
			}
			// An empty list still sets both flags, so callers waiting on them are not blocked.
			if(PreloadPackages.Count==0){
				bTryLoadPreloadAsset = true;
				bLoadedPreloadAsset = true;
				yield break;
			}
			var assetLoader = NxSingleton<NxAssetLoader>.instance;
			assetLoader.EnqueueLoadAssets(PreloadPackages, EAssetPackageFlag.Preload);
			// Polls the loader once per frame until its whole queue is finished, not only these
			// packages.
			while(assetLoader.IsLoadCompleted==false){
				yield return null;
			}
			bTryLoadPreloadAsset = true;
			bLoadedPreloadAsset = true;
			yield break;
		}
		
		public override IEnumerator StartupPackage(){
			// Null and empty startup lists both count as already loaded.
			if(StartupPackages==null || StartupPackages.Length == 0){
				bLoadedStartupPackage = true;
				yield break;
			}
			var assetLoader = NxSingleton<NxAssetLoader>.instance;
			assetLoader.EnqueueLoadAssets(StartupPackages, EAssetPackageFlag.System);
			while(assetLoader.IsLoadCompleted==false){
				yield return null;
			}
			bLoadedStartupPackage = true;
			yield break;
		}
		
		/// <summary>
		///  Load package which must be loaded before game start
		///  like the first picked upon level, environment gfx
		/// </summary>
		public virtual IEnumerator LevelActorPackage (){
			yield break;
		}
		
		/// <summary>
		/// Gathers the game pawn actor's package.... this is to avoid people to stay in lobby too long after battle started
		/// </summary>
		/// <param name='outPreloadPackages'>
		/// Out preload packages.
		/// </param>
		public static void GatherGamePawnResources(int CID, ref List<string> outPreloadPackages, ref List<string> outPreloadSoundPackages, ref List<HHFamilyInfo> outPreloadFamilyInfos){
			// use archetype data
			if(CID == 0){
				return;
			}
            HHArchetypeDataManager _HHArchetypeDataManager = NxSingleton<HHArchetypeDataManager>.instance;
            var characterInfoArchetype = _HHArchetypeDataManager.GetCharacterInfoArchetype(CID);
			if(characterInfoArchetype == null){
				return;
			}
			// Without a character or family archetype nothing is gathered at all, not even weapon
			// or skill resources.
			var thisFamilyInfo = _HHArchetypeDataManager.GetFamilyInfo(characterInfoArchetype.FamilyInfoIndex);
			if(thisFamilyInfo == null){
				return;
			}
			if(!String.IsNullOrEmpty (thisFamilyInfo.SpineModelName)){
				outPreloadPackages.AddUnique (thisFamilyInfo.SpineModelName);
				// Incremented on every call that reaches this character, even when the model name
				// and family are already in the lists, so the count grows per request rather than
				// per unique entry.
				++thisFamilyInfo.ReferenceCount;// indicate that this model is needed
				outPreloadFamilyInfos.AddUnique (thisFamilyInfo);
			}
			// Sound packages are gathered only while the effects volume is above zero; with it
			// muted none of the pawn sounds are preloaded.
			if(Singleton<HHPlayerSetting>.instance.VolumeSFX > 0.0f){
				var pawnSoundsGroup = characterInfoArchetype.PawnSoundsGroup;
				if(pawnSoundsGroup!=null){
					if(pawnSoundsGroup.arraySelectionSounds != null && pawnSoundsGroup.arraySelectionSounds.Length > 0){
						outPreloadSoundPackages.AddRangeUnique(pawnSoundsGroup.arraySelectionSounds);
					}
					if(pawnSoundsGroup.arrayMoveSounds != null && pawnSoundsGroup.arrayMoveSounds.Length > 0){
						outPreloadSoundPackages.AddRangeUnique(pawnSoundsGroup.arrayMoveSounds);
					}
					if(pawnSoundsGroup.arrayRoarSounds != null && pawnSoundsGroup.arrayRoarSounds.Length > 0){
						outPreloadSoundPackages.AddRangeUnique(pawnSoundsGroup.arrayRoarSounds);
					}
					if(pawnSoundsGroup.arrayDyingSounds != null && pawnSoundsGroup.arrayDyingSounds.Length > 0){
						outPreloadSoundPackages.AddRangeUnique(pawnSoundsGroup.arrayDyingSounds);
					}
					if(pawnSoundsGroup.arrayHitSounds != null && pawnSoundsGroup.arrayHitSounds.Length > 0){
						outPreloadSoundPackages.AddRangeUnique(pawnSoundsGroup.arrayHitSounds);
					}
					if(pawnSoundsGroup.arraySpellAttackSounds != null && pawnSoundsGroup.arraySpellAttackSounds.Length > 0){
						outPreloadSoundPackages.AddRangeUnique(pawnSoundsGroup.arraySpellAttackSounds);
					}
					if(pawnSoundsGroup.arraySpellBuffSounds != null && pawnSoundsGroup.arraySpellBuffSounds.Length > 0){
						outPreloadSoundPackages.AddRangeUnique(pawnSoundsGroup.arraySpellBuffSounds);
					}
					if(pawnSoundsGroup.arraySpellDebuffSounds != null && pawnSoundsGroup.arraySpellDebuffSounds.Length > 0){
						outPreloadSoundPackages.AddRangeUnique(pawnSoundsGroup.arraySpellDebuffSounds);
					}
					if(pawnSoundsGroup.arraySpellHealSounds != null && pawnSoundsGroup.arraySpellHealSounds.Length > 0){
						outPreloadSoundPackages.AddRangeUnique(pawnSoundsGroup.arraySpellHealSounds);
					}
				}
			}
			// for weapons and projectic
			var weaponArchetype = _HHArchetypeDataManager.GetGameWeaponInfo(characterInfoArchetype.WeaponIndex);
			if(weaponArchetype != null){
				// Muzzle flash names are a packed string split by HHHelper.ToStringArray; empty
				// entries are skipped and each name goes both to the preload list and to the
				// static emitter list.
				string[] muzzleFlashEffectsNames = HHHelper.ToStringArray(weaponArchetype.MuzzleFlashEffectsArray);
				if(muzzleFlashEffectsNames != null){
					for(int i = 0, iLen = muzzleFlashEffectsNames.Length; i < iLen; ++i){
						if(!String.IsNullOrEmpty(muzzleFlashEffectsNames[i])){
							outPreloadPackages.AddUnique(muzzleFlashEffectsNames[i]);
							EmitterPackages.AddUnique(muzzleFlashEffectsNames[i]);
						}
					}
				}
				// Default and critical impact effects each add their own packages, sounds and
				// emitters through GatherResources.
				HHMaterialImpactEffect thisMatImpactEffect = _HHArchetypeDataManager.GetMaterialImpactEffect (weaponArchetype.DefaultImpactEffectIdx);
				if(thisMatImpactEffect != null){
					thisMatImpactEffect.GatherResources(ref outPreloadPackages, 
												ref outPreloadSoundPackages, ref EmitterPackages);
				}
				thisMatImpactEffect = _HHArchetypeDataManager.GetMaterialImpactEffect (weaponArchetype.CriticalImpactEffectIdx);
				if(thisMatImpactEffect != null){
					thisMatImpactEffect.GatherResources(ref outPreloadPackages, 
												ref outPreloadSoundPackages, ref EmitterPackages);
				}
				int [] thisProjIdxs = HHHelper.ToIntArray(weaponArchetype.ProjectileIdxsArray);
				if(thisProjIdxs != null){
					for(int i = 0, iLen = thisProjIdxs.Length; i < iLen; ++i){
						// Projectile index 0 is skipped as empty.
						if(thisProjIdxs[i] == 0){
							continue;
						}
						HHProjectileArchetype thisProjArchetype = _HHArchetypeDataManager.GetProjectileArchetype(thisProjIdxs[i]);
						if(thisProjArchetype != null){
							if(!String.IsNullOrEmpty(thisProjArchetype.ProjFlightPackage)){
								outPreloadPackages.AddUnique(thisProjArchetype.ProjFlightPackage);
								EmitterPackages.AddUnique(thisProjArchetype.ProjFlightPackage);
							}
							if(!String.IsNullOrEmpty(thisProjArchetype.ProjExplosionPackage)){
								outPreloadPackages.AddUnique(thisProjArchetype.ProjExplosionPackage);
								EmitterPackages.AddUnique(thisProjArchetype.ProjExplosionPackage);
							}
							if(Singleton<HHPlayerSetting>.instance.VolumeSFX > 0.0f){
								if(!String.IsNullOrEmpty(thisProjArchetype.EventSoundPackages)){
									string [] packageNames = HHHelper.ToStringArray(thisProjArchetype.EventSoundPackages);
									if(packageNames != null){
										for(int j = 0, jLen = packageNames.Length; j < jLen; ++j){
											// Event sound names starting with P_ go to the general
											// preload list, all others to the sound list; e.g.
											// "P_Boom,Hit" would split into one of each, assuming
											// the packed string splits on commas.
											if(packageNames[j].StartsWith("P_")){
												outPreloadPackages.AddUnique(packageNames[j]);
											}else{
												outPreloadSoundPackages.AddUnique(packageNames[j]);
											}
										}
									}
								}
							}
							thisMatImpactEffect = _HHArchetypeDataManager.GetMaterialImpactEffect (thisProjArchetype.DefaultImpactEffectIdx);
							if(thisMatImpactEffect != null){
								thisMatImpactEffect.GatherResources(ref outPreloadPackages, 
															ref outPreloadSoundPackages, ref EmitterPackages);
							}
							thisMatImpactEffect = _HHArchetypeDataManager.GetMaterialImpactEffect (thisProjArchetype.CriticalImpactEffectIdx);
							if(thisMatImpactEffect != null){
								thisMatImpactEffect.GatherResources(ref outPreloadPackages, 
															ref outPreloadSoundPackages, ref EmitterPackages);
							}
						}
					}
				}
			}
			// for minions and transformation
			List<int> minionCIDs = new List<int>();
			if(characterInfoArchetype.DefaultInventory != null){
				for(int i = 0, iLen = characterInfoArchetype.DefaultInventory.Length; i < iLen; ++i){
					var skillArchetype = _HHArchetypeDataManager.GetSkillInfo(characterInfoArchetype.DefaultInventory[i]);
					if(skillArchetype != null){
						HHMaterialImpactEffect thisMatImpactEffect = _HHArchetypeDataManager.GetMaterialImpactEffect (skillArchetype.SkillImpactEffectIdx);
						if(thisMatImpactEffect != null){
							thisMatImpactEffect.GatherResources(ref outPreloadPackages, 
														ref outPreloadSoundPackages, ref EmitterPackages);
						}
						if(skillArchetype.thisProjectileArchetype != null){
							if(!String.IsNullOrEmpty(skillArchetype.thisProjectileArchetype.ProjFlightPackage)){
								outPreloadPackages.AddUnique(skillArchetype.thisProjectileArchetype.ProjFlightPackage);
								EmitterPackages.AddUnique(skillArchetype.thisProjectileArchetype.ProjFlightPackage);
							}
							if(!String.IsNullOrEmpty(skillArchetype.thisProjectileArchetype.ProjExplosionPackage)){
								outPreloadPackages.AddUnique(skillArchetype.thisProjectileArchetype.ProjExplosionPackage);
								EmitterPackages.AddUnique(skillArchetype.thisProjectileArchetype.ProjExplosionPackage);
							}
							if(Singleton<HHPlayerSetting>.instance.VolumeSFX > 0.0f){
								if(!String.IsNullOrEmpty(skillArchetype.thisProjectileArchetype.EventSoundPackages)){
									string [] packageNames = HHHelper.ToStringArray(skillArchetype.thisProjectileArchetype.EventSoundPackages);
									if(packageNames != null){
										for(int j = 0, jLen = packageNames.Length; j < jLen; ++j){
											if(packageNames[j].StartsWith("P_")){
												outPreloadPackages.AddUnique(packageNames[j]);
											}else{
												outPreloadSoundPackages.AddUnique(packageNames[j]);
											}
										}
									}
								}
								if(!String.IsNullOrEmpty(skillArchetype.thisProjectileArchetype.ExplosionSoundPackage)){
									outPreloadSoundPackages.AddUnique (skillArchetype.thisProjectileArchetype.ExplosionSoundPackage);
								}
							}
						}
						if(!String.IsNullOrEmpty(skillArchetype.OptionObject)){
							// The MinionCID option may hold several IDs; each is added once.
							if(NxGameInfo.HasOption(skillArchetype.OptionObject, "MinionCID")){
								int [] validMinionCIDs = HHHelper.ToIntArray(NxGameInfo.ParseOption(skillArchetype.OptionObject, "MinionCID"));
								if(validMinionCIDs != null){
									for(int j = 0, jLen = validMinionCIDs.Length; j < jLen; ++j){
										minionCIDs.AddUnique (validMinionCIDs[j]);
									}
								}
							}
							// A MetamorphosisCID of 0 means the skill has no transformation.
							int MetamorphosisCID = NxGameInfo.GetIntOption(skillArchetype.OptionObject, "MetamorphosisCID", 0);
							if(MetamorphosisCID != 0){
								minionCIDs.AddUnique (MetamorphosisCID);
							}
						}
						HHSkillInventory.TimedInventoryArchetype tmpInventoryArchetype = skillArchetype.timedInventoryArchetype;
						// Follows the chain of timed inventory archetypes through Next, adding any
						// OverlayEffect package named in each link's override options.
						while(tmpInventoryArchetype != null){
							if(!String.IsNullOrEmpty(tmpInventoryArchetype.OverrideOpt)){
								if(NxGameInfo.HasOption(tmpInventoryArchetype.OverrideOpt, "OverlayEffect")){
									String overlayEffectName = NxGameInfo.ParseOption(tmpInventoryArchetype.OverrideOpt, "OverlayEffect");
									if(!String.IsNullOrEmpty(overlayEffectName)){
										outPreloadPackages.AddUnique(overlayEffectName);
										EmitterPackages.AddUnique(overlayEffectName);
									}
								}
							}
							tmpInventoryArchetype = tmpInventoryArchetype.Next;
						}
					}
				}
			}
			// for minions and transformation and whatever
			for(int i = 0, iLen = minionCIDs.Count; i < iLen; ++i){
				GatherGamePawnResources(minionCIDs[i], ref outPreloadPackages, ref outPreloadSoundPackages, ref outPreloadFamilyInfos);
			}
		}

		virtual public IEnumerator StartBattleZone()
		{
			yield break;
		}

        public int GetBattleZoneCount()
        {
            // Delegates to the level manager singleton; the count is whatever that manager has
            // loaded.
            return NxSingleton<HHLevelManager>.instance.BattleZoneInfosCount;
        }

		public virtual void PlayMusic()
		{
		}

		public virtual void PlayMusic(string BackgroundMusic)
		{
		}

		protected override void LoadDamageType ()
		{
			// Damage types load only when a filename is set, resolved under the streaming assets
			// folder.
			if(!String.IsNullOrEmpty(DamageTypeFilename)){
				NxSingleton<NxWorldInfo>.instance.CreatetDamageTypeManager (Path.Combine(Application.streamingAssetsPath, DamageTypeFilename));
			}
		}

		/// <summary>
		/// Pools and caches are emptied first so the assets they hold are no longer referenced when
		/// UnloadUnusedAssets runs; base teardown follows, and a forced garbage collection runs
		/// last.
		/// </summary>
		override public void OnDestroy(){
			if(NxSingleton<NxSoundAssetManager>.instance!=null){
				NxSingleton<NxSoundAssetManager>.instance.ClearDynamicLoadedAssets();
			}

			if(NxSingleton<NxAssetLoader>.instance!=null){
				NxSingleton<NxAssetLoader>.instance.ClearDynamicLoadedAssets();
			}

			if(NxSingleton<NxEmitterPool>.instance != null){
				NxSingleton<NxEmitterPool>.instance.Clear();
			}

			if(NxSingleton<HHSpineCharacterPool>.instance != null){
				NxSingleton<HHSpineCharacterPool>.instance.Clear();
			}

			if(NxSingleton<HHAIControllerPool>.instance != null){
				NxSingleton<HHAIControllerPool>.instance.Clear();
			}

			if(NxSingleton<HHZoneAmbientSoundPlayer>.instance!=null){
				NxSingleton<HHZoneAmbientSoundPlayer>.instance.Stop();
			}
			
			if(NxSingleton<HHLevelManager>.instance!=null){
				NxSingleton<HHLevelManager>.instance.Reset();
			}
			
			if(NxSingleton<HHPlayTakeHitEffectHelper>.instance!=null){
				NxSingleton<HHPlayTakeHitEffectHelper>.instance.Reset();
			}

			if(NxSingleton<HHGameHUDHelper>.instance!=null){
				NxSingleton<HHGameHUDHelper>.instance.Reset();
			}
			UnityEngine.Resources.UnloadUnusedAssets();
			
			base.OnDestroy();

			GC.Collect ();
		}
		
		/// <summary>
		/// With the default of 25 the spiral in FindBestSpot covers a 5 by 5 block of cells around
		/// the start.
		/// </summary>
		protected const int DefaultFindSpotTileCount = 25;

		/// <summary>
		/// try to find a nearby location which dont overlap with other spot
		/// </summary>
		/// <returns>
		/// the best spot for this game.
		/// </returns>
		/// <param name='SpotLocation'>
		/// Spot location.
		/// </param>
		/// <param name='BoxExtent'>
		/// Box extent.
		/// </param>
		public Vector3 FindBestSpot(Vector3 SpotLocation, Vector3 BoxExtent)
		{
			return FindBestSpot(SpotLocation, BoxExtent, DefaultFindSpotTileCount);
		}
		
		public Vector3 FindBestSpot(Vector3 SpotLocation, Vector3 BoxExtent, int sqrSearchTileCount)
		{
			// Without navigation no spot is searched; NxHelper.outOfTheWay is returned as the
			// not-found value, the same as when every cell is reserved.
			if(polyNav == null){
				return NxHelper.outOfTheWay;
			}
			var tmpSpotLocation = SpotLocation;
			float origSpotX = tmpSpotLocation.x, origSpotY = tmpSpotLocation.y;
			// dir picks the step direction, set is the current run length, ctr counts steps in
			// that run, and layer flips so the run length grows after every two turns, producing a
			// square spiral.
			int dir = 0, set = 1, ctr = 0, layer = 0;
			
			for(int i = 0; i < sqrSearchTileCount; ++i){
				// z is seeded with y before RestrictLocation and set to the restricted y again on
				// success, so the returned z always mirrors y.
				tmpSpotLocation.Set (origSpotX, origSpotY, origSpotY);
				tmpSpotLocation = HHAIController.RestrictLocation(tmpSpotLocation);
				if(!HHAIController.AlreadyReservedGoal(BoxExtent, tmpSpotLocation))
				{
					tmpSpotLocation.z = tmpSpotLocation.y;
					return tmpSpotLocation;
				}
				// Trace from (x, y) with cell size (w, h): checks (x, y), then steps up to (x,
				// y+h), left to (x-w, y+h), down twice to (x-w, y-h), right twice to (x+w, y-h),
				// then up three times, widening each ring.
				if(ctr < set){
					++ctr;
				}else{
					ctr = 1;
					if(layer == 1){
						++set;
					}
					layer = (layer + 1) % 2;
					dir = (dir + 1) % 4;
				}
				switch(dir){
					case 0: origSpotY += BoxExtent.y; break;
					case 1: origSpotX -= BoxExtent.x; break;
					case 2: origSpotY -= BoxExtent.y; break;
					case 3: origSpotX += BoxExtent.x; break;
				}
			}
			return NxHelper.outOfTheWay;
		}

		public Vector3 FindBestSpot(Vector3 SpotLocation, NxCollisionCylinder collisionCylinder)
		{
			return FindBestSpot(SpotLocation, collisionCylinder, DefaultFindSpotTileCount);
		}

		public Vector3 FindBestSpot(Vector3 SpotLocation, NxCollisionCylinder collisionCylinder, int sqrSearchTileCount)
		{
			// The cylinder becomes a box twice its radius wide and as tall as its height, with
			// zero depth.
			return FindBestSpot(SpotLocation, new Vector3(collisionCylinder.CollisionRadius*2, collisionCylinder.CollisionHeight), sqrSearchTileCount);
		}
		
		/// <summary>
		/// Same search as FindBestSpot with an optional cell count defaulting to 25.
		/// </summary>
		public Vector3 FindSpot(Vector3 SpotLocation, Vector3 BoxExtent, int searchTileCount = DefaultFindSpotTileCount)
		{
			return FindBestSpot(SpotLocation, BoxExtent, searchTileCount);
		}
		
		public HHLevelZonePlayerStart FindPlayerStart(NxController Player)
		{
			
			// 255 stands for no team; it is kept when the player, its replication info or its team
			// is null.
			byte TeamIndex = 255;
			byte startIndex = 0;
			HHAIController pBot = null;
			
			if(Player != null)
			{
				TeamIndex = Player.PlayerReplicationInfo == null || Player.PlayerReplicationInfo.Team == null ? (byte)255 : Player.PlayerReplicationInfo.Team.TeamIndex;
				pBot = Player as HHAIController;
				// Only AI controllers supply a slot index; humans and null players start from slot
				// 0.
				if(pBot != null) startIndex = pBot.GetSlotIndex();
			}

			return NxSingleton<HHLevelManager>.instance.FindPlayerStart (Player, TeamIndex, startIndex);
		}
		
		/// <summary>
		/// Lazily caches the network player singleton on first use, so later reads skip the
		/// singleton lookup.
		/// </summary>
		private HHNetworkPlayer NetPlayer {
			get {
				if (_NetPlayer == null) {
					_NetPlayer = NxSingleton<HHNetworkPlayer>.instance;
				}
				return _NetPlayer;
			}
		}
		
		/// <summary>
		/// Lazily caches the HUD controller; it stays null until an instance exists, and every
		/// check that uses it returns early on null.
		/// </summary>
		private HHGameHUDControllerBase HUDCtrl {
			get {
				if (_HUDCtrl == null) {
					_HUDCtrl = HHGameHUDControllerBase.instance;
				}
				return _HUDCtrl;
			}
		}
		
		void OnApplicationPause (bool status) {
			// Only scenes ordered after MAP are checked; login, frontend map and earlier screens
			// ignore pausing.
			if (HUDCtrl == null || HUDCtrl.CUR_SCENE <= GAMEHUD_SCENE.MAP) return;
			
			if (status == true) {		// enter pause state
				NetPlayer.PauseStartTime = System.DateTime.UtcNow;
			} else {					// exit pause state
				TimeSpan timeSpan = DateTime.UtcNow - NetPlayer.PauseStartTime;
				// Resuming after more than ten minutes (600 seconds) paused logs out and returns
				// to login; shorter pauses change nothing.
				if (timeSpan.TotalSeconds > 10 * 60) {
					NxSingleton<HHHttpClient>.instance.ReqLogout();
					ChangeSceneToLogin();
				}
			}
		}
		
        protected void UpdateInputTime() {
            // Only a left mouse button press counts as input, read during OnUpdate.
            if (Input.GetMouseButtonDown(0)) { // every click
                NetPlayer.LastInputTime = System.DateTime.UtcNow;
            }
        }

        protected void UpdateInputTimeCheck() {
            if (HUDCtrl == null || HUDCtrl.CUR_SCENE <= GAMEHUD_SCENE.MAP) return;

            TimeSpan timeSpan = System.DateTime.UtcNow - NetPlayer.LastInputTime;
            // After 600 seconds without a click the timer is reset first, so the logout request is
            // sent once and not again on every following frame.
            if (timeSpan.TotalSeconds > 10 * 60) {
                NetPlayer.LastInputTime = System.DateTime.UtcNow;
                NxSingleton<HHHttpClient>.instance.ReqLogout();
                ChangeSceneToLogin();
            }
        }
		
		/// <summary>
		/// Runs every LateUpdate but acts only once 1800 seconds have passed since the last
		/// refresh.
		/// </summary>
		protected void UpdateSessionChecck() {
			if (HUDCtrl == null || HUDCtrl.CUR_SCENE <= GAMEHUD_SCENE.MAP) return;
			
            TimeSpan timeSpan = System.DateTime.UtcNow - NetPlayer.RefreshSessionTime;
            if (timeSpan.TotalSeconds > 1800) {
                // The refresh time is reset before the request is sent, so no second request goes
                // out while the first awaits its response.
                NetPlayer.RefreshSessionTime = System.DateTime.UtcNow;
                // SessionID 0 means no session exists, so the player goes straight to login
                // instead of asking the server.
                if (HHHttpClient.SessionID == 0) {
                    ChangeSceneToLogin();
				} else {
					NxSingleton<HHHttpClient>.instance.ResponseDelegate = RefreshSessionDelegate;
					NxSingleton<HHHttpClient>.instance.ReqRefreshSessionExternal();
				}
            }
		}

		private Action<bool> cbForceUpdateSession;
		/// <summary>
		/// Stores the callback for RefreshSessionDelegate and refreshes at once regardless of the
		/// timer; if SessionID is 0 it goes to login and the callback is not invoked here.
		/// </summary>
		public void ForceUpdateSession(Action<bool> cbForceUpdateSession) {
			this.cbForceUpdateSession = cbForceUpdateSession;
			NetPlayer.RefreshSessionTime = System.DateTime.UtcNow;
			if (HHHttpClient.SessionID == 0) {
				ChangeSceneToLogin();
			} else {
				NxSingleton<HHHttpClient>.instance.ResponseDelegate = RefreshSessionDelegate;
				NxSingleton<HHHttpClient>.instance.ReqRefreshSessionExternal();
			}
		}

		/// <summary>
		/// Parses the server reply as JSON; an error flag under Fault or a SessionID of 0 counts as
		/// failure, otherwise the new ID is stored and the thirty-minute timer restarts.
		/// </summary>
		private void RefreshSessionDelegate(StringBuilder IncomingData) {
            JSON obj = new JSON(IncomingData.ToString());
            JSON Backup = obj["Fault"] as JSON;
			long sessionID = obj.ToLong ("SessionID");
			if (Backup.ToBoolean("HasError") || sessionID == 0) {
				if (cbForceUpdateSession != null) {
					cbForceUpdateSession(false);
				}
                // On failure a frontend HUD is asked to log in again in place; any other HUD falls
                // back to the full login scene change.
                if (HHGameHUDControllerBase.instance as HHFrontendController != null) {
                    (HHGameHUDControllerBase.instance as HHFrontendController).ReLogin();
                } else {
                    ChangeSceneToLogin();
                }
			} else {
				HHHttpClient.SessionID = sessionID;
				NetPlayer.RefreshSessionTime = System.DateTime.UtcNow;
				if (cbForceUpdateSession != null) {
					cbForceUpdateSession(true);
				}
			}
			// Cleared after either outcome, so each stored callback is invoked at most once.
			cbForceUpdateSession = null;
		}

        public void ChangeSceneToLogin()
        {
            // Shows the loading indicator and clears network player state before any scene switch.
            FBLoadingIndicator.instance.Play();
            NxSingleton<HHNetworkPlayer>.instance.Clear();
			// Scenes ordered before GAME switch the HUD straight to LOGIN; from GAME or later, or
			// with no HUD, the frontend level is loaded with LOGIN recorded as the scene to return
			// to.
			if (HUDCtrl!=null && HUDCtrl.CUR_SCENE < GAMEHUD_SCENE.GAME){
				HUDCtrl.sceneChange(GAMEHUD_SCENE.LOGIN);
			}else{
                NxSingleton<HHNetworkPlayer>.instance.FrontendReturnScene = GAMEHUD_SCENE.LOGIN;
                this.WorldInfo.LoadLevel(GAMEHUD_SCENE.FRONTEND, false);
            }
        }

		public bool IsBattlezoneEnd()
		{
			// True only while the state machine is in its BattlezoneEnd state.
			return IsInState(HHGameStateMachine.EHHGameState.BattlezoneEnd);
		}

        /// <summary>
        /// Navigation point lookups below all forward to the level manager singleton.
        /// </summary>
        public HHLevelZoneNavigationPoint PickNavigationPoint () {
            return NxSingleton<HHLevelManager>.instance.PickNavigationPoint();
        }

		public HHLevelZoneNavigationPoint ChooseNavigationPoint(NxController Player, byte TeamNum)
		{
			return NxSingleton<HHLevelManager>.instance.ChooseNavigationPoint(Player, TeamNum);
		}

        public HHLevelZoneNavigationPoint FindClosetNavigationPoint (NxActor Other) {
            return NxSingleton<HHLevelManager>.instance.FindClosetNavigationPoint(Other);
        }

		/// <summary>
		/// Both gravity getters return the static values, not the DefaultWorldGravityY config
		/// field.
		/// </summary>
		public override float GetGravityY ()
		{
			return HHGame.WorldGravityY;
		}

		public override Vector3 GetGravity ()
		{
			return HHGame.WorldGravity;
		}
	}
}
