using System;
using System.Collections;
using System.Collections.Generic;
using Telnolor.Core;
using Telnolor.Engine.Controller;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;
using Telnolor.Network;
using UnityEngine;

namespace Telnolor.Engine
{
	/// <summary>
	/// A pawn, Unreal style: the body in the world that a controller possesses. It has health, a
	/// weapon and an inventory (its NxInventoryManager, of InventoryManagerClass), sees within
	/// SightRadius and PeripheralVision (a cosine), walks by its physics state each fixed frame
	/// (performPhysics -> startNewPhysics -> physWalking -> CalcVelocity, driven by Acceleration),
	/// takes damage and dies (Died -> PlayDying), and places the camera when it is the view target.
	/// Every live pawn is in the list that starts at AllPawns (follow NextPawn).
	/// </summary>
	public class NxGamePawn : NxActor
	{
		/// <summary>The damage type of a pawn that kills itself.</summary>
		public const string SuicidedDamageType = "NxDmgType_Suicided";

		public static NxGamePawn AllPawns { get; private set; }
		public NxGamePawn NextPawn { get; private set; }
		bool m_bInPawnList;

		/// <summary>The controller that possesses the pawn (null: nobody).</summary>
		public NxController Controller { get; set; }

		NxPlayerReplicationInfo m_PlayerReplicationInfo;
		/// <summary>The pawn's replication info (its controller's, once possessed).</summary>
		public virtual NxPlayerReplicationInfo PlayerReplicationInfo
		{
			get { return m_PlayerReplicationInfo; }
			set { m_PlayerReplicationInfo = value; }
		}

		/// <summary>The class of controller SpawnDefaultController makes (null: none).</summary>
		public Type ControllerClass;
		/// <summary>No controller takes the pawn when it begins play.</summary>
		public bool bDontPossess;

		// --- health ---
		[NxConfig]
		protected int m_Health = 100;
		[NxConfig]
		protected int m_HealthMax = 100;

		public virtual int Health
		{
			get { return m_Health; }
			set { m_Health = value; }
		}

		/// <summary>The most health the pawn can have: its replication info's when that has one.</summary>
		public virtual int HealthMax
		{
			get { return PlayerReplicationInfo != null && PlayerReplicationInfo.HealthMax > 0 ? PlayerReplicationInfo.HealthMax : m_HealthMax; }
			set
			{
				m_HealthMax = value;
				if (PlayerReplicationInfo != null)
					PlayerReplicationInfo.HealthMax = value;
			}
		}

		/// <summary>The controller that hit the pawn last (it is credited with a death by the world).</summary>
		public NxController LastHitBy;
		/// <summary>The pawn plays its death: it is dead, whatever its health says.</summary>
		public bool bPlayDeath;
		/// <summary>When (Time.time) and where the pawn last started.</summary>
		public float LastStartTime;
		public NxActor LastStartSpot;
		/// <summary>When the last pain sound played, and the least time between two.</summary>
		public float LastPainSound = -1000f;
		[NxConfig]
		public float MinTimeBetweenPainSounds = 0.35f;

		/// <summary>A controller of a player possesses the pawn.</summary>
		public bool bIsPlayer
		{
			get { return Controller != null && Controller.bIsPlayer; }
		}

		// --- sight ---
		float m_SightRadius = 5f;
		/// <summary>How far the pawn sees (0: without limit).</summary>
		public virtual float SightRadius
		{
			get { return m_SightRadius; }
			set { m_SightRadius = value; }
		}

		/// <summary>The cosine of half the pawn's field of view (-1: it sees all around).</summary>
		public float PeripheralVision = -1f;

		// --- weapon and inventory ---
		/// <summary>The weapon in the pawn's hands.</summary>
		public NxWeapon Weapon { get; set; }

		/// <summary>The pawn's inventory (made by CreateInventoryManager).</summary>
		public NxInventoryManager InvManager { get; protected set; }

		/// <summary>The class of inventory manager the pawn makes.</summary>
		protected virtual Type InventoryManagerClass
		{
			get { return typeof(NxInventoryManager); }
		}

		/// <summary>The pawn's weapon fights hand to hand.</summary>
		public bool bMeleeWeapon
		{
			get { return Weapon != null && Weapon.bMeleeWeapon; }
		}

		// --- body ---
		/// <summary>The transform of the pawn's visible body (its mesh), a child of the pawn.</summary>
		public Transform PawnMesh { get; protected set; }
		/// <summary>The pawn's body is shown.</summary>
		public bool bVisible { get; private set; } = true;

