/*
 * Orders an AI pawn to walk to its formation spot near the squad leader, and runs that walk as a
 * frame-by-frame coroutine. MoveToSquadLeader checks the AI and squad, picks the spot once and
 * hands a new command to AI.Order. ProcessState then burrows or unburrows to match the pawn's move
 * type, and requests a path. It drives the owner waypoint by waypoint, asking for a fresh path
 * when progress stalls. InternalPopped sets PathInfo.bInterrupt, which the path-wait loop in
 * ProcessState checks so it can end. InternalResumed ends this command with whatever status the
 * command that ran on top of it left.
 */
using UnityEngine;
using System.Collections;

namespace Telnolor.HiddenHeart
{
	public class HHAICmd_MoveToSquadLeader : HHAICmd_Move_Base
	{
		/// <summary>
		/// When true, the move loop gives up the walk as soon as a valid enemy can be attacked, and
		/// starts an attack instead.
		/// </summary>
		private bool bAllowedToFire;
		/// <summary>
		/// Formation spot chosen once at order time; it is both the path target and the finish
		/// test, and in this class it is assigned only in MoveToSquadLeader.
		/// </summary>
		private Vector3 LastSquadLocation;

		protected HHSquadAI Squad
		{
			get;
			set;
		}

		/// <summary>
		/// Same as the four-argument overload with InOrderBySystem set to false.
		/// </summary>
		public static bool MoveToSquadLeader(HHAIController AI, HHSquadAI InSquad, bool bInAllowedToFire)
		{
			return HHAICmd_MoveToSquadLeader.MoveToSquadLeader(AI, InSquad, bInAllowedToFire, false);
		}

