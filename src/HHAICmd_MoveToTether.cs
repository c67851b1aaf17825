/*
 * Sends an AI pawn back to a fixed tether location, and runs the walk as a per-frame coroutine.
 * MoveToTether clears hold-position and marks the AI as heading to its tether. It then reserves
 * the command as a system order and returns true. ProcessState waits for as long as needed until
 * the owner can move, sorts out burrowing, and then makes up to three path attempts.
 * InternalPopped and InternalResumed share the PathInfo flags, so a pop interrupts any pending
 * search.
 */
using UnityEngine;
using System.Collections;

namespace Telnolor.HiddenHeart
{
	public class HHAICmd_MoveToTether : HHAICmd_Move_Base
	{
		private Vector3 TetherLocation;

		public static bool MoveToTether(HHAIController AI, Vector3 InTetherLocation)
		{
			// Only a missing pawn or a dead AI is refused; after that the result is always true,
			// even though the command is only reserved here.
			if (AI == null || AI.Pawn == null || AI.IsDead())
			{
				return false;
			}
			HHAICmd_MoveToTether hHAICmd_MoveToTether = new HHAICmd_MoveToTether();
			bool result;
			if (hHAICmd_MoveToTether != null)
			{
				AI.bHoldPosition = false;
				hHAICmd_MoveToTether.bOrderByPlayer = false;
				hHAICmd_MoveToTether.TetherLocation = InTetherLocation;
				// AIOwner is set directly here because the command goes through ReserveCommand,
				// not Order.
				hHAICmd_MoveToTether.AIOwner = AI;
				hHAICmd_MoveToTether.bOrderBySystem = true;
				AI.bMovingToTether = true;
				AI.ReserveCommand(hHAICmd_MoveToTether);
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Hold-position is cleared again on push, in case it was set while the command sat
		/// reserved.
		/// </summary>
		protected override void InternalPushed()
		{
			if (this.AIOwner != null)
			{
				this.AIOwner.bHoldPosition = false;
			}
			this.bMovingToTether = true;
		}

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

		protected override void InternalResumed(string OldCommandName)
		{
			// The walk resumes only if a found path is still intact. A missing, interrupted or
			// unfinished path ends the command with the child's status.
			if (this.PathInfo == null || this.PathInfo.bInterrupt || !this.PathInfo.bFoundPath)
			{
				this.Status = this.ChildStatus;
				base.PopCommand(this);
			}
		}

		protected override IEnumerator ProcessState()
		{
			if (this.AIOwner == null)
			{
				this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandFailed;
				base.AbortCommand();
			}
			else
			{
				// Unlike the squad move, an immovable owner here does not fail; the coroutine
				// waits for as many frames as needed.
				for (; ; )
				{
					if (this.AIOwner.bCanMovable)
					{
						break;
					}
					yield return null;
				}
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
				int retryCount = 0;
				for (; ; )
				{
					// The counter is raised before the check, so three path attempts are made; the
					// fourth pass ends the command with CommandNone.
					retryCount++;
					if (retryCount >= 4)
					{
						this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandNone;
						base.PopCommand();
						yield break;
					}
					this.PathInfo = this.AIOwner.FindPath(this.TetherLocation);
					if (this.PathInfo == null)
					{
						this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandFailed;
						base.AbortCommand();
						yield break;
					}
					while (!this.PathInfo.bFoundPath)
					{
						yield return null;
						if (this.AIOwner == null || !this.AIOwner.bCanMovable || this.PathInfo.bInterrupt)
						{
							this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandFailed;
							base.AbortCommand();
							yield break;
						}
					}
					if (this.PathInfo.bInterrupt || this.PathInfo.PathResult.Count == 0)
					{
						this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandFailed;
						base.AbortCommand();
						yield break;
					}
					this.AIOwner.SetPath(this.PathInfo);
					this.AIOwner.MoveTarget = null;
					this.AIOwner.SetMoveTo(this.AIOwner.NextDestinationLocation);
					for (;;)
					{
						yield return null;
						// Losing the owner or its ability to move partway through fails the whole
						// command.
						if (this.AIOwner == null || !this.AIOwner.bCanMovable)
						{
							this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandFailed;
							base.AbortCommand();
							yield break;
						}
						if (this.AIOwner.ReachedDestination(this.TetherLocation))
						{
							this.Status = Engine.Controller.NxAICommand.EAICommandStatus.CommandSuccess;
							base.PopCommand();
							yield break;
						}
						if (this.AIOwner.ReachedDestination(this.AIOwner.NextDestinationLocation))
						{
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
							break;
						}
					}
				}
			}
		}
	}
}
