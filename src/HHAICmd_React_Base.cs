using Telnolor.HiddenHeart;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
  // Base Class for React Commands (Panic, Dodge, Reaction)
  public abstract class HHAICmd_React_Base : HHAICmd_SpecialMove
  {
    #region Constructors

    /// <summary>
    /// Default Constructor
    /// </summary>
    protected HHAICmd_React_Base()
    {
    }

    #endregion

    #region NxAICommand Signatures
    /// <summary>
    /// Return false when asked to allow transition to another command.
    /// </summary>
    /// <param name="AttemptCommand"> the new AI Command wishing to be pushed onto the stack</param>
    /// <returns>false</returns>
    public override bool AllowTransitionTo(NxAICommand AttemptCommand)
    {
      // A reaction runs to its end and is never left by transition.
      return false;
    }
    /// <summary>
    /// Unlike a move, a reaction does not abort itself here when it accepts a new command.
    /// </summary>
    public override bool CanOverrideCommandWith(NxAICommand NewCommand)
    {
      // Always fails if command is ordered by the system or new command is NULL
      if (bOrderBySystem || NewCommand == null)
        return false;
      // Always allow new actions ordered by the system
      // Allow New movement actions
      // Allow new combat actions
      if (NewCommand.bOrderBySystem || NewCommand.cachedType.IsEqualOrSubclass(typeof(HHAICmd_Move_Base)) || NewCommand.cachedType.IsEqualOrSubclass(typeof(HHAICmd_Attack_Base)))
        return true;
      // Skills, reactions and any other command types are refused while a reaction runs.
      return false;
    }

    #endregion
  }
}
