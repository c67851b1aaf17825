using System;
using System.Collections;
using Telnolor.Core;
using Telnolor.Engine;
using UnityEngine;

namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// One order of an AI controller (move there, attack, use a skill), Gears-of-War style. The
	/// controller keeps its orders as a stack: CommandList is the first, each command's ChildCommand
	/// the one pushed on it, and the last one is the active command. A pushed command runs its
	/// ProcessState coroutine on the controller and ends itself with PopCommand (done) or
	/// AbortCommand (given up); when its child ends, the parent gets the child's Status as
	/// ChildStatus and is resumed. Made with new (or NxGameObjectPools.PickUpFromPool) and given to
	/// the controller with Order.
	/// </summary>
	public class NxAICommand
	{
		/// <summary>How a command ended (the game uses several names for success and failure).</summary>
		public enum EAICommandStatus
		{
			CommandNone,
			Unknown,
			Success,
			Failure,
			Failed,
			Finished,
			Completed,
			Done,
			Aborted,
			CommandSuccess,
			CommandFailed,
			Commandsucceeded,
			Commandfailed,
			Commandaborted,
			ACS_Success,
			ACS_Failed,
			ACS_Aborted,
		}

		/// <summary>The controller that runs the command.</summary>
		public NxAIController Owner { get; private set; }
		/// <summary>The command pushed on this one (null: this one is active).</summary>
		public NxAICommand ChildCommand;
		public EAICommandStatus Status = EAICommandStatus.CommandNone;
		/// <summary>How the last child command ended.</summary>
		public EAICommandStatus ChildStatus = EAICommandStatus.CommandNone;

		public bool bAborted;
		/// <summary>A child command runs; this one waits (its ProcessState should wait too).</summary>
		public bool bPaused;
		public bool bOrderByPlayer;
		public bool bOrderBySystem;
		/// <summary>A new command of the same class replaces this one instead of being refused.</summary>
		public bool bReplaceActiveSameClassInstance;
		/// <summary>A new command of the same class may be pushed on this one.</summary>
		public bool bAllowNewSameClassInstance = true;
		/// <summary>The command's class, taken once.</summary>
		public Type cachedType;

		/// <summary>The command came from NxGameObjectPools and goes back there when it ends.</summary>
		internal bool bFromPool;
		internal bool bPushed;
		Coroutine m_ProcessStateRoutine;

		public NxAICommand()
		{
			cachedType = GetType();
		}

		/// <summary>A new command of commandClass (a subclass of NxAICommand), or null.</summary>
		public static NxAICommand CreateInstance(Type commandClass)
		{
			if (commandClass == null || !typeof(NxAICommand).IsAssignableFrom(commandClass) || commandClass.IsAbstract)
				return null;
			return Activator.CreateInstance(commandClass) as NxAICommand;
		}

		public static T CreateInstance<T>() where T : NxAICommand, new()
		{
			return new T();
		}

		public virtual void SetOwner(NxAIController newOwner)
		{
			Owner = newOwner;
		}

		// --- what the owner is doing (the owner keeps these flags) ---
		public NxGamePawn Enemy
		{
			get { return Owner != null ? Owner.Enemy : null; }
			set { if (Owner != null) Owner.Enemy = value; }
		}

		public bool bMovingToGoal
		{
			get { return Owner != null && Owner.bMovingToGoal; }
			set { if (Owner != null) Owner.bMovingToGoal = value; }
		}

		public bool bMovingToTether
		{
			get { return Owner != null && Owner.bMovingToTether; }
			set { if (Owner != null) Owner.bMovingToTether = value; }
		}

		public bool bMovingToRoute
		{
			get { return Owner != null && Owner.bMovingToRoute; }
			set { if (Owner != null) Owner.bMovingToRoute = value; }
		}

		public bool bDoingAttack
		{
			get { return Owner != null && Owner.bDoingAttack; }
			set { if (Owner != null) Owner.bDoingAttack = value; }
		}

		// --- the stack, called by the owner ---
		internal void Pushed()
		{
			bPushed = true;
			bPaused = false;
			bAborted = false;
			InternalPushed();
			if (Owner != null && bPushed && Owner.isActiveAndEnabled)
				m_ProcessStateRoutine = Owner.StartCoroutine(RunProcessState());
		}

		IEnumerator RunProcessState()
		{
			IEnumerator state = ProcessState();
			if (state != null)
				yield return state;
			m_ProcessStateRoutine = null;
		}

		internal void Popped()
		{
			bPushed = false;
			bPaused = false;
			if (m_ProcessStateRoutine != null && Owner != null)
				Owner.StopCoroutine(m_ProcessStateRoutine);
			m_ProcessStateRoutine = null;
			InternalPopped();
		}

		/// <summary>A child command is pushed: this one waits for it.</summary>
		public void Paused(NxAICommand NewCommand)
		{
			bPaused = true;
			InternalPaused(NewCommand);
		}

		/// <summary>This command runs again (its child, named OldCommandName, ended).</summary>
		public void Resumed(string OldCommandName)
		{
			bPaused = false;
			InternalResumed(OldCommandName);
		}

		public void Tick(float DeltaTime)
		{
			if (bPushed)
				InternalTick(DeltaTime);
		}

		/// <summary>Ends this command (done): the owner pops it and its children.</summary>
		public void PopCommand()
		{
			PopCommand(this);
		}

		public void PopCommand(NxAICommand ToBePoppedCommand)
		{
			if (Owner != null)
				Owner.PopCommand(ToBePoppedCommand);
		}

		/// <summary>Gives this command up: it and its children are aborted.</summary>
		public void AbortCommand()
		{
			AbortCommand(this, null);
		}

		/// <summary>Aborts a command of the owner's (and its children), or the commands of AbortClass.</summary>
		public bool AbortCommand(NxAICommand AbortCmd, Type AbortClass)
		{
			return Owner != null && Owner.AbortCommand(AbortCmd, AbortClass);
		}

		/// <summary>Puts the command back as new (for a pooled command).</summary>
		public virtual void ResetCommand()
		{
			Owner = null;
			ChildCommand = null;
			Status = EAICommandStatus.CommandNone;
			ChildStatus = EAICommandStatus.CommandNone;
			bAborted = false;
			bPaused = false;
			bPushed = false;
			bOrderByPlayer = false;
			bOrderBySystem = false;
			m_ProcessStateRoutine = null;
		}

		// --- what each command does ---
		/// <summary>The command's work, a coroutine on the owner; the base command is done at once.</summary>
		protected virtual IEnumerator ProcessState()
		{
			if (Status == EAICommandStatus.CommandNone)
				Status = EAICommandStatus.Success;
			PopCommand();
			yield break;
		}

		/// <summary>Events of the command's life; the base command does nothing on them.</summary>
		protected virtual void InternalPushed() { }
		protected virtual void InternalPopped() { }
		protected virtual void InternalPaused(NxAICommand NewCommand) { }
		protected virtual void InternalResumed(string OldCommandName) { }
		protected virtual void InternalTick(float DeltaTime) { }

		/// <summary>Whether AttemptCommand may be pushed on this one (one of the same class only if allowed).</summary>
		public virtual bool AllowTransitionTo(NxAICommand AttemptCommand)
		{
			if (AttemptCommand == null)
				return false;
			if (AttemptCommand.cachedType == cachedType)
				return AttemptCommand.bAllowNewSameClassInstance;
			return true;
		}

		/// <summary>Whether NewCommand replaces the whole command list (a same class command that replaces, or a player's order over the system's).</summary>
		public virtual bool CanOverrideCommandWith(NxAICommand NewCommand)
		{
			if (NewCommand == null)
				return false;
			if (NewCommand.cachedType == cachedType && bReplaceActiveSameClassInstance)
				return true;
			return NewCommand.bOrderByPlayer && !bOrderByPlayer;
		}

		public override string ToString()
		{
			return cachedType != null ? cachedType.Name : base.ToString();
		}
	}
}
