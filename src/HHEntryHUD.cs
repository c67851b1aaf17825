/*
 * HUD for the entry scene. Its start coroutine loads the entry HUD root asset, instantiates it as
 * HHUIRoot and then marks the HUD ready.
 */
using UnityEngine;
using System.Collections;

using Telnolor.Core;
using Telnolor.HiddenHeart;
using Telnolor.Helper;
using Telnolor.HiddenHeart.GameHUD;

namespace Telnolor.HiddenHeart
{
	public class HHEntryHUD : HHGameHUD
	{
		protected override IEnumerator Start()
		{
            this.SetInitialState();
            this.OnStart();

            // Without HUD info data the coroutine ends here, and bReady is never set by this
            // method.
            if (null == Singleton<HHGameHUDInfo>.instance.GameHUDInfoData)
            {
                yield break;
            }
			
			HHGameHUDAssetManager hudAssetLoader = NxMonoSingleton<HHGameHUDAssetManager>.instance;
			hudAssetLoader.LoadGameHudAssetsStartup(new string[]{Singleton<HHGameHUDInfo>.instance.EntryHUDRoot});

			// Polls once per frame until the asset manager reports the load complete.
			while (false == hudAssetLoader.IsLoadCompleted) 
			{
				yield return null;
			}

            GameObject goPrefab = hudAssetLoader.asset(Singleton<HHGameHUDInfo>.instance.EntryHUDRoot);
            // A missing prefab skips instantiation but still marks the HUD ready.
            if (goPrefab != null)
            {
                GameObject go = (GameObject)GameObject.Instantiate(goPrefab) as GameObject;
                go.name = "HHUIRoot";

                go.SetActive(true);
            }

			bReady = true;
            yield break;
		}
	}

}
