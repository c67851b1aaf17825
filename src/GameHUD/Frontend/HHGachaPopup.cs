/*
 * Shows the result of a gacha draw as a popup with a three-step box animation. One of the two
 * GachaItemInfo overloads fills the name, description and icon for a crest or an inventory item,
 * then calls GachaStart. GachaStart rewinds the child tweens, disables the buttons and plays the
 * first box clip and the glow. The box emitter's finish events then move through
 * AnimEndNotify_BoxOpen, which plays the second clip and runs the tweens, and
 * AnimEndNotify_ItemView, which loops the third clip and enables the buttons. isRepurchase and the
 * price fields must be set before GachaItemInfo, because GachaStart reads them when root first
 * becomes active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static CYRATIA.Unity.Client.HHProtocol;
using Newtonsoft.Json;
using Telnolor.Core;
using Telnolor.AssetBundleHelper;
using Telnolor.Engine.Effects;
using Telnolor.Engine;
using Telnolor.Helper;
using Telnolor.Helper.GameAnalytics;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.SpineExtends;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHGachaPopup : HHPopupBase
	{
		/// <summary>
		/// Receives the IID of the drawn item; OnClicked_RePurchase ignores the returned bool.
		/// </summary>
		public delegate bool RePurchaseItem(string IID);

		/// <summary>
		/// Set by the first popup to wake; while it is set, any further copy destroys itself in
		/// Awake.
		/// </summary>
		public static HHGachaPopup instance { get; private set; }

		private const string GachaSFXPath = "Sounds.Sounds.SFX_UI_Gacha";

		[NonSerialized]
		public string				IID;
		[NonSerialized]
		public float				ShopItemPrice;
		/// <summary>
		/// Cast to ItemCurrencyType in SetPriceInfo; a value with no matching case leaves the price
		/// widgets unsorted.
		/// </summary>
		[NonSerialized]
		public int					ShopItemCurrencyType;
		[NonSerialized]
		public bool					isRepurchase = false;

		public GameObject			root;
		public HHSpineEmitter		sfxGachaBox;
		public HHSpineEmitter		sfxGachaGlow;
		public UITexture			texIcon;
		public UISprite				sprIconBack;
		public Transform			trGradeRoot;
		public HHUILabel			lblName;
		public HHUILabel			lblDescription;
		public UIButton				btnOK;
		public UIButton			btnRePurchase;
        
		public UILabel				lblPrice;
		public GameObject			PriceIcon_Gold;
		public GameObject			PriceIcon_Crystal;
		public GameObject			PriceIcon_Friendship;
		public GameObject			PriceIcon_Cash;
		public GameObject			PriceIcon_AD;
		public GameObject			PriceIcon_ArenaPoint;

		public 	RePurchaseItem		RePurchaseItemDelegate = null;		//연사를 통한 재구매입니다.

		/// <summary>
		/// Filled on the first GachaStart and reused by AnimEndNotify_BoxOpen, so that callback
		/// depends on GachaStart having run first.
		/// </summary>
		private UITweener[]			Tweens;

		private readonly string		strGlowAnimName = "Glow";
		/// <summary>
		/// Played in index order: 0 once when the draw starts, 1 once when the item is revealed, 2
		/// looped while the result stays on screen.
		/// </summary>
		private readonly string[]	strBoxAnimName = { 
			"Item_Box_01", 
			"Item_Box_02", 
			"Item_Box_03" 
		};

		// Use this for initialization
	    private void Awake()
	    {
            if (instance == null)
            {
                instance = this;
                // Registration only happens when HudCtrl is an HHFrontendController; OnDestroy
                // reports the close under the same check.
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

		public void OnClicked_RePurchase()
		{
			// With no delegate set, the repurchase button only closes the popup.
			if(RePurchaseItemDelegate != null)
				RePurchaseItemDelegate(IID);
			else
				Destroy(gameObject);
		}

		public void OnClicked_OK()
		{
			Destroy(gameObject);
		}

		public void GachaItemInfo(HHCrestItemInfo CrestItemInfo)
		{
			if(CrestItemInfo == null) return;

			lblName.text = HHGameHUDHelper.GetCrestFormName( CrestItemInfo.ItemCode );
			lblDescription.text = HHGameHUDHelper.GetCrestItemDescription( CrestItemInfo );
			NxSingleton<HHGameHUDHelper>.instance.SetCrestIcon( CrestItemInfo.ItemCode, ref texIcon );
			sprIconBack.gameObject.SetActive( true );
			sprIconBack.spriteName = string.Format("CrestFrame{0:00}", CrestItemInfo.ItemGrade );
			HHGameHUDHelper.SetGradeIcon( trGradeRoot, CrestItemInfo.ItemGrade, texIcon.depth + 1 );

			GachaStart();
		}

		public void GachaItemInfo(OwnedInventoryItemInfo RewardItem)
		{
			// A count of 0 or 1 shows the plain name; for a count of 3, the fallback format "{0}
			// x{1}" gives "Name x3".
			if(RewardItem.Count <= 1)
			{
				lblName.text = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(RewardItem.ItemCode);
			}
			else
			{
				HHLocalizedTextArchetype ItemNameText = ArchetypeDataMgr.GetLocalizedText("ITEM_COUNT");
				lblName.text = string.Format(((ItemNameText != null) ? ItemNameText.TextValue : "{0} x{1}"),NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(RewardItem.ItemCode), RewardItem.Count);
			}

			lblDescription.text = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedTextDesctiprion(RewardItem.ItemCode);

			// The crest frame is only for crests, so it is hidden here and shown by the crest
			// overload.
			sprIconBack.gameObject.SetActive( false );
			// The consumable table is checked before the persistent one, and ThumbImg is used when
			// non-empty, else ItemCode; a code found in neither table leaves the previous icon.
			cgt_PlayConsumableItemInfo Archetype01 = ArchetypeDataMgr.GetPlayConsumableItemInfo( RewardItem.ItemCode );
			if( Archetype01 != null )
			{
				NxSingleton<HHGameHUDHelper>.instance.SetItemIcon( string.IsNullOrEmpty(Archetype01.ThumbImg) ? Archetype01.ItemCode : Archetype01.ThumbImg, ref texIcon );
			}
			else
			{
				cgt_PlayPersistentItemInfo Archetype02 = ArchetypeDataMgr.GetPlayPersistentItemInfo( RewardItem.ItemCode );
				if( Archetype02 != null )
				{
					NxSingleton<HHGameHUDHelper>.instance.SetItemIcon( string.IsNullOrEmpty(Archetype02.ThumbImg) ? Archetype02.ItemCode : Archetype02.ThumbImg, ref texIcon );
				}
			}

			GachaStart();
		}

		private void SetPriceInfo()
		{
			// A price of 0 shows an empty label; otherwise up to two decimals are shown, e.g.
			// 1234.5 becomes "1,234.5" and 1500 becomes "1,500".
			lblPrice.text = (ShopItemPrice == 0) ? string.Empty : ShopItemPrice.ToString("#,##0.##");
			switch( (ItemCurrencyType)ShopItemCurrencyType )
			{
				case ItemCurrencyType.Gold:
					HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[]{PriceIcon_Gold.GetComponent<UIWidget>(), lblPrice});
				break;
				case ItemCurrencyType.AD:
					HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[]{PriceIcon_AD.GetComponent<UIWidget>(), lblPrice});
				break;
				case ItemCurrencyType.ArenaPoint:
					HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[]{PriceIcon_ArenaPoint.GetComponent<UIWidget>(), lblPrice});
				break;
				case ItemCurrencyType.Crystal:
					HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[]{PriceIcon_Crystal.GetComponent<UIWidget>(), lblPrice});
				break;
				case ItemCurrencyType.FriendlyPoint:
					HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[]{PriceIcon_Friendship.GetComponent<UIWidget>(), lblPrice});
				break;
				case ItemCurrencyType.Cash:
					HHGameHUDHelper.SortingWidgetsLocation(new UIWidget[]{PriceIcon_Cash.GetComponent<UIWidget>(), lblPrice});
				break;
			}
		}

		private void GachaStart()
		{
			StartCoroutine( LoadSound() );

			// The repurchase button and price are set up only when root is first activated; later
			// draws in the same popup keep that setup.
			if(root.activeSelf == false)
			{
				root.SetActive( true );
				btnRePurchase.gameObject.SetActive(isRepurchase);
				if(isRepurchase)
					SetPriceInfo();
			}

			// Both buttons stay disabled until AnimEndNotify_ItemView runs at the end of the
			// second box clip.
			btnOK.isEnabled = false;
			btnRePurchase.isEnabled = false;

			if(Tweens == null)
				Tweens = root.GetComponentsInChildren<UITweener>();

			// Each widget is snapped to its tween's start value and reset, so a repeated draw
			// replays the reveal from the beginning instead of from its finished state.
			for(int i=0; i<Tweens.Length; ++i)
			{
				UIWidget Widget = Tweens[i].GetComponent<UIWidget>();
				if(Tweens[i] as TweenPosition != null) 
					Widget.transform.localPosition = (Tweens[i] as TweenPosition).from;
				else if(Tweens[i] as TweenAlpha != null)
					Widget.alpha = (Tweens[i] as TweenAlpha).from;

				Tweens[i].ResetToBeginning();
			}

			sfxGachaBox.gameObject.SetActive( true );
			// The handler is attached before the clip starts so that the clip's finish event is
			// caught.
			sfxGachaBox.AddSystemFinishedEvent(AnimEndNotify_BoxOpen);
			sfxGachaBox.PlayAnimation( 0, strBoxAnimName[0], false );

			sfxGachaGlow.gameObject.SetActive( true );
			sfxGachaGlow.PlayAnimation(0, strGlowAnimName, false);

		}

		private void AnimEndNotify_BoxOpen(NxEmitterBase thisEmitter)
		{
			// Each handler removes itself before attaching the next one, so each finish event
			// moves the sequence forward one step.
			sfxGachaBox.RemoveSystemFinishedEvent(AnimEndNotify_BoxOpen);

			sfxGachaBox.AddSystemFinishedEvent(AnimEndNotify_ItemView);
			sfxGachaBox.PlayAnimation( 0, strBoxAnimName[1], false );

			for( int inx=0; inx<Tweens.Length; ++inx )
				Tweens[inx].PlayForward();
		}

		private void AnimEndNotify_ItemView(NxEmitterBase thisEmitter)
		{
			sfxGachaBox.RemoveSystemFinishedEvent(AnimEndNotify_ItemView);
			// The looping clip has no finish handler attached, so the sequence ends here.
			sfxGachaBox.PlayAnimation( 0, strBoxAnimName[2], true );
			btnOK.isEnabled = true;
			btnRePurchase.isEnabled = isRepurchase;
		}

        private IEnumerator LoadSound()
        {
            // When SFX volume is zero, the clip is not loaded.
            if (Singleton<HHPlayerSetting>.instance.VolumeSFX == 0f)
                yield break;

            AudioClip audioClip = null;
            NxSoundAssetManager SoundAssetManager = NxSingleton<NxSoundAssetManager>.instance;
            if (SoundAssetManager != null)
            {
                // A cached clip is used if present; otherwise the load is started and polled once
                // per frame until it completes.
                audioClip = SoundAssetManager.asset(GachaSFXPath);

                if (audioClip == null)
                {
                    SoundAssetManager.LoadSoundAsset(GachaSFXPath);
                    while (SoundAssetManager.IsLoadSoundCompleted == false)
                        yield return null;

                    audioClip = SoundAssetManager.asset(GachaSFXPath);
                }
            }
            if (audioClip != null)
            {
                NGUITools.PlaySound(audioClip, Singleton<HHPlayerSetting>.instance.VolumeSFX);
            }
        }

    }
}
