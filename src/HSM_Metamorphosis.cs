/*
 * Turns the skill's owner into another character when the move ends. OnSkillInventoryUpdate reads
 * the option string: MetamorphosisCID selects a character archetype whose stats, computed at the
 * owner's level and grade, and family info are kept, and LifeSpan is clamped to at least zero. It
 * throws if the options or the family info are missing, and InternalCanDoSpecialMove blocks the
 * move until stats exist. At the end of the move, in a team game, HHTeamGame.Metamorphosis
 * performs the change; on success the controller's pawn gets zero-time HPA and HPR inventories,
 * then any abilities listed under the "Ability" option.
 */
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.Networks;
using System;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
	public class HSM_Metamorphosis : HSM_SpellMagicBase
	{
		private int MetamorphosisCID;
		private float LifeSpan;
		private HHFamilyInfo CharClassInfo;
		private cgt_CharacterInfo CharacterStatInfo;

		/// <summary>
		/// The owner is invulnerable and immune to stun, knockdown, knockback and power-down while
		/// the move runs.
		/// </summary>
		public override bool bIsInvulnerable { get { return true; } }
		public override bool bImmuneStun { get { return true; } }
		public override bool bImmuneKnockdown { get { return true; } }
		public override bool bImmuneKnockback { get { return true; } }
		public override bool bImmunePowerDown { get { return true; } }

		public override Type AICommandClass
		{
			get
			{
				return HHHelper.AICmd_Skill_PowerUpClass;
			}
		}

		public override bool RequireTarget
		{
			get
			{
				return false;
			}
		}

		protected override void OnSkillInventoryUpdate()
		{
			base.OnSkillInventoryUpdate();

			// The message names OptionObject even when the archetype is what is missing.
			if (thisSkillInventoryArchetype == null || string.IsNullOrEmpty(OptionObject))
			{
				throw new ArgumentNullException("OptionObject is null");
			}

			if (NxGameInfo.HasOption(OptionObject, "MetamorphosisCID"))
			{
				MetamorphosisCID = NxGameInfo.GetIntOption(OptionObject, "MetamorphosisCID");

				// A CID of zero or below, or one with no archetype, leaves the earlier stats and
				// family info as they were; if none was ever set, the check at the end throws.
				if (MetamorphosisCID > 0)
				{
					HHCharacterInfoArchetype tmpCharacterInfo = NxSingleton<HHArchetypeDataManager>.instance.GetCharacterInfoArchetype(MetamorphosisCID);

					if (tmpCharacterInfo != null)
					{
						CharacterStatInfo = HHGameHUDHelper.GetCharStatCalculator(tmpCharacterInfo, HHPawnOwner.GetPlayerLevel(), HHPawnOwner.GetGrade());
						CharClassInfo = tmpCharacterInfo.FamilyInfo;
					}
				}
			}

			// A negative or absent-looking LifeSpan is clamped to 0 rather than rejected.
			LifeSpan = Mathf.Max(NxGameInfo.GetFloatOption(OptionObject, "LifeSpan"), 0f);

			if (CharClassInfo == null)
			{
				throw new ArgumentNullException("CharClassInfo is null");
			}
		}

		protected override bool InternalCanDoSpecialMove()
		{
			// Without stats for the new form there is nothing to transform into, so the move is
			// refused.
			return base.InternalCanDoSpecialMove() && CharacterStatInfo != null;
		}

		public override void SpecialMoveEnded(HHGamePawn.ESpecialMove PrevMove, HHGamePawn.ESpecialMove NextMove)
		{
			if (WorldInfo.GameInfo as HHTeamGame != null)
			{
				// The controller is kept so that, after Metamorphosis, its current Pawn is read
				// again and receives the inventories.
				HHAIController ownerController = AIOwner;

				if ((WorldInfo.GameInfo as HHTeamGame).Metamorphosis(HHPawnOwner, CharacterStatInfo, LifeSpan))
				{
					HHGamePawn newPawn = ownerController.Pawn as HHGamePawn;
					if (newPawn != null)
					{
						HHTimedAbilityInventory timedInv = null;

						// Clear HPA
						timedInv = KActor.CreateInstance<HHTimedAbilityInv_HPA>(newPawn);
						if (timedInv != null)
						{
							timedInv.DefualtTimeRemaining = 0f;
							newPawn.InvManager.AddInventory(timedInv);
						}

						// Clear HPR
						timedInv = KActor.CreateInstance<HHTimedAbilityInv_HPR>(newPawn);
						if (timedInv != null)
						{
							timedInv.DefualtTimeRemaining = 0f;
							newPawn.InvManager.AddInventory(timedInv);
						}

						// Apply selected option
						if (NxGameInfo.HasOption(OptionObject, "Ability"))
						{
							InternalInitAbility(NxGameInfo.ParseOption(OptionObject, "Ability"), newPawn);
						}
					}
				}
			}

			base.SpecialMoveEnded(PrevMove, NextMove);
		}

		/// <summary>
		/// Maps an ability alias, ignoring case, to a new timed ability inventory for P; an empty
		/// or unknown alias returns null and the caller skips that entry.
		/// </summary>
		private HHTimedAbilityInventory CreateTimedAbility(string AbilityAlias, HHGamePawn P)
		{
			if (string.IsNullOrEmpty(AbilityAlias))
			{
				return null;
			}

			HHTimedAbilityInventory timedInv = null;
			if (string.Equals(AbilityAlias, "HP", System.StringComparison.OrdinalIgnoreCase))
			{
				timedInv = KActor.CreateInstance<HHTimedAbilityInv_HP>(P);
			}
			else if (string.Equals(AbilityAlias, "ATK", System.StringComparison.OrdinalIgnoreCase))
			{
				timedInv = KActor.CreateInstance<HHTimedAbilityInv_ATK>(P);
			}
			else if (string.Equals(AbilityAlias, "CRI", System.StringComparison.OrdinalIgnoreCase))
			{
				timedInv = KActor.CreateInstance<HHTimedAbilityInv_CRI>(P);
			}
			else if (string.Equals(AbilityAlias, "CDMG", System.StringComparison.OrdinalIgnoreCase))
			{
				timedInv = KActor.CreateInstance<HHTimedAbilityInv_CDMG>(P);
			}
			else if (string.Equals(AbilityAlias, "PDEF", System.StringComparison.OrdinalIgnoreCase))
			{
				timedInv = KActor.CreateInstance<HHTimedAbilityInv_PDEF>(P);
			}
			else if (string.Equals(AbilityAlias, "MDEF", System.StringComparison.OrdinalIgnoreCase))
			{
				timedInv = KActor.CreateInstance<HHTimedAbilityInv_MDEF>(P);
			}
			else if (string.Equals(AbilityAlias, "RESI", System.StringComparison.OrdinalIgnoreCase))
			{
				timedInv = KActor.CreateInstance<HHTimedAbilityInv_RESI>(P);
			}
			else if (string.Equals(AbilityAlias, "MSPD", System.StringComparison.OrdinalIgnoreCase))
			{
				timedInv = KActor.CreateInstance<HHTimedAbilityInv_MSPD>(P);
			}
			else if (string.Equals(AbilityAlias, "AGI", System.StringComparison.OrdinalIgnoreCase))
			{
				timedInv = KActor.CreateInstance<HHTimedAbilityInv_AGI>(P);
			}
			else if (string.Equals(AbilityAlias, "HPA", System.StringComparison.OrdinalIgnoreCase))
			{
				timedInv = KActor.CreateInstance<HHTimedAbilityInv_HPA>(P);
			}
			else if (string.Equals(AbilityAlias, "HPR", System.StringComparison.OrdinalIgnoreCase))
			{
				timedInv = KActor.CreateInstance<HHTimedAbilityInv_HPR>(P);
			}
			return timedInv;
		}

		/// <summary>
		/// Parses a comma list of "TYPE@name=value@name=value" entries, e.g. "ATK@A=10@B=2" gives
		/// type "ATK" and sets A to "10" and B to "2" on the new inventory by reflection.
		/// </summary>
		private void InternalInitAbility(string InAbilityOption, HHGamePawn P)
		{
			if (string.IsNullOrEmpty(InAbilityOption))
			{
				return;
			}

			string[] OptionStrs = InAbilityOption.Split(',');

			int OptNum = OptionStrs.Length;

			for (int i = 0; i < OptNum; i++)
			{
				int AttSeperator = OptionStrs[i].IndexOf('@');
				// -1 (no '@') and 0 (empty type) both skip the entry.
				if (AttSeperator <= 0)
				{
					// invalid option
					continue;
				}

				string abilityType = OptionStrs[i].Substring(0, AttSeperator);

				HHTimedAbilityInventory timedInv = CreateTimedAbility(abilityType, P);
				if (timedInv == null)
				{
					continue;
				}

				string attName = OptionStrs[i].Substring(AttSeperator + 1);
				// "ATK@" yields an inventory with no fields set, which is still added.
				if (!string.IsNullOrEmpty(attName))
				{
					string[] attInfos = attName.Split('@');
					int nCount = attInfos.Length;
					Type invType = timedInv.cachedType;
					for (int nIdx = 0; nIdx < nCount; ++nIdx)
					{
						if (string.IsNullOrEmpty(attInfos[nIdx]))
						{
							continue;
						}
						string[] attVal = attInfos[nIdx].Split('=');
						// A piece without exactly one '=' stops the remaining pieces, but the
						// inventory is still added below.
						if (attVal.Length != 2)
						{
							break;
						}
						// SetValue takes the target as a ref object.
						object invObject = timedInv;
						invType.SetValue(ref invObject, attVal[0], attVal[1]);
					}
				}
				// Every parsed ability gets the new form's stats and zero remaining time before it
				// is added.
				timedInv.CharacterStatInfo = CharacterStatInfo;
				timedInv.DefualtTimeRemaining = 0;
				P.InvManager.AddInventory(timedInv);
			}
		}
	}
}
