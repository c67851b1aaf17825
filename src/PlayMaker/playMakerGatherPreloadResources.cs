/*
 * Collects the asset packages needed by the actions inside every listed PlayMaker state machine,
 * so they can be loaded ahead of use. GatherPreloadResources walks PlayMakerFSM.FsmList, then each
 * FSM's states, then each state's actions, and adds to the three caller-owned lists by action
 * type. Nothing is cleared, so results are added to whatever the lists already hold.
 */
namespace Telnolor.HiddenHeart.PlayMaker
{
	#region ---- Using ----
	using HutongGames.PlayMaker;

	using System.Collections.Generic;

	using Telnolor.Helper;
	using Telnolor.HiddenHeart.Networks;
	using Telnolor.HiddenHeart.PlayMaker.Actions;
	#endregion

	public class playMakerGatherPreloadResources
	{
		/// <summary>
		/// 프리로드 패키지를 수집한다.
		/// </summary>
		public static void GatherPreloadResources(ref List<string> outPreloadPackages,
			ref List<string> outPreloadSoundPackages,
			ref List<HHFamilyInfo> outPreloadFamilyInfos)
		{
			List<PlayMakerFSM> fsmList = PlayMakerFSM.FsmList;
			for (int i = 0, iend = fsmList.Count; i < iend; ++i)
			{
				FsmState[] states = fsmList[i].FsmStates;
				// A null states or actions array ends that loop at once instead of throwing.
				for (int j = 0; states != null && j < states.Length; ++j)
				{
					FsmStateAction[] actions = states[j].Actions;
					for (int k = 0; actions != null && k < actions.Length; ++k)
					{
						// Pawn spawns pass their CID to HHGame.GatherGamePawnResources, which
						// receives all three lists; the else-if chain tests each action against
						// one matching type at most.
						if (actions[k] is HiddenHeart.PlayMaker.Actions.playMaker_SpawnGamePawn)
						{
							HHGame.GatherGamePawnResources((actions[k] as playMaker_SpawnGamePawn).CID.Value, ref outPreloadPackages, ref outPreloadSoundPackages, ref outPreloadFamilyInfos);
						}
						else if (actions[k] is playMaker_PlaySpineEmitter)
						{
							// Null or empty package names are skipped.
							if (string.IsNullOrEmpty((actions[k] as playMaker_PlaySpineEmitter).EffectPackagename.Value) == false)
							{
								outPreloadPackages.AddUnique((actions[k] as playMaker_PlaySpineEmitter).EffectPackagename.Value);
							}
						}
						else if (actions[k] is playMaker_PlayParticleSystemUseAssetBundle)
						{
							if (string.IsNullOrEmpty((actions[k] as playMaker_PlayParticleSystemUseAssetBundle).EffectPackagename.Value) == false)
							{
								outPreloadPackages.AddUnique((actions[k] as playMaker_PlayParticleSystemUseAssetBundle).EffectPackagename.Value);
							}
						}
						else if (actions[k] is playMaker_PlaySound)
						{
							// Sound packages are gathered only when the SFX volume is above zero;
							// with it at 0, none are added.
							if (HHPlayerSetting.instance.VolumeSFX > 0)
							{
								if (string.IsNullOrEmpty((actions[k] as playMaker_PlaySound).SoundAssetPackage.Value) == false)
								{
									outPreloadSoundPackages.AddUnique((actions[k] as playMaker_PlaySound).SoundAssetPackage.Value);
								}

							}
						}
					}
				}
			}
		}
	}
}
