using System.Collections.Generic;
using UnityEngine;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.HUD
{
	/// <summary>
	/// The row of icons, in front of the HUD camera, of the consumable items used to enter the
	/// stage (gold, exp or item bonus and the like), one icon slot an item in list order. An item's
	/// icon is the sprite at its table index minus one (Idx is 1-based); a code with no table row
	/// uses its last three digits instead, so PID1002 shows sprite 1. Slots left over are hidden,
	/// items past the last slot are not shown. It hides itself once the match is over.
	/// </summary>
	public class HHUIPlayConsumableItemInfo : HHUIHelperBase
	{
		/// <summary>The icon slots, left to right (the child sprite renderers when none are set).</summary>
		[SerializeField] private SpriteRenderer[] sprItemIcons;

		private readonly List<string> ItemCodes = new List<string>();

		public void Init(HHGameReplicationInfo GRI, Camera PlayerCamera, List<string> EnterConsumableItem, HHSpriteAssets SpriteCollections)
		{
			this.GRI = GRI;
			this.PlayerCamera = PlayerCamera;

			ItemCodes.Clear();
			if (EnterConsumableItem != null)
			{
				ItemCodes.AddRange(EnterConsumableItem);
			}

			if (PlayerCamera != null && cachedTransform.parent == null)
			{
				cachedTransform.parent = PlayerCamera.transform;
			}
			localPosition = Vector3.forward;
			cachedTransform.localPosition = localPosition;

			if (sprItemIcons == null || sprItemIcons.Length == 0)
			{
				sprItemIcons = GetComponentsInChildren<SpriteRenderer>(true);
			}

			int shown = 0;
			for (int i = 0; i < ItemCodes.Count && shown < sprItemIcons.Length; ++i)
			{
				Sprite icon = GetItemIcon(ItemCodes[i], SpriteCollections);
				if (icon == null)
				{
					continue;
				}
				sprItemIcons[shown].sprite = icon;
				sprItemIcons[shown].gameObject.SetActive(true);
				++shown;
			}
			for (int i = shown; i < sprItemIcons.Length; ++i)
			{
				sprItemIcons[i].gameObject.SetActive(false);
			}

			UpdateLocation();
		}

		void Update()
		{
			if (GRI == null)
			{
				return;
			}

			if (GRI.bMatchHasBegun && GRI.bMatchIsOver)
			{
				gameObject.SetActive(false);
			}
		}

		private static Sprite GetItemIcon(string itemCode, HHSpriteAssets SpriteCollections)
		{
			if (string.IsNullOrEmpty(itemCode) || SpriteCollections == null || SpriteCollections.SpriteCollection == null)
			{
				return null;
			}

			int index = -1;
			cgt_PlayConsumableItemInfo itemInfo = NxSingleton<HHArchetypeDataManager>.instance.GetPlayConsumableItemInfo(itemCode);
			if (itemInfo != null)
			{
				index = itemInfo.Idx - 1;
			}
			else
			{
				// The number at the end of the code, e.g. 1002 in "PID1002", keeps its last three digits.
				int end = itemCode.Length;
				int start = end;
				while (start > 0 && char.IsDigit(itemCode[start - 1]))
				{
					--start;
				}
				int number;
				if (start < end && int.TryParse(itemCode.Substring(start, end - start), out number))
				{
					index = number % 1000 - 1;
				}
			}

			if (index < 0 || index >= SpriteCollections.SpriteCollection.Length)
			{
				return null;
			}
			return SpriteCollections.SpriteCollection[index];
		}
	}
}
