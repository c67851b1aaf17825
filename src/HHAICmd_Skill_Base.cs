using UnityEngine;
using System.Collections;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;

using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart
{
  // Base Class for Skill Commands
  public abstract class HHAICmd_Skill_Base : HHAICmd_SpecialMove
  {
    #region Constructors
    protected HHAICmd_Skill_Base()
    {
    }
    #endregion

    #region Fields
    /// <summary>
    /// Public flag; nothing in this class reads or writes it.
    /// </summary>
    public bool bWasFiring;
    #endregion

    #region Properties
    public HHSkillInventory SkillInventory { get; set; }
    /// <summary>
    /// Null whenever SkillInventory is missing or invalid, so callers must check before use.
    /// </summary>
    public HHSkillInventoryArchetype thisSkillInventoryArchetype { get { return HHObject.IsValid(SkillInventory) ? SkillInventory.thisSkillInventoryArchetype : null; } }
    public bool ManualActive { get { return HHObject.IsValid(SkillInventory) && SkillInventory.ManualActive; } }
    public bool bApplyRadiusDamage { get { return HHObject.IsValid(SkillInventory) ? SkillInventory.bApplyRadiusDamage : false; } }
    /// <summary>
    /// Set once in InternalPushed and 0 until then.
    /// </summary>
    protected float SkillRange { get; private set; }
    public float DamageRadius { get; private set; }

                                                                    /// <summary>
    /// Static Call to push a SkillMove Command
    /// </summary>
    /// <param name="AI"> ai controller pusing the command</param>
    /// <param name="commandClass"> derived HHAICmd_Skill_Base type of command to push </param>
    /// <param name="InSkillInventory"> skill inventory object </param>
    /// <returns>whether the command was pushed</returns>
    public static bool SpellSkill(HHAIController AI, System.Type commandClass, HHSkillInventory InSkillInventory)
    {
      // Defaults to an AI-issued order, neither from the system nor from the player.
      return HHAICmd_Skill_Base.SpellSkill(AI, commandClass, InSkillInventory, false, false);
    }
    /// <summary>
    /// Static Call to push a SkillMove Command
    /// </summary>
    /// <param name="AI"> ai controller pusing the command</param>
    /// <param name="commandClass"> derived HHAICmd_Skill_Base type of command to push </param>
    /// <param name="InSkillInventory"> skill inventory object </param>
    /// <param name="InOrderBySystem"> was the skill ordered by the system </param>
    /// <param name="InOrderByPlayer"> was the skill ordered by the player</param>
    /// <returns>whether the command was pushed</returns>
    public static bool SpellSkill(HHAIController AI, System.Type commandClass, HHSkillInventory InSkillInventory, bool InOrderBySystem, bool InOrderByPlayer)
    {
      // Fails if null inputs; pawn null; commandClass not a subclass of the Skill command base; or a controller is a Player, HoldPosition is ture, and not ordered by the player
      if (HHObject.ObjIsNull(AI) || HHObject.ObjIsNull(AI.Pawn) || commandClass == null || HHObject.ObjIsNull(InSkillInventory) || commandClass.IsSubclassOf(HHHelper.AICmd_Skill_BaseClass) == false || (AI.bIsPlayer && InOrderByPlayer == false && AI.bHoldPosition == true))
        return false;

      // Attempt to cast created commandClass and match it to HHAICmd_Skill_Base
      HHAICmd_Skill_Base SCommand = NxAICommand.CreateInstance(commandClass) as HHAICmd_Skill_Base;

      // If command if valid, set data and issue command
      if (SCommand != null)
      {
        // Set Command owner run data
        SCommand.bOrderByPlayer = InOrderByPlayer;
        // Issuing a skill clears hold position before the order, even when the order is later
        // refused.
        AI.bHoldPosition = false;
        // Setting Skill Inventory object
        SCommand.SkillInventory = InSkillInventory;

        // Attempt to order command for execution.
        if (AI.Order(SCommand, InOrderBySystem))
          return true;
      }
      // return false
      return false;
    }
    /// <summary>
    /// Answers can the attached skill inventory complete its task.
    /// </summary>
    public bool CanSpellSkill()
    {
      // fail if no game pawn
      if (HHObject.ObjIsNull(myGamePawn))
        return false;
      // Otherwise check if the skill move in the skill inventory ready to run (Not on cooldown, and no enemy, etc.)
      return myGamePawn.CanDoSpecialSkillMove(SpecialMove);
    }

    #endregion
    #region NxAICommand Overrides
    /// <summary>
    /// Push Command to Command Stack.  Initialize at the commands first entry of the command tree
    /// </summary>
    protected override void InternalPushed()
    {
      // Pop self if controller cannot execute commands; if there is no skill inventory; or if the skill cannot be spelled
      if ((!AIOwner.bCommandExecutable || HHObject.ObjIsNull(SkillInventory) || !SkillInventory.SimpleCanSpellSkill()))
      {
        // Failed is set before the abort so InternalPopped does not reset the attack counter.
        Status = EAICommandStatus.Failed;
        AbortCommand();
        return;
      }
      // The base push caches the weapon range, so it must run before SkillRange reads
      // cachedWeaponRange.
      base.InternalPushed();

      // Calculate the range to execut the skill
      SkillRange = HHObject.IsValid(thisSkillInventoryArchetype) ?
                  (thisSkillInventoryArchetype.SkillRange == 0 ? cachedWeaponRange : (thisSkillInventoryArchetype.SkillRange * HHGame.MakePixelPerfectUnit) + Owner.GetCollisionRadius()) : 0.0f;
      // An archetype SkillRange of 0 means the weapon range is used; otherwise range times
      // MakePixelPerfectUnit plus the collision radius, e.g. 3 x 10 + 2 = 32. DamageRadius is
      // scaled without the radius.
      DamageRadius = HHObject.IsValid(thisSkillInventoryArchetype) ? (thisSkillInventoryArchetype.Range * HHGame.MakePixelPerfectUnit) : 0.0f;
    }
    /// <summary>
    /// Called at the end of the command when it is about to be popped and destroyed.
    /// </summary>
    protected override void InternalPopped()
    {
      // Always reset attack counter if we have an controller; Attack is done is set to success
      if (HHObject.IsValid(AIOwner) && Status == EAICommandStatus.Done)
        AIOwner.ResetAttackCounter();
      // then call NxAICommand implementation
      base.InternalPopped();
    }

    #endregion
    #region HHAICmd_SpecialMove Overrides

    /// <summary>
    /// Reads the archetype without a null check; it throws if a valid inventory has no archetype.
    /// </summary>
    protected SkillRangeType RangeType { get { return HHObject.IsValid(SkillInventory) ? (SkillRangeType)SkillInventory.thisSkillInventoryArchetype.RangeType : SkillRangeType.SKRT_SingleTarget; } }
    protected bool bRequireTarget { get { return HHObject.IsValid(SkillInventory) ? SkillInventory.bRequireTarget : false; } }
    /// <summary>
    /// Field not used in this class.
    /// </summary>
    protected int TryCount;

    /// <summary>
    /// Execute the Skill
    /// </summary>
    /// <returns>returns a good state</returns>
    public override bool ExecuteSpecialMove()
    {
      // Get the skill power type for the special move
      SpecialMove = GetSpecialMove();
      // if we have a valid skill and enough power to spell the skill
      if (SpecialMove != HHGamePawn.ESpecialMove.SM_None && (bShouldCheckSpecialMove == false || myGamePawn.CanDoSpecialMove(SpecialMove)))
      {
        // Execute the skill on the game pawn
        myGamePawn.DoSpecialMove(SpecialMove, true, GetInteractionPawn(), GetSpecialMoveFlags(SpecialMove));
        // have the skill inventory spell skill on contact made by the special move
        if (HHObject.IsValid(SkillInventory))
          SkillInventory.CastSpells();
        // success
        return true;
      }
      // Nothing is cast when there is no move or the pawn cannot do it.
      return false;
    }
    /// <summary>
    /// Fails and aborts the command; the skill is not run from the state loop.
    /// </summary>
    protected override IEnumerator ProcessState()
    {
      //Pop self if we are not executing the skill and just quit.
      Status = EAICommandStatus.Failed;
      // The state loop never runs the skill; it fails and pops right away, so the skill must be
      // driven through ExecuteSpecialMove.
      AbortCommand();
      yield break;
    }

    #endregion
    #region Command Overrides

    protected override HHGamePawn.ESpecialMove GetSpecialMove()
    {
      // No null check; it assumes SkillInventory is set, which InternalPushed ensures before the
      // command runs.
      return SkillInventory.SpecialMove;
    }

    /// <summary>
    /// Nothing can override a running skill, not even a system order.
    /// </summary>
    public override bool CanOverrideCommandWith(NxAICommand NewCommand)
    {
      // Return False for all conditions.  Let the command finish.
      // we don't want skills to happen while another skill is occuring
      return false;
    }
    public override bool AllowTransitionTo(NxAICommand AttemptCommand)
    {
      // Always allow move commands
      if (AttemptCommand is HHAICmd_Move_Base)
        return true;
      // Not allow other interuption combat commands from iterupting a skill move
      else if (AttemptCommand is HHAICmd_Skill_Base)
        return false;

      // Any command that is neither a move nor a skill falls through to the base rule.
      return base.AllowTransitionTo(AttemptCommand);
    }
    #endregion
  }
}
