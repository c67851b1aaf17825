/*
 * Asks an AI controller to cast the skill held in a skill inventory object by calling
 * HHAICmd_Skill_Base.SpellSkill with the inventory's AI command class. sendEvent fires when that
 * call returns true. failedEvent fires when it returns false or when either FSM object has the
 * wrong type.
 */
using HutongGames.PlayMaker;
using Telnolor.Engine.Controller;
using UnityEngine;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Controller")]
	public class playMaker_OrderSpellSkill : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject ownerController;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		public FsmObject storeSkillInventory;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent sendEvent;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent failedEvent;
		
		
		public override void Reset()
		{
			ownerController = null;
			storeSkillInventory = null;
			sendEvent = null;
			failedEvent = null;			
		}
		public override void  OnEnter()
		{
			// Finishing first completes the action in this frame whatever the cast outcome.
			Finish();
			
			HHAIController controller = ownerController.Value as HHAIController;
			HHSkillInventory invnentory = storeSkillInventory.Value as HHSkillInventory;
			
			if(controller != null && invnentory != null)
			{
				// The inventory is passed both as the source of the command class and as the skill
				// itself, along with the fixed flags true and false.
				if (  HHAICmd_Skill_Base.SpellSkill( controller, invnentory.AICommandClass , invnentory, true, false ) )
				{
					Fsm.Event(sendEvent);
				}
				else
				{
					Fsm.Event(failedEvent);
				}				
			}
			else
			{
				Fsm.Event(failedEvent);
			}			
		}
	}
}
