/*
 * Drives a HUD panel that shows the player's play tickets, gold, crystal, friendship points,
 * level, experience, name and portrait, and routes its buttons to shop popups, scene changes and
 * chat. Resource limits are read lazily from archetype fixed data, with hard-coded fallbacks, into
 * static fields; zero means "not loaded yet". ResetWealthConstData zeroes those statics and then
 * refreshes the live panel. Awake registers this panel as the static instance and hooks refresh
 * callbacks on HHPlayerInfoMgr. Start sets the title, binds buttons and tooltips by child object
 * names, shows zeros, and then fills the values from the network player. Tooltips need the
 * positions that InitTooltip computes before any press.
 */
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Networks;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHWealthInfo : HHFrontendBase
	{
		public HHWealthInfo()
		{
		}

		/// <summary>
		/// The scenario ticket amount depends on the player's level when first read and falls back
		/// to 30 when no constraint exists. It is cached per instance and ResetWealthConstData does
		/// not clear it, so it keeps that first value for the component's lifetime.
		/// </summary>
		public int DefaultScenarioPalyTicket
		{
			get
			{
				if (this._DefaultScenarioPalyTicket == 0)
				{
					cgt_ChargePlayTicketConstraint chargePlayTicketConstraint = NxSingleton<HHArchetypeDataManager>.instance.GetChargePlayTicketConstraint(NxSingleton<HHNetworkPlayer>.instance.PlayerLevel);
					if (chargePlayTicketConstraint != null)
					{
						this._DefaultScenarioPalyTicket = chargePlayTicketConstraint.MaxTicket;
					}
					else
					{
						this._DefaultScenarioPalyTicket = 30;
					}
				}
				return this._DefaultScenarioPalyTicket;
			}
		}

		/// <summary>
		/// Loads lazily from the fixed-data key and uses 5 when the key is missing. Because zero
		/// marks "not loaded", a configured value of 0 is fetched again on every read. The static
		/// getters below follow the same pattern, each with its own key and fallback.
		/// </summary>
		public static int DefaultArenaPlayTicket
		{
			get
			{
				if (HHWealthInfo._DefaultArenaPlayTicket == 0)
				{
					cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("ArenaPlayTicketChargeCount");
					if (gameFixedData != null)
					{
						HHWealthInfo._DefaultArenaPlayTicket = gameFixedData.IntValue;
					}
					else
					{
						HHWealthInfo._DefaultArenaPlayTicket = 5;
					}
				}
				return HHWealthInfo._DefaultArenaPlayTicket;
			}
		}

		public static int MaxScenarioPlayTicket
		{
			get
			{
				if (HHWealthInfo._MaxScenarioPlayTicket == 0)
				{
					cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("Max_ScenarioPlayTicket");
					if (gameFixedData != null)
					{
						HHWealthInfo._MaxScenarioPlayTicket = gameFixedData.IntValue;
					}
					else
					{
						HHWealthInfo._MaxScenarioPlayTicket = 999;
					}
				}
				return HHWealthInfo._MaxScenarioPlayTicket;
			}
		}

		public static int MaxArenaPlayTicket
		{
			get
			{
				if (HHWealthInfo._MaxArenaPlayTicket == 0)
				{
					cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("Max_ArenaPlayTicket");
					if (gameFixedData != null)
					{
						HHWealthInfo._MaxArenaPlayTicket = gameFixedData.IntValue;
					}
					else
					{
						HHWealthInfo._MaxArenaPlayTicket = 99;
					}
				}
				return HHWealthInfo._MaxArenaPlayTicket;
			}
		}

		public static int MaxCrystal
		{
			get
			{
				if (HHWealthInfo._MaxCrystal == 0)
				{
					cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("Max_Crystal");
					if (gameFixedData != null)
					{
						HHWealthInfo._MaxCrystal = gameFixedData.IntValue;
					}
					else
					{
						HHWealthInfo._MaxCrystal = 99999;
					}
				}
				return HHWealthInfo._MaxCrystal;
			}
		}

		public static int MaxGold
		{
			get
			{
				if (HHWealthInfo._MaxGold == 0)
				{
					cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("Max_Gold");
					if (gameFixedData != null)
					{
						HHWealthInfo._MaxGold = gameFixedData.IntValue;
					}
					else
					{
						HHWealthInfo._MaxGold = 999999999;
					}
				}
				return HHWealthInfo._MaxGold;
			}
		}

		public static int MaxFriendshipPoint
		{
			get
			{
				if (HHWealthInfo._MaxFriendshipPoint == 0)
				{
					cgt_GameFixedData gameFixedData = NxSingleton<HHArchetypeDataManager>.instance.GetGameFixedData("Max_FriendshipPoint");
					if (gameFixedData != null)
					{
						HHWealthInfo._MaxFriendshipPoint = gameFixedData.IntValue;
					}
					else
					{
						HHWealthInfo._MaxFriendshipPoint = 50000;
					}
				}
				return HHWealthInfo._MaxFriendshipPoint;
			}
		}

		/// <summary>
		/// Set in Awake and cleared in OnDestroy, so it is null while no panel exists. If several
		/// panels exist, the one that awoke last holds it.
		/// </summary>
		public static HHWealthInfo instance { get; private set; }

		private PlayerInfoData PlayerInfo
		{
			get
			{
				return this.NetworkPlayer.PlayerInfo;
			}
		}

		/// <summary>
		/// Zeroing the statics makes the next getter read reload from archetype data. Calling
		/// SetWealthInfo afterwards makes the visible labels pick up the reloaded limits at once.
		/// </summary>
		public static void ResetWealthConstData()
		{
			HHWealthInfo._DefaultArenaPlayTicket = 0;
			HHWealthInfo._MaxScenarioPlayTicket = 0;
			HHWealthInfo._MaxArenaPlayTicket = 0;
			HHWealthInfo._MaxCrystal = 0;
			HHWealthInfo._MaxGold = 0;
			HHWealthInfo._MaxFriendshipPoint = 0;
			if (HHWealthInfo.instance != null)
			{
				HHWealthInfo.instance.SetWealthInfo();
			}
		}
		
		/// <summary>
		/// The registered callbacks let HHPlayerInfoMgr push ticket and player-info changes into
		/// this panel without polling.
		/// </summary>
		private void Awake()
		{
			HHWealthInfo.instance = this;
			if (HHPlayerInfoMgr.instance != null)
			{
				HHPlayerInfoMgr.instance.AddRefreshPlayTicketUI(new HHHUDBase.VoidDelegateVoid(this.SetPlayTicket));
				HHPlayerInfoMgr.instance.AddRefreshPlayerInfoUI(new HHHUDBase.VoidDelegateVoid(this.SetPlayerInfo));
			}
		}

		private void OnDestroy()
		{
			if (HHPlayerInfoMgr.instance != null)
			{
				HHPlayerInfoMgr.instance.AddRefreshPlayTicketUI(null);
				HHPlayerInfoMgr.instance.AddRefreshPlayerInfoUI(null);
			}
			// Clearing the reference keeps ResetWealthConstData from refreshing a destroyed panel.
			HHWealthInfo.instance = null;
		}

		/// <summary>
		/// Order matters. InitTooltip must run before any press so TooltipPositions is filled.
		/// InitWealthInfo writes placeholder zeros that SetPlayerInfo then overwrites when player
		/// data is present.
		/// </summary>
		private void Start()
		{
			this.SetTitleLabel();
			this.InitButton();
			this.InitTooltip();
			this.InitWealthInfo();
			this.SetPlayerInfo();
		}

		/// <summary>
		/// Polls the HUD scene every frame but only relocalizes the title when the scene differs
		/// from CurScene. SetTitleLabel updates CurScene, so later frames skip the call.
		/// </summary>
		private void Update()
		{
			if (this.HudCtrl != null && this.CurScene != this.HudCtrl.CUR_SCENE)
			{
				this.SetTitleLabel();
			}
		}

		protected void SetTitleLabel()
		{
			this.CurScene = this.HudCtrl.CUR_SCENE;
			if (this._titleLabel != null)
			{
				// The key is built from the enum member name; for example, a scene member
				// MESSAGE_BOX gives "SCENE_TITLE_MESSAGE_BOX".
				this._titleLabel.SetLocalizedText(string.Format("SCENE_TITLE_{0}", this.CurScene.ToString()));
			}
		}

		private void SetPlayerInfo()
		{
			// With no player info, nothing is updated and the labels keep the zeros written by
			// InitWealthInfo.
			if (this.PlayerInfo != null)
			{
				this.SetWealthInfo();
				this.SetUserInfo();
			}
		}

		protected void InitWealthInfo()
		{
			this.InitGold();
			this.InitCrystal();
			this.InitFriendship();
		}

		/// <summary>
		/// Public entry used by ResetWealthConstData and callers that need a full refresh. It stops
		/// only when NetworkPlayer is null; the setters below read PlayerInfo directly.
		/// </summary>
		public void SetWealthInfo()
		{
			if (this.NetworkPlayer == null)
			{
				return;
			}
			this.SetPlayTicket();
			this.SetGold();
			this.SetCrystal();
			this.SetFriendship();
		}

		public void SetPlayTicket()
		{
			if (this._lblPlayTicketScenario != null)
			{
				// The label shows the current count against the default charge amount, not the
				// maximum. With the "#,##0" format, 1234 tickets and a default of 30 appear as
				// "1,234/30".
				this._lblPlayTicketScenario.text = string.Format("{0:#,##0}/{1:#,##0}", this.PlayerInfo.ShoesPlayTicket, this.DefaultScenarioPalyTicket);
			}
			if (this._lblPlayTicketCOOP != null)
			{
				this._lblPlayTicketCOOP.text = string.Format("{0:#,##0}/{1:#,##0}", this.PlayerInfo.MedalPlayTicket, HHWealthInfo.DefaultArenaPlayTicket);
			}
		}

		private void InitGold()
		{
			if (this._GoldLabel != null)
			{
				this._GoldLabel.text = "0";
			}
		}

		private void SetGold()
		{
			if (this._GoldLabel != null)
			{
				// Group separators are added, so 1500000 appears as "1,500,000".
				this._GoldLabel.text = this.PlayerInfo.GameMoney.ToString("#,##0");
			}
		}

		private void InitCrystal()
		{
			if (this._CrystalLabel != null)
			{
				this._CrystalLabel.text = "0";
			}
		}

		private void SetCrystal()
		{
			if (this._CrystalLabel != null)
			{
				this._CrystalLabel.text = this.PlayerInfo.GameCash.ToString("#,##0");
			}
		}

		private void InitFriendship()
		{
			// Unlike gold and crystal, friendship needs no separate zero step, because
			// SetFriendship already handles a missing player.
			this.SetFriendship();
		}

		private void SetFriendship()
		{
			if (this._FriendshipLabel != null)
			{
				if (this.NetworkPlayer == null || this.PlayerInfo == null)
				{
					// Placeholder text used when there is no network player or player info yet.
					this._FriendshipLabel.text = "0/1,000";
				}
				else
				{
					this._FriendshipLabel.text = string.Format("{0:#,##0}/{1:#,##0}", this.PlayerInfo.Friendship, HHWealthInfo.MaxFriendshipPoint);
				}
			}
		}

		/// <summary>
		/// Buttons are matched by substring of their object name, and the first matching branch
		/// wins. A name containing two keys binds only the earlier one. Handlers are referenced by
		/// method-name strings, so renaming an OnClicked_ method needs the matching string updated
		/// here.
		/// </summary>
		protected void InitButton()
		{
			UIButton[] buttons = base.GetComponentsInChildren<UIButton>();
			foreach (UIButton button in buttons)
			{
				if (button.name.Contains("btnSinglePlayTicket"))
				{
					button.onClick.Add(new EventDelegate(this, "OnClicked_SinglePlayTicketCharge"));
				}
				else if (button.name.Contains("btnArenaPlayTicket"))
				{
					button.onClick.Add(new EventDelegate(this, "OnClicked_SpecialPlayTicketCharge"));
				}
				else if (button.name.Contains("btnGoldCharge"))
				{
					button.onClick.Add(new EventDelegate(this, "OnClicked_GoldCharge"));
				}
				else if (button.name.Contains("btnCrystalCharge"))
				{
					button.onClick.Add(new EventDelegate(this, "OnClicked_CrystalCharge"));
				}
				else if (button.name.Contains("btnBack"))
				{
					button.onClick.Add(new EventDelegate(this, "OnClicked_Back"));
				}
				else if (button.name.Contains("btnMessageBox"))
				{
					button.onClick.Add(new EventDelegate(this, "OnClicked_MessageBox"));
				}
				else if (button.name.Contains("btnChating"))
				{
					button.onClick.Add(new EventDelegate(this, "OnClicked_Chating"));
				}
			}
		}

		public void OnClicked_SinglePlayTicketCharge()
		{
			this.OpenShop(ViewCategory.SCENARIO_PLAYTICKET);
		}

		public void OnClicked_SpecialPlayTicketCharge()
		{
			this.OpenShop(ViewCategory.ARENA_PLAYTICKET);
		}

		public void OnClicked_GoldCharge()
		{
			this.OpenShop(ViewCategory.GOLD);
		}

		public void OnClicked_CrystalCharge()
		{
			this.OpenShop(ViewCategory.CRYSTAL);
		}

		public void OnClicked_MessageBox()
		{
			this.HudCtrl.sceneChange(GAMEHUD_SCENE.MESSAGE_BOX);
		}

		public void OnClicked_Chating()
		{
			HHBroadcast broadcast = NxActorBase.NxGetComponentBFS<HHBroadcast>(this.HudCtrl.gameObject);
			if (broadcast != null)
			{
				broadcast.onClicked_All();
			}
		}

		public void OnClicked_Back()
		{
			// Back is ignored while a purchase is in progress, so the scene cannot change under
			// the purchase flow.
			if (HHPurchaseManager.isPurchasing)
			{
				return;
			}
			this.HudCtrl.BeforeSceneChange();
		}

		/// <summary>
		/// The shop is parented under the HUD popup root when one exists, otherwise under this
		/// panel. The category is set on the HHPopupShop component after it is instantiated.
		/// Without a shop prefab, nothing happens.
		/// </summary>
		public void OpenShop(ViewCategory category)
		{
			if (this.goShopPrefab == null)
			{
				return;
			}
			GameObject shopObject;
			if (this.HudCtrl.popupRoot != null)
			{
				shopObject = NGUITools.AddChild(this.HudCtrl.popupRoot, this.goShopPrefab);
			}
			else
			{
				shopObject = NGUITools.AddChild(base.gameObject, this.goShopPrefab);
			}
			if (shopObject != null)
			{
				HHPopupShop popupShop = shopObject.GetComponent<HHPopupShop>();
				if (popupShop != null)
				{
					popupShop.viewCategory = category;
				}
			}
		}

		protected void InitTooltip()
		{
			if (this.TooltipRoot == null)
			{
				return;
			}
			this.TooltipLabel = this.TooltipRoot.GetComponentInChildren<HHUILabel>();
			if (this.TooltipLabel == null)
			{
				return;
			}
			// The tooltip Y defaults to -84. When a "Background" child exists, the Y becomes the
			// negative sprite height and its half-width becomes the clamping bound.
			float tooltipY = -84f;
			float halfBackgroundWidth = 0f;
			Transform background = base.transform.FindChild("Background");
			if (background != null)
			{
				UISprite component = background.GetComponent<UISprite>();
				tooltipY = -component.height;
				halfBackgroundWidth = component.width * 0.5f;
			}
			float halfLabelWidth = this.TooltipLabel.width * 0.5f;
			HHUIButtonPress[] componentsInChildren = base.GetComponentsInChildren<HHUIButtonPress>();
			foreach (HHUIButtonPress buttonPress in componentsInChildren)
			{
				// Each button's parent X is clamped so the tooltip label stays inside the
				// background. With half-background 400 and half-label 100, x=350 overflows by 50
				// and becomes 300; x=-380 gives -480 < -400, so it moves by 80 to -300.
				float x = buttonPress.transform.parent.localPosition.x;
				if (x < 0f)
				{
					if (x - halfLabelWidth < -halfBackgroundWidth)
					{
						x -= x - halfLabelWidth + halfBackgroundWidth;
					}
				}
				else if (x + halfLabelWidth > halfBackgroundWidth)
				{
					x -= x + halfLabelWidth - halfBackgroundWidth;
				}
				Vector3 position = new Vector3(x, tooltipY);
				if (buttonPress.transform.parent.name.Contains("SinglePlayTicket"))
				{
					buttonPress.onPress.Add(new EventDelegate(this, "onPressTooltip_SinglePlayTicket"));
					// Each category may be matched by at most one button parent, because
					// Dictionary.Add throws on a duplicate key. For the same reason, InitTooltip
					// must not run twice on one instance.
					this.TooltipPositions.Add(ViewCategory.SCENARIO_PLAYTICKET, position);
				}
				else if (buttonPress.transform.parent.name.Contains("ArenaPlayTicket"))
				{
					buttonPress.onPress.Add(new EventDelegate(this, "onPressTooltip_ArenaPlayTicket"));
					this.TooltipPositions.Add(ViewCategory.ARENA_PLAYTICKET, position);
				}
				else if (buttonPress.transform.parent.name.Contains("Gold"))
				{
					buttonPress.onPress.Add(new EventDelegate(this, "onPressTooltip_Gold"));
					this.TooltipPositions.Add(ViewCategory.GOLD, position);
				}
				else if (buttonPress.transform.parent.name.Contains("Crystal"))
				{
					buttonPress.onPress.Add(new EventDelegate(this, "onPressTooltip_Crystal"));
					this.TooltipPositions.Add(ViewCategory.CRYSTAL, position);
				}
				else if (buttonPress.transform.parent.name.Contains("Friendship"))
				{
					buttonPress.onPress.Add(new EventDelegate(this, "onPressTooltip_Friendship"));
					// Friendship has no ViewCategory member of its own, so NONE is used as its key
					// both here and in OpenTooltip.
					this.TooltipPositions.Add(ViewCategory.NONE, position);
				}
				// Release handlers are attached to every HHUIButtonPress child, including those
				// whose names matched no category.
				buttonPress.onPressEnd.Add(new EventDelegate(this, "onPressEndTooltip"));
				buttonPress.onPressEndOutObj.Add(new EventDelegate(this, "onPressEndTooltip"));
			}
			// Stays hidden until a press opens it.
			this.TooltipRoot.SetActive(false);
		}

		/// <summary>
		/// Looks up the category's localized text, fills its placeholders with the current limits,
		/// then positions and shows the tooltip. If the text is missing, it returns before showing
		/// anything.
		/// </summary>
		protected void OpenTooltip(ViewCategory eCategory)
		{
			HHLocalizedTextArchetype localizedText = null;
			switch (eCategory)
			{
			case ViewCategory.NONE:
				localizedText = this.ArchetypeDataMgr.GetLocalizedText("TOOLTIP_FRIENDSHIP");
				if (localizedText == null)
				{
					return;
				}
				localizedText.TextValue = string.Format(localizedText.TextValue, HHWealthInfo.MaxFriendshipPoint);
				break;
			case ViewCategory.GOLD:
				localizedText = this.ArchetypeDataMgr.GetLocalizedText("TOOLTIP_GOLD");
				if (localizedText == null)
				{
					return;
				}
				localizedText.TextValue = string.Format(localizedText.TextValue, HHWealthInfo.MaxGold);
				break;
			case ViewCategory.CRYSTAL:
				localizedText = this.ArchetypeDataMgr.GetLocalizedText("TOOLTIP_CRYSTAL");
				if (localizedText == null)
				{
					return;
				}
				localizedText.TextValue = string.Format(localizedText.TextValue, HHWealthInfo.MaxCrystal);
				break;
			case ViewCategory.SCENARIO_PLAYTICKET:
				localizedText = this.ArchetypeDataMgr.GetLocalizedText("TOOLTIP_SCENARIO_PLAYTICKET");
				if (localizedText == null)
				{
					return;
				}
				// Placeholders are filled in this order: a literal count, the default ticket
				// amount, and the maximum ticket amount.
				localizedText.TextValue = string.Format(localizedText.TextValue, 10, this.DefaultScenarioPalyTicket, HHWealthInfo.MaxScenarioPlayTicket);
				break;
			case ViewCategory.ARENA_PLAYTICKET:
				localizedText = this.ArchetypeDataMgr.GetLocalizedText("TOOLTIP_ARENA_PLAYTICKET");
				if (localizedText == null)
				{
					return;
				}
				localizedText.TextValue = string.Format(localizedText.TextValue, 5, HHWealthInfo.DefaultArenaPlayTicket, HHWealthInfo.MaxArenaPlayTicket);
				break;
			}
			this.TooltipLabel.SetLocalizedText(localizedText);
			Vector3 position = Vector3.zero;
			// A category without a stored position falls back to x=0, y=-82.
			if (!this.TooltipPositions.TryGetValue(eCategory, out position))
			{
				position.y = -82f;
			}
			// Lowers the tooltip by half the label height, so a 40-pixel label at y=-84 ends up at
			// y=-104.
			position.y -= this.TooltipLabel.height * 0.5f;
			this.TooltipRoot.transform.localPosition = position;
			// An already visible tooltip is faded back to full alpha so a release fade in progress
			// does not hide it. Otherwise it is simply activated.
			if (this.TooltipRoot.activeSelf)
			{
				TweenAlpha.Begin(this.TooltipRoot, 300f, 1f);
			}
			else
			{
				this.TooltipRoot.SetActive(true);
			}
		}

		public void CloseTooltip()
		{
			this.TooltipRoot.SetActive(false);
		}

		public void onPressTooltip_SinglePlayTicket()
		{
			this.OpenTooltip(ViewCategory.SCENARIO_PLAYTICKET);
		}

		public void onPressTooltip_ArenaPlayTicket()
		{
			this.OpenTooltip(ViewCategory.ARENA_PLAYTICKET);
		}

		public void onPressTooltip_Gold()
		{
			this.OpenTooltip(ViewCategory.GOLD);
		}

		public void onPressTooltip_Crystal()
		{
			this.OpenTooltip(ViewCategory.CRYSTAL);
		}

		public void onPressTooltip_Friendship()
		{
			this.OpenTooltip(ViewCategory.NONE);
		}

		public void onPressEndTooltip()
		{
			// Starts an alpha tween that calls CloseTooltip when finished. The count check adds
			// that handler only once, so repeated releases on the reused tweener do not stack
			// duplicate close calls.
			UITweener tweener = TweenAlpha.Begin(this.TooltipRoot, 3f, 1f);
			if (tweener.onFinished.Count == 0)
			{
				tweener.onFinished.Add(new EventDelegate(this, "CloseTooltip"));
			}
			tweener.PlayForward();
		}

		protected void SetUserInfo()
		{
			this.SetUserPortrait();
			if (this.progressBarUserExp != null)
			{
				float playerLevelExp = this.ArchetypeDataMgr.GetPlayerLevelExp(this.PlayerInfo.PlayerLevel);
				// GetPlayerLevelExp returns -1 for a level with no requirement, which shows a full
				// bar. Otherwise, 250 exp against 1000 gives 0.25.
				this.progressBarUserExp.value = ((playerLevelExp == -1f) ? 1f : (this.PlayerInfo.PlayerExp / playerLevelExp));
			}
			if (this.lblUserLevel != null)
			{
				this.lblUserLevel.text = string.Format("Lv.{0}", this.PlayerInfo.PlayerLevel);
			}
			if (this.lblUserName != null)
			{
				this.lblUserName.text = this.NetworkPlayer.PlayerName;
				// Narrow name labels are widened to 120 and set to shrink content, so longer names
				// scale down instead of overflowing.
				if (this.lblUserName.width < 120)
				{
					this.lblUserName.overflowMethod = UILabel.Overflow.ShrinkContent;
					this.lblUserName.width = 120;
				}
			}
		}

		protected void SetUserPortrait()
		{
			// Used both at refresh and after a portrait change through OnChangedUserPortrait.
			UserInfoData userInfo = this.NetworkPlayer.UserInfo;
			if (this.texUserPortrait != null)
			{
				cgt_UserPortraitInfo userPortraitInfo = this.ArchetypeDataMgr.GetUserPortraitInfo(userInfo.Portrait);
				// An id without portrait info is passed raw to SetPortrait. Known ids use
				// ThumbImg, or their UID as text when ThumbImg is empty.
				if (userPortraitInfo == null)
				{
					NxSingleton<HHGameHUDHelper>.instance.SetPortrait(userInfo.Portrait, ref this.texUserPortrait);
				}
				else
				{
					NxSingleton<HHGameHUDHelper>.instance.SetUserPortrait((!string.IsNullOrEmpty(userPortraitInfo.ThumbImg)) ? userPortraitInfo.ThumbImg : userPortraitInfo.UID.ToString(), ref this.texUserPortrait);
				}
			}
			if (this.texUserPortraitBorder != null)
			{
				cgt_UserPortraitInfo borderInfo = this.ArchetypeDataMgr.GetUserPortraitInfo(userInfo.PortraitBoard);
				if (borderInfo != null)
				{
					NxSingleton<HHGameHUDHelper>.instance.SetUserPortrait((!string.IsNullOrEmpty(borderInfo.ThumbImg)) ? borderInfo.ThumbImg : borderInfo.UID.ToString(), ref this.texUserPortraitBorder);
				}
				else
				{
					// A border id without portrait info clears the texture instead of keeping the
					// previous border.
					this.texUserPortraitBorder.mainTexture = null;
				}
			}
		}

		public void OnClicked_UserPortrait()
		{
			if (this.UserPortraitPrefab == null)
			{
				return;
			}
			// Unlike OpenShop, this call has no fallback parent; it uses popupRoot directly.
			GameObject popupObject = NGUITools.AddChild(this.HudCtrl.popupRoot, this.UserPortraitPrefab);
			HHUserPortraitPopup portraitPopup = popupObject.GetComponent<HHUserPortraitPopup>();
			if (portraitPopup != null)
			{
				// The popup calls back into this panel so the portrait and border redraw after the
				// player picks a new one.
				portraitPopup.OnChangedUserPortrait = new HHUserPortraitPopup.VoidDelegate(this.OnChangedUserPortrait);
			}
		}

		private void OnChangedUserPortrait()
		{
			this.SetUserPortrait();
		}

		private static int _DefaultArenaPlayTicket = 0;

		/// <summary>
		/// Zero means "not loaded", as with the static caches below.
		/// </summary>
		private int _DefaultScenarioPalyTicket;

		private static int _MaxScenarioPlayTicket;

		private static int _MaxArenaPlayTicket;

		private static int _MaxCrystal;

		private static int _MaxGold;

		private static int _MaxFriendshipPoint;

		/// <summary>
		/// The scene last applied to the title, which Update compares against to detect scene
		/// changes.
		/// </summary>
		private GAMEHUD_SCENE CurScene;

		public HHUILabel _titleLabel;

		public UILabel _lblPlayTicketScenario;

		public UILabel _lblPlayTicketCOOP;

		public UILabel _GoldLabel;

		public UILabel _CrystalLabel;

		public UILabel _FriendshipLabel;

		public GameObject goShopPrefab;

		public GameObject TooltipRoot;

		protected HHUILabel TooltipLabel;

		/// <summary>
		/// Filled once by InitTooltip and read by OpenTooltip, keyed by category, with NONE used
		/// for friendship.
		/// </summary>
		protected Dictionary<ViewCategory, Vector3> TooltipPositions = new Dictionary<ViewCategory, Vector3>();

		public UITexture texUserPortrait;

		public UITexture texUserPortraitBorder;

		public UIProgressBar progressBarUserExp;

		public UILabel lblUserLevel;

		public UILabel lblUserName;

		public GameObject UserPortraitPrefab;
	}
}