		/// <summary>The pawn's 2D collision box (the shared rect of GetCollision2DRect).</summary>
		public Rect Collision2DRect
		{
			get { return _Collision2DRect; }
		}

		// --- movement ---
		/// <summary>How fast the pawn gains speed (world units a second squared).</summary>
		[NxConfig]
		public float AccelRate = 2048f;
		/// <summary>The pawn's top walking speed (world units a second).</summary>
		[NxConfig]
		public float GroundSpeed = 3f;
		/// <summary>How fast the pawn turns (degrees a second, per axis).</summary>
		public Vector3 RotationRate = new Vector3(20000f, 20000f, 20000f);
		public bool bIsWalking;
		public bool bGrounded = true;
		public bool CanJump = true;
		/// <summary>Gravity of the falling state (world units a second squared, downwards).</summary>
		[NxConfig]
		public float FallingGravity = 9.8f;

		// --- view ---
		[NxConfig]
		public float BaseEyeHeight = 0.5f;
		public float defaultBaseEyeHeight;
		public float EyeHeight;
		/// <summary>The eye height eases to BaseEyeHeight after a step (else it is set at once).</summary>
		public bool bUpdateEyeHeight;
		/// <summary>The pawn's height at the last eye height update.</summary>
		public float OldY;
		/// <summary>The camera stays at FixedViewLoc/FixedViewRot instead of following the pawn.</summary>
		public bool bFixedView;
		public Vector3 FixedViewLoc;
		public Quaternion FixedViewRot = Quaternion.identity;
		/// <summary>How far above the pawn the third person camera looks (pixels).</summary>
		[NxConfig]
		public float CameraYOffset;

		/// <summary>The behaviour of the pawn's own states (null: the pawn has none).</summary>
		public virtual Type StateMachineBehaviourExClass
		{
			get { return null; }
		}

		/// <summary>The pawn's state machine, when StateMachineBehaviourExClass names one.</summary>
		public NxControllerStateMachine currentState { get; protected set; }

		/// <summary>This device runs the pawn: its controller's, or the authority's when it has none.</summary>
		public virtual bool isMine
		{
			get { return Controller != null ? Controller.isMine : NxHelper.isAuthourity(); }
		}

		// --- life ---
		protected override void OnAwake()
		{
			base.OnAwake();
			AddToPawnList();
			// The pawn holds its inventory from its first moment: the game gives it its items before it
			// begins play.
			CreateInventoryManager();
			EyeHeight = BaseEyeHeight;
			defaultBaseEyeHeight = BaseEyeHeight;
			Type machineType = StateMachineBehaviourExClass;
			if (machineType != null && typeof(NxControllerStateMachine).IsAssignableFrom(machineType))
			{
				currentState = gameObject.GetComponent(machineType) as NxControllerStateMachine;
				if (currentState == null)
					currentState = gameObject.AddComponent(machineType) as NxControllerStateMachine;
				currentState.SetOwner(this);
			}
		}

		/// <summary>
		/// The pawn begins play: a default controller at startup, its animations, and the controller
		/// that spawned it (its owner, when it is one) possesses it.
		/// </summary>
		public override void OnPostBeginPlay()
		{
			base.OnPostBeginPlay();
			OldY = Location.y;
			EyeHeight = BaseEyeHeight;
			bProjTarget = true;
			if (WorldInfo != null && WorldInfo.bStartup && Health > 0 && !bDontPossess)
				SpawnDefaultController();
			InitAnimTree();
			if (!bDontPossess && Controller != null && Controller.Pawn != this)
				Controller.Possess(this, false);
		}

		protected override void OnUpdate(float deltaTime)
		{
			base.OnUpdate(deltaTime);
			UpdateEyeHeight(deltaTime);
		}

		/// <summary>Moves the pawn by its physics (this device's pawn) or follows the replicated one.</summary>
		protected override void OnFixedUpdate(float deltaTime)
		{
			base.OnFixedUpdate(deltaTime);
			if (bDeleteMe)
				return;
			if (isMine)
				performPhysics(deltaTime);
			else
				performSimulatedPhysics(deltaTime);
		}

		void AddToPawnList()
		{
			if (m_bInPawnList)
				return;
			m_bInPawnList = true;
			NextPawn = AllPawns;
			AllPawns = this;
		}

		void RemoveFromPawnList()
		{
			if (!m_bInPawnList)
				return;
			m_bInPawnList = false;
			NxGamePawn previous = null;
			for (NxGamePawn P = AllPawns; P != null; previous = P, P = P.NextPawn)
			{
				if (P != this)
					continue;
				if (previous == null)
					AllPawns = NextPawn;
				else
					previous.NextPawn = NextPawn;
				break;
			}
			NextPawn = null;
		}

