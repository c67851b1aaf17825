/*
 * Arena variant of the AI player pawn that reports unlimited sight radius and never shows an enemy
 * selection circle.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.Pool;

namespace Telnolor.HiddenHeart
{
    public class HHArenaPawn : HHAIPlayerPawn
    {
        public HHArenaPawn()
        { 
        }

        #region AI

        #endregion

        #region SM
        #endregion

        // AI인 Pawn은 팀웍 시스템을 타지 않도록 SightRadius를 갖고 있다. 아레나는 그걸 무시해야 한다.
        public override float SightRadius
        {
            get
            {
                // Reads always give float.MaxValue, while writes still reach base.SightRadius, so
                // the stored value is kept but never reported by this pawn.
                return float.MaxValue;
            }

            set
            {
                base.SightRadius = value;
            }
        }

        public override void SetSelectionEnemyIndicator()
        {
            return;
        }
    }
}
