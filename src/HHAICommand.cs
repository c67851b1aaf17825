/*
 * Base for this game's AI commands. SetOwner stores the owner as an HHAIController, and most
 * properties forward to that controller with a fixed fallback when it is not valid. When a pushed
 * command pauses this one, the new command's ParentCommand is set to this, forming a chain that
 * ToString prints. Popping clears the link.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart
{
  /// <summary>
  /// HHAICommand
  /// </summary>
  public class HHAICommand : NxAICommand
  {
    #region Fields
    public HHAIController AIOwner;
    public HHAICommand ParentCommand { get; set; }
    #endregion

    #region Constructors
    public HHAICommand() : base()
    {
    }

    #endregion

    #region NxAICommand Overrides
    public override void SetOwner(NxAIController newOwner)
    {
      base.SetOwner(newOwner);
      // The as cast yields null for any other controller type, and the forwarding properties then
      // return their defaults.
      AIOwner = newOwner as HHAIController;
    }
    /// <summary>
    /// LinksAIOwner to GamePawn
    /// </summary>
    public HHGamePawn myGamePawn
    {
      get
      {
        return HHObject.IsValid(AIOwner) ? AIOwner.Pawn as HHGamePawn : null;
      }
    }

    public HHRoute ActiveRoute { get { return HHObject.IsValid(AIOwner) ? AIOwner.ActiveRoute : null; } set { if (HHObject.IsValid(AIOwner)) AIOwner.ActiveRoute = value; } }
    public bool bDoingSkillAttack { get { return HHObject.IsValid(AIOwner) ? AIOwner.bDoingSkillAttack : false; } }
    public bool bDoingBombard { get { return HHObject.IsValid(AIOwner) ? AIOwner.bDoingBombard : false; } }
    public bool bDoingRush { get { return HHObject.IsValid(AIOwner) ? AIOwner.bDoingRush : false; } }
    public bool bDoingBreathOfDragon { get { return HHObject.IsValid(AIOwner) ? AIOwner.bDoingBreathOfDragon : false; } }
    public bool bDoingSummon { get { return HHObject.IsValid(AIOwner) ? AIOwner.bDoingSummon : false; } }
    public bool bDoingEnterance { get { return HHObject.IsValid(AIOwner) ? AIOwner.bDoingEnterance : false; } }
    public bool bDoingExit { get { return HHObject.IsValid(AIOwner) ? AIOwner.bDoingExit : false; } }
    /// <summary>
    /// Unlike the other flags, this one reads true when there is no valid owner. Setting it without
    /// an owner is ignored.
    /// </summary>
    public bool bFailedToMoveToEnemy { get { return HHObject.IsValid(AIOwner) ? AIOwner.bFailedToMoveToEnemy : true; } set { if (HHObject.IsValid(AIOwner)) AIOwner.bFailedToMoveToEnemy = value; } }
    /// <summary>
    /// override base implementation to clean-up
    /// </summary>
    protected override void InternalPopped()
    {
      ParentCommand = null;
    }
    protected override void InternalPaused(NxAICommand NewCommand)
    {
      // Only HHAICommand instances get the back-link. Other command types are paused over without
      // one.
      if (NewCommand is HHAICommand)
        (NewCommand as HHAICommand).ParentCommand = this;
    }
    /// <summary>
    /// These defaults give an out-of-the-way spot and never close enough. Kamikaze overrides them
    /// and passes them to MoveToEnemy.
    /// </summary>
    public virtual Vector3 FindBestSpotForAttack() { return NxHelper.outOfTheWay; }
    public virtual bool CanAttackEnoughClose(NxActor Other) { return false; }
    public virtual bool CanAttackEnoughClose(NxActor Other, Vector3 GoalLocation) { return false; }

    #endregion

    #region Signatures

    public override string ToString()
    {
      // For a MoveToEnemy command paused over a Kamikaze command, this gives "[HHAICmd_MoveToEnemy
      // : Parent - [HHAICmd_Kamikaze : Parent - null] ] ".
      return cachedType != null ? string.Format("[{0} : Parent - {1}] ", cachedType.Name, ParentCommand != null ? ParentCommand.ToString() : "null") : base.ToString();
    }

    #endregion
  }
}
