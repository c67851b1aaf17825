using System;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;
using Telnolor.Network;
using UnityEngine;

namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// A computer-controlled controller (a bot): it looks for an enemy (sight counter, squad),
	/// walks and fights by a stack of NxAICommand orders (CommandList; the one it cannot take now
	/// waits in ReservedCommandList), and belongs to a squad (Squad, linked through NextSquadMember).
	/// Every AI controller is in the list that starts at AllAIControllers (follow NextBot).
	/// </summary>
	public class NxAIController : NxController
	{
		public static NxAIController AllAIControllers { get; private set; }
		public NxAIController NextBot { get; private set; }
		bool m_bInBotList;

		/// <summary>The squad the bot is in, and the next member of that squad.</summary>
		public NxSquadAI Squad;
		public NxAIController NextSquadMember;

		/// <summary>The first of the bot's orders (the active one is the last child), and the order that waits.</summary>
		public NxAICommand CommandList;
		public NxAICommand ReservedCommandList;

		/// <summary>Seconds to the next look around, and the time between looks.</summary>
		public float SightCounter;
		public float SightCounterInterval = 0.2f;
		/// <summary>When the bot got its current enemy.</summary>
		public float AcquireTime;

		public bool bIgnoreEnemyChange;
		public bool bMovingToRoute;
		public bool bMovingToTether;
		public bool bMovingToGoal;
		public bool bDoingAttack;
		/// <summary>The bot goes after players it knows of.</summary>
		public bool bHuntPlayer;
		/// <summary>The bot looks at pawns of its own team too.</summary>
		public bool bSeeFriendly;

		/// <summary>The state the bot walks in once it has a pawn.</summary>
		public object WalkingState = NxControllerStateMachine.EControllerState.PlayerWalking;

		public override Type StateMachineBehaviourExClass
		{
			get { return typeof(NxAIControllerStateMachine); }
		}

		/// <summary>Whether the bot can take an order now (else it is reserved).</summary>
		public virtual bool bCommandExecutable
		{
			get { return Pawn != null && !IsDead(); }
		}

		/// <summary>The bot's pawn fights hand to hand.</summary>
		public bool bMeleeWeapon
		{
			get { return Pawn != null && Pawn.bMeleeWeapon; }
		}

		public bool HasRangedAttack()
		{
			return Pawn != null && Pawn.Weapon != null && !Pawn.bMeleeWeapon;
		}

		public void SetWalkingState(object newWalkingState)
		{
			if (newWalkingState != null)
				WalkingState = newWalkingState;
		}

		// --- life ---
		protected override void OnAwake()
		{
			base.OnAwake();
			if (!m_bInBotList)
			{
				m_bInBotList = true;
				NextBot = AllAIControllers;
				AllAIControllers = this;
			}
		}

		void RemoveFromBotList()
		{
			if (!m_bInBotList)
				return;
			m_bInBotList = false;
			NxAIController previous = null;
			for (NxAIController B = AllAIControllers; B != null; previous = B, B = B.NextBot)
			{
				if (B != this)
					continue;
				if (previous == null)
					AllAIControllers = NextBot;
				else
					previous.NextBot = NextBot;
				break;
			}
			NextBot = null;
		}

		public override void OnPreDestroy()
		{
			ResetCommandList();
			if (Squad != null)
				Squad.RemoveBot(this);
			RemoveFromBotList();
			base.OnPreDestroy();
		}

		public override void OnDestroy()
		{
			RemoveFromBotList();
			base.OnDestroy();
		}

		// --- pawn ---
		public override void Possess(NxGamePawn inPawn, bool bVehicleTransition)
		{
			base.Possess(inPawn, bVehicleTransition);
			SightCounter = SightCounterInterval;
			if (Pawn != null)
				GotoState(WalkingState);
		}

		public override void UnPossess()
		{
			ResetCommandList();
			ResetReservedCommandList();
			base.UnPossess();
		}

		public override void PawnDied(NxGamePawn inPawn)
		{
			if (inPawn == Pawn)
			{
				ResetCommandList();
				ResetReservedCommandList();
			}
			base.PawnDied(inPawn);
			if (Squad != null && Squad.SquadLeader == this)
				Squad.PickNewLeader();
		}

		public override bool IsDead()
		{
			return base.IsDead() || (Pawn != null && Pawn.Health <= 0);
		}

		public override NxPlayerReplicationInfo CreatePRI()
		{
			return base.CreatePRI();
		}

		// --- enemy ---
		protected override void UpdateSight(float deltaTime)
		{
			if (Pawn == null || Pawn.bDeleteMe || AtOutsideOfWorld())
				return;
			SightCounter -= deltaTime;
			if (SightCounter >= 0f)
				return;
			SightCounter += SightCounterInterval;
			CheckEnemyVisible();
			ShowSelf();
			base.UpdateSight(deltaTime);
		}

		public override bool ShouldCheckVisibilityOf(NxController C)
		{
			if (C == null || C == this || C.Pawn == null)
				return false;
			return bSeeFriendly || WorldInfo == null || WorldInfo.GameInfo == null || !WorldInfo.GameInfo.OnSameTeam(this, C);
		}

		public override void SeePlayer(NxGamePawn Seen)
		{
			if (!HasValidEnemy() || bHuntPlayer)
				SelectEnemy(false);
		}

		public override void SeeMonster(NxGamePawn Seen)
		{
			if (!HasValidEnemy())
				SelectEnemy(false);
		}

		public virtual void CheckEnemyVisible()
		{
			if (Enemy != null && !CanSee(Enemy))
				EnemyNotVisible();
		}

		/// <summary>The enemy went out of sight: the bot looks for another.</summary>
		public override void EnemyNotVisible()
		{
			if (Squad == null || !Squad.MustKeepEnemy(this, Enemy))
				SelectEnemy(false);
		}

		public override bool HasValidEnemy()
		{
			return base.HasValidEnemy() && (Squad == null || Squad.ValidEnemy(Enemy));
		}

		public virtual void SelectEnemy()
		{
			SelectEnemy(false);
		}

		/// <summary>Chooses an enemy: the squad's choice, or the nearest visible one.</summary>
		public virtual void SelectEnemy(bool bForced)
		{
			if (bIgnoreEnemyChange && !bForced)
				return;
			if (Squad != null && Squad.FindNewEnemyFor(this, HasValidEnemy() && CanSee(Enemy)))
				return;
			NxGamePawn best = FindEnemy() as NxGamePawn;
			if (best != null || bForced)
				SetEnemy(best);
		}

		public override void SetEnemy(NxGamePawn newEnemy)
		{
			if (newEnemy == Enemy)
				return;
			if (Squad != null && newEnemy != null && !Squad.SetEnemy(this, newEnemy))
				return;
			Enemy = newEnemy;
			if (Enemy != null)
				EnemyChanged(CanSee(Enemy));
		}

		/// <summary>A new enemy was taken (visible or not).</summary>
		public virtual void EnemyChanged(bool bNewEnemyVisible)
		{
			AcquireTime = Time.time;
		}

		protected override NxActor FindEnemy()
		{
			NxGamePawn best = null;
			float bestThreat = float.MinValue;
			for (NxGamePawn P = NxGamePawn.AllPawns; P != null; P = P.NextPawn)
			{
				if (Pawn == null || P == Pawn || P.bDeleteMe || P.Health <= 0 || Pawn.IsSameTeam(P) || !CanSee(P))
					continue;
				float threat = Squad != null ? Squad.AssessThreat(this, P, true) : -(P.Location - Pawn.Location).sqrMagnitude;
				if (threat > bestThreat)
				{
					bestThreat = threat;
					best = P;
				}
			}
			return best;
		}

		/// <summary>Fires at the enemy (the commands that call it have checked the reach); true when it fired.</summary>
		public virtual bool BotFire(bool bFinished)
		{
			if (Pawn == null || !HasValidEnemy())
				return false;
			return Pawn.BotFire(bFinished);
		}

		public bool TooCloseToAttack(NxActor Other)
		{
			return TooCloseToAttack(Other, 0f);
		}

		public virtual bool TooCloseToAttack(NxActor Other, float fAdjustDistance)
		{
			return Pawn != null && Pawn.TooCloseToAttack(Other, fAdjustDistance);
		}

		// --- moving ---
		public virtual void SetMoveTo(Vector3 to)
		{
			SetMoveTo(PawnLocation, to);
		}

		/// <summary>Moves from from to to: the destination, and a time limit of twice the walk.</summary>
		public virtual void SetMoveTo(Vector3 from, Vector3 to)
		{
			DestinationLocation = to;
			float speed = Pawn != null ? Pawn.GetPawnSpeed() : 0f;
			Vector3 delta = to - from;
			delta.z = 0f;
			MoveTimer = speed > 0f ? delta.magnitude / speed * 2f : -1f;
		}

		// --- orders ---
		/// <summary>Gives the bot an order: pushed now, replacing the list, or reserved for later.</summary>
		public virtual bool Order(NxAICommand Cmd, bool InOrderBySystem)
		{
			if (Cmd == null)
				return false;
			Cmd.SetOwner(this);
			Cmd.bOrderBySystem = InOrderBySystem;
			if (!bCommandExecutable)
			{
				ReserveCommand(Cmd);
				return ReservedCommandList == Cmd;
			}
			NxAICommand active = GetActiveCommand();
			if (active == null)
				PushCommand(Cmd);
			else if (active.CanOverrideCommandWith(Cmd))
			{
				ResetCommandList();
				PushCommand(Cmd);
			}
			else if (active.AllowTransitionTo(Cmd))
				PushCommand(Cmd);
			else
			{
				ReserveCommand(Cmd);
				return ReservedCommandList == Cmd;
			}
			return true;
		}

		/// <summary>Keeps NewCommand to be pushed when the bot is free.</summary>
		public virtual void ReserveCommand(NxAICommand NewCommand)
		{
			if (NewCommand == null)
				return;
			NewCommand.SetOwner(this);
			ReservedCommandList = NewCommand;
		}

		public virtual void ResetReservedCommandList()
		{
			ReservedCommandList = null;
		}

		/// <summary>The order being carried out now (the last of the stack).</summary>
		public NxAICommand GetActiveCommand()
		{
			NxAICommand cmd = CommandList;
			while (cmd != null && cmd.ChildCommand != null)
				cmd = cmd.ChildCommand;
			return cmd;
		}

		/// <summary>Pushes NewCommand on the stack (the active order waits for it) and starts it.</summary>
		public void PushCommand(NxAICommand NewCommand)
		{
			if (NewCommand == null)
				return;
			if (ReservedCommandList == NewCommand)
				ReservedCommandList = null;
			NewCommand.SetOwner(this);
			NewCommand.ChildCommand = null;
			NxAICommand active = GetActiveCommand();
			if (active == null)
				CommandList = NewCommand;
			else
			{
				active.ChildCommand = NewCommand;
				active.Paused(NewCommand);
			}
			NewCommand.Pushed();
		}

		/// <summary>Ends ToBePoppedCommand and the orders on it; the one under it resumes with its status.</summary>
		public void PopCommand(NxAICommand ToBePoppedCommand)
		{
			if (ToBePoppedCommand == null)
				return;
			NxAICommand parent = null;
			NxAICommand cmd = CommandList;
			while (cmd != null && cmd != ToBePoppedCommand)
			{
				parent = cmd;
				cmd = cmd.ChildCommand;
			}
			if (cmd == null)
				return;
			if (cmd.ChildCommand != null)
				PopCommand(cmd.ChildCommand);
			if (parent == null)
			{
				if (CommandList != cmd)
					return;
				CommandList = null;
			}
			else if (parent.ChildCommand == cmd)
				parent.ChildCommand = null;
			else
				return;
			if (cmd.Status == NxAICommand.EAICommandStatus.CommandNone)
				cmd.Status = cmd.bAborted ? NxAICommand.EAICommandStatus.Aborted : NxAICommand.EAICommandStatus.Success;
			cmd.Popped();
			if (parent != null)
			{
				parent.ChildStatus = cmd.Status;
				parent.Resumed(cmd.cachedType != null ? cmd.cachedType.Name : string.Empty);
			}
			NxGameObjectPools.ReturnToPool(cmd);
		}

		/// <summary>Aborts AbortCmd (or the first order of class AbortClass) with the orders on it.</summary>
		public bool AbortCommand(NxAICommand AbortCmd, Type AbortClass)
		{
			for (NxAICommand cmd = CommandList; cmd != null; cmd = cmd.ChildCommand)
			{
				bool bMatch = (AbortCmd != null && cmd == AbortCmd) || (AbortClass != null && AbortClass.IsAssignableFrom(cmd.GetType()));
				if (!bMatch)
					continue;
				for (NxAICommand child = cmd; child != null; child = child.ChildCommand)
				{
					child.bAborted = true;
					if (child.Status == NxAICommand.EAICommandStatus.CommandNone)
						child.Status = NxAICommand.EAICommandStatus.Aborted;
				}
				PopCommand(cmd);
				return true;
			}
			return false;
		}

		public bool AbortCommand(NxAICommand AbortCmd)
		{
			return AbortCommand(AbortCmd, null);
		}

		/// <summary>Aborts every order.</summary>
		public void AbortCommandList()
		{
			if (CommandList != null)
				AbortCommand(CommandList, null);
		}

		public void ResetCommandList()
		{
			AbortCommandList();
			CommandList = null;
		}

		/// <summary>Ticks every order of the stack (called at the game's 30 frames a second).</summary>
		protected void OnAICommandUpdate(float DeltaTime)
		{
			for (NxAICommand cmd = CommandList; cmd != null; )
			{
				NxAICommand next = cmd.ChildCommand;
				cmd.Tick(DeltaTime);
				cmd = next;
			}
			if (CommandList == null && ReservedCommandList != null && bCommandExecutable)
			{
				NxAICommand reserved = ReservedCommandList;
				ReservedCommandList = null;
				PushCommand(reserved);
			}
		}
	}
}
