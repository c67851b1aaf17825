/*
 * Shows a loading screen with a story text chosen by the current stage's sequence number from
 * GameStoryLocalizationKeys. It falls back to the default game-tip text when that stage has no key
 * or the key has no text.
 */
using UnityEngine;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHTutorialLoadingScene : HHLoadingScene
	{
		public string[] GameStoryLocalizationKeys;
		public HHUILabel lblScenarioText;

		protected override void Start()
		{
			base.Start();

			if (lblScenarioText == null)
			{
				Transform tr = transform.FindObjectByNameBFS("lblScenarioText");
				if (tr != null)
				{
					lblScenarioText = tr.GetComponent<HHUILabel>();
				}
			}
			
			// Without a current stage or stage info the index is 0, which selects the first key.
			int CurrentStge = NxSingleton<HHNetworkPlayer>.instance.CurrentStage != null && NxSingleton<HHNetworkPlayer>.instance.CurrentStage.StageInfo != null ? NxSingleton<HHNetworkPlayer>.instance.CurrentStage.StageInfo.StageSeq : 0;
			
			HHLocalizedTextArchetype gameStoryTextArc = null;
			if (GameStoryLocalizationKeys != null && GameStoryLocalizationKeys.Length > CurrentStge)
			{
				gameStoryTextArc = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameTipTextArchetype(GameStoryLocalizationKeys[CurrentStge]);
			}
			
			if (gameStoryTextArc == null)
			{
				gameStoryTextArc = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameTipTextArchetype();
			}
			
			if (lblScenarioText != null)
			{
				// This fixed line stays only when no localized text is found; otherwise the next
				// call overwrites it.
				lblScenarioText.SetText("Copyright 2010-2016 Telnolor, Inc. All Rights Reserved.");

				if (gameStoryTextArc != null)
				{
					lblScenarioText.SetLocalizedText(gameStoryTextArc);
				}
			}
		}
	}
}
