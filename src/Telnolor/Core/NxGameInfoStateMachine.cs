using System.Collections;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// The states of a match, run for the game info (its owner): WaitForReady (the game loads
	/// what it needs), PendingMatch (players are made and the match waits to start),
	/// MatchInProgress, RoundEnded and MatchOver. The base states move on by themselves, so a game
	/// without a state machine of its own still gets from loading to a running match; the game's
	/// machine overrides them.
	/// </summary>
	public class NxGameInfoStateMachine : StateMachineBehaviourEx
	{
		public enum EGameInfoState
		{
			WaitForReady = 0,
			PendingMatch = 1,
			MatchInProgress = 2,
			RoundEnded = 3,
			MatchOver = 4,

			// Older names of the match's end that game modes still go to.
			EndGame = MatchOver,
			Ended_ShowMatchResult = MatchOver,
			InProgress = MatchOver,
			EGameState_MatchGoing = MatchOver,
		}

		/// <summary>The game info these states are for (the owner).</summary>
		public NxGameInfo GameInfo;
		/// <summary>The level's world info.</summary>
		public NxWorldInfo WorldInfo;

		public override void SetOwner(NxActor newOwner)
		{
			base.SetOwner(newOwner);
			GameInfo = newOwner as NxGameInfo;
			WorldInfo = NxWorldInfo.instance;
		}

		/// <summary>
		/// A state may restart a player its own way (&lt;State&gt;_RestartPlayer with the same
		/// parameters, returning true when it did); false lets the game info do it.
		/// </summary>
		public virtual bool RestartPlayerEx(NxController NewPlayer, Vector3 StartSpotLocation, Quaternion StartSpotRotation, NetworkViewID PawnNetViewID)
		{
			var restart = FindFunction<System.Func<NxController, Vector3, Quaternion, NetworkViewID, bool>>("RestartPlayer");
			return restart != null && restart(NewPlayer, StartSpotLocation, StartSpotRotation, PawnNetViewID);
		}

		// --- WaitForReady: the game's packages load, then the match is pending ---

		protected virtual IEnumerator WaitForReady_EnterState()
		{
			if (GameInfo == null)
				GameInfo = Owner as NxGameInfo;
			if (GameInfo == null)
				yield break;

			Owner.StartCoroutine(GameInfo.StartupPackage());
			while (!GameInfo.bLoadedStartupPackage)
				yield return null;

			Owner.StartCoroutine(GameInfo.PreloadPackage());
			while (!GameInfo.bLoadedPreloadAsset)
				yield return null;

			GameInfo.GotoState(EGameInfoState.PendingMatch);
		}

		/// <summary>Nothing to do each frame while loading (the enter coroutine waits).</summary>
		protected virtual void WaitForReady_Update()
		{
		}

		// --- PendingMatch: players are made; the match starts after the countdown ---

		protected virtual IEnumerator PendingMatch_EnterState()
		{
			if (GameInfo == null)
				GameInfo = Owner as NxGameInfo;
			if (GameInfo == null)
				yield break;

			GameInfo.CreatePlayerController();
			GameInfo.bWaitingToStartMatch = true;
			GameInfo.bStartedCountDown = false;

			if (GameInfo.IsDelayedStart)
			{
				GameInfo.CountDown = GameInfo.DefaultCountDown;
				GameInfo.bStartedCountDown = true;
				SetTimer(1f, true, "StartMatchCountDown");
			}
			else
			{
				GameInfo.bStartedCountDown = true;
				GameInfo.StartMatch();
			}
		}

		/// <summary>Once a second while the countdown runs; the match starts at zero.</summary>
		protected virtual void PendingMatch_StartMatchCountDown()
		{
			--GameInfo.CountDown;
			if (GameInfo.CountDown <= 0)
			{
				ClearTimer("StartMatchCountDown");
				GameInfo.StartMatch();
			}
		}

		// --- MatchInProgress ---

		protected virtual IEnumerator MatchInProgress_EnterState()
		{
			yield break;
		}

		/// <summary>Each frame of the match; the game's machine checks its own rules here.</summary>
		protected virtual void MatchInProgress_Update()
		{
		}

		protected virtual void MatchInProgress_ExitState()
		{
		}

		// --- RoundEnded: between rounds of a match ---

		protected virtual IEnumerator RoundEnded_EnterState()
		{
			yield break;
		}

		protected virtual void RoundEnded_Update()
		{
		}

		protected virtual void RoundEnded_ExitState()
		{
		}

		// --- MatchOver: the game has ended; nothing more is scored or restarted ---

		protected virtual IEnumerator MatchOver_EnterState()
		{
			AddIgnoreMethod("Killed");
			AddIgnoreMethod("RestartPlayer");
			if (WorldInfo == null)
				WorldInfo = NxWorldInfo.instance;
			if (WorldInfo != null && WorldInfo.GRI != null)
			{
				WorldInfo.GRI.bStopCountDown = true;
				WorldInfo.GRI.bMatchIsOver = true;
			}
			yield break;
		}

		protected virtual void MatchOver_Update()
		{
		}

		protected virtual void MatchOver_ExitState()
		{
		}
	}
}