		public override void OnPreDestroy()
		{
			DetachFromController(false);
			RemoveFromPawnList();
			DestroyInventoryManager();
			base.OnPreDestroy();
		}

		public override void OnDestroy()
		{
			RemoveFromPawnList();
			DestroyInventoryManager();
			base.OnDestroy();
		}

		void DestroyInventoryManager()
		{
			if (InvManager == null)
				return;
			NxInventoryManager manager = InvManager;
			InvManager = null;
			manager.NxDestroy();
		}

		/// <summary>Lets go of what the pawn holds outside the scene before it goes (the base holds nothing).</summary>
		public virtual void ReleaseResources()
		{
		}

		/// <summary>The match starts (the game info tells the pawn's items itself).</summary>
		public virtual void MatchStarting()
		{
		}

		/// <summary>Sets up the pawn's animations (the base pawn has none).</summary>
		protected virtual void InitAnimTree()
		{
		}

		/// <summary>The pawn appears (bOut false) or leaves (bOut true) by teleport; the base pawn shows no effect.</summary>
		public virtual void PlayTeleportEffect(bool bOut, bool bSound)
		{
		}

		// --- controller ---
		/// <summary>A new pawn of pawnClass at that spot, for the controller (or the pawn alone) of PRI.</summary>
		public static NxGamePawn SpawnDefaultPawnFor(Type pawnClass, NxPlayerReplicationInfo PRI, Vector3 StartSpotLocation, Quaternion StartSpotRotation)
		{
			if (pawnClass == null || !typeof(NxGamePawn).IsAssignableFrom(pawnClass) || pawnClass.IsAbstract)
				return null;
			NxController owner = PRI != null ? PRI.Controller : null;
			NxGamePawn newPawn = NxHelper.SpawnLocal<NxGamePawn>(pawnClass, StartSpotLocation, StartSpotRotation, owner);
			if (newPawn != null)
			{
				newPawn.PlayerReplicationInfo = PRI;
				newPawn.LastStartTime = Time.time;
			}
			return newPawn;
		}

		/// <summary>Makes a controller of ControllerClass for the pawn and lets it possess the pawn.</summary>
		public virtual void SpawnDefaultController()
		{
			if (Controller != null || ControllerClass == null || !typeof(NxController).IsAssignableFrom(ControllerClass))
				return;
			NxController newController = NxHelper.SpawnLocal<NxController>(ControllerClass, Location, Rotation, null);
			if (newController != null)
				newController.Possess(this, false);
		}

		/// <summary>C takes control of the pawn; the pawn shares its replication info.</summary>
		public virtual void PossessedBy(NxController C, bool bVehicleTransition)
		{
			Controller = C;
			if (C != null && C.PlayerReplicationInfo != null)
				PlayerReplicationInfo = C.PlayerReplicationInfo;
			if (C != null)
				Instigator = this;
		}

		/// <summary>The controller let go of the pawn.</summary>
		public virtual void UnPossessed()
		{
			PlayerReplicationInfo = null;
			Controller = null;
		}

		public void DetachFromController()
		{
			DetachFromController(false);
		}

		/// <summary>Tells the controller that its pawn died and lets it go (and destroys it, when asked).</summary>
		public virtual void DetachFromController(bool bDestroyController)
		{
			NxController oldController = Controller;
			if (oldController != null && oldController.Pawn == this)
			{
				oldController.PawnDied(this);
				if (bDestroyController && !oldController.bDeleteMe)
					oldController.NxDestroy();
			}
			Controller = null;
		}

		public bool IsLocallyControlled()
		{
			return Controller != null && Controller.isMine;
		}

		public bool IsInScriptedMove()
		{
			return Controller != null && Controller.IsInScriptedMove();
		}

		/// <summary>The pawn's controller waits off stage.</summary>
		public bool AtOutsideOfWorld()
		{
			return Controller != null && Controller.AtOutsideOfWorld();
		}

		/// <summary>The team of the pawn's replication info, else its controller's.</summary>
		public override NxTeamInfo GetTeam()
		{
			if (PlayerReplicationInfo != null && PlayerReplicationInfo.Team != null)
				return PlayerReplicationInfo.Team;
			return Controller != null ? Controller.GetTeam() : null;
		}

