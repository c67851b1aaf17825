/*
 * Game mode for the entry scene. It names its player controller, HUD and state machine types and
 * has no pawn, team or squad AI class. Its match-start hooks are empty, and it spawns one local
 * player controller out of the way. PlayMusic chooses between intro music from streaming assets
 * and regular music from the engine's music path, depending on which HUD controller is active.
 * GetLoadLevelIndex maps a match type, or a GameClass option in the next URL, to a scene index.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Helper;
using Telnolor.Helper.Music;

using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Frontend;
using Telnolor.HiddenHeart.Networks;

using Telnolor.AssetBundleHelper;

namespace Telnolor.HiddenHeart
{
	public class HHEntryGame : HHGame
	{
		/// <summary>
		/// These music file names may be empty or null, in which case PlayMusic skips playback for
		/// that track.
		/// </summary>
		[NxConfig]
		protected string IntroBackgroundMusic;

		[NxConfig]
		protected string BackgroundMusic;
		
        protected override Type PlayerControllerClass
		{
			get { return typeof( HHEntryPlayerController ); }
		}

        protected override Type TeamInfoClass
		{
			get  { return null; }
		}

        protected override Type DefaultPawnClass
		{
			get  { return null; }
		}

        protected override Type HUDTypeClass
		{
			get { return typeof( HHEntryHUD ); }
		}

        public override Type SquadAIClass
        {
            get { return null; }
        }

		public void LoadStartupCommonPackage()
		{
			StartCoroutine(LoadStartupCommonPackageThread());
		}

		/// <summary>
		/// Spreads its work over frames with a yield between steps. The blob shadow material is
		/// created only if it is not already set. The overlay effect packages are queued with the
		/// DefaultSync flag.
		/// </summary>
		private IEnumerator LoadStartupCommonPackageThread()
		{
			yield return null;
			if(null == BlobShadowMaterial)
			{
				// Creates a new material from the loaded one, so changes to BlobShadowMaterial
				// leave the Resources asset untouched.
				BlobShadowMaterial = new Material( Resources.Load<Material>("BlobShadow/BlobShadow") );
			}

			yield return null;
			NxAssetLoader assetLoader = NxAssetLoader.instance;

			yield return null;
			List<string> OverlayEffectPackages = HHArchetypeDataManager.instance.GetCuriousSkillOverlayEffects();
			assetLoader.EnqueueLoadAssets( OverlayEffectPackages, EAssetPackageFlag.DefaultSync );
		}
		
		protected override void OnAwake()
		{
            base.OnAwake();

			HHArchetypeDataManager.instance.SetLocation(NxHelper.outOfTheWay);
			Singleton<HHPlayerSetting>.instance.SetConfigure();
        }

		public override void PlayMusic()
		{
			// Intro music plays only while the active HUD controller is a pre-frontend controller;
			// any other or null controller gets the regular music.
			if(null != (HHGameHUDControllerBase.instance as HHPreFrontendController))
			{
				PlayMusic(true);
			}
			else
			{
				PlayMusic(false);
			}
		}

		public void PlayMusic(bool isIntro)
		{
			// A BGM volume of zero or less skips music entirely, without creating a song player.
			if(0.0f >= Singleton<HHPlayerSetting>.instance.VolumeBGM)
			{
				return;
			}

			if(true == Application.isEditor && false == Application.isPlaying){ //Assembly Reaload
			}else{
				// Reuses the song player on the world info if there is one, otherwise adds one.
				NxSongPlayer songPlayer = NxWorldInfo.GetComponentHelper<NxSongPlayer>();
				if(null == songPlayer)
				{
					songPlayer = NxWorldInfo.AddComponentHelper<NxSongPlayer>();
				}
				if(null != songPlayer)
				{
					songPlayer.SetVolume(Singleton<HHPlayerSetting>.instance.VolumeBGM);

					if(true == isIntro)
					{
						if(false == string.IsNullOrEmpty(IntroBackgroundMusic))
						{
							string mediaFolder = Application.streamingAssetsPath;
							mediaFolder = System.IO.Path.Combine(mediaFolder, "Contents/Music/");
							if(RuntimePlatform.Android != Application.platform){
								mediaFolder = string.Format( "file://{0}", mediaFolder );
							}
							songPlayer.Play(mediaFolder, IntroBackgroundMusic, true);
						}
					}
					else
					{
						if(false == string.IsNullOrEmpty(BackgroundMusic))
						{
							songPlayer.Play(Singleton<NxEngineConfigure>.instance.MusicPath, BackgroundMusic, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// The entry game spawns no pawns and starts no match, so these overrides do nothing.
		/// </summary>
		public override void RestartPlayer(NxController Controller, NetworkViewID PawnNetViewID)
		{
		}

		public override void StartMatch()
		{
		}
		public override void StartHumans()
		{
		}
		public override void StartBots()
		{
		}

		public override Type StateMachineBehaviourExClass
		{
            get { return typeof(HHEntryGameStateMachine); }
		}

		public int GetLoadLevelIndex( MatchType _MatchType )
		{
			// Match types not listed in the switch keep the Entry scene.
			int Index = (int)EScene.Entry;
			switch(_MatchType)
			{
			case MatchType.Material:
				Index = (int)EScene.LoadMaterial;
				break;

			case MatchType.Cloth:
				Index = (int)EScene.LoadCloth;
				break;
			
			case MatchType.Particle:
				Index = (int)EScene.LoadParticle;
				break;

			case MatchType.LightProbe:
				Index = (int)EScene.LoadLightProbe;
				break;

			case MatchType.AIScreen:
				Index = (int)EScene.LoadAIScreen;
				break;

			case MatchType.White:
				Index = (int)EScene.LoadWhite;
				break;
			}

			// A GameClass option in NextURL overrides the match type and is compared ignoring
			// case. For example, "coopgame" and "COOPSkirmishGame" both give LoadParticle. An
			// unknown class keeps the index from the switch.
			if(true == NxGameInfo.HasOption(WorldInfo.NextURL, "GameClass"))
			{
				String gameClass = NxGameInfo.ParseOption(WorldInfo.NextURL, "GameClass");
				if (string.Equals(gameClass, "TutorialGame", StringComparison.OrdinalIgnoreCase)){
					Index = (int)EScene.LoadMaterial;
				}else if (string.Equals(gameClass, "ScenarioGame", StringComparison.OrdinalIgnoreCase)) {
					Index = (int)EScene.LoadCloth;
				}else if (string.Equals(gameClass, "COOPGame", StringComparison.OrdinalIgnoreCase)) {
					Index = (int)EScene.LoadParticle;
				}else if (string.Equals(gameClass, "COOPSkirmishGame", StringComparison.OrdinalIgnoreCase)) { 
					Index = (int)EScene.LoadParticle;
				}else if (string.Equals(gameClass, "RuinGame", StringComparison.OrdinalIgnoreCase)) {
					Index = (int)EScene.LoadLightProbe;
				}else if (string.Equals(gameClass, "ArenaGame", StringComparison.OrdinalIgnoreCase)) {
					Index = (int)EScene.LoadAIScreen;
				}else if (string.Equals(gameClass, "WarriorsGame", StringComparison.OrdinalIgnoreCase)) {
					Index = (int)EScene.LoadWhite;
				}else if (string.Equals(gameClass, "WaveGame", StringComparison.OrdinalIgnoreCase)) {
					Index = (int)EScene.LoadWaveDefense;
				}
			}

			return Index;
		}

		public override void CreatePlayerController()
		{		
			// Spawns the controller locally at the out-of-the-way position with identity rotation,
			// a null third argument and an unassigned view id, then runs the shared player
			// initialization.
			NxController Controller = NxHelper.SpawnLocal<HHEntryPlayerController>(NxHelper.outOfTheWay, Quaternion.identity, null, NetworkViewID.unassigned);
			GenericPlayerInitialization(Controller);
        }

	}

}
