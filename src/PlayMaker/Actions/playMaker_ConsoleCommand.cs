/*
 * Forwards a designer-set command string to the local player's console on entering a state, then
 * fires an event.
 */
using UnityEngine;
using Telnolor.Core;
using HutongGames.PlayMaker;
using Telnolor.HiddenHeart.Networks;
using System.Text;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategoryAttribute("HiddenHeart.Controller")]
	public class playMaker_ConsoleCommand : FsmStateAction
	{
		[UIHint(UIHint.FsmVector3)]
		[RequiredField]
		public FsmString consoleCommand;
		
		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;
		
		public override void Reset(){
			consoleCommand = string.Empty;
			sendEvent = null;
		}
		
		public override void OnEnter(){
			Finish();
			if( HHNetworkPlayer.LocalPC != null )
			{
				// Skipped when there is no local player, but sendEvent still fires either way;
				// each entry wraps the string in a new StringBuilder.
				HHNetworkPlayer.LocalPC.ConsoleCommand( new StringBuilder( consoleCommand.Value ) );
			}
			
			Fsm.Event( sendEvent );
		}
	}
}