		// --- inventory ---
		/// <summary>Makes the pawn's inventory manager (once) and makes the pawn its owner.</summary>
		public virtual void CreateInventoryManager()
		{
			if (InvManager != null)
				return;
			Type managerClass = InventoryManagerClass;
			if (managerClass == null || !typeof(NxInventoryManager).IsAssignableFrom(managerClass))
				managerClass = typeof(NxInventoryManager);
			InvManager = KActor.CreateInstance(managerClass, this) as NxInventoryManager;
			if (InvManager != null)
				InvManager.SetOwner(this);
		}

		/// <summary>Gives the pawn the items it starts with (the base pawn has none).</summary>
		public virtual void AddDefaultInventory()
		{
		}

		public T CreateInventory<T>(bool bDoNotActivate, NetworkViewID viewID) where T : class, IInventory
		{
			return InvManager != null ? InvManager.CreateInventory<T>(bDoNotActivate, viewID) : null;
		}

		public IInventory CreateInventory(Type NewInventoryItemClass, bool bDoNotActivate, NetworkViewID viewID)
		{
			return InvManager != null ? InvManager.CreateInventory(NewInventoryItemClass, bDoNotActivate, viewID) : null;
		}

		public T CreateInventoryExt<T>(bool bDoNotActivate, NetworkViewID viewID) where T : KInventory
		{
			return InvManager != null ? InvManager.CreateInventoryExt<T>(bDoNotActivate, viewID) : null;
		}

		public KInventory CreateInventoryExt(Type NewInventoryItemClass, bool bDoNotActivate, NetworkViewID viewID)
		{
			return InvManager != null ? InvManager.CreateInventoryExt(NewInventoryItemClass, bDoNotActivate, viewID) : null;
		}

		/// <summary>Throws the item out of the inventory, from where the pawn stands.</summary>
		public virtual void TossInventory(IInventory Inv, Vector3 ForceVelocity)
		{
			if (Inv != null)
				Inv.DropFrom(Location, ForceVelocity);
		}

		/// <summary>
		/// Calls onUpdate every frame with the frame's time at the pawn's time dilation, until
		/// TimedInventoryRemovedFromInvManager stops it (a timed item counts down this way).
		/// </summary>
		public Coroutine UpdateInventory(Action<float> onUpdate)
		{
			if (onUpdate == null || bDeleteMe || !isActiveAndEnabled)
				return null;
			return StartCoroutine(UpdateInventoryRoutine(onUpdate));
		}

		IEnumerator UpdateInventoryRoutine(Action<float> onUpdate)
		{
			while (!bDeleteMe)
			{
				yield return null;
				onUpdate(Time.deltaTime * CustomTimeDilation);
			}
		}

		/// <summary>A timed item left the inventory: its update stops.</summary>
		public void TimedInventoryRemovedFromInvManager(Coroutine updateRoutine)
		{
			if (updateRoutine != null)
				StopCoroutine(updateRoutine);
		}

		/// <summary>The pawn's weapon changed (the weapon tells it when attached).</summary>
		public virtual void WeaponChanged(NxWeapon newWeapon)
		{
			Weapon = newWeapon;
		}

		// --- fire ---
		public virtual void StartFire(byte FireModeNum)
		{
			if (Weapon != null)
				Weapon.StartFire(FireModeNum);
		}

		public virtual void StopFire(byte FireModeNum)
		{
			if (Weapon != null)
				Weapon.StopFire(FireModeNum);
		}

		/// <summary>The weapon fires when the fire button is released.</summary>
		public virtual bool FireOnRelease()
		{
			return Weapon != null && Weapon.FireOnRelease();
		}

		/// <summary>A bot fires: the first fire mode; true when the pawn has a weapon to fire.</summary>
		public virtual bool BotFire(bool bFinished)
		{
			if (Weapon == null)
				return false;
			StartFire(0);
			return true;
		}

		/// <summary>How far the pawn's weapon reaches (0 without a weapon).</summary>
		public virtual float GetWeaponRange()
		{
			return Weapon != null ? Weapon.WeaponRange : 0f;
		}

		public virtual bool CanAttack(NxActor Other)
		{
			return Weapon != null && Other != null && !Other.bDeleteMe && Weapon.CanAttack(Other);
		}

		public virtual bool TooCloseToAttack(NxActor Other)
		{
			return TooCloseToAttack(Other, 0f);
		}

		/// <summary>Other is closer (across) than the two collision radii, widened by fAdjustDistance.</summary>
		public virtual bool TooCloseToAttack(NxActor Other, float fAdjustDistance)
		{
			if (Other == null)
				return false;
			float minDist = Other.GetCollisionRadius() + GetCollisionRadius() + fAdjustDistance;
			return Mathf.Abs(Other.Location.x - Location.x) < minDist;
		}

