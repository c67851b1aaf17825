using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Level;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Bullet time: while a pawn does a manual skill, the rest of the battle runs slow. Every other
	/// pawn gets BulletTimeScale as its CustomTimeDilation (its controller, weapon, skills and
	/// effects follow it) and a gray tint, and the zone's world is darkened; the focused pawn keeps
	/// its own pace. One pawn at a time is focused, and only when the game's current state allows
	/// it (HHTeamGame.AllowBulletTime). It ends when that pawn ends it, dies or goes away, or when
	/// the game ends it (Deactivate); pawns that came in meanwhile run at their own pace.
	/// </summary>
	public class HHBulletTimeManager : Singleton<HHBulletTimeManager>
	{
		/// <summary>The pace of the others while bullet time runs (the game's BulletTimeScale option).</summary>
		public static float BulletTimeScale = 0.25f;

		/// <summary>The level's world, whose game decides whether bullet time may start.</summary>
		public NxWorldInfo WorldInfo;

		bool m_bActive;
		NxGamePawn m_FocusPawn;
		readonly List<NxGamePawn> m_SlowedPawns = new List<NxGamePawn>();

		/// <summary>The pawn that bullet time runs for; null when it does not run.</summary>
		public static NxGamePawn FocusPawn { get { return instance.m_FocusPawn; } }

		public static bool IsActive()
		{
			return instance.m_bActive;
		}

		/// <summary>
		/// Starts bullet time for OwnerPawn: the others slow down and get OthersColor, the world gets
		/// WorldColor. True when it runs for that pawn (also when it already did); false when the
		/// game does not allow it now or it runs for another pawn.
		/// </summary>
		public static bool ActivateBulletTime(NxGamePawn OwnerPawn, Color WorldColor, Color OthersColor)
		{
			return instance.Activate(OwnerPawn, WorldColor, OthersColor);
		}

		/// <summary>Ends bullet time if it runs for OwnerPawn.</summary>
		public static void DeactivateBulletTime(NxGamePawn OwnerPawn)
		{
			HHBulletTimeManager manager = instance;
			if (manager.m_bActive && manager.m_FocusPawn == OwnerPawn)
				manager.End();
		}

		/// <summary>Ends bullet time, whoever it runs for.</summary>
		public static void Deactivate()
		{
			instance.End();
		}

		/// <summary>A pawn was killed: bullet time ends if it ran for that pawn.</summary>
		public static void Killed(NxGamePawn KilledPawn)
		{
			HHBulletTimeManager manager = instance;
			if (manager.m_bActive && null != KilledPawn && manager.m_FocusPawn == KilledPawn)
				manager.End();
		}

		/// <summary>A pawn goes away: bullet time ends if it ran for that pawn, else the pawn is forgotten.</summary>
		public static void OnPawnDestroyed(NxGamePawn DestroyedPawn)
		{
			HHBulletTimeManager manager = instance;
			if (null == DestroyedPawn || !manager.m_bActive)
				return;

			if (manager.m_FocusPawn == DestroyedPawn)
				manager.End();
			else
				manager.m_SlowedPawns.Remove(DestroyedPawn);
		}

		bool Activate(NxGamePawn OwnerPawn, Color WorldColor, Color OthersColor)
		{
			if (HHObject.ObjIsNull(OwnerPawn) || OwnerPawn.bDeleteMe || OwnerPawn.Health <= 0)
				return false;

			if (m_bActive)
				return m_FocusPawn == OwnerPawn;

			NxWorldInfo worldInfo = (WorldInfo != null) ? WorldInfo : NxWorldInfo.instance;
			HHTeamGame game = (worldInfo != null) ? worldInfo.GameInfo as HHTeamGame : null;
			if (null == game || !game.AllowBulletTime(OwnerPawn))
				return false;

			m_bActive = true;
			m_FocusPawn = OwnerPawn;
			m_SlowedPawns.Clear();

			for (NxGamePawn pawn = NxGamePawn.AllPawns; pawn != null; pawn = pawn.NextPawn)
			{
				if (pawn == OwnerPawn || pawn.bDeleteMe)
					continue;

				pawn.CustomTimeDilation = BulletTimeScale;
				HHGamePawn gamePawn = pawn as HHGamePawn;
				if (null != gamePawn)
					gamePawn.SetBodyMatColor(OthersColor);
				m_SlowedPawns.Add(pawn);
			}

			NxSingleton<HHLevelManager>.instance.SetWorldMatColor(WorldColor);
			return true;
		}

		void End()
		{
			if (!m_bActive)
				return;

			m_bActive = false;
			m_FocusPawn = null;

			for (int i = 0, n = m_SlowedPawns.Count; i < n; i++)
			{
				NxGamePawn pawn = m_SlowedPawns[i];
				if (HHObject.ObjIsNull(pawn) || pawn.bDeleteMe)
					continue;

				pawn.CustomTimeDilation = 1f;
				// A timed overlay of no time: the pawn's next update puts its own colour back.
				HHGamePawn gamePawn = pawn as HHGamePawn;
				if (null != gamePawn)
					gamePawn.SetBodyMatColor(Color.white, 0f);
			}
			m_SlowedPawns.Clear();

			HHLevelManager levelManager = NxSingleton<HHLevelManager>.instance;
			if (null != levelManager)
				levelManager.SetWorldMatColor(Color.white);
		}
	}
}
