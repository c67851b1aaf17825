/*
 * Runs a raid AI player with its own state machine. Another pawn counts as seen when both sides
 * have controllers inside the world and, unless checks may be skipped, the other is within the
 * camera.
 */
using System;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;

namespace Telnolor.HiddenHeart
{
	public class HHAIRaidPlayerController : HHAIPlayerController
	{
		public HHAIRaidPlayerController() { }
		public override Type StateMachineBehaviourExClass { get { return typeof(HHAIRaidPlayerControllerStateMachine); } }

		public override bool SeePawn(NxGamePawn Other, bool bMaySkipChecks) {
			if((Pawn == null) || (Other == null)) { return false; }
			if(AtOutsideOfWorld() || (Other.Controller == null) || Other.Controller.AtOutsideOfWorld()) { return false; }

			if((bMaySkipChecks == false) && CheckOutOfCamera(Other != null)) { return false; }

			return true;
		}
	}
}
