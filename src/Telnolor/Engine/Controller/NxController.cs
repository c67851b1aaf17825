using System;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;
using Telnolor.Network;
using UnityEngine;

namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// A controller, Unreal style: the will behind a pawn (a player's or the AI's). It possesses one
	/// pawn at a time, holds the player's replication info, sees other pawns, and runs its states on
	/// a state machine behaviour of type StateMachineBehaviourExClass that it adds to its object.
	/// Every live controller is in the list that starts at AllControllers (follow Next).
	/// </summary>
	public class NxController : NxActor
	{
		public static NxController AllControllers { get; private set; }
		/// <summary>The next controller in the list of all controllers.</summary>
		public NxController Next { get; private set; }
		bool m_bInControllerList;

		NxGamePawn m_Pawn;
		NxPlayerReplicationInfo m_PlayerReplicationInfo;
		protected NxTeamInfo m_Team;

		/// <summary>A player's controller (or one of a player's squad): it scores and is seen as a player.</summary>
		public bool bIsPlayer;
		/// <summary>Where the controller was when its pawn went (used to respawn and to place the camera).</summary>
		public Vector3 SavedLocation;
		/// <summary>Where the controller's pawn last started.</summary>
		public NxActorBase StartSpot;
		/// <summary>The actor the controller looks at (the camera follows it before the view target).</summary>
		public NxActor Focus;
		/// <summary>The actor a move goes to, and the point.</summary>
		public NxActor MoveTarget;
		public Vector3 DestinationLocation;
		/// <summary>Seconds left for the current move (negative: timed out).</summary>
		public float MoveTimer = -1f;
		/// <summary>The pawn the controller fights.</summary>
		public NxGamePawn Enemy;
		/// <summary>The network view of the replication info made by CreatePRI(NetworkViewID).</summary>
		public NetworkViewID PRINetViewID;

		/// <summary>The state the controller goes to when its pawn dies.</summary>
		public object DeadStateName = NxControllerStateMachine.EControllerState.Dead;

		/// <summary>The controller's state machine (its current state is currentState.currentState).</summary>
		public NxControllerStateMachine currentState { get; protected set; }

		public virtual NxGamePawn Pawn
		{
			get { return m_Pawn; }
			set { m_Pawn = value; }
		}

		public virtual NxPlayerReplicationInfo PlayerReplicationInfo
		{
			get { return m_PlayerReplicationInfo; }
			set { m_PlayerReplicationInfo = value; }
		}

		/// <summary>The behaviour that holds the controller's states.</summary>
		public override Type StateMachineBehaviourExClass
		{
			get { return typeof(NxControllerStateMachine); }
		}

		/// <summary>The state the controller starts in.</summary>
		public override object InitialState
		{
			get { return NxControllerStateMachine.EControllerState.Inactive; }
		}

		/// <summary>The class of replication info CreatePRI makes.</summary>
		protected virtual Type PlayerReplicationInfoClass
		{
			get { return typeof(NxPlayerReplicationInfo); }
		}

		/// <summary>This device runs the controller (always so, unless a network client).</summary>
		public virtual bool isMine
		{
			get { return NxHelper.isAuthourity(); }
		}

		public Vector3 PawnLocation
		{
			get { return Pawn != null ? Pawn.Location : Location; }
		}

		// --- life ---
		protected override void OnAwake()
		{
			base.OnAwake();
			AddToControllerList();
			InitStateMachine();
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (currentState != null && currentState.currentState == null)
				GotoState(InitialState);
		}

		protected override void OnUpdate(float deltaTime)
		{
			base.OnUpdate(deltaTime);
			if (MoveTimer >= 0f)
				MoveTimer -= deltaTime;
			UpdateSight(deltaTime);
		}

		protected virtual void InitStateMachine()
		{
			if (currentState != null)
				return;
			Type machineType = StateMachineBehaviourExClass;
			if (machineType == null || !typeof(NxControllerStateMachine).IsAssignableFrom(machineType))
				machineType = typeof(NxControllerStateMachine);
			currentState = gameObject.GetComponent(machineType) as NxControllerStateMachine;
			if (currentState == null)
				currentState = gameObject.AddComponent(machineType) as NxControllerStateMachine;
			currentState.SetOwner(this);
		}

		void AddToControllerList()
		{
			if (m_bInControllerList)
				return;
			m_bInControllerList = true;
			Next = AllControllers;
			AllControllers = this;
		}

		void RemoveFromControllerList()
		{
			if (!m_bInControllerList)
				return;
			m_bInControllerList = false;
			NxController previous = null;
			for (NxController C = AllControllers; C != null; previous = C, C = C.Next)
			{
				if (C != this)
					continue;
				if (previous == null)
					AllControllers = Next;
				else
					previous.Next = Next;
				break;
			}
			Next = null;
		}

		public override void OnPreDestroy()
		{
			if (Pawn != null && Pawn.Controller == this)
				Pawn.DetachFromController(false);
			RemoveFromControllerList();
			base.OnPreDestroy();
		}

		public override void OnDestroy()
		{
			RemoveFromControllerList();
			base.OnDestroy();
		}

		// --- states ---
		public virtual void GotoState(object newState)
		{
			if (currentState == null)
				InitStateMachine();
			currentState.GotoState(newState);
		}

		public virtual void PushState(object newState)
		{
			if (currentState == null)
				InitStateMachine();
			currentState.PushState(newState);
		}

		/// <summary>Pushes newState unless the controller is already in it.</summary>
		public void PushStateExt(object newState)
		{
			if (currentState == null)
				InitStateMachine();
			if (!currentState.IsInStateStack(newState))
				currentState.PushState(newState);
		}

		public virtual void PopState()
		{
			if (currentState != null)
				currentState.PopState();
		}

		public virtual void PopState(object state)
		{
			if (currentState != null)
				currentState.PopState(state);
		}

		public bool IsInState(object state)
		{
			return currentState != null && currentState.IsInState(state);
		}

		public object GetState()
		{
			return currentState != null ? currentState.GetState() : null;
		}

		/// <summary>In a scripted move (a state that answers IsInScriptedMove).</summary>
		public virtual bool IsInScriptedMove()
		{
			return currentState != null && currentState.CallPredicate("IsInScriptedMove");
		}

		/// <summary>Outside the world of play (a state that answers AtOutsideOfWorld: waiting off stage).</summary>
		public virtual bool AtOutsideOfWorld()
		{
			return currentState != null && currentState.CallPredicate("AtOutsideOfWorld");
		}

		public virtual bool IsDead()
		{
			return IsInState(DeadStateName);
		}

		/// <summary>The round or the game is over for this controller.</summary>
		public virtual bool GamePlayEndedState()
		{
			return IsInState(NxControllerStateMachine.EControllerState.RoundEnded) || IsInState(NxControllerStateMachine.EControllerState.GameEnded);
		}

		/// <summary>The game ended: the controller looks at the winner and ends its round.</summary>
		public virtual void GameHasEnded(NxActor EndGameFocus, bool bIsWinner)
		{
			if (EndGameFocus != null)
				Focus = EndGameFocus;
			GotoState(NxControllerStateMachine.EControllerState.RoundEnded);
		}

		/// <summary>The game ended with a winning player: the controller looks at that player's controller.</summary>
		public void GameHasEnded(NxPlayerReplicationInfo Winner, bool bIsWinner)
		{
			GameHasEnded(Winner != null ? Winner.Controller : null, bIsWinner);
		}

		public virtual bool CanRestartPlayer()
		{
			return !bDeleteMe && PlayerReplicationInfo != null;
		}

		// --- replication info and team ---
		public virtual NxPlayerReplicationInfo CreatePRI()
		{
			Type priClass = PlayerReplicationInfoClass;
			if (priClass == null || !typeof(NxPlayerReplicationInfo).IsAssignableFrom(priClass))
				priClass = typeof(NxPlayerReplicationInfo);
			PlayerReplicationInfo = ScriptableObject.CreateInstance(priClass) as NxPlayerReplicationInfo;
			PlayerReplicationInfo.SetOwner(this);
			// A player's record is one of the match's active records, which the game walks (the squad's HP, scores).
			NxPlayerReplicationInfo.AddActivePRI(PlayerReplicationInfo);
			return PlayerReplicationInfo;
		}

		public virtual NxPlayerReplicationInfo CreatePRI(NetworkViewID PRINetViewID)
		{
			this.PRINetViewID = PRINetViewID;
			return CreatePRI();
		}

		public virtual void SetTeam(NxTeamInfo newTeam)
		{
			m_Team = newTeam;
			if (PlayerReplicationInfo != null)
				PlayerReplicationInfo.SetTeam(newTeam);
		}

		/// <summary>The team of its replication info (where the game puts a player's team), else the one set here.</summary>
		public override NxTeamInfo GetTeam()
		{
			return PlayerReplicationInfo != null && PlayerReplicationInfo.Team != null ? PlayerReplicationInfo.Team : m_Team;
		}

		// --- pawn ---
		/// <summary>Takes control of inPawn (from its old controller), and the controller stands where it is.</summary>
		public virtual void Possess(NxGamePawn inPawn, bool bVehicleTransition)
		{
			if (inPawn == null)
				return;
			if (inPawn.Controller != null && inPawn.Controller != this)
				inPawn.Controller.UnPossess();
			if (Pawn != null && Pawn != inPawn)
				UnPossess();
			inPawn.PossessedBy(this, bVehicleTransition);
			Pawn = inPawn;
			SetLocationAndRotation(inPawn.Location, inPawn.Rotation);
		}

		public void Possess(NxGamePawn inPawn)
		{
			Possess(inPawn, false);
		}

		public virtual void UnPossess()
		{
			if (Pawn != null)
			{
				SavedLocation = Pawn.Location;
				NxGamePawn oldPawn = Pawn;
				Pawn = null;
				if (oldPawn.Controller == this)
					oldPawn.UnPossessed();
			}
		}

		/// <summary>The pawn died: the controller lets it go and goes to its dead state.</summary>
		public virtual void PawnDied(NxGamePawn inPawn)
		{
			if (inPawn != Pawn)
				return;
			if (Pawn != null)
			{
				SavedLocation = Pawn.Location;
				SetLocation(Pawn.Location);
				Pawn.UnPossessed();
			}
			Pawn = null;
			Enemy = null;
			if (!GamePlayEndedState())
				GotoState(DeadStateName);
		}

		public void SetLocationAndRotation(Vector3 newLocation, Quaternion newRotation)
		{
			Location = newLocation;
			Rotation = newRotation;
		}

		public virtual float GetWeaponRange()
		{
			return Pawn != null ? Pawn.GetWeaponRange() : 0f;
		}

		public virtual bool CanAttack(NxActor Other)
		{
			return Pawn != null && Pawn.CanAttack(Other);
		}

		/// <summary>A controller's body is its pawn's (its own, without one).</summary>
		public override float GetCollisionRadius()
		{
			return Pawn != null ? Pawn.GetCollisionRadius() : base.GetCollisionRadius();
		}

		public override float GetCollisionHeight()
		{
			return Pawn != null ? Pawn.GetCollisionHeight() : base.GetCollisionHeight();
		}

		/// <summary>The pawn (or, without one, the controller) is out of the local player's view.</summary>
		public bool CheckOutOfCamera()
		{
			return CheckOutOfCamera(true);
		}

		public virtual bool CheckOutOfCamera(bool bUseCollision)
		{
			return Pawn == null || Pawn.CheckOutOfCamera(bUseCollision);
		}

		public virtual bool isLocalPlayerController()
		{
			return false;
		}

		// --- sight ---
		/// <summary>Looks for pawns worth seeing (SeePlayer/SeeMonster) each frame.</summary>
		protected virtual void UpdateSight(float deltaTime)
		{
			if (Pawn == null || Pawn.bDeleteMe)
				return;
			for (NxController C = AllControllers; C != null; C = C.Next)
			{
				if (C == this || !ShouldCheckVisibilityOf(C) || C.Pawn == null)
					continue;
				if (SeePawn(C.Pawn, false))
				{
					if (C.bIsPlayer)
						SeePlayer(C.Pawn);
					else
						SeeMonster(C.Pawn);
				}
			}
		}

		/// <summary>Lets every controller that watches this one see its pawn.</summary>
		protected virtual void ShowSelf()
		{
			if (Pawn == null)
				return;
			for (NxController C = AllControllers; C != null; C = C.Next)
			{
				if (C == this || !C.ShouldCheckVisibilityOf(this))
					continue;
				if (C.SeePawn(Pawn, false))
				{
					if (bIsPlayer)
						C.SeePlayer(Pawn);
					else
						C.SeeMonster(Pawn);
				}
			}
		}

		/// <summary>Whether this controller looks for C's pawn: a player's pawn, or any pawn for a player.</summary>
		public virtual bool ShouldCheckVisibilityOf(NxController C)
		{
			return C != null && C != this && C.Pawn != null && (C.bIsPlayer || bIsPlayer);
		}

		/// <summary>Other is alive and within the sight radius and the field of view of the pawn.</summary>
		public virtual bool SeePawn(NxGamePawn Other, bool bMaySkipChecks)
		{
			if (Other == null || Other.bDeleteMe || Pawn == null || Other == Pawn)
				return false;
			if (bMaySkipChecks)
				return true;
			return CanSee(Other);
		}

		public virtual bool CanSee(NxGamePawn Other)
		{
			if (Other == null || Pawn == null || Other.bDeleteMe)
				return false;
			Vector3 toOther = Other.Location - Pawn.Location;
			toOther.z = 0f;
			float sightRadius = Pawn.SightRadius;
			if (sightRadius > 0f && toOther.sqrMagnitude > sightRadius * sightRadius)
				return false;
			if (Pawn.PeripheralVision > -1f && toOther.sqrMagnitude > 1e-6f)
			{
				Vector3 facing = Pawn.IsFlip ? Vector3.left : Vector3.right;
				if (Vector3.Dot(facing, toOther.normalized) < Pawn.PeripheralVision)
					return false;
			}
			return true;
		}

		/// <summary>Sight events; the base controller does nothing with them.</summary>
		public virtual void SeePlayer(NxGamePawn Seen) { }
		public virtual void SeeMonster(NxGamePawn Seen) { }
		public virtual void EnemyNotVisible() { }

		/// <summary>The enemy is still there and alive.</summary>
		public virtual bool HasValidEnemy()
		{
			return Enemy != null && !Enemy.bDeleteMe && Enemy.Health > 0;
		}

		public virtual void SetEnemy(NxGamePawn newEnemy)
		{
			Enemy = newEnemy;
		}

		/// <summary>The nearest visible pawn of another team.</summary>
		protected virtual NxActor FindEnemy()
		{
			if (Pawn == null)
				return null;
			NxGamePawn best = null;
			float bestDist = float.MaxValue;
			for (NxGamePawn P = NxGamePawn.AllPawns; P != null; P = P.NextPawn)
			{
				if (P == Pawn || P.bDeleteMe || P.Health <= 0 || Pawn.IsSameTeam(P) || !CanSee(P))
					continue;
				float dist = (P.Location - Pawn.Location).sqrMagnitude;
				if (dist < bestDist)
				{
					bestDist = dist;
					best = P;
				}
			}
			return best;
		}

		// --- notifications from the game and the pawn (hooks) ---
		public virtual void NotifyKilled(NxController Killer, NxController Killed, NxGamePawn KilledPawn, string damageType)
		{
			if (KilledPawn != null && Enemy == KilledPawn)
				Enemy = null;
			if (KilledPawn != null && Focus == KilledPawn)
				Focus = null;
		}

		/// <summary>The pawn was hit; the base controller does nothing with it.</summary>
		public virtual void NotifyTakeHit(NxController InstigatedBy, Vector3 HitLocation, int Damage, string damageType, Vector3 Momentum) { }
		public virtual void NotifyCriticalHit(NxController InstigatedBy, Vector3 HitLocation, int Damage, string damageType, Vector3 Momentum) { }
		public virtual void NotifyEvadeHit(NxController InstigatedBy, Vector3 HitLocation, string damageType) { }
	}
}
