/*
 * Manages a pawn's weapons and skill items, and sorts skills into heal, buff, debuff, attack and
 * summon groups for automatic use. CreateSkillInventory spawns a skill and registers it. It then
 * appends the skill to the cached skill list and files it into a group by its special move class.
 * The Can*Skill methods pick a castable skill from one group, and GetEffectiveSkill picks one by
 * priority across all cached skills. Items are only created where NxHelper.isAuthourity() holds,
 * and the group counts are reset with their lists in OwnerDied.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Networks;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;

namespace Telnolor.HiddenHeart
{
	public class HHInventoryManager : NxInventoryManager
	{
		/// <summary>
		/// Each group list has a matching count that goes up with every Add and is zeroed with
		/// every Clear. The selection loops are bounded by that count rather than by the list's
		/// Count.
		/// </summary>
		private List<HHSkillInventory> HealSkillInventorys = new List<HHSkillInventory>();
		private int HealSkillInventorysCount;
		private List<HHSkillInventory> DebuffSkillInventorys = new List<HHSkillInventory>();
		private int DebuffSkillInventorysCount;
		private List<HHSkillInventory> BuffSkillInventorys = new List<HHSkillInventory>();
		private int BuffSkillInventorysCount;
		private List<HHSkillInventory> AttackSkillInventorys = new List<HHSkillInventory>();
		private int AttackSkillInventorysCount;
		/// <summary>
		/// Only one summon skill is kept; a later summon skill replaces the earlier one.
		/// </summary>
		private HHSkillInventory SummonSkillInventory;

        private HHArchetypeDataManager _ArchetypeDataMgr;
        /// <summary>
        /// Fetches the HHArchetypeDataManager singleton on first read and reuses it after that.
        /// </summary>
        protected HHArchetypeDataManager ArchetypeDataMgr
        {
			get
			{
				if (_ArchetypeDataMgr == null)
				{
					_ArchetypeDataMgr = NxSingleton<HHArchetypeDataManager>.instance;
				}
				return _ArchetypeDataMgr;
			}
        }



        /// <summary>
        /// Skill list that GetSkillInventory returns as is once it is non-null;
        /// CreateSkillInventory extends it with each accepted skill.
        /// </summary>
        private NxLinkedList<HHSkillInventory> cachedSkillInventory;

		public HHGamePawn myGamePawn { get; private set; }

        public ItemSpecialAbilityType EquippedSpecialAbilityFlags { get; set; }

        public HHInventoryManager()
        {
            // Allocates three PendingFire entries for the base manager.
            PendingFire = new int[3];
        }

        public override void SetOwner(NxActor owner)
        {
            base.SetOwner(owner);
            // Left null when the owner is not an HHGamePawn; the selection methods that check it
            // then return null.
            myGamePawn = owner as HHGamePawn;
        }

        public override void OwnerDied()
        {
            // Empties every group list and its count before the base handles the death.
            HealSkillInventorys.Clear();
            HealSkillInventorysCount = 0;
            BuffSkillInventorys.Clear();
            BuffSkillInventorysCount = 0;
            DebuffSkillInventorys.Clear();
            DebuffSkillInventorysCount = 0;
            AttackSkillInventorys.Clear();
            AttackSkillInventorysCount = 0;

            base.OwnerDied();
        }


        /// <summary>
        /// Returns the first cached skill whose SkillID equals SID by ordinal string comparison, or
        /// null if none matches.
        /// </summary>
        public KInventory HasSkillInventoryOfClass(string SID)
        {
            for (NxLinkedList<HHSkillInventory> skillInventory = GetSkillInventory(); skillInventory != null; skillInventory = skillInventory.Next)
            {
                if (skillInventory.Node.SkillID == SID)
                {
                    return skillInventory.Node;
                }
            }
            return null;
        }




        public HHGameWeapon CreateGameWeapon(HHGameWeaponArchetype newGameWeaponArchetype)
        {
            // Returns null for a null archetype or when not on the authority side.
            if (newGameWeaponArchetype == null)
                return null;
            HHGameWeapon thisWeapon = null;
            if (NxHelper.isAuthourity())
            {
                // Spawned at the origin with this manager's Instigator.
                thisWeapon = NxHelper.SpawnLocal<HHGameWeapon>(Vector3.zero, Quaternion.identity, this.Instigator);
                if (thisWeapon != null)
                {
                    // A weapon the manager refuses is destroyed at once, so the spawned actor does
                    // not linger.
                    if (!AddInventory(thisWeapon))
                    {
                        ((NxActor)thisWeapon).NxDestroy();
                        thisWeapon = null;
                    }
                    else
                    {
                        // Hidden from the hierarchy view. The archetype is assigned before
                        // AttachWeaponTo is called with an empty socket name.
                        thisWeapon.gameObject.hideFlags = HideFlags.HideInHierarchy;
                        thisWeapon.thisGameWeaponArchetype = newGameWeaponArchetype;
                        thisWeapon.AttachWeaponTo(string.Empty);
                    }
                }
            }

            return thisWeapon;
        }

        /// <summary>
        /// Same steps as the non-generic overload, but spawns the weapon as type T so HHGameWeapon
        /// subclasses can be created.
        /// </summary>
        public HHGameWeapon CreateGameWeapon<T>(HHGameWeaponArchetype newGameWeaponArchetype) where T : HHGameWeapon
        {
            if (newGameWeaponArchetype == null)
                return null;
            HHGameWeapon thisWeapon = null;
            if (NxHelper.isAuthourity())
            {
                thisWeapon = (HHGameWeapon)NxHelper.SpawnLocal<T>(Vector3.zero, Quaternion.identity, this.Instigator);
                if (thisWeapon != null)
                {
                    if (!AddInventory(thisWeapon))
                    {
                        ((NxActor)thisWeapon).NxDestroy();
                        thisWeapon = null;
                    }
                    else
                    {
                        thisWeapon.gameObject.hideFlags = HideFlags.HideInHierarchy;
                        thisWeapon.thisGameWeaponArchetype = newGameWeaponArchetype;
                        thisWeapon.AttachWeaponTo(string.Empty);
                    }
                }
            }

            return thisWeapon;
        }

        /// <summary>
        /// Spawns and registers an HHDefaultGameWeapon with no archetype, under the same authority
        /// and rejection rules as CreateGameWeapon.
        /// </summary>
        public HHDefaultGameWeapon CreateDefaultGameWeapon()
        {
            HHDefaultGameWeapon thisWeapon = null;
            if (NxHelper.isAuthourity())
            {
                thisWeapon = NxHelper.SpawnLocal<HHDefaultGameWeapon>(Vector3.zero, Quaternion.identity, this.Instigator);
                if (thisWeapon != null)
                {
                    if (!AddInventory(thisWeapon))
                    {
                        ((NxActor)thisWeapon).NxDestroy();
                        thisWeapon = null;
                    }
                    else
                    {
                        thisWeapon.gameObject.hideFlags = HideFlags.HideInHierarchy;
                    }
                }
            }
            return thisWeapon;
        }





        public HHSkillInventory CreateSkillInventory(HHSkillInventoryArchetype newSkillInventoryArchetype)
        {
            if (newSkillInventoryArchetype == null)
                return null;
            HHSkillInventory thisWeapon = null;
            if (NxHelper.isAuthourity())
            {
                // Created through KActor.CreateInstance rather than spawned at a position.
                thisWeapon = KActor.CreateInstance<HHSkillInventory>(this.Instigator);
                if (thisWeapon != null)
                {
                    // The archetype is assigned before HandlePickupQuery and AddInventory see the
                    // new item.
                    thisWeapon.thisSkillInventoryArchetype = newSkillInventoryArchetype;

                    // When the pickup is refused, InvManager and Instigator are cleared before
                    // Dispose. When AddInventory fails, the item is disposed without clearing
                    // them.
                    if (!HandlePickupQuery(thisWeapon, null))
                    {
                        thisWeapon.InvManager = null;
                        thisWeapon.Instigator = null;
                        thisWeapon.Dispose();
                        thisWeapon = null;
                    }
                    else if (!AddInventory(thisWeapon, true))
                    {
                        thisWeapon.Dispose();
                        thisWeapon = null;
                    }
                    else
                    {
                        // Only accepted skills reach the cache and group lists; the field takes
                        // whatever Add returns.
                        cachedSkillInventory = cachedSkillInventory.Add(thisWeapon);

                        // SpecialAttack skills get group 1, which GetSkill(1) and GetSpellSkill(1)
                        // can find. Every other skill gets -1, which no byte argument can match,
                        // so those are reached only through the group lists or GetEffectiveSkill.
                        if (thisWeapon.thisSkillType == SkillType.SpecialAttack)
				        {
                            thisWeapon.InventoryGroup = 1;
				        }
                        else
                        {
                            thisWeapon.InventoryGroup = -1;
                        }

                        // A skill with no special move class stays in the cache but joins no
                        // group. Power-up and power-down classes must match exactly, while summon
                        // and attack also accept subclasses. The checks run in this order, so a
                        // class is filed under the first one it meets.
                        if (thisWeapon.associateSpecialMoveClass != null)
                        {
                            if (thisWeapon.associateSpecialMoveClass.Equals(HHHelper.SM_CastPowerupMagicClass))
                            {
                                // A power-up skill whose archetype has HasHeal is a heal skill;
                                // any other power-up skill is a buff.
                                if (thisWeapon.thisSkillInventoryArchetype.HasHeal)
                                {
                                    HealSkillInventorys.Add(thisWeapon);
                                    HealSkillInventorysCount += 1;
                                }
                                else
                                {
                                    BuffSkillInventorys.Add(thisWeapon);
                                    BuffSkillInventorysCount += 1;
                                }
                            }
                            else if (thisWeapon.associateSpecialMoveClass.Equals(HHHelper.SM_CastPowerDownMagicClass))
                            {
                                DebuffSkillInventorys.Add(thisWeapon);
                                DebuffSkillInventorysCount += 1;
                            }
                            else if (thisWeapon.associateSpecialMoveClass.IsEqualOrSubclass(HHHelper.SM_SummonClass))
                            {
                                SummonSkillInventory = thisWeapon;
                            }
                            else if (thisWeapon.associateSpecialMoveClass.IsEqualOrSubclass(HHHelper.SM_SpellMagicBaseClass)
                                || thisWeapon.associateSpecialMoveClass.IsEqualOrSubclass(HHHelper.SM_SpecialAttackBaseClass))
                            {
                                AttackSkillInventorys.Add(thisWeapon);
                                AttackSkillInventorysCount += 1;
                            }
                        }
                    }
                }
            }

            return thisWeapon;
        }

        /// <summary>
        /// Fills the cache from GetInventorys on first use; if that gives null, the lookup is
        /// repeated on the next call.
        /// </summary>
        public NxLinkedList<HHSkillInventory> GetSkillInventory()
        {
            if (cachedSkillInventory != null)
                return cachedSkillInventory;

            cachedSkillInventory = GetInventorys<HHSkillInventory>();
            return cachedSkillInventory;
        }


        /// <summary>
        /// Skill returned by the previous GetEffectiveSkill call, used to penalise picking it
        /// again.
        /// </summary>
        private HHSkillInventory LastEffectiveSkill;

		/// <summary>
		/// True if any cached skill reports HasBerserk; null nodes are skipped.
		/// </summary>
		public bool HasBerserk
		{
			get
			{
				for (NxLinkedList<HHSkillInventory> list = GetSkillInventory(); list != null; list = list.Next)
				{
					if (list.Node != null && list.Node.HasBerserk)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Returns the first cached skill whose InventoryGroup equals NewGroup, without checking
		/// whether it can be cast.
		/// </summary>
		public HHSkillInventory GetSkill(byte NewGroup)
		{
			for (NxLinkedList<HHSkillInventory> list = GetSkillInventory(); list != null; list = list.Next)
			{
				if (list.Node != null && list.Node.InventoryGroup == NewGroup)
				{
					return list.Node;
				}
			}
			return null;
		}

		public HHSkillInventory GetSpellSkill(byte NewGroup)
		{
			// Requires an owner able to do a special move, then returns the first skill in the
			// group that SimpleCanSpellSkill accepts.
			if (myGamePawn == null || !myGamePawn.SimpleCanDoSpecialSkillMove())
			{
				return null;
			}

			for (NxLinkedList<HHSkillInventory> list = GetSkillInventory(); list != null; list = list.Next)
			{
				if (list.Node != null && list.Node.InventoryGroup == NewGroup && list.Node.SimpleCanSpellSkill())
				{
					return list.Node;
				}
			}
			return null;
		}

        public bool HasBuffSkills()
        {
            return BuffSkillInventorysCount > 0;
        }

		/// <summary>
		/// Returns the internal list itself, so a caller that changes it also changes the manager's
		/// list without updating BuffSkillInventorysCount.
		/// </summary>
		public List<HHSkillInventory> GetBuffSkills()
		{
			return BuffSkillInventorys;
		}

		/// <summary>
		/// Appends to the caller's list without clearing it, so the list must be non-null and may
		/// already hold entries.
		/// </summary>
		public void GetBuffSkills(ref List<HHSkillInventory> foundSkillInventorys)
		{
			foundSkillInventorys.AddRange(BuffSkillInventorys);
		}

		public HHSkillInventory CanBuffSkill()
		{
			// Players skip the SimpleCanDoSpecialSkillMove check; other pawns must pass it.
			if (myGamePawn == null || BuffSkillInventorysCount == 0 || (!myGamePawn.bIsPlayer && !myGamePawn.SimpleCanDoSpecialSkillMove()))
			{
				return null;
			}

            // Positions of castable skills are collected first, so the random draw only lands on
            // usable ones.
            List<int> Candidates = new List<int>();

			byte teamNum = myGamePawn.GetTeamNum();
			for (int i = 0; i < BuffSkillInventorysCount; i++)
			{
                if (BuffSkillInventorys[i].SimpleCanSpellSkill())
                {
					// On team 0, a skill marked ManualActive is left to the player unless auto
					// battle is switched on in HHPlayerSetting.
					if (teamNum == 0 && BuffSkillInventorys[i].ManualActive
						&& !Telnolor.Helper.Singleton<Telnolor.HiddenHeart.Networks.HHPlayerSetting>.instance.ToggleAutoBattle)
						continue;
					Candidates.Add(i);
				}
			}

			if (Candidates.Count > 0)
			{
			    // Draws a candidate position with NxWorldInfo.Random.Range(0, Count - 1) and maps
			    // it back to a list index.
			    return BuffSkillInventorys[Candidates[NxWorldInfo.Random.Range(0, Candidates.Count-1)]];
			}


			
			return null;
		}

		public void GetHealSkills(ref List<HHSkillInventory> foundSkillInventorys)
		{
			foundSkillInventorys.AddRange(HealSkillInventorys);
		}

		public bool HasHealSkill()
		{
			return HealSkillInventorysCount > 0;
		}

		/// <summary>
		/// Unlike buff, debuff and attack selection, this is not random: it returns the first
		/// eligible heal skill in list order.
		/// </summary>
		public HHSkillInventory CanHealSkill()
		{
            if (myGamePawn == null || HealSkillInventorysCount == 0 || (!myGamePawn.bIsPlayer && !myGamePawn.SimpleCanDoSpecialSkillMove()))
            {
				return null;
			}

			byte teamNum = myGamePawn.GetTeamNum();
			for (int i = 0; i < HealSkillInventorysCount; i++)
			{
				// HasHeal is checked again here, on top of the check that filed the skill.
				if (HealSkillInventorys[i].thisSkillInventoryArchetype.HasHeal && HealSkillInventorys[i].SimpleCanSpellSkill())
				{
					if (teamNum == 0 && HealSkillInventorys[i].ManualActive
						&& !Telnolor.Helper.Singleton<Telnolor.HiddenHeart.Networks.HHPlayerSetting>.instance.ToggleAutoBattle)
                        continue;
                    return HealSkillInventorys[i];
				}
			}
			return null;
		}

		public bool HasDebuffSkills()
		{
			return DebuffSkillInventorysCount > 0;
		}

		public List<HHSkillInventory> GetDebuffSkills()
		{
			return DebuffSkillInventorys;
		}

		public void GetDebuffSkills(ref List<HHSkillInventory> foundSkillInventorys)
		{
			foundSkillInventorys.AddRange(DebuffSkillInventorys);
		}

		/// <summary>
		/// Same filters and random draw as CanBuffSkill, applied to the debuff group.
		/// </summary>
		public HHSkillInventory CanDebuffSkill()
		{
			if (myGamePawn == null || DebuffSkillInventorysCount == 0 || (!myGamePawn.bIsPlayer && !myGamePawn.SimpleCanDoSpecialSkillMove()))
			{
				return null;
			}

            List<int> Candidates = new List<int>();

			byte teamNum = myGamePawn.GetTeamNum();
			for (int i = 0; i < DebuffSkillInventorysCount; i++)
			{
				if (DebuffSkillInventorys[i].SimpleCanSpellSkill())
				{
					if (teamNum == 0 && DebuffSkillInventorys[i].ManualActive
						&& !Telnolor.Helper.Singleton<Telnolor.HiddenHeart.Networks.HHPlayerSetting>.instance.ToggleAutoBattle)
						continue;
					Candidates.Add(i);
				}
			}

			if (Candidates.Count > 0)
			{
			    return DebuffSkillInventorys[Candidates[NxWorldInfo.Random.Range(0, Candidates.Count-1)]];
			}
			return null;
		}

		public bool HasAttackSkills()
		{
			return AttackSkillInventorysCount > 0;
		}

		public List<HHSkillInventory> GetAttackSkills()
		{
			return AttackSkillInventorys;
		}

		public void GetAttackSkills(ref List<HHSkillInventory> foundSkillInventorys)
		{
			foundSkillInventorys.AddRange(AttackSkillInventorys);
		}

        /// <summary>
        /// List index of the attack skill returned last. Starting at -1 means the first draw never
        /// counts as a repeat.
        /// </summary>
        private int LastAttackSkillInventoryIdx = -1;
		public HHSkillInventory CanAttackSkill()
		{
			if (myGamePawn == null || AttackSkillInventorysCount == 0 || (!myGamePawn.bIsPlayer && !myGamePawn.SimpleCanDoSpecialSkillMove()))
			{
				return null;
			}

            List<int> Candidates = new List<int>();

			byte teamNum = myGamePawn.GetTeamNum();
			for (int i = 0; i < AttackSkillInventorysCount; i++)
			{
				if (AttackSkillInventorys[i].SimpleCanSpellSkill())
				{
					if (teamNum == 0 && AttackSkillInventorys[i].ManualActive
						&& !Telnolor.Helper.Singleton<Telnolor.HiddenHeart.Networks.HHPlayerSetting>.instance.ToggleAutoBattle)
						continue;
					Candidates.Add(i);
				}
			}

			if (Candidates.Count > 0)
			{
				// A draw that lands on the last returned skill moves on to the next candidate.
				// With candidates [0, 2, 3], last index 2 and a draw of 1, Candidates[1] is 2, so
				// idx becomes 2 and skill 3 is returned. With a single candidate, the step wraps
				// back to the same skill.
				int idx = NxWorldInfo.Random.Range(0, Candidates.Count-1);
				if (LastAttackSkillInventoryIdx == Candidates[idx])
				{
					idx = (idx + 1) % Candidates.Count;
				}
                LastAttackSkillInventoryIdx = Candidates[idx];
				return AttackSkillInventorys[LastAttackSkillInventoryIdx];
			}
			return null;
		}

		public bool HasSummonSkill()
		{
			return SummonSkillInventory != null;
		}

		public HHSkillInventory GetSummonSkill()
		{
			return SummonSkillInventory;
		}

		public HHSkillInventory CanSummonSkill()
		{
			// Reads SummonSkillInventory and myGamePawn without null checks, so HasSummonSkill
			// must be true and an owner set. Unlike the other groups, players also need
			// SimpleCanDoSpecialSkillMove here.
			if (!SummonSkillInventory.SimpleCanSpellSkill() || !myGamePawn.SimpleCanDoSpecialSkillMove())
			{
				return null;
			}

			byte teamNum = myGamePawn.GetTeamNum();
			if (teamNum == 0 && SummonSkillInventory.ManualActive
				&& !Telnolor.Helper.Singleton<Telnolor.HiddenHeart.Networks.HHPlayerSetting>.instance.ToggleAutoBattle)
				return null;

			return SummonSkillInventory;
		}

        public HHSkillInventory GetEffectiveSkill()
        {
            // && binds tighter than ||, so this returns null for a missing pawn or for a
            // non-player that cannot do a special move.
            if (myGamePawn == null || !myGamePawn.bIsPlayer && !myGamePawn.SimpleCanDoSpecialSkillMove())
            {
                return null;
            }

            NxLinkedList<HHSkillInventory> Candidates = null;
            byte teamNum = myGamePawn.GetTeamNum();

            // Walks the cachedSkillInventory field directly rather than calling GetSkillInventory,
            // so only skills already cached are considered. Heal skills are skipped, as are team-0
            // manual skills outside auto battle.
            for (NxLinkedList<HHSkillInventory> skillInventory = cachedSkillInventory; skillInventory != null; skillInventory = skillInventory.Next)
            {
                if (skillInventory.Node != null && skillInventory.Node.SimpleCanSpellSkill())
                {
                    if (skillInventory.Node.thisSkillInventoryArchetype.HasHeal || (teamNum == 0 && skillInventory.Node.ManualActive
                        && !Telnolor.Helper.Singleton<Telnolor.HiddenHeart.Networks.HHPlayerSetting>.instance.ToggleAutoBattle))
                        continue;
                    Candidates = Candidates.Add(skillInventory.Node);
                }
            }


            HHSkillInventory foundSkillInventory = null;
            // Picks the highest AutoSkillPriority using a strict comparison, so on a tie the
            // candidate met first wins.
            float maxPriority = float.MinValue;

            for (NxLinkedList<HHSkillInventory> skillInventory = Candidates; skillInventory != null; skillInventory = skillInventory.Next)
            {
                if (maxPriority < skillInventory.Node.AutoSkillPriority)
                {
                    maxPriority = skillInventory.Node.AutoSkillPriority;
                    // 如果上次也是自己，那么本次将大幅度降分
                    if (this.LastEffectiveSkill == skillInventory.Node)
                    {
                        // The penalty only lowers the bar for candidates visited after the
                        // repeated skill. If last skill A at 100 comes before B at 50, the bar
                        // drops to -19900 and B wins. If A comes after B, A is chosen again.
                        maxPriority -= 20000f;
                    }
                    foundSkillInventory = skillInventory.Node;
                }
            }

            // 记录自动选择的技能
            LastEffectiveSkill = foundSkillInventory;
            // LastEffectiveSkill was set even when nothing was found, so a call with no candidates
            // clears the penalty target.
            return foundSkillInventory;
        }


	}
}
