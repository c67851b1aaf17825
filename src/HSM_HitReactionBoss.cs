/*
 * Boss hit reaction: identical to HSM_HitReaction except that it answers false for every move,
 * including attacks the base allows for non-players.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart;


namespace Telnolor.HiddenHeart
{
    public class HSM_HitReactionBoss : HSM_HitReaction
    {
        public HSM_HitReactionBoss() : base()
        {
        }

        public override bool CanOverrideSpecialMove(HHGamePawn.ESpecialMove InMove)
        {
            return false;
        }
    }
}
