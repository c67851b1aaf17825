/*
 * A state machine for raid AI players that adds nothing to its base.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Network;

namespace Telnolor.HiddenHeart
{
	public class HHAIRaidPlayerControllerStateMachine : HHAIPlayerControllerStateMachine
	{
		public HHAIRaidPlayerControllerStateMachine() { }
	}
}
