using UnityEngine;
using System;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Network;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Level;
#if UNITY_EDITOR
#endif

namespace Telnolor.HiddenHeart
{
	public class HHAIBossControllerStateMachine : HHAIControllerStateMachine
	{
		public HHAIBossControllerStateMachine() { }

		override protected void WaitingAtOutsideOfWorld_EnterState() { }
		override protected void WaitingAtOutsideOfWorld_Update() { }
		override protected void WaitingAtOutsideOfWorld_ExitState() { }

		override protected void KAMIKAZE_EnterState() { throw new NotSupportedException("KAMIKAZE AIStrategy"); }
	}
}