		// --- facing ---
		/// <summary>Faces left (flipped, a negative x scale) or right.</summary>
		public virtual void SetFlip(bool bFlip)
		{
			Vector3 scale = Scale3D;
			float x = Mathf.Abs(scale.x);
			scale.x = bFlip ? -x : x;
			Scale3D = scale;
		}

		// --- movement ---
		/// <summary>The pawn's top speed now.</summary>
		public virtual float GetPawnSpeed()
		{
			return GroundSpeed * MaxSpeedModifier();
		}

		/// <summary>What the top speed is multiplied by (buffs, slows); 1 for the base pawn.</summary>
		public virtual float MaxSpeedModifier()
		{
			return 1f;
		}

		/// <summary>The physics a possessed pawn moves by.</summary>
		public virtual void SetMovementPhysics()
		{
			PhysicsState = EPhysics.Walking;
		}

		/// <summary>The pawn's physics of this fixed frame, run on the device that owns the pawn.</summary>
		public virtual void performPhysics(float DeltaSeconds)
		{
			if (bDeleteMe)
				return;
			startNewPhysics(DeltaSeconds, 0);
		}

		/// <summary>A pawn run by another device moves on by its replicated velocity.</summary>
		protected virtual void performSimulatedPhysics(float DeltaSeconds)
		{
			if (PhysicsState != EPhysics.None && !MathHelperInternal.IsZero(Velocity))
				Location += Velocity * DeltaSeconds;
		}

		/// <summary>Runs the physics of the pawn's physics state.</summary>
		public virtual void startNewPhysics(float deltaTime, int Iterations)
		{
			if (deltaTime <= 0f)
				return;
			switch (PhysicsState)
			{
				case EPhysics.PHYS_Walking:
					physWalking(deltaTime, Iterations);
					break;
				case EPhysics.PHYS_Falling:
					physFalling(deltaTime, Iterations);
					break;
				case EPhysics.PHYS_Projectile:
					physProjectile(deltaTime, Iterations);
					break;
			}
		}

		/// <summary>Walks on the ground (x, z): velocity towards Acceleration, capped at GetPawnSpeed().</summary>
		public virtual void physWalking(float deltaTime, int Iterations)
		{
			if (Controller == null)
			{
				Acceleration = Vector3.zero;
				Velocity = Vector3.zero;
				bIsWalking = false;
				return;
			}
			Vector3 accelDir = Acceleration;
			accelDir.y = 0f;
			accelDir = MathHelperInternal.IsZero(accelDir) ? Vector3.zero : accelDir.normalized;
			CalcVelocity(ref accelDir, deltaTime, GetPawnSpeed(), 8f, 0, true, 0);
			_Velocity.y = 0f;
			bIsWalking = !MathHelperInternal.IsZero(Velocity);
			if (bIsWalking)
				Location += Velocity * deltaTime;
			bGrounded = true;
		}

		/// <summary>Falls under FallingGravity; lands (walking) when it is back at the height it fell from.</summary>
		protected virtual void physFalling(float deltaTime, int Iterations)
		{
			bGrounded = false;
			Vector3 velocity = Velocity;
			velocity.y -= FallingGravity * deltaTime;
			Velocity = velocity;
			Vector3 newLocation = Location + velocity * deltaTime;
			if (velocity.y < 0f && newLocation.y <= OldY)
			{
				newLocation.y = OldY;
				_Velocity.y = 0f;
				bGrounded = true;
				PhysicsState = EPhysics.PHYS_Walking;
			}
			Location = newLocation;
		}

		/// <summary>Flies straight on by its velocity.</summary>
		protected virtual void physProjectile(float deltaTime, int Iterations)
		{
			Velocity += Acceleration * deltaTime;
			Location += Velocity * deltaTime;
		}

