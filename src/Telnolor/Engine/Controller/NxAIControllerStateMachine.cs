using System.Collections;
using Telnolor.Core;
using UnityEngine;

namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// The states of an AI controller: waiting for a pawn, walking (running its commands) and the
	/// scripted moves; the game's AI fills them in.
	/// </summary>
	public class NxAIControllerStateMachine : NxControllerStateMachine
	{
		public NxAIController AIController
		{
			get { return Owner as NxAIController; }
		}

		/// <summary>Walking: the AI's commands drive the pawn, which keeps its acceleration.</summary>
		protected virtual void PlayerWalking_ProcessMove(float DeltaTime, ref Vector3 NewAccel, ref Vector3 DeltaRot)
		{
			if (Controller != null && Controller.Pawn != null)
				Controller.Pawn.Acceleration = NewAccel;
		}

		/// <summary>Leaving walking stops the pawn.</summary>
		protected override void PlayerWalking_ExitState()
		{
			if (Controller != null && Controller.Pawn != null)
				Controller.Pawn.Acceleration = Vector3.zero;
		}
	}
}
