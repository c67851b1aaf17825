using System;

using UnityEngine;

using Telnolor.HiddenHeart.HUD;

namespace Telnolor.HiddenHeart.GameHUD
{
	/// <summary>
	/// A button of the in-game HUD drawn with sprites (pause, auto battle). A click (NGUI's
	/// OnClick message) flips its toggle state, shows the sprite of that state and calls the
	/// handler with the button; a disabled button ignores clicks and shows its disabled sprite.
	/// </summary>
	public class HHSpriteButtonHelper : HHUIHelperBase
	{
		[SerializeField] private UISprite Sprite;
		[SerializeField] private string OnSpriteName = "Button_On";
		[SerializeField] private string OffSpriteName = "Button_Off";
		[SerializeField] private string DisabledSpriteName = "Button_Disabled";

		Action<HHSpriteButtonHelper> m_OnClicked;
		bool m_bDisable;

		/// <summary>On or off (the auto battle button's setting).</summary>
		public bool ToggleState { get; private set; }

		/// <summary>A disabled button ignores clicks.</summary>
		public bool bDisable
		{
			get { return m_bDisable; }
			set { m_bDisable = value; RefreshSprite(); }
		}

		/// <summary>Sets the button up in front of the HUD camera with its click handler and first state.</summary>
		public void Init(HHGameReplicationInfo GRI, Camera PlayerCamera, Action<HHSpriteButtonHelper> onClicked, bool toggleState)
		{
			this.GRI = GRI;
			this.PlayerCamera = PlayerCamera;
			m_OnClicked = onClicked;
			ToggleState = toggleState;
			if (PlayerCamera != null && cachedTransform.parent == null)
			{
				cachedTransform.parent = PlayerCamera.transform;
			}
			UpdateLocation();
			RefreshSprite();
		}

		void OnClick()
		{
			if (m_bDisable)
				return;

			ToggleState = !ToggleState;
			RefreshSprite();
			if (m_OnClicked != null)
				m_OnClicked(this);
		}

		void RefreshSprite()
		{
			if (Sprite == null)
				Sprite = GetComponentInChildren<UISprite>();
			if (Sprite == null)
				return;
			Sprite.spriteName = m_bDisable ? DisabledSpriteName : (ToggleState ? OnSpriteName : OffSpriteName);
		}
	}
}