		/// <summary>
		/// The velocity of this step: Acceleration is AccelDir * AccelRate; without input and with
		/// bBrake the pawn slows by Friction, else it steers towards AccelDir; the speed is capped at
		/// MaxSpeed while accelerating.
		/// </summary>
		protected virtual void CalcVelocity(ref Vector3 AccelDir, float DeltaTime, float MaxSpeed, float Friction, int bFluid, bool bBrake, int bBuoyant)
		{
			Acceleration = AccelDir * AccelRate;
			Vector3 velocity = Velocity;
			if (bBrake && MathHelperInternal.IsZero(Acceleration))
			{
				Vector3 oldVelocity = velocity;
				velocity -= velocity * Mathf.Min(1f, 2f * Friction * DeltaTime);
				if (Vector3.Dot(velocity, oldVelocity) <= 0f || velocity.sqrMagnitude < 1e-4f)
					velocity = Vector3.zero;
			}
			else
			{
				velocity -= (velocity - AccelDir * velocity.magnitude) * Mathf.Min(1f, DeltaTime * Friction);
			}
			velocity = velocity * (1f - bFluid * Friction * DeltaTime) + Acceleration * DeltaTime;
			if (!MathHelperInternal.IsZero(Acceleration) && velocity.sqrMagnitude > MaxSpeed * MaxSpeed)
				velocity = velocity.normalized * MaxSpeed;
			Velocity = velocity;
		}

		/// <summary>The pawn is at GoalActor: their collision circles touch.</summary>
		public virtual bool ReachedDestination(NxActor GoalActor)
		{
			if (GoalActor == null)
				return false;
			return ReachedDestination(Location, GoalActor.Location, GoalActor, false);
		}

		/// <summary>At TestPosition the pawn is at Dest (or touches GoalActor when one is given).</summary>
		public virtual bool ReachedDestination(Vector3 TestPosition, Vector3 Dest, NxActor GoalActor, bool bCheckHandle)
		{
			float reach = GetCollisionRadius();
			if (GoalActor != null)
			{
				Dest = GoalActor.Location;
				reach += GoalActor.GetCollisionRadius();
			}
			Vector3 delta = Dest - TestPosition;
			delta.y = 0f;
			return delta.sqrMagnitude <= Mathf.Max(reach * reach, 1e-4f);
		}

		// --- view ---
		/// <summary>Eases EyeHeight back to BaseEyeHeight after the pawn stepped up or down.</summary>
		public virtual void UpdateEyeHeight(float deltaTime)
		{
			if (!bUpdateEyeHeight)
			{
				EyeHeight = BaseEyeHeight;
				OldY = Location.y;
				return;
			}
			float step = Location.y - OldY;
			OldY = Location.y;
			EyeHeight -= step;
			EyeHeight = Mathf.Lerp(EyeHeight, BaseEyeHeight, Mathf.Clamp01(deltaTime * 10f));
		}

		/// <summary>The camera that views the pawn: at the fixed view, else following the pawn.</summary>
		public override bool CalcCamera(float fDeltaTime, ref Vector3 out_CamLoc, ref Quaternion out_CamRot, ref float out_FOV)
		{
			if (bFixedView)
			{
				out_CamLoc = FixedViewLoc;
				out_CamRot = FixedViewRot;
				return true;
			}
			return CalcThirdPersonCam(fDeltaTime, ref out_CamLoc, ref out_CamRot, ref out_FOV);
		}

		/// <summary>The camera eases towards the pawn (CameraYOffset above it), keeping its depth and rotation.</summary>
		public virtual bool CalcThirdPersonCam(float fDeltaTime, ref Vector3 out_CamLoc, ref Quaternion out_CamRot, ref float out_FOV)
		{
			float t = Mathf.Clamp01(fDeltaTime * 5f);
			out_CamLoc.x = Mathf.Lerp(out_CamLoc.x, Location.x, t);
			out_CamLoc.y = Mathf.Lerp(out_CamLoc.y, Location.y + EyeHeight + CameraYOffset, t);
			return true;
		}

		public bool CheckOutOfCamera()
		{
			return CheckOutOfCamera(true);
		}

		/// <summary>
		/// The pawn is outside the local player's view (the main camera's box); with bUseCollision a
		/// pawn whose collision still reaches into the view counts as seen.
		/// </summary>
		public virtual bool CheckOutOfCamera(bool bUseCollision)
		{
			Camera camera = null;
			for (NxPlayerController PC = NxPlayerController.AllPlayerControllers; PC != null && camera == null; PC = PC.NextPC)
			{
				if (PC.isLocalPlayerController())
					camera = PC.PlayerCamera;
			}
			if (camera == null)
				camera = Camera.main;
			if (camera == null)
				return false;
			Vector3 cameraLocation = camera.transform.position;
			float halfHeight = camera.orthographic ? camera.orthographicSize : Mathf.Abs(Location.z - cameraLocation.z) * (float)Math.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfWidth = halfHeight * camera.aspect;
			float marginX = bUseCollision ? GetCollisionRadius() : 0f;
			float bottomMargin = bUseCollision ? GetCollisionHeight() : 0f;
			float dx = Location.x - cameraLocation.x;
			float dy = Location.y - cameraLocation.y;
			if (Mathf.Abs(dx) > halfWidth + marginX)
				return true;
			return dy > halfHeight || dy < -halfHeight - bottomMargin;
		}

