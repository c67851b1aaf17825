/*
 * Copies the integer tile coordinates tileIndexX and tileIndexY into the private Vector2
 * tileIndex, then finishes and sends finishedEvent.
 */
using Telnolor.Core;
using UnityEngine;
using HutongGames.PlayMaker;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Level;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
    [ActionCategory("HiddenHeart.Level")]
    public class playMaker_GetPositionByTileIndex : FsmStateAction
    {
        [RequiredField]
        public FsmInt tileIndexX;
        [RequiredField]
        public FsmInt tileIndexY;
        private Vector2 tileIndex;

        [RequiredField]
        [UIHint(UIHint.FsmVector3)]
        public FsmVector3 storePosition;

        [UIHint(UIHint.FsmEvent)]
        public FsmEvent finishedEvent;

        /// <summary>
        /// Defaults are tile (0, 0) and an output position at the origin.
        /// </summary>
        public override void Reset()
        {
            tileIndexX = 0;
            tileIndexY = 0;
            tileIndex = Vector2.zero;
            storePosition = Vector3.zero;
        }

        public override void OnEnter()
        {
            Finish();
            // Each FsmInt converts implicitly to float, so a tile index of 3 becomes 3.0f.
            tileIndex.x = tileIndexX.Value;
            tileIndex.y = tileIndexY.Value;
            Fsm.Event(finishedEvent);
        }
    }
}
