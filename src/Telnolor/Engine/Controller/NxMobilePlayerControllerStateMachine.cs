using System.Collections;
using Telnolor.Core;
using UnityEngine;

namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// The states of the player's controller on a phone: walking (the player's fire and weapon
	/// commands go to the pawn, the input moves it) and dead (fire asks to restart).
	/// </summary>
	public class NxMobilePlayerControllerStateMachine : NxControllerStateMachine
	{
		public NxMobilePlayerController PlayerController
		{
			get { return Owner as NxMobilePlayerController; }
		}

		protected NxGamePawn ControlledPawn
		{
			get { return Controller != null ? Controller.Pawn : null; }
		}

		protected virtual void PlayerWalking_StartFire(byte FireModeNum)
		{
			if (ControlledPawn != null)
				ControlledPawn.StartFire(FireModeNum);
		}

		protected virtual void PlayerWalking_StopFire(byte FireModeNum)
		{
			if (ControlledPawn != null)
				ControlledPawn.StopFire(FireModeNum);
		}

		/// <summary>Weapon changes while walking; a pawn of this engine carries one weapon, so the base keeps it.</summary>
		protected virtual void PlayerWalking_SwitchWeapon(byte index) { }
		protected virtual void PlayerWalking_PrevWeapon() { }
		protected virtual void PlayerWalking_NextWeapon() { }
		protected virtual void PlayerWalking_ReloadWeapon() { }

		/// <summary>Moves the pawn the way the player's input accelerates it.</summary>
		protected virtual void PlayerWalking_PlayerMove(float DeltaTime)
		{
			NxMobilePlayerController PC = PlayerController;
			if (PC == null || ControlledPawn == null)
				return;
			Vector3 accel = ControlledPawn.Acceleration;
			Vector3 deltaRot = Vector3.zero;
			PlayerWalking_ProcessMove(DeltaTime, ref accel, ref deltaRot);
			PC.UpdateRotation(DeltaTime);
		}

		protected virtual void PlayerWalking_ProcessMove(float DeltaTime, ref Vector3 NewAccel, ref Vector3 DeltaRot)
		{
			if (ControlledPawn != null)
				ControlledPawn.Acceleration = NewAccel;
		}

		/// <summary>Fire while dead asks the game to restart the player.</summary>
		protected virtual void Dead_StartFire(byte FireModeNum)
		{
			if (Controller != null && Controller.CanRestartPlayer() && WorldInfo != null && WorldInfo.GameInfo != null)
				WorldInfo.GameInfo.RestartPlayer(Controller, NetworkViewID.unassigned);
		}

		/// <summary>The dead state's timer; the base has nothing to time.</summary>
		protected virtual void Dead_OnTimer() { }
	}
}
