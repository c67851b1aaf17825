/*
 * Prepares a character transformation that the pawn can undergo later, driven by game options
 * keyed by the player's metamorphosis level plus one. GivenTo reads the class id and level options
 * and builds the stat info for that character. When no option exists for the next step, the item
 * disposes itself; when no stat info can be built, it throws. Metamorphosis then advances the
 * player's level counter and asks the team game to apply the prepared stat info to the pawn.
 */
using System;
using System.Linq;
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.Level;

namespace Telnolor.HiddenHeart
{
// ===========================================================================
// HHMetamorphosisInv_OnDeath
// ===========================================================================
public class HHMetamorphosisInv_OnDeath : HHPassiveInventory
{
    /// <summary>
    /// Target character stats, filled in GivenTo and consumed by Metamorphosis; null means nothing
    /// was prepared.
    /// </summary>
    cgt_CharacterInfo CharacterStatInfo;

    public HHMetamorphosisInv_OnDeath() : base()
    {
    }

    public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
    {
        HHPlayerReplicationInfo thisInfo = thisPawn.PlayerReplicationInfo as HHPlayerReplicationInfo;

        // Option keys are 1-based: with MetamorphosisInv_OnDeathLevel at 0, the key looked up is
        // MetamorphosisCID1. Without that option the item is disposed and base.GivenTo is never
        // called.
        if (!NxGameInfo.HasOption(thisInfo.OptionObject, string.Format("MetamorphosisCID{0}", thisInfo.MetamorphosisInv_OnDeathLevel + 1))) {
            Dispose();
            return;
        }

        int classid = NxGameInfo.GetIntOption(thisInfo.OptionObject, string.Format("MetamorphosisCID{0}", thisInfo.MetamorphosisInv_OnDeathLevel + 1), 0);
        // Falls back to the player's own level when the option is absent, and is raised to at
        // least 1, so 0 or a negative value becomes 1.
        int level = Mathf.Max(NxGameInfo.GetIntOption(thisInfo.OptionObject, string.Format("MetamorphosisLevel{0}", thisInfo.MetamorphosisInv_OnDeathLevel + 1), thisInfo.PlayerLevel), 1);

        if (classid > 0) {
            HHCharacterInfoArchetype CharacterInfo = NxSingleton<HHArchetypeDataManager>.instance.GetCharacterInfoArchetype(classid);
            if (CharacterInfo != null) {
                CharacterStatInfo = HHGameHUDHelper.GetCharStatCalculator(CharacterInfo, level);
            }
        }

        if (CharacterStatInfo == null) {
            // Reached when the class id is 0 or less, no archetype matches it, or the calculator
            // returns null; base.GivenTo is skipped in each case.
            throw new System.ArgumentNullException("CharacterStatInfo is null");
        }

        base.GivenTo(thisPawn, bDoNotActivate);
    }

    public bool Metamorphosis(HHTeamGame GameInfo)
    {
        if (GameInfo == null || myGamePawn == null || CharacterStatInfo == null) {
            return false;
        }

        var _myPRI = myGamePawn.PlayerReplicationInfo as HHPlayerReplicationInfo;
        if (_myPRI == null) {
            return false;
        }

        // Incremented before transforming, so the next item of this kind reads the following
        // MetamorphosisCID option.
        _myPRI.MetamorphosisInv_OnDeathLevel = _myPRI.MetamorphosisInv_OnDeathLevel + 1;
        if (_myPRI.IsBoss) {
            GameInfo.BroadcastBattleZoneMessage(3);
        }

        return GameInfo.Metamorphosis(myGamePawn, CharacterStatInfo, 0);
    }
}
}
