using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
  // Base Class for ****MoveTo*** Commands
  public abstract class HHAICmd_Move_Base : HHAICommand
  {
    /// <summary>
    /// Path data kept for derived move commands; nothing in this base class reads or writes it.
    /// </summary>
    protected Telnolor.PolyNav2D.FPathInfo PathInfo;

    /// <summary>
    /// Default Constructor
    /// </summary>
    public HHAICmd_Move_Base()
    {
      // A new move command of the same class replaces the running one instead of stacking on top
      // of it.
      bReplaceActiveSameClassInstance = true;
    }

    #region NxAICommand Overrides
    /// <summary>
    /// Override certain commands
    /// </summary>
    /// <param name="NewCommand"> the command wishing to be force pushed onto the stack</param>
    public override bool CanOverrideCommandWith(NxAICommand NewCommand)
    {
      // can NOT override actions ordered by the system or command that push a NULL command
      if (bOrderBySystem || NewCommand == null)
        return false;
      // Let the new command, even if it is a movement command, replace if the new command is ordered by the system
      if (NewCommand.bOrderBySystem)
      {
        // The running move is aborted before returning true, so a system order always takes its
        // place, even when that order is another move.
        AbortCommand(this, cachedType);
        return true;
      }

      // Default stating a Player Command will override actions that are pushed as AI commands.
      if (bOrderByPlayer)
        return false;

      // NOTE: Currently replace same class (MoveTo-MoveTo) and interupt other classes (MoveTo-Attack,Skill)
      // if the new command is of the same class, check to see if we allow the same class instances.
      if(cachedType.Equals(NewCommand.cachedType))
      {
      // This reads the new command's flags, not this one's, so the incoming command decides
      // whether it replaces or stacks on the running one.
      if(NewCommand.bReplaceActiveSameClassInstance)
        {
          AbortCommand(this, cachedType);
          return true;
        }
      // Same class, not replacing and not allowed as a second instance: refused.
      if(!NewCommand.bAllowNewSameClassInstance)
          return false;
      return true;
      }
      //… if, not same class check to see if the new command is a combat command
      else if(NewCommand is HHAICmd_Attack_Base || NewCommand is HHAICmd_Skill_Base)
        return true;
      // Anything that is neither a move of the same class nor an attack or skill leaves the
      // running move alone.
      return false;
    }
    /// <summary>
    /// Returns false.  No Transitions.
    /// </summary>
    /// <param name="AttemptCommand"> the new AI Command wishing to be pushed onto the stack</param>
    /// <returns></returns>
    public override bool AllowTransitionTo(NxAICommand AttemptCommand)
    {
      // A move never hands control to another command by transition; other commands get in only
      // through CanOverrideCommandWith.
      return false;
    }

    #endregion
  }
}
