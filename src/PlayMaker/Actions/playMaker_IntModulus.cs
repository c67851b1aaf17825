/*
 * Stores the remainder of integer1 divided by integer2 in storeResult, once on enter or every
 * frame when everyFrame is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.GUI)]		
    public class playMaker_IntModulus : FsmStateAction 
    {
        [RequiredField]
        public FsmInt integer1;
        
		[RequiredField]
        public FsmInt integer2;
		
        [UIHint(UIHint.Variable)]
        [RequiredField]
        public FsmInt storeResult;
        
        public bool everyFrame;

        public override void Reset()
        {
            integer1 = null;
            integer2 = null;
            storeResult = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
			// C# remainder takes the sign of the dividend, so -7 % 3 gives -1 and 7 % -3 gives 1;
			// a zero integer2 throws DivideByZeroException.
			storeResult.Value = integer1.Value % integer2.Value;
								
            if (!everyFrame)
            {
                Finish();
            }
        }
		
        public override void OnUpdate()
        {
			storeResult.Value = integer1.Value % integer2.Value;
        }
    }
}
