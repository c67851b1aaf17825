using System.Collections;
using UnityEngine;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.GameHUD.Backend
{
	/// <summary>
	/// Base of the in-game HUD of a match type (scenario, co-op, arena). The one on screen is
	/// HHBackendHudBase.instance, through which the team HUD and HHGameHUDHelper show and hide its
	/// parts: the children named "MyPawn", "AliancePawn", "Minimap", "PauseButton", "BossName" and
	/// "Wave".
	/// </summary>
	public abstract class HHBackendHudBase : HHBackendBase
	{
		/// <summary>The in-game HUD on screen, or null.</summary>
		public static HHBackendHudBase instance { get; set; }

		/// <summary>The match type this HUD is for.</summary>
		protected abstract MatchType CurrentMatchType { get; }

		protected virtual IEnumerator Start()
		{
			instance = this;
			HudCtrl.AddCallFuncToSceneChangeBefore(ClearHUD);
			yield break;
		}

		protected virtual void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}

		/// <summary>Shows or hides the whole HUD (its children).</summary>
		public virtual void HUDEnabled(bool isEnabled)
		{
			for (int i = 0; i < transform.childCount; ++i)
			{
				transform.GetChild(i).gameObject.SetActive(isEnabled);
			}
		}

		/// <summary>Shows or hides the part of that name.</summary>
		public void HUDEnabled_Part(string partName, bool isEnabled)
		{
			Transform part = FindObjectByName(transform, partName);
			if (part != null)
			{
				part.gameObject.SetActive(isEnabled);
			}
		}

		/// <summary>Hides the HUD before the next screen replaces it.</summary>
		public void ClearHUD()
		{
			HUDEnabled(false);
		}

		/// <summary>Shows the boss's name (isEnabled) or hides it.</summary>
		public virtual void DisplayBossName(int CID, bool isEnabled)
		{
			Transform part = FindObjectByName(transform, "BossName");
			if (part == null)
			{
				return;
			}
			part.gameObject.SetActive(isEnabled);
			UILabel label = part.GetComponentInChildren<UILabel>();
			if (isEnabled && label != null)
			{
				label.text = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextCharacterName(CID);
			}
		}

		/// <summary>Shows the wave in progress as "n/total" (currentWaveIdx counts from 1, as HHLevelManager sends it).</summary>
		public virtual void UpdateWave(int currentWaveIdx, int totalWaveCount)
		{
			Transform part = FindObjectByName(transform, "Wave");
			UILabel label = part != null ? part.GetComponentInChildren<UILabel>() : null;
			if (label != null)
			{
				label.text = string.Format("{0}/{1}", Mathf.Min(currentWaveIdx, totalWaveCount), totalWaveCount);
			}
		}

		/// <summary>The first object of that name under root (root included), depth first.</summary>
		protected static Transform FindObjectByName(Transform root, string name)
		{
			return root != null ? NxGameObjectExtensions.FindObjectByName(root, name) : null;
		}
	}
}
