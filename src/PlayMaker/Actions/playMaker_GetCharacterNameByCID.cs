/*
 * Looks up a character archetype record by the integer CID through the archetype data manager
 * singleton and writes its Name into an FSM string variable. When no record is found the variable
 * keeps its previous value.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.GameInfo")]
	public class playMaker_GetCharacterNameByCID : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.FsmInt)]
		public FsmInt targetCID;

		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmString storeCharacterName;

		public override void Reset()
		{
			targetCID = null;
			storeCharacterName = null;
		}
		
		public override void OnEnter()
		{
			// Finish runs before the lookup, so the action always completes in this frame,
			// whatever the lookup returns.
			Finish();
			HHCharacterInfoArchetype result = NxSingleton<HHArchetypeDataManager>.instance.GetCharacterInfoArchetype( targetCID.Value );			
			if( result != null )
			{
				storeCharacterName.Value = result.Name;
			}
		}
	}
}