		/// <summary>Draws the pawn's overlay (gauge, indicator) on a player's HUD; the base pawn draws none.</summary>
		public virtual void DrawRenderOverlay(NxPlayerController PC, Telnolor.Core.NxHUD H, Vector3 CameraPosition, Vector3 CameraDir)
		{
		}

		// --- body ---
		/// <summary>Shows or hides the pawn's body (the renderers under PawnMesh, else under the pawn).</summary>
		public void Visible(bool bNewVisible)
		{
			bVisible = bNewVisible;
			Transform body = PawnMesh != null ? PawnMesh : cachedTransform;
			Component[] renderers = body.GetComponentsInChildren(typeof(Renderer), true);
			for (int i = 0; i < renderers.Length; ++i)
			{
				Renderer renderer = renderers[i] as Renderer;
				if (renderer != null)
					renderer.enabled = bNewVisible;
			}
		}

		public virtual void HidePawnMesh()
		{
			Visible(false);
		}

		public virtual void ShowPawnMesh()
		{
			Visible(true);
		}

		public virtual Vector3 PawnMeshLocalPosition()
		{
			return PawnMesh != null ? PawnMesh.localPosition : Vector3.zero;
		}

		// --- sockets: named transforms under the pawn's body ---
		Transform SocketRoot
		{
			get { return PawnMesh != null ? PawnMesh : cachedTransform; }
		}

		public Transform FindSocket(string InSocketName)
		{
			if (string.IsNullOrEmpty(InSocketName))
				return null;
			return FindObjectByNameBFS(SocketRoot, InSocketName);
		}

		public virtual bool HasSocketByName(string InSocketName)
		{
			return FindSocket(InSocketName) != null;
		}

		public virtual bool GetSocketWorldLocation(string InSocketName, ref Vector3 OutLocation)
		{
			Transform socket = FindSocket(InSocketName);
			if (socket == null)
				return false;
			OutLocation = socket.position;
			return true;
		}

		public virtual bool GetSocketWorldLocationAndRotation(string InSocketName, ref Vector3 OutLocation, ref Quaternion OutRotation)
		{
			Transform socket = FindSocket(InSocketName);
			if (socket == null)
				return false;
			OutLocation = socket.position;
			OutRotation = socket.rotation;
			return true;
		}

		/// <summary>A bone of the base pawn's body is a transform of that name.</summary>
		public virtual bool GetBoneWorldLocationAndRotation(string InBoneName, ref Vector3 OutLocation, ref Quaternion OutRotation)
		{
			return GetSocketWorldLocationAndRotation(InBoneName, ref OutLocation, ref OutRotation);
		}

		/// <summary>The first socket whose name starts with InSocketPrefix.</summary>
		public virtual bool GetSocketWorldLocationAndRotationByPrefix(string InSocketPrefix, ref Vector3 OutLocation, ref Quaternion OutRotation)
		{
			List<string> names = GetSocketNameListByPrefix(InSocketPrefix);
			if (names == null || names.Count == 0)
				return false;
			return GetSocketWorldLocationAndRotation(names[0], ref OutLocation, ref OutRotation);
		}

		public virtual string[] GetSocketNameByPrefix(string prefix)
		{
			List<string> names = GetSocketNameListByPrefix(prefix);
			return names != null ? names.ToArray() : null;
		}

		/// <summary>The names of the transforms under the body that start with prefix, nearest first.</summary>
		public virtual List<string> GetSocketNameListByPrefix(string prefix)
		{
			if (string.IsNullOrEmpty(prefix))
				return null;
			var names = new List<string>();
			var open = new Queue<Transform>();
			open.Enqueue(SocketRoot);
			while (open.Count > 0)
			{
				Transform node = open.Dequeue();
				if (node.name.StartsWith(prefix, StringComparison.Ordinal) && !names.Contains(node.name))
					names.Add(node.name);
				for (int i = 0; i < node.childCount; ++i)
					open.Enqueue(node.GetChild(i));
			}
			return names;
		}

