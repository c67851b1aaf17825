using UnityEngine;
using System.Collections;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.QuariTra;

namespace Telnolor.HiddenHeart
{
  public class HHAICmd_Kamikaze : HHAICmd_SpecialMove
  {
    #region Constructors

    /// <summary>
    /// Default Constructor
    /// </summary>
    public HHAICmd_Kamikaze()
    {
    }
    #endregion

    #region Fields
    /// <summary>
    /// Set when the command is issued; attacks inside this class go by AIOwner.Enemy instead.
    /// </summary>
    protected NxActor AttackTarget { get; set; }

    #endregion

    #region Static Method Commands
    public static bool Attack(HHAIController AI, NxActor InTarget)
    {
      return HHAICmd_Kamikaze.Attack(AI, InTarget, false, false);
    }

    public static bool Attack(HHAIController AI, NxActor InTarget, bool InOrderBySystem, bool InOrderByPlayer)
    {
      if (HHObject.ObjIsNull(AI) || HHObject.ObjIsNull(AI.Pawn))
        return false;

      // The target becomes the enemy only if it is a game pawn. Other actors are kept as
      // AttackTarget but do not change the enemy.
      if (AI.Enemy != InTarget && InTarget as NxGamePawn != null)
        AI.SetEnemy(InTarget as NxGamePawn);

      HHAICmd_Kamikaze PACmd = new HHAICmd_Kamikaze();
      if (PACmd != null)
      {
        PACmd.bOrderByPlayer = InOrderByPlayer;
        PACmd.AttackTarget = InTarget;
        return AI.Order(PACmd, InOrderBySystem);
      }
      return false;
    }

    #endregion

    #region NxAICommand Overrides
    /// <summary>
    /// Called at the end of the command when it is about to be popped and destroyed.
    /// </summary>
    protected override void InternalPopped()
    {
      // Always reset attack counter if we have an controller; Attack is done is set to success
      if (HHObject.IsValid(AIOwner))
      {
        // A failed or cancelled attack passes 0.5f to the counter reset instead of the default
        // used after success.
        if (Status == EAICommandStatus.Done)
          AIOwner.ResetAttackCounter();
        else
          AIOwner.ResetAttackCounter(0.5f);
      }
      // then call NxAICommand implementation
      base.InternalPopped();
    }

    #endregion

    #region HHAICommand Overrides

    public override Vector3 FindBestSpotForAttack()
    {
      if (HHObject.IsValid(AIOwner) && AIOwner.HasValidEnemy())
        return AIOwner.FindBestSpotForAttack(AIOwner.Enemy, AIOwner.GetCollisionRadius(), HHTeamGame.WithinVerticalMeleeAttackRange);
      return NxHelper.outOfTheWay;
    }

    public override bool CanAttackEnoughClose(NxActor Other)
    {
      return HHObject.IsValid(AIOwner) && HHObject.IsValid(Other) ? AIOwner.CanAttackEnoughClose(Other, AIOwner.GetCollisionRadius(), HHTeamGame.WithinVerticalMeleeAttackRange) : false;
    }

    public override bool CanAttackEnoughClose(NxActor Other, Vector3 GoalLocation)
    {
      // Only GoalLocation is checked; Other is used just for the validity test.
      return HHObject.IsValid(AIOwner) && HHObject.IsValid(Other) ? AIOwner.CanAttackEnoughClose(GoalLocation, 0.0f, HHTeamGame.WithinVerticalMeleeAttackRange, HHTeamGame.WithinVerticalMeleeAttackRange) : false;
    }

    protected override IEnumerator ProcessState()
    {
      // Local to one run, so the attempt check below is always true on the first pass and never
      // loops.
      int AttemptCount = 0;

      if (AIOwner != null && ++AttemptCount <= 2)
      {
        // if neither owner nor command were ordered from Player then AI should be free to select another target
        if (AIOwner.HasValidEnemy() == false)
          AIOwner.SelectEnemy(bOrderByPlayer);

        // Execute if valid controller, World HasValidEnemy, and controller has valid enemy
        if (AIOwner.HasValidEnemy())
        {
          // New Forked Logic for HHA
          if (CanAttackEnoughClose(AIOwner.Enemy))
          {
            // Burrowing units must first reach the stance their attack needs and wait for the
            // animation before exploding.
            if (AIOwner.CanBurrow)
            {
              // Play unburrow animation for (WormRider)
              if (AIOwner.bBurrowed)
              {
                // Surface when the attack is not done burrowed
                if (AIOwner.HasBurrowedAttack == false)
                {
                  AIOwner.PlayUnburrowAnimation();
                  while (AIOwner.bDoingUnburrow == true)
                  {
                    yield return null;
                  }
                }
              }
              else
              {
                // Play burrow animation for (WormRider)
                if (AIOwner.HasBurrowedAttack == true)
                {
                  AIOwner.PlayBurrowAnimation();
                  while (AIOwner.bDoingBurrow == true)
                  {
                    yield return null;
                  }
                }
              }
              
            }
            // Kamikaze effect
            AIOwner.selfDestruct();
            // Set command as success
            Status = EAICommandStatus.Done;
            // Pop command
            PopCommand();
          }
          else
          {
            // success set true for going to enemy
            if (HHAICmd_MoveToEnemy.MoveToEnemy(AIOwner, false, true, false, bOrderByPlayer, FindBestSpotForAttack, CanAttackEnoughClose, ExecuteSpecialMove))
            {
              // Forked Logic to prevent succuum due to slow element execution
              while (bPaused)
                yield return null;

              // set status as success
              if (ChildStatus == EAICommandStatus.Done)
              {
                Status = EAICommandStatus.Done;
                PopCommand();
              }
              // fail
              else
              {
                // default(EAICommandStatus) is used as the non-success status, so the pop resets
                // the counter with 0.5f.
                Status = default(EAICommandStatus);
                PopCommand();
              }
            }
            else
            {
              Status = default(EAICommandStatus);
              PopCommand();
            }
          }
        }
        else
        {
          Status = default(EAICommandStatus);
          PopCommand();
        }
      }
      else
      {
        Status = default(EAICommandStatus);
        PopCommand();
      }
    }

    #endregion

    #region HHAICmd_SpecialMove
    public override bool ExecuteSpecialMove()
    {
      // The callback may run after the enemy is gone or the controller is no longer executable; it
      // then does nothing.
      if (AIOwner == null || !AIOwner.bCommandExecutable || !AIOwner.HasValidEnemy())
        return false;
      AIOwner.selfDestruct();
      return true;
    }

    #region Command Overrides

    /// <summary>
    /// Move commands may always take over, including the child move pushed toward the enemy.
    /// </summary>
    public override bool AllowTransitionTo(NxAICommand AttemptCommand)
    {
      // Always allow move commands
      if (AttemptCommand is HHAICmd_Move_Base)
        return true;

      return base.AllowTransitionTo(AttemptCommand);
    }

    /// <summary>
    /// Anything can replace this command until bDoingAttack is set; after that nothing can, not
    /// even a system order.
    /// </summary>
    public override bool CanOverrideCommandWith(NxAICommand NewCommand)
    {
      // Allow overriding only while not attacking
      if (!bDoingAttack)
        return true;

      return false;
    }
    #endregion

    #endregion
  }
}
