/*
 * Keeps the controller's pawn holding position for as long as this command is on the controller's
 * command stack. The static HoldPosition call refuses a missing controller or pawn, or a
 * controller that is already holding, then orders a new command. Pushing the command sets the
 * controller's bHoldPosition flag, and popping it clears the flag and stops the pawn walking. Each
 * tick checks that flag, so anything that clears it, such as SpellSkill, makes the command fail
 * and abort itself.
 */
using UnityEngine;

using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
  public class HHAICmd_HoldPosition : HHAICommand
  {
    #region Constructors

    public HHAICmd_HoldPosition()
    {
      // Another hold order is not added alongside this one, and a new one takes the place of the
      // active one.
      bAllowNewSameClassInstance = false;
      bReplaceActiveSameClassInstance = true;
    }

    #endregion

    #region Static Method Commands

    public static bool HoldPosition(HHAIController AI, bool bInCompleteMove, bool bInAllowedToFire)
    {
      return HoldPosition(AI, bInCompleteMove, bInAllowedToFire, false, false);
    }
    public static bool HoldPosition(HHAIController AI, bool bInCompleteMove, bool bInAllowedToFire, bool InOrderBySystem, bool InOrderByPlayer)
    {
      if (HHObject.ObjIsNull(AI) || HHObject.ObjIsNull(AI.Pawn) || AI.bHoldPosition)
        return false;

      HHAICmd_HoldPosition Cmd = new HHAICmd_HoldPosition();
      if (Cmd != null)
      {
        AI.bHoldPosition = false;
        Cmd.bOrderByPlayer = InOrderByPlayer;
        return AI.Order(Cmd, InOrderBySystem);
      }
      return false;
    }
    #endregion

    #region HHAIController Overrides
    protected override void InternalPushed()
    {
      base.InternalPushed();
      if (HHObject.IsValid(AIOwner))
      {
        AIOwner.bHoldPosition = true;
      }
    }

    protected override void InternalPopped()
    {
      if (HHObject.IsValid(AIOwner))
      {
        AIOwner.bHoldPosition = false;
        AIOwner.ForcedStopWalking();
      }
    }

    protected override void InternalTick(float DeltaTime)
    {
      // A missing owner always fails the command. A cleared hold flag fails it only while bAborted
      // is still unset, so the abort is not issued again.
      if (HHObject.ObjIsNull(AIOwner) || (!bAborted && !AIOwner.bHoldPosition))
      {
        Status = EAICommandStatus.Failed;
        AbortCommand();
      }
    }
    #endregion
  }
}