		// --- damage and death ---
		/// <summary>
		/// Unreal's pawn damage: the game reduces it, AdjustDamage changes it, health drops, the
		/// controller is told, and at no health the pawn dies.
		/// </summary>
		public override void TakeDamage(int DamageAmount, NxController InstigatedBy, Vector3 HitLocation, Vector3 Momentum, string damageType, NxActor DamageCauser, ref NxHitInfo HitInfo)
		{
			if (bDeleteMe || Health <= 0 || bPlayDeath)
				return;
			if (string.IsNullOrEmpty(damageType))
				damageType = typeof(Telnolor.Engine.Game.NxDamageType).Name;
			int damage = Mathf.Max(0, DamageAmount);
			NxGameInfo game = WorldInfo != null ? WorldInfo.GameInfo : null;
			if (game != null)
				game.ReduceDamage(ref damage, this, InstigatedBy, HitLocation, ref Momentum, damageType, DamageCauser);
			if (damage > 0)
				AdjustDamage(ref damage, ref Momentum, InstigatedBy, HitLocation, damageType, ref HitInfo, DamageCauser);
			Health -= damage;
			if (InstigatedBy != null && InstigatedBy != Controller)
				LastHitBy = InstigatedBy;
			NotifyTakeHit(InstigatedBy, HitLocation, damage, damageType, Momentum);
			if (Health <= 0)
				Died(InstigatedBy, damageType, HitLocation);
			else if (!MathHelperInternal.IsZero(Momentum) && PhysicsState == EPhysics.PHYS_Walking)
				Velocity += Momentum;
		}

		/// <summary>Changes the damage the pawn is about to take (the base pawn keeps it).</summary>
		protected virtual void AdjustDamage(ref int InDamage, ref Vector3 Momentum, NxController InstigatedBy, Vector3 HitLocation, string DamageType, ref NxHitInfo HitInfo, NxActor DamageCauser)
		{
		}

		public virtual void NotifyTakeHit(NxController InstigatedBy, Vector3 HitLocation, int Damage, string damageType, Vector3 Momentum)
		{
			if (Controller != null)
				Controller.NotifyTakeHit(InstigatedBy, HitLocation, Damage, damageType, Momentum);
		}

		public virtual void NotifyCriticalHit(NxController InstigatedBy, Vector3 HitLocation, int Damage, string damageType, Vector3 Momentum)
		{
			if (Controller != null)
				Controller.NotifyCriticalHit(InstigatedBy, HitLocation, Damage, damageType, Momentum);
		}

		public virtual void NotifyEvadeHit(NxController InstigatedBy, Vector3 HitLocation, string damageType)
		{
			if (Controller != null)
				Controller.NotifyEvadeHit(InstigatedBy, HitLocation, damageType);
		}

		/// <summary>The pawn kills itself.</summary>
		public virtual void Suicide()
		{
			Died(Controller, SuicidedDamageType, Location);
		}

		/// <summary>
		/// The pawn dies (unless the game prevents it): the killer (or, for the world's damage, the
		/// last hitter) is credited, the game is told, the items are dropped and it plays its death.
		/// False when it did not die.
		/// </summary>
		protected virtual bool Died(NxController Killer, string damageType, Vector3 HitLocation)
		{
			NxGameInfo game = WorldInfo != null ? WorldInfo.GameInfo : null;
			if (bDeleteMe || game == null)
				return false;
			if (string.IsNullOrEmpty(damageType))
				damageType = typeof(Telnolor.Engine.Game.NxDamageType).Name;
			if (WorldInfo.GetDamageTypeValue<bool>(damageType, "bCausedByWorld") && (Killer == null || Killer == Controller) && LastHitBy != null)
				Killer = LastHitBy;
			if (Killer != null)
				LastHitBy = Killer;
			if (game.PreventDeath(this, Killer, damageType, HitLocation))
			{
				Health = Mathf.Max(Health, 1);
				return false;
			}
			Health = Mathf.Min(0, Health);
			if (Weapon != null)
				Weapon.HolderDied();
			game.Killed(Killer, Controller != null ? Controller : Owner as NxController, this, damageType);
			if (InvManager != null)
				InvManager.OwnerDied();
			PlayDying(damageType, HitLocation);
			return true;
		}

		/// <summary>The pawn plays its death: it stops, lets its controller go and is gone after a second.</summary>
		protected virtual void PlayDying(string damageTypeName, Vector3 HitLoc)
		{
			if (bPlayDeath)
				return;
			bPlayDeath = true;
			Acceleration = Vector3.zero;
			Velocity = Vector3.zero;
			PhysicsState = EPhysics.None;
			bProjTarget = false;
			Weapon = null;
			if (Controller != null)
				DetachFromController(false);
			LifeSpan = 1f;
		}
	}
}
