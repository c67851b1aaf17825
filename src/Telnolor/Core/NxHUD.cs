using System.Collections;
using System.Collections.Generic;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Engine.Message;
using Telnolor.Engine.NxHUD;
using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// The HUD of a player (its owner, PlayerOwner): every frame the game's HUD calls DrawHUD,
	/// which lets the actors that asked for it (AddActiveRenderOverlay) draw their overlays, and
	/// it keeps the localized messages on the screen (LocalMessages) until their time is up.
	/// Its Start (a coroutine the game's HUD overrides) begins play and then OnStart.
	/// (In Telnolor.Core: the namespace Telnolor.Engine.NxHUD holds its message type.)
	/// </summary>
	public class NxHUD : NxActor
	{
		/// <summary>The messages on the screen.</summary>
		public HudLocalizedMessage[] LocalMessages = new HudLocalizedMessage[0];

		readonly List<NxGamePawn> m_ActiveRenderOverlays = new List<NxGamePawn>();

		/// <summary>The player whose HUD this is.</summary>
		public NxPlayerController PlayerOwner { get { return Owner as NxPlayerController; } }

		/// <summary>The actors that draw an overlay on this HUD.</summary>
		public IList<NxGamePawn> ActiveRenderOverlays { get { return m_ActiveRenderOverlays; } }

		protected virtual IEnumerator Start()
		{
			SetInitialState();
			OnStart();
			yield break;
		}

		/// <summary>Begins play (OnPostBeginPlay, once).</summary>
		protected virtual void SetInitialState()
		{
			BeginPlay();
		}

		protected override void OnUpdate(float deltaTime)
		{
			base.OnUpdate(deltaTime);
			for (int i = 0; i < LocalMessages.Length; ++i)
			{
				HudLocalizedMessage message = LocalMessages[i];
				if (message != null && message.Message != null && message.EndOfLife <= Time.time)
					message.Clear();
			}
		}

		/// <summary>The actors of ActiveRenderOverlays draw their overlays for the player's view.</summary>
		public virtual void DrawHUD()
		{
			NxPlayerController PC = PlayerOwner;
			Camera camera = Camera.main;
			Vector3 cameraPosition = camera != null ? camera.transform.position : Vector3.zero;
			Vector3 cameraDir = camera != null ? camera.transform.forward : Vector3.forward;
			for (int i = m_ActiveRenderOverlays.Count - 1; i >= 0; --i)
			{
				NxGamePawn overlay = m_ActiveRenderOverlays[i];
				if (overlay == null || overlay.bDeleteMe)
				{
					m_ActiveRenderOverlays.RemoveAt(i);
					continue;
				}
				overlay.DrawRenderOverlay(PC, this, cameraPosition, cameraDir);
			}
		}

		public void AddActiveRenderOverlay(NxGamePawn overlay)
		{
			if (overlay != null && !m_ActiveRenderOverlays.Contains(overlay))
				m_ActiveRenderOverlays.Add(overlay);
		}

		public void RemoveActiveRenderOverlays(NxGamePawn overlay)
		{
			m_ActiveRenderOverlays.Remove(overlay);
		}

		/// <summary>Shows the damage that the player took (the game's HUD shows it; the base has none to show).</summary>
		public virtual void DisplayHit(Vector3 HitDir, int Damage, string damageType)
		{
		}

		/// <summary>
		/// Puts the message on the screen for lifetime seconds: the same message again counts up,
		/// else it takes a free slot (or the one that goes away first).
		/// </summary>
		public virtual void LocalizedMessage(NxLocalizedMessage message, int Switch, string text, float lifetime, Color drawColor)
		{
			if (message == null || LocalMessages == null || LocalMessages.Length == 0)
				return;
			HudLocalizedMessage slot = null;
			for (int i = 0; i < LocalMessages.Length && slot == null; ++i)
			{
				HudLocalizedMessage it = LocalMessages[i];
				if (it != null && it.IsShown && it.Message == message && it.Switch == Switch && it.StringMessage == text)
				{
					slot = it;
					++slot.Count;
				}
			}
			for (int i = 0; i < LocalMessages.Length && slot == null; ++i)
			{
				if (LocalMessages[i] == null)
					LocalMessages[i] = new HudLocalizedMessage();
				if (!LocalMessages[i].IsShown)
				{
					slot = LocalMessages[i];
					slot.Count = 1;
				}
			}
			if (slot == null)
			{
				slot = LocalMessages[0];
				for (int i = 1; i < LocalMessages.Length; ++i)
					if (LocalMessages[i].EndOfLife < slot.EndOfLife)
						slot = LocalMessages[i];
				slot.Count = 1;
			}
			slot.Message = message;
			slot.Switch = Switch;
			slot.StringMessage = text ?? string.Empty;
			slot.Lifetime = lifetime;
			slot.EndOfLife = Time.time + lifetime;
			slot.DrawColor = drawColor;
		}
	}
}
