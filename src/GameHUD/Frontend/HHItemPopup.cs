/*
 * Shows the details of a single item, either a crest or an inventory item, after the caller fills
 * its public fields. Start is a coroutine that polls until ShopItemName and ItemCode are both
 * non-empty, then activates root and fills the title, name, description, icon and a small category
 * sprite. When CrestItemInfo is set, it supplies the name, icon and grade frame in place of the
 * ItemCode lookups. Like the other popups, it registers with the frontend controller's open-popup
 * list on Awake and reports its close in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static CYRATIA.Unity.Client.HHProtocol;
using Newtonsoft.Json;
using Telnolor.Core;
using Telnolor.AssetBundleHelper;
using Telnolor.Helper;
using Telnolor.Helper.GameAnalytics;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Networks;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHItemPopup : HHPopupBase
	{
		public static HHItemPopup instance { get; private set; }
		[NonSerialized]
		public string ItemCode;
		[NonSerialized]
		public int ItemCount;
		[NonSerialized]
		public string ShopItemName = string.Empty;
		[NonSerialized]
		public HHCrestItemInfo CrestItemInfo;

		public GameObject	root;
		public UISprite		sprShopItemIcon;
		public HHUILabel 	lblTitle;
		public UITexture	texIcon;
		public UISprite		sprIconBack;
		public Transform	trGradeRoot;
		public HHUILabel 	lblName;
		public HHUILabel 	lblDescription;
		public UIButton		btnOK;

		/// <summary>
		/// Counts failed polls in Start.
		/// </summary>
		private int			WaitCount;

		/// <summary>
		/// Category sprites for sprShopItemIcon: general items, crystal-type persistent items, and
		/// crests.
		/// </summary>
		private const string		EtcItemIconSprName = "EtcItemIcon";
		private const string		SoulStoneIconSprName = "SoulstoneIcon";
		private const string		CrestIconSprName = "CrestIcon";
        
        // Use this for initialization
	    private void Awake()
	    {
            if (instance == null)
            {
                instance = this;
                if(HudCtrl as HHFrontendController != null) { ((HHFrontendController)HudCtrl).OpenedPopupList.Add(gameObject); }
                HHGameAnalyticsHelper.LogScreen(GetType().Name);
            }
            else
            {
                Destroy(gameObject);
            }
	    }

		private void OnDestroy()
		{
            if (HudCtrl as HHFrontendController != null) { ((HHFrontendController)HudCtrl).OpenedPopupList.Closed(gameObject); }
		}

		public void OnClicked_OK()
		{
			Destroy(gameObject);
		}

		private IEnumerator Start()
		{
			// ShopItemName only gates display and is not shown. Each failed check increments
			// WaitCount, so after 10 waits of 0.2 s (about 2 s) the eleventh failed check destroys
			// the popup.
			while( string.IsNullOrEmpty(ShopItemName) || 
				   string.IsNullOrEmpty(ItemCode) )
			{
				WaitCount++;
				if( WaitCount > 10 )
				{
					Destroy(gameObject);
					yield break;
				}

				yield return new WaitForSeconds(0.2f);
			}

			root.SetActive( true );
			// The title comes from ItemCode even when a crest is shown.
			lblTitle.text = ArchetypeDataMgr.LocalizedTextMgr.GetGameDataLocalizedText( ItemCode );

			if(CrestItemInfo != null)
			{
				lblName.text = HHGameHUDHelper.GetCrestFormName( CrestItemInfo.ItemCode );
				lblDescription.text = HHGameHUDHelper.GetCrestItemDescription( CrestItemInfo );
				NxSingleton<HHGameHUDHelper>.instance.SetCrestIcon( CrestItemInfo.ItemCode, ref texIcon );
				sprIconBack.gameObject.SetActive( true );
				sprIconBack.spriteName = string.Format("CrestFrame{0:00}", CrestItemInfo.ItemGrade );
				HHGameHUDHelper.SetGradeIcon( trGradeRoot, CrestItemInfo.ItemGrade, texIcon.depth + 1 );
				sprShopItemIcon.spriteName = CrestIconSprName;
				sprShopItemIcon.MakePixelPerfect();
			}
			else
			{
				// A count of 0 or 1 shows the plain name; for a count of 4, the fallback format
				// gives "Name x4".
				if(ItemCount <= 1)
				{
					lblName.text = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(ItemCode);
				}
				else
				{
					HHLocalizedTextArchetype ItemNameText = ArchetypeDataMgr.GetLocalizedText("ITEM_COUNT");
					lblName.text = string.Format(((ItemNameText != null) ? ItemNameText.TextValue : "{0} x{1}"),NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(ItemCode), ItemCount);
				}

				lblDescription.text = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextDesctiprion(ItemCode);

				sprIconBack.gameObject.SetActive( false );
				// Consumables get the general category sprite; persistent items of crystal EtcType
				// get the soulstone sprite, and other persistent items get the general one. A code
				// found in neither table keeps the prefab's icon and sprite.
				cgt_PlayConsumableItemInfo PlayConsumableItemInfo = ArchetypeDataMgr.GetPlayConsumableItemInfo( ItemCode );
				if( PlayConsumableItemInfo != null )
				{
					NxSingleton<HHGameHUDHelper>.instance.SetItemIcon( string.IsNullOrEmpty(PlayConsumableItemInfo.ThumbImg) ? PlayConsumableItemInfo.ItemCode : PlayConsumableItemInfo.ThumbImg, ref texIcon );
					sprShopItemIcon.spriteName = EtcItemIconSprName;
					sprShopItemIcon.MakePixelPerfect();
				}
				else
				{
					cgt_PlayPersistentItemInfo PlayPersistentItemInfo = ArchetypeDataMgr.GetPlayPersistentItemInfo( ItemCode );
					if( PlayPersistentItemInfo != null )
					{
						NxSingleton<HHGameHUDHelper>.instance.SetItemIcon( string.IsNullOrEmpty(PlayPersistentItemInfo.ThumbImg) ? PlayPersistentItemInfo.ItemCode : PlayPersistentItemInfo.ThumbImg, ref texIcon );
						if(PlayPersistentItemInfo.EtcType == (int)CYRATIA.Unity.Client.MasterDataProtocol.EtcItemType.Crystal)
						{
							sprShopItemIcon.spriteName = SoulStoneIconSprName;
						}
						else
						{
							sprShopItemIcon.spriteName = EtcItemIconSprName;
						}
						sprShopItemIcon.MakePixelPerfect();
					}
				}
			}
		}
	}
}
