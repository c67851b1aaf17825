/*
 * An AI pawn that skips possession, zeroes its life span when it starts dying, and equips itself
 * from its character archetype. AddDefaultInventory first gives it a weapon: the archetype's own,
 * else one looked up by WeaponIndex, else a default weapon with the no-weapon attack flag set. It
 * then grants the archetype's default skills that fit the pawn's level.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart
{
    public class HHMinionPawn : HHAIPawn
    {
        HHCharacterInfoArchetype _thisCharacterInfoArchetype;
        public override HHCharacterInfoArchetype thisCharacterInfoArchetype { get { return _thisCharacterInfoArchetype; } }

        #region Basic play control functions
        protected override void OnStart()
        {
            // Set before base.OnStart so the base start-up already sees it.
            bDontPossess = true;
            base.OnStart();
        }

        protected override void PlayDying(string damageTypeName, Vector3 HitLoc)
        {
            // Returns early when bPlayDeath is already set, so a repeated call does not touch
            // LifeSpan again.
            if (bPlayDeath)
            {
                return;
            }
            LifeSpan = 0;
            base.PlayDying(damageTypeName, HitLoc);
        }

        public override void AddDefaultInventory()
        {
            if (null != thisCharacterInfoArchetype && null != InvManager)
            {
                HHGameWeaponArchetype weaponInfo = thisCharacterInfoArchetype?.GameWeaponArchetype;
                if (null == weaponInfo)
                {
                    weaponInfo = HHArchetypeDataManager.instance.GetGameWeaponInfo(thisCharacterInfoArchetype.WeaponIndex);
                }

                if (null != weaponInfo)
                {
                    CreateGameWeapon(weaponInfo);
                }
                else
                {
                    // With neither source giving a weapon, a default one is made and the NoWeapon
                    // flag is added, leaving the other attack flags intact.
                    CreateDefaultGameWeapon();
                    CanAIAttackFlags |= CommonConstant.EAIAttackFlag.EAIAttackFlag_NoWeapon;
                }

                int minionLevel = myPRI.PlayerLevel;

                HHArchetypeDataManager dataMgr = HHArchetypeDataManager.instance;
                var defaultInventory = thisCharacterInfoArchetype.DefaultInventory;
                if (null != defaultInventory)
                {
                    for (int i = 0, Count = defaultInventory.Length; i < Count; ++i)
                    {
                        HHSkillInventoryArchetype skillInfo = dataMgr.GetSkillInfo(defaultInventory[i]);
                        // A skill is created only when the level lies in the range from
                        // MinOwnerLev up to, but not including, MaxOwnerLev, and no skill of that
                        // SID is held yet. With MinOwnerLev 3 and MaxOwnerLev 5, levels 3 and 4
                        // qualify but 5 does not. Entries unknown to the data manager are skipped.
                        if (null != skillInfo
                            && skillInfo.MinOwnerLev <= minionLevel
                            && minionLevel < skillInfo.MaxOwnerLev
                            && null == myInvManager.HasSkillInventoryOfClass(skillInfo.SID)
                            )
                        {
                            CreateSkillInventory(skillInfo);
                        }
                    }
                }
            }
        }
        #endregion //#region Basic play control functions

    } //class HHMinionPawn
}