		public static bool MoveToSquadLeader(HHAIController AI, HHSquadAI InSquad, bool bInAllowedToFire, bool InOrderBySystem)
		{
			// Returns false without ordering anything if the AI or leader is missing or dead, or
			// the AI is mid special move. It also refuses if the AI is already close to the leader
			// or already moving, so repeated calls do not pile up moves.
			if (AI == null || AI.IsDead() || AI.Pawn == null || InSquad == null || InSquad.SquadLeader == null || InSquad.SquadLeader.Pawn == null || InSquad.SquadLeader.IsDead() || AI.IsDoingASpecialMove() || InSquad.CloseToLeader(AI.Pawn) || AI.bIsMoving)
			{
				return false;
			}
			Vector3 vector = InSquad.FindFormationSpot(AI);
			// The outOfTheWay sentinel means no formation spot was found. A spot within two
			// collision radii in 2D is also rejected: with radius 0.5 the limit is 1.0 squared, so
			// a spot 0.8 away gives 0.64 < 1 and returns false.
			if (vector == Helper.NxHelper.outOfTheWay || Helper.MathHelperInternal.SizeSquared2D(vector - AI.Location) < Helper.MathHelperInternal.Squared(AI.GetCollisionRadius() * 2f))
			{
				return false;
			}
			HHAICmd_MoveToSquadLeader hHAICmd_MoveToSquadLeader = new HHAICmd_MoveToSquadLeader();
			bool result;
			if (hHAICmd_MoveToSquadLeader != null)
			{
				hHAICmd_MoveToSquadLeader.Squad = InSquad;
				hHAICmd_MoveToSquadLeader.bAllowedToFire = bInAllowedToFire;
				hHAICmd_MoveToSquadLeader.LastSquadLocation = vector;
				// The caller's result is whatever Order reports about accepting the command.
				result = AI.Order(hHAICmd_MoveToSquadLeader, InOrderBySystem);
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Stops the pawn at once and flags the path as interrupted, so a ProcessState still
		/// waiting on bFoundPath aborts on its next frame.
		/// </summary>
		protected override void InternalPopped()
		{
			if (this.AIOwner != null)
			{
				this.AIOwner.ForcedStopWalking();
			}
			if (this.PathInfo != null)
			{
				this.PathInfo.bInterrupt = true;
			}
			this.bMovingToTether = false;
		}

		/// <summary>
		/// A command that ran on top of this one has finished, so this one ends with that child's
		/// status rather than going on with the walk.
		/// </summary>
		protected override void InternalResumed(string OldCommandName)
		{
			this.Status = this.ChildStatus;
			base.PopCommand(this);
		}

		protected override IEnumerator ProcessState()
		{
            this.bMovingToTether = true;
            if (this.AIOwner != null && this.AIOwner.bCanMovable && !this.AIOwner.IsDead())
            {
                // Burrowed pawns without a burrowed move must surface first, and unburrowed pawns
                // with one must dig in first; each waits frame by frame for its animation flag to
                // clear.
                if (this.AIOwner.CanBurrow)
                {
                    if (this.AIOwner.bBurrowed)
                    {
                        if (!this.AIOwner.HasBurrowedMove)
                        {
                            this.AIOwner.PlayUnburrowAnimation();
                            while (this.AIOwner.bDoingUnburrow)
                            {
                                yield return null;
                            }
                        }
                    }
                    else if (this.AIOwner.HasBurrowedMove)
                    {
                        this.AIOwner.PlayBurrowAnimation();
                        while (this.AIOwner.bDoingBurrow)
                        {
                            yield return null;
                        }
                    }
                }
                // The counter is raised before the check, so attempts 1 to 3 each request a path;
                // the fourth pass ends the command with CommandNone through PopCommand rather than
                // AbortCommand.
                int retryCount = 0;
                for (; ; )
                {
                    retryCount++;
                    if (retryCount >= 4)
                    {
                        this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandNone;
                        base.PopCommand();
                        yield break;
                    }
                    // FindPath returns a request that fills in over later frames, so bFoundPath is
                    // polled below.
                    this.PathInfo = this.AIOwner.FindPath(this.LastSquadLocation);
                    if (this.PathInfo == null)
                    {
                        this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandFailed;
                        this.AbortCommand();
                        yield break;
                    }
                    while (!this.PathInfo.bFoundPath)
                    {
                        yield return null;
                        if (this.AIOwner == null || !this.AIOwner.bCanMovable || this.PathInfo.bInterrupt)
                        {
                            this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandFailed;
                            this.AbortCommand();
                            yield break;
                        }
                    }
                    // An interrupted request or an empty PathResult both count as failure, even
                    // once the search has finished.
                    if (this.PathInfo.bInterrupt || this.PathInfo.PathResult.Count == 0)
                    {
                        this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandFailed;
                        this.AbortCommand();
                        yield break;
                    }
                    // MoveTarget is cleared so that steering follows the path's next location
                    // rather than an actor.
                    this.AIOwner.SetPath(this.PathInfo);
                    this.AIOwner.MoveTarget = null;
                    this.AIOwner.SetMoveTo(this.AIOwner.NextDestinationLocation);
                    bool bRetry = false;
                    // If AIOwner turns null, this loop exits with bRetry still false, and the
                    // command ends as a success.
                    while (this.AIOwner != null)
                    {
                        yield return null;
                        if (!this.AIOwner.bCanMovable)
                        {
                            this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandFailed;
                            this.AbortCommand();
                            yield break;
                        }
                        if (this.AIOwner.IsDoingASpecialMove())
                        {
                            this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandFailed;
                            this.AbortCommand();
                            yield break;
                        }
                        // Firing takes priority over the walk: the move is aborted first, and the
                        // attack is issued afterwards.
                        if (this.bAllowedToFire && this.AIOwner.HasValidEnemy() && this.AIOwner.CanAttack(this.AIOwner.Enemy))
                        {
                            this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandFailed;
                            this.AbortCommand();
                            HHAICmd_Attack_Base.Attack(this.AIOwner, this.AIOwner.Enemy);
                            yield break;
                        }
                        // The final spot is tested before the next waypoint, so arriving ends the
                        // command even if waypoints remain.
                        if (this.AIOwner.ReachedDestination(this.LastSquadLocation))
                        {
                            this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandSuccess;
                            base.PopCommand();
                            yield break;
                        }
                        if (this.AIOwner.ReachedDestination(this.AIOwner.NextDestinationLocation))
                        {
                            // Reaching a waypoint with no path left counts as arriving; otherwise
                            // the AI steers to the following waypoint.
                            if (!this.AIOwner.hasPath)
                            {
                                this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandSuccess;
                                base.PopCommand();
                                yield break;
                            }
                            this.AIOwner.SetMoveTo(this.AIOwner.NextDestinationLocation);
                        }
                        else if (!this.AIOwner.CanReachDestination(this.AIOwner.NextDestinationLocation) || this.AIOwner.MoveTimer < 0f)
                        {
                            // An unreachable next waypoint or a negative MoveTimer means the walk
                            // stalled, so the outer loop searches again from the current position.
                            bRetry = true;
                            break;
                        }
                    }
                    if (!bRetry)
                    {
                        this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandSuccess;
                        base.PopCommand();
                        yield break;
                    }
                }
            }
            else
            {
                // A missing, immovable or dead owner fails straight away, before any burrow change
                // or path search.
                this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandFailed;
                this.AbortCommand();
            }
        }
	}
}
