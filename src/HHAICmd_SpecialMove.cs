/*
 * Base for commands that drive a pawn special move. On push it caches the owner's weapon range,
 * which Skill_Base uses as the skill range when the archetype's SkillRange is 0.
 * ExecuteSpecialMove asks the overridable GetSpecialMove for the move, which is SM_None here, so
 * the base version does nothing and returns false until a subclass names a move. The virtual hooks
 * return neutral defaults: no interaction pawn, zero flags, ready, and no post-move sleep.
 */
using UnityEngine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
  // Base Class for Special Move Special Task Commands
  // taken from UTAICmd_SpecialMove
  public abstract class HHAICmd_SpecialMove : HHAICommand
  {
    #region Fields
    public HHGamePawn.ESpecialMove SpecialMove;
    public float TerminationTime;
    public bool bShouldCheckSpecialMove;
    public float TimeOutDelaySeconds = 10.0f;
    #endregion

    #region Properties
    protected float cachedWeaponRange { get; private set; }
    #endregion

    #region Constructors
    protected HHAICmd_SpecialMove()
    {
    }
    #endregion

    #region NxAICommand Overrides

    /// <summary>
    /// overriden for getting pawn weapon range
    /// </summary>
    protected override void InternalPushed()
    {
      base.InternalPushed();

      // Runs after the base push, so Owner is already set when the range is read.
      cachedWeaponRange = Owner.GetWeaponRange();
    }
    #endregion

    #region HHAICmd_SpecialMove API

    public virtual bool AllowPushOfDefaultCommandForSpecialMove(HHGamePawn.ESpecialMove SM) { if (SM == GetSpecialMove()) return false; return false; }

    public virtual HHGamePawn GetInteractionPawn()
    {
      return null;
    }
    public virtual int GetSpecialMoveFlags(HHGamePawn.ESpecialMove InSpecialMove)
    {
      return 0;
    }

    public virtual bool ExecuteSpecialMove()
    {
      SpecialMove = GetSpecialMove();
      // When bShouldCheckSpecialMove is false, the pawn's CanDoSpecialMove check is skipped
      // entirely.
      if (SpecialMove != HHGamePawn.ESpecialMove.SM_None && (bShouldCheckSpecialMove == false || myGamePawn.CanDoSpecialMove(SpecialMove)))
      {
        myGamePawn.DoSpecialMove(SpecialMove, true, GetInteractionPawn(), GetSpecialMoveFlags(SpecialMove));
        return true;
      }
      return false;
    }

    public virtual bool IsSpecialMoveComplete()
    {
      // A missing pawn also counts as complete, so callers polling this stop waiting.
      if (HHObject.ObjIsNull(myGamePawn) || myGamePawn.SpecialMove == HHGamePawn.ESpecialMove.SM_None)
        return true;
      return false;
    }

    public virtual void SpecialMoveTimeout()
    {
      // The pawn's move is ended only if it is still the move this command started, so a different
      // move that has since begun is left running.
      if (myGamePawn.SpecialMove == SpecialMove)
      {
        myGamePawn.EndSpecialMove();
      }
      Status = EAICommandStatus.Failed;
      AbortCommand();
    }

    public virtual bool SetupSpecialMove() { return true; }

    public virtual void FinishedSpecialMove() { }

    #endregion

    #region Overridables
    protected virtual HHGamePawn.ESpecialMove GetSpecialMove()
    {
      return HHGamePawn.ESpecialMove.SM_None;
    }

    ///has delay for the postspecial move animation and this change back into the command time will muss up the update/tick
    public virtual float GetPostSpecialMoveSleepTime() { return 0.0f; }
    public virtual bool IsReady() { return true; }

    #endregion
  }
}
