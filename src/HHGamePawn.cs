/*
 * Runs one combat character in a side-view game whose visuals come from a pooled Spine skeleton.
 * Stats are read from its replication info (myPRI) and scaled by local multipliers that
 * inventories change; movement, facing, collision and hit effects are computed here. Actions run
 * as special moves stored in an array indexed by ESpecialMove: DoSpecialMove ends the current move
 * and then starts, queues or drops the new one, and each frame OnUpdate and OnFixedUpdate tick the
 * active move or fall back to Stand/Move loops and apply root motion that can push enemies aside.
 * Incoming damage passes through TakeDamage, GameInfo.ReduceDamage and AdjustDamage, and ends in
 * Died or in a knockdown, knockback or hit-reaction move. PossessedBy caches the controller and
 * replication info before LoadFamilyInfo binds the skeleton and sizes collision, and
 * OnPostBeginPlay calls InitAnimTree, whose skill moves appear only if an inventory manager
 * already exists at that point.
 */
using UnityEngine;
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using Spine;
using Newtonsoft.Json;
using Telnolor.Helper;
using Telnolor.Core;
using Telnolor.Pool;
using Telnolor.Engine;
using Telnolor.Engine.Inventory;
using Telnolor.Engine.Controller;
using Telnolor.Engine.Effects;
using Telnolor.Engine.Game;
using Telnolor.Network;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.HUD;
using Telnolor.HiddenHeart.GameHUD.Backend;
using Telnolor.HiddenHeart.Level;
using Telnolor.HiddenHeart.Pool;
using SpineExtends = Telnolor.HiddenHeart.SpineExtends;

namespace Telnolor.HiddenHeart{
	
	/// <summary>
	/// Implements ISpineAnimNotify so animation events raised by the bound skeleton reach the
	/// AnimNotify_* methods below. Most of those methods forward the event to whichever special
	/// move is current.
	/// </summary>
	public class HHGamePawn: NxGamePawn, SpineExtends.ISpineAnimNotify{
		
		[System.NonSerialized]
		[HideInInspector]
		public       int          DefaultPlayerLevel          = 0; //just only Used to NPC
		/// <summary>
		/// TakeDamage multiplies physical and magical damage by this value and then divides by the
		/// matching defense. For example, 40 damage against defense 10 gives (int)(40 * 7.5 / 10) =
		/// 30; against defense 0 the divisor becomes 1, giving 300.
		/// </summary>
		protected    const float damageCoefficient    = 7.5f;
		
		/// <summary>
		/// Backing field for bBurrowed. It is written only through the property, so the collision
		/// height scaling there stays paired.
		/// </summary>
		private  bool 					_bBurrowed;
		
		[Description("set true when immune Stun.")]
		private  bool					_bImmuneStun;
		[Description("set true when ignores damage.")]
		private  bool					_bIsInvulnerable;
		[Description("set true when immune Debuff.")]
		private  bool					_bIsImmuneDebuff;
		/// <summary>
		/// Any value other than eCanNotBeUsed_None makes CanDoSpecialSkillMove and
		/// SimpleCanDoSpecialSkillMove refuse.
		/// </summary>
		[Description("Skill can not be used.")]
		private	 CommonConstant.ECanNotBeUsedSkillType _bCanNotBeUsedSkill;
		
		// PowerUp/Down, Modifiers, TimedInventory
		[Description("Whenever an attack to regain health.")]
		private  float 					_AbsorbHealthRate;
		
		/// <summary>
		/// JsonProperty makes Newtonsoft serialize this private field. The value is exposed through
		/// bCanIgnoreDefence.
		/// </summary>
		[JsonProperty]
		[Description("When you damage, ignores defense power of other.")]
		private  bool					_bCanIgnoreDefense;
		
		[Description("AttackPower Multiplier")]
		private	float					_AttackPowerRateMultiplier  = 1f; 
		
		[Description("Physic DefensePower Multiplier.")]
		private	float					_PhysicDefensePowerRateMultiplier	= 1f;
		
		[Description("Magic DefensePower Multiplier.")]
		private	float					_MagicDefensePowerRateMultiplier	= 1f;
		
		[Description("Base damage multiplier.")]
		private  float					_DamageScaling				= 1f;
		
		[Description("Base attack speed rate multiplier")]
		private  float					_FireRateMultiplier	   		= 1f;
		
		[Description("Movement speed rate multiplier")]
		private  float 					_SpeedRateMultiplier	 	= 1f;
		
		[Description("Accuracy when determining damage")]
		private	float					_AdjustAccuracyRate;
		
		[Description("Evasion when determining damage.")]
		private	float					_AdjustEvasionRate;
		
		[Description("Adjust Critical Rate")]
		private	float					_AdjustCriticalRate;
		
		//CanAIAttackFlags
		private  CommonConstant.EAIAttackFlag	_CanAIAttackFlags;
		
		#region My Cached references
		/// <summary>
		/// Filled lazily by myInvManager from InvManager. It is cleared on death so the next read
		/// casts again.
		/// </summary>
		private HHInventoryManager          _myInvManager;
		/// <summary>
		/// Assigned in PossessedBy and cleared in UnPossessed. Most stat properties fall back to
		/// zero or defaults while it is null.
		/// </summary>
		private HHPlayerReplicationInfo     _myPRI;
		
		[HideInInspector]
		public  Vector3                     OldLocation                         = Vector3.zero;
		
		/// <summary>
		/// Remaining timed freeze. It is counted down by UpdateFreeze, and Freeze(float) can stack
		/// it.
		/// </summary>
		private float                       FreezeTimer;
		/// <summary>
		/// Set by both Freeze overloads. The untimed Freeze leaves FreezeTimer at 0, so only an
		/// explicit Unfreeze clears it.
		/// </summary>
		private bool                        bFreezed;
		
		/// <summary>
		/// Shadow taken from the bound Spine asset by CreateShadow. ToggleBlobShadow switches it on
		/// and off.
		/// </summary>
		protected HHBlobShadow              BlobShadowObject;
		#endregion

		#region Body&Flash Material Color Variables
		
		/// <summary>
		/// Last visibility given to ToggleBlobShadow, so repeated calls with the same value do
		/// nothing.
		/// </summary>
		protected bool bDrawBlobShadow               = true;

		/// <summary>
		/// Color last pushed to the skeleton overlay. UpdateBodyMaterialColor pushes again only
		/// when it differs from BodyMatColor.
		/// </summary>
		Color CurrentBodyMatColor 		= Color.white;

		/// <summary>
		/// Color the overlay returns to when a timed body color expires or is cleared.
		/// </summary>
		[Telnolor.Helper.NxConfig]
		protected Color DefaultBodyMatColor = Color.white;

		/// <summary>
		/// Target overlay color for the current timed effect. It falls back to DefaultBodyMatColor
		/// once the duration runs out.
		/// </summary>
		Color BodyMatColor 				= Color.white;
		
		/// <summary>
		/// Flash tint chosen when a new flash starts. Later updates only change the flash scale.
		/// </summary>
		Color CurrentFlashColor 		= Color.white;
		
		#endregion

		#region Cached pawn socket names

		//Hitpoint
		private  Transform[]				_HitPointSockets;
		/// <summary>
		/// Filled together with _HitPointSockets on the first read of HitPointSockets.
		/// HitPointSocket reads that property first, so the length is set before it is used.
		/// </summary>
		private	 int						HitPointSocketsLength;
		
		#endregion
		
		#region Pawn move status
		/// <summary>
		/// Each value indexes the SpecialMoves array, and SM_MAX is that array's length. CreateSM
		/// rejects SM_None and SM_MAX, so slot 0 stays null, which lets the null checks on
		/// SpecialMoves[(int)SpecialMove] also cover the idle case. SM_Skill01 to SM_Skill10 are
		/// consecutive slots that InitAnimTree fills in skill inventory order.
		/// </summary>
		public enum ESpecialMove {
			SM_None,
			SM_DeathAnim,
			
			SM_Attack,
			SM_HitReaction,
			SM_FullBodyHitReaction,
			SM_Knockback,
			SM_Knockdown,
			SM_RecoverFromKnockdown,
			SM_Stunned,
			
			SM_Enterance,
			SM_Exit,
			
			SM_Roar,
			SM_WonTheMatch,
			
			SM_Burrow,
			SM_Unburrow,
			
			SM_RushAttack,
			SM_Bombard,
			SM_BreathOfDragon,
			
			SM_PlayCustomAnimation,
			
			SM_Resurrection,
			SM_SelfDestruct,
			
			SM_Skill01,
			SM_Skill02,
			SM_Skill03,
			SM_Skill04,
			SM_Skill05,
			SM_Skill06,
			SM_Skill07,
			SM_Skill08,
			SM_Skill09,
			SM_Skill10,
			
			SM_MAX,
		}
		
		/// <summary>
		/// Active move, or SM_None when idle. Many properties and notifications index SpecialMoves
		/// with it, so it must be changed only through DoSpecialMove.
		/// </summary>
		[HideInInspector]
		public ESpecialMove SpecialMove;
		
		/// <summary>
		/// Move that was active before the latest assignment, recorded by SpecialMoveAssigned
		/// together with PreviousSpecialMoveTime.
		/// </summary>
		[HideInInspector]
		public ESpecialMove PreviousSpecialMove;
		
		/// <summary>
		/// Registry entry pairing a move slot with its class. CanDoSpecialMove and FindSpecialMove
		/// read it, and VerifySMHasBeenInstanced uses it to rebuild a missing instance.
		/// </summary>
		[Serializable]
		public struct SpecialMoveStruct {
			public ESpecialMove SpecialMove;
			public string		SpecialMoveClassName;
			
			private	System.Type _SpecialMoveClasstype;
			/// <summary>
			/// Resolves the class from SpecialMoveClassName on first read and caches it. Entries
			/// created in this class set the type directly. Reading through a List indexer returns
			/// a copy of the struct, so a type cached during such a read is not written back to the
			/// list.
			/// </summary>
			public System.Type	SpecialMoveClasstype
			{
				get {
					if (_SpecialMoveClasstype == null)
						_SpecialMoveClasstype = SpecialMoveClassName.GetTypeClass();
					return _SpecialMoveClasstype;
				}
				set { _SpecialMoveClasstype = value; }
			}
		}
		
		[Serializable]
		public struct SMStruct {
			public ESpecialMove SpecialMove;
			public HHGamePawn	InteractionPawn;
			public int			Flags;
		}
		
		/// <summary>
		/// Move waiting to run after the current one. SM_None in its SpecialMove field means
		/// nothing is pending; DoSpecialMove fills and clears it.
		/// </summary>
		protected SMStruct		PendingSpecialMoveStruct;
		
		/// <summary>
		/// Registry of every move this pawn can do. Order matters only for FindSpecialMove(Type),
		/// which returns the first match.
		/// </summary>
		public	List<SpecialMoveStruct>  PawnSpecialMoves = new List<SpecialMoveStruct>();
		
		/// <summary>
		/// True only while DoSpecialMove is calling SpecialMoveEnded. Requests arriving in that
		/// window are stored as pending instead of run, and IsDoingSpecialMove/IsDoingASpecialMove
		/// report false.
		/// </summary>
		protected	bool		bEndingSpecialMove = false;
		/// <summary>
		/// True while DoSpecialMove replays the pending move. This skips the override/chain gate
		/// and skips ending the previous move a second time.
		/// </summary>
		protected	bool		bIsPendingMove     = false;
		
		/// <summary>
		/// One instance per ESpecialMove value, filled by CreateSM, InitAnimTree and
		/// VerifySMHasBeenInstanced.
		/// </summary>
		protected	HHSpecialMove[]	SpecialMoves = new HHSpecialMove[(int)ESpecialMove.SM_MAX];
		
		#region Special Ability
		
		/// <summary>
		/// Set by AdjustDamage when the crit roll passes. TakeDamage and PlayTakeHitEffects read it
		/// for the same hit to pick notifications and the critical impact effect.
		/// </summary>
		protected	bool		bTakenCriticalHit = false;
		/// <summary>
		/// True when AbsorbDamage actually lowered the damage. The value is passed to the LocalPC
		/// hit notifications.
		/// </summary>
		protected	bool		bDamageAbsorbRateWhenDuringSkill = false;
		
		#endregion
		
		#endregion
		
		#region hide
		/// <summary>
		/// Avoidance agent supplied by the bound Spine asset. While it is null, SimpleMove returns
		/// the desired movement unchanged and the radius properties use game-wide defaults.
		/// </summary>
		protected HHLocalAvoidance LocalAvoidanceAgent;
		#endregion
		
		#region Pawn Animatiom Notification (From SpinePawnAnimComponent)
		/// <summary>
		/// Time of the last special move assignment, written by SpecialMoveAssigned.
		/// </summary>
		protected	float PreviousSpecialMoveTime = -1f;
		#endregion
		
		#region Setter/Getter Fields
		
		/// <summary>
		/// Set by SetCharacterClassFromInfo and cleared by ReleaseResources. Animation, socket and
		/// bone helpers return 0, null or false while it is null.
		/// </summary>
		public SpineExtends.HHSkeletonAnimation 	spineAnimation { get; protected set; }
		public SpineExtends.HHCharacterAsset		spineCharacterAsset { get; protected set; }
		
		/// <summary>
		/// Copied from the asset's MeshScale. It scales collision size, avoidance radius and
		/// WeaponRange.
		/// </summary>
		private UnityEngine.Vector2 				_DefaultMeshScale = UnityEngine.Vector2.one;
		public	UnityEngine.Vector2  					DefaultMeshScale
		{
			get { return _DefaultMeshScale; }
			set { _DefaultMeshScale = value; }
		}
		
		public UnityEngine.Vector2				DefaultMeshOffset { get; protected set;}
		
		/// <summary>
		/// Lets the avoidance agent reshape a requested displacement so the pawn steers around
		/// neighbours. Root motion and knockback both pass through it.
		/// </summary>
		public Vector3 SimpleMove(Vector3 desiredMovement)
		{
			if (LocalAvoidanceAgent != null)
			{
				return LocalAvoidanceAgent.SimpleMove(desiredMovement);
			}
			return desiredMovement;
		}
		
		
		
		/// <summary>
		/// Current avoidance radius, or HHTeamGame.LocalAvoidanceRadius when no agent is bound.
		/// </summary>
		public float LocalAvoidanceRadius
		{
			get
			{
				if (LocalAvoidanceAgent != null)
				{
					return LocalAvoidanceAgent.radius;
				}
				return HHTeamGame.LocalAvoidanceRadius;
			}
		}
		
		
		public float LocalAvoidanceOriginRadius
		{
			get
			{
				if (LocalAvoidanceAgent != null)
				{
					return LocalAvoidanceAgent.oringRadius;
				}
				return HHTeamGame.LocalAvoidanceRadius;
			}
		}
		
		
		/// <summary>
		/// Without an agent, same-team pawns are not ignored.
		/// </summary>
		public bool LocalAvoidanceIgnoreSameTeam
		{
			get
			{
				if (LocalAvoidanceAgent != null)
				{
					return LocalAvoidanceAgent.bIgnoreSameTeam;
				}
				return false;
			}
		}
		
		// bIgnoreLocaclAvoidance
		public bool bIgnoreLocaclAvoidance {
			// Maps onto the agent's bDeleteMe flag. SetCharacterClassFromInfo sets it to true when
			// binding, and PlayDying and selfDestructed set it again. Without an agent it reads
			// false and writes are dropped.
			get {
				if (LocalAvoidanceAgent != null)
				{
					return LocalAvoidanceAgent.bDeleteMe;
				}
				return false;
			}
			set {
				if (LocalAvoidanceAgent != null)
					LocalAvoidanceAgent.bDeleteMe = value;
			}
		}
		
		/// <summary>
		/// Copies the pawn's horizontal velocity (x and z) into the agent and zeroes y, so the
		/// agent only sees ground-plane motion.
		/// </summary>
		public void UpdateLocalAvoidanceAgentVelocity()
		{
			if (LocalAvoidanceAgent != null)
			{
				var velocity = LocalAvoidanceAgent.velocity;
				velocity.Set(Velocity.x, 0f, Velocity.z);
				LocalAvoidanceAgent.velocity = velocity;
			}
		}
		
		#endregion

		/// <summary>
		/// Changing the state rescales collision height: quartered when burrowing, multiplied by 4
		/// when surfacing. Only a real change rescales, so setting the same value twice does not
		/// compound; for example, height 2 goes to 0.5 and back to 2.
		/// </summary>
		public bool					        bBurrowed
		{
			get { return _bBurrowed;}
			set {
				if (_bBurrowed != value)
				{
					_bBurrowed = value;
					if (_bBurrowed)	{ collisionCylinder.CollisionHeight *= 0.25f; }
					else			{ collisionCylinder.CollisionHeight *= 4f;    }
				}
			}
		}
		
		/// <summary>
		/// This and the burrow flags and animation names below are copied from family info in
		/// SetCharacterClassFromInfo. OnUpdate uses them to choose loops while burrowed.
		/// </summary>
		public  bool				CanBurrow {get;set;}
		
		public  bool				HasBurrowedAttack {get;set;}
		
		public	bool				HasBurrowedMove {get;set;}

		public	string				BurrowedMoveAnim {get;set;}
		
		public  bool				HasBurrowAnim {get;set;}
		
		public	string				BurrowAnim {get;set;}
		
		public  bool				HasBurrowedAnim {get;set;}
		
		public	string				BurrowedAnim {get;set;}
		
		public  bool				HasUnburrowAnim {get;set;}
		
		public	string				UnburrowAnim {get;set;}
		
		public  bool				HasUnburrowedAnim {get;set;}
		
		public	string				UnburrowedAnim {get;set;}
		
		/// <summary>
		/// When true, SetDirection and ChangeDirection return at once, and the attack range checks
		/// add a facing test against PeripheralVision.
		/// </summary>
		public bool	bLockDirection	{get;set;}
		
		/// <summary>
		/// Raw stun flag. IsStunned also requires Health &gt; 0, so a dead pawn never reports as
		/// stunned.
		/// </summary>
		public bool	bStunned		{get;set;}
		/// <summary>
		/// True if the pawn's own flag or the current special move grants stun immunity.
		/// </summary>
		public bool	bImmuneStun
		{
			get {return _bImmuneStun || SpecialMoves[(int)SpecialMove] != null && SpecialMoves[(int)SpecialMove].bImmuneStun;}
			set {_bImmuneStun = value;}
		}

		/// <summary>
		/// Invulnerable while the own flag is set, during spawn protection, when outside the world,
		/// or while the current move grants it.
		/// </summary>
		public virtual bool	bIsInvulnerable {
			get { return _bIsInvulnerable || bSpawnProtection || AtOutsideOfWorld() || SpecialMoves[(int)SpecialMove] != null && SpecialMoves[(int)SpecialMove].bIsInvulnerable; }
			set { _bIsInvulnerable = value; }
		}
		
		/// <summary>
		/// Debuff immunity also comes from the current move's bImmunePowerDown.
		/// CreateTimedInventory reads it to refuse powerdown inventories.
		/// </summary>
		public bool bIsImmuneDebuff {
			get { return _bIsImmuneDebuff || SpecialMoves[(int)SpecialMove] != null && SpecialMoves[(int)SpecialMove].bImmunePowerDown; }
			set {_bIsImmuneDebuff = value;}
		}

		/// <summary>
		/// Burrowed or stunned pawns cannot be knocked down, and neither can pawns whose current
		/// move is immune.
		/// </summary>
		public virtual bool bImmuneKnockdown
		{
			get	{
				return bBurrowed || IsStunned()
						|| SpecialMoves[(int)SpecialMove] != null && SpecialMoves[(int)SpecialMove].bImmuneKnockdown;
			}
		}
		/// <summary>
		/// Uses CanBurrow, the capability, not bBurrowed, so a pawn able to burrow is immune to
		/// knockback even above ground.
		/// </summary>
		public virtual bool	bImmuneKnockback
		{
			get	{
				return CanBurrow || IsStunned()
						|| SpecialMoves[(int)SpecialMove] != null && SpecialMoves[(int)SpecialMove].bImmuneKnockback;
			}
		}

		public CommonConstant.ECanNotBeUsedSkillType	bCanNotBeUsedSkill {
			get {return _bCanNotBeUsedSkill;}
			set {_bCanNotBeUsedSkill = value;}
		}

		public float		AbsorbHealthRate {
			get {return _AbsorbHealthRate;}
			set {_AbsorbHealthRate = value;}
		}
		
		/// <summary>
		/// Heal-on-hit fraction used by AdjustDamage: myPRI's rate plus the pawn-local rate, or
		/// only the local rate without replication info.
		/// </summary>
		public float		TotalAbsorbHealthRate {
			get {
				if (null != myPRI) {return myPRI.AbsorbHealthRate + AbsorbHealthRate;}
				else {return AbsorbHealthRate;}
			}
		}
	
		public bool			bCanIgnoreDefence
		{
			get {return _bCanIgnoreDefense;}
			set {_bCanIgnoreDefense = value;}
		}
		
		public float		AttackPowerRateMultiplier{
			get {return _AttackPowerRateMultiplier;}
			set {_AttackPowerRateMultiplier = value;}
		}
		
		public float		PhysicDefensePowerRateMultiplier{
			get {return _PhysicDefensePowerRateMultiplier;}
			set {_PhysicDefensePowerRateMultiplier = value;}
		}
		
		public float		MagicDefensePowerRateMultiplier
		{
			get {return _MagicDefensePowerRateMultiplier;}
			set {_MagicDefensePowerRateMultiplier = value;}
		}
		
		public float		DamageScaling{
			get {return _DamageScaling;}
			set {_DamageScaling = value;}
		}
		
		/// <summary>
		/// Truncates to three decimals on change; for example, 1.23456 becomes (int)1234.56 / 1000
		/// = 1.234. Because (int) truncates toward zero, negative inputs round up in value.
		/// </summary>
		public float		FireRateMultiplier{
			get {return _FireRateMultiplier;}
			set {if (_FireRateMultiplier != value) {_FireRateMultiplier = (int)(value * 1000)/(float)1000;}}
		}
		
		/// <summary>
		/// Same three-decimal truncation as FireRateMultiplier. Assigning an equal value is
		/// skipped.
		/// </summary>
		public float		SpeedRateMultiplier{
			get {return _SpeedRateMultiplier;}
			set {if (_SpeedRateMultiplier != value) {_SpeedRateMultiplier = (int)(value * 1000)/(float)1000;}}
		}
		
		public float		AdjustAccuracyRate{
			get {return _AdjustAccuracyRate;}
			set {_AdjustAccuracyRate = value;}
		}
		
		public float		AdjustEvasionRate{
			get {return _AdjustEvasionRate;}
			set {_AdjustEvasionRate = value;}
		}
		
		public float		AdjustCriticalRate{
			get {return _AdjustCriticalRate;}
			set {_AdjustCriticalRate = value;}
		}
		
		public CommonConstant.EAIAttackFlag		CanAIAttackFlags{
			get {return _CanAIAttackFlags;}
			set {_CanAIAttackFlags = value;}
		}
		
		/// <summary>
		/// True only when no AI attack flag is set.
		/// </summary>
		public bool 				ToggleAIAttack{get{return _CanAIAttackFlags == CommonConstant.EAIAttackFlag.EAIAttackFlag_None;}}
		
		/// <summary>
		/// Sign of x holds the facing; the direction methods flip it. OnFixedUpdate multiplies it
		/// by the level's depth scale factor to get the displayed scale.
		/// </summary>
		private Vector3 _originScale3D = Vector3.one;
		public Vector3				originScale3D{
			get {return _originScale3D;}
			set {_originScale3D = value;}
		}
		
		/// <summary>
		/// Subclasses may return a different death move class; InitAnimTree registers whatever this
		/// returns in the SM_DeathAnim slot.
		/// </summary>
		protected virtual Type		SM_DeathAnimClass { get { return typeof(HSM_Death); } }
		
		protected virtual Type		SM_HitReactionAnimClass { get { return typeof(HSM_HitReaction); } }
		
		// Pawn, Inventory Manager
		public HHInventoryManager	myInvManager{
			// Casts InvManager on first use. If the manager is not an HHInventoryManager, null is
			// returned and the cast is retried on the next read.
			get {
				if (_myInvManager != null) {return _myInvManager;}
				else {
					_myInvManager = InvManager as HHInventoryManager;
					return _myInvManager;
				}
			}
			protected set {_myInvManager = value;}
		}
		
		// Pawn, Replication Info
		public HHPlayerReplicationInfo	myPRI{
			// Tries the pawn's own replication info first, then the controller's. A null result is
			// not cached, so later reads try again.
			get {
				if (null == _myPRI) {_myPRI = PlayerReplicationInfo as HHPlayerReplicationInfo;}
				if (null == _myPRI && null != Controller) {_myPRI = Controller.PlayerReplicationInfo as HHPlayerReplicationInfo;}
				return _myPRI;
			}
			set{_myPRI = value;}
		}
		
		/// <summary>
		/// Without replication info this returns slot 0, CID 0 and grade 0, and GetPlayerLevel
		/// returns level 1.
		/// </summary>
		public virtual byte	GetSlotIndex()
		{
			if (myPRI != null) {return myPRI.SlotIndex;}
			return 0;
		}
		
		public virtual int	GetCID()
		{
			if (myPRI != null) {return myPRI.CID;}
			return 0;
		}
		
		public virtual int	GetGrade()
		{
			if (myPRI != null) {return myPRI.Grade;}
			return 0;
		}
		
		public virtual int	GetPlayerLevel()
		{
			if (myPRI != null) {return myPRI.PlayerLevel;}
			return 1;
		}
		
		/// <summary>
		/// Reads the base PlayerReplicationInfo, not myPRI, so it stays empty while only the
		/// controller has replication info.
		/// </summary>
		public virtual string PlayerName {
			get {
				if (null != PlayerReplicationInfo) {return PlayerReplicationInfo.PlayerName;}
				return string.Empty;
			}
		}

		/// <summary>
		/// Character archetype from replication info. WeaponRange, PawnSoundsGroup, SightRadius and
		/// AddDefaultInventory read it.
		/// </summary>
		public virtual HHCharacterInfoArchetype	thisCharacterInfoArchetype{
			get {
				if (null != myPRI) {return myPRI.thisCharacterInfoArchetype;}
				else { return null;}
			}
		}
		
		public HHPawnSoundsGroup PawnSoundsGroup
		{
			get
			{
				if (null != thisCharacterInfoArchetype)
				{
					return thisCharacterInfoArchetype.PawnSoundsGroup;
				}
				return null;
			}
		}
		/// <summary>
		/// The sound helpers pass this pawn and its sounds group, which is null without a character
		/// archetype.
		/// </summary>
		public void PlaySelectionSound()
		{
			HHPawnSoundsGroup.PlaySelectionSound(this, PawnSoundsGroup);
		}
		public void PlayMoveSound()
		{
			HHPawnSoundsGroup.PlaySelectionSound(this, PawnSoundsGroup);
		}
		public void PlayRoarSound()
		{
			HHPawnSoundsGroup.PlayRoarSound(this, PawnSoundsGroup);
		}
		
		public void PlayDyingSound()
		{
			HHPawnSoundsGroup.PlayDyingSound(this, PawnSoundsGroup);
		}

		/// <summary>
		/// Animation-notify overload: it plays the dying sound only while the death move is
		/// current, so the same notify inside other animations stays silent.
		/// </summary>
		public void PlayDyingSound(
			SpineExtends.HHSpineAnimNotifyScriptable_PlayDyingSound animNotifyData,
			SpineExtends.HHSkeletonAnimation thisSkeletonAnimation,
			Spine.TrackEntry trackEntry)
		{
			if (IsDoingSpecialMove(ESpecialMove.SM_DeathAnim))
				HHPawnSoundsGroup.PlayDyingSound(this, PawnSoundsGroup);
		}
		
		public void PlayHitSound()
		{
			HHPawnSoundsGroup.PlayHitSound(this, PawnSoundsGroup);
		}

		public void PlaySpellAttackSound()
		{
			HHPawnSoundsGroup.PlaySpellAttackSound(this, PawnSoundsGroup);
		}
		public void PlaySpellBuffSound()
		{
			HHPawnSoundsGroup.PlaySpellBuffSound(this, PawnSoundsGroup);
		}
		public void PlaySpellDebuffSound()
		{
			HHPawnSoundsGroup.PlaySpellDebuffSound(this, PawnSoundsGroup);
		}
		public void PlaySpellHealSound(){
			HHPawnSoundsGroup.PlaySpellHealSound(this, PawnSoundsGroup);
		}

		/// <summary>
		/// MR scaled by the absolute horizontal scale, so facing left does not shrink it. For
		/// example, MR 100, originScale3D.x -1 and mesh scale 0.8 give (int)80.
		/// </summary>
		public int WeaponRange {
			get {
				if (null != thisCharacterInfoArchetype)
					return (int)(thisCharacterInfoArchetype.MR * Mathf.Abs(originScale3D.x * DefaultMeshScale.x));
				return 0;
			}
		}
		
		/// <summary>
		/// Without replication info the pawn counts as a Soldier of class Warrior.
		/// </summary>
		public CharacterCategory	GetCharacterCategory{
			get {
				if (null != myPRI) {return myPRI.GetCharacterCategory;}
				return CharacterCategory.Soldier;
			}
		}
		
		public CharacterClass		GetCharacterClass{
			get {
				if (null != myPRI) {return myPRI.GetCharacterClass;}
				return CharacterClass.Warrior;
			}
		}
		
		// Pawn Status
		public override int Health
		{
			// Health lives in myPRI. Without it, reads give 0 and writes are dropped, so such a
			// pawn fails every Health > 0 check. The setter also writes the base
			// PlayerReplicationInfo.Health.
			get { if (null != myPRI) {return myPRI.HealthPoint;} return 0; }
			set { if (null != myPRI) {myPRI.HealthPoint = value; PlayerReplicationInfo.Health = value;} }
		}
		
		[Description("Attack Power")]
		public virtual float	AttackPower
		{
			// Raw stat kept in myPRI. TotalAttackPower applies the multiplier.
			get { if (null != myPRI) {return myPRI.AttackPower;} return 0; }
			set { if (null != myPRI) {myPRI.AttackPower = value;} }
		}
		[Description("Sum of Attack Power")]
		public int				TotalAttackPower{
			// Truncates after scaling: 155 * 1.1 = 170.5 becomes 170.
			get {return (int)(AttackPower * AttackPowerRateMultiplier);}
		}
		
		[Description("Physics Defense Power")]
		public virtual float	PhysicsDefensePower
		{
			get { if (null != myPRI) {return myPRI.PhysicsDefensePower;} return 0; }
			set { if (null != myPRI) {myPRI.PhysicsDefensePower = value;} }
		}
		[Description("Sum of Physics Defense Power")]
		public int				TotalPhysicsDefensePower{
			get {
				// Physical defense after its multiplier, used as the divisor for physical damage
				// and as the flat reduction for damage that is neither physical nor magical.
				return (int)(PhysicsDefensePower * PhysicDefensePowerRateMultiplier);
			}
		}
		
		[Description("Magic Defense Power")]
		public virtual float		MagicDefensePower
		{
			get { if (null != myPRI) {return myPRI.MagicDefensePower;} return 0; }
			set { if (null != myPRI) {myPRI.MagicDefensePower = value;} }
		}
		[Description("Sum of Magic Defense Power")]
		public int				TotalMagicDefensePower{
			get {
				return (int)(MagicDefensePower * MagicDefensePowerRateMultiplier);
			}
		}
		
		[Description("Critical Chance")]
		public virtual float CriticalChanceRate
		{
			// Stored as a percentage and returned as a fraction: a stored 15 reads as 0.15. The
			// setter writes its argument unconverted, so it expects a percentage.
			get { if (null != myPRI) {return myPRI.CriticalChanceRate * 0.01f;} return 0f; }
			set { if (null != myPRI) {myPRI.CriticalChanceRate = value;} }
		}
		[Description("Sum of Critical Chance")]
		public float			TotalCriticalChanceRate{
			get {return CriticalChanceRate + AdjustCriticalRate;}
		}
		
		[Description("Critical Damage Multiplier")]
		public virtual float CriticalDamageMultiplier
		{
			// Percentage turned into a fraction of extra damage on a crit. Without replication
			// info it reads 1, which doubles the damage.
			get { if (null != myPRI) {return myPRI.CriticalDamageMultiplier * 0.01f;} return 1f; }
			set { if (null != myPRI) {myPRI.CriticalDamageMultiplier = value;} }
		}

		[Description("When the probability of avoiding the shot.")]
		public virtual float EvasionRate
		{
			// Stored as a percentage; for example, 25 reads as 0.25.
			get { if (null != myPRI) {return myPRI.EvasionRate * 0.01f;} return 0f; }
			set { if (null != myPRI) {myPRI.EvasionRate = value;} }
		}
		[Description("Sum of value. When the probability of avoiding the shot.")]
		public float			TotalEvasionRate{
			get {
				// For example, a stored 30 gives 0.3; with AdjustEvasionRate 0.8 the sum 1.1 is
				// clamped to 1.
				return Mathf.Clamp01(EvasionRate + AdjustEvasionRate);
			}
		}
		
		[Description("Movement Speed (pixels / sec, in pixels)")]
		public virtual float MovementSpeed
		{
			// Pixels per second; physWalking converts it with HHGame.MakePixelPerfectUnit.
			get { if (null != myPRI) {return myPRI.MovementSpeed;} return 0f; }
			set { if (null != myPRI) {myPRI.MovementSpeed = value;} }
		}
		
		public virtual float knockbackMomentum{
			// Fixed push strengths in pixel-perfect units; subclasses can override them.
			get {return 100f * HHGame.MakePixelPerfectUnit;}
		}
		
		public virtual float knockdownMomentum{
			get {return 150f * HHGame.MakePixelPerfectUnit;}
		}
		
		public bool Freezed
		{
			// Frozen while the untimed flag is set or timed freeze remains.
			get {return bFreezed || FreezeTimer > 0f;}
		}
		
		/// <summary>
		/// Untimed freeze: the timer is reset to 0, so UpdateFreeze never ends it and only Unfreeze
		/// does. The animation and current move are paused only when a skeleton is bound.
		/// </summary>
		public void Freeze()
		{
			bFreezed = true;
			FreezeTimer = 0f;
			
			if (spineAnimation)
			{
				spineAnimation.bPauseAnimation = true;
				if (SpecialMove != ESpecialMove.SM_None)
					SpecialMoves[(int)SpecialMove].Freeze();
			}
		}
		
		/// <summary>
		/// Adds to any remaining time, so repeated short freezes stack: two 0.099 freezes leave
		/// 0.198. It pauses only if the total is positive.
		/// </summary>
		public void Freeze(float duration)
		{
			FreezeTimer += duration;
			if (FreezeTimer > 0f)
			{
				bFreezed = true;
				
				if (spineAnimation)
				{
					spineAnimation.bPauseAnimation = true;
					if (SpecialMove != ESpecialMove.SM_None)
						SpecialMoves[(int)SpecialMove].Freeze();
				}
			}
		}
		
		/// <summary>
		/// Called from LateUpdate with the pawn's scaled delta. It unfreezes once the timer drops
		/// below zero.
		/// </summary>
		public void UpdateFreeze(float deltaTime)
		{
			if (FreezeTimer > 0f)
				FreezeTimer -= deltaTime;
			
			if (FreezeTimer < 0f)
				Unfreeze();
		}
		
		/// <summary>
		/// Clears both freeze sources and resumes the animation and current move.
		/// </summary>
		public void Unfreeze()
		{
			FreezeTimer = 0f;
			
			if (spineAnimation)
			{
				spineAnimation.bPauseAnimation = false;
				if (SpecialMove != ESpecialMove.SM_None)
					SpecialMoves[(int)SpecialMove].Unfreeze();
			}
			
			bFreezed = false;
		}
		
		
		/// <summary>
		/// Bonus rates stored in myPRI. The Immune* getters also add the matching Default* rate,
		/// while their setters write only the bonus part.
		/// </summary>
		public virtual float   SpeedUpRate{
			get {if (null != myPRI) {return myPRI.SpeedUpRate;} return 0f;}
			set {if (null != myPRI) { myPRI.SpeedUpRate = value;}}
		}
		
		public virtual float   ImmuneStunRate{
			get {if (null != myPRI) {return myPRI.ImmuneStunRate + myPRI.DefaultImmuneStunRate;} return 0f;}
			set {if (null != myPRI) { myPRI.ImmuneStunRate = value;}}
		}
		
		public virtual float   ImmuneKnockdownRate{
			get {if (null != myPRI) {return myPRI.ImmuneKnockdownRate + myPRI.DefaultImmuneKnockdownRate;} return 0f;}
			set {if (null != myPRI) { myPRI.ImmuneKnockdownRate = value;}}
		}
		
		public virtual float   ImmuneKnockbackRate{
			get {if (null != myPRI) {return myPRI.ImmuneKnockbackRate + myPRI.DefaultImmuneKnockbackRate;} return 0f;}
			set {if (null != myPRI) { myPRI.ImmuneKnockbackRate = value;}}
		}
		
		public virtual float   ImmunePowerdownRate{
			get {if (null != myPRI) {return myPRI.ImmunePowerdownRate + myPRI.DefaultImmunePowerdownRate;} return 0f;}
			set {if (null != myPRI) { myPRI.ImmunePowerdownRate = value;}}
		}
		
		public virtual float   ImmuneCuriousRate{
			get {if (null != myPRI) {return myPRI.ImmuneCuriousRate;} return 0f;}
			set {if (null != myPRI) { myPRI.ImmuneCuriousRate = value;}}
		}

		/// <summary>
		/// Clears the equipment bonus parts of four rates; the Default* parts in myPRI are kept.
		/// Reset calls this before the base reset.
		/// </summary>
		public void  ResetEquippedSpecialAbilityEffects(){
			SpeedUpRate = 0;
			ImmuneStunRate = 0;
			ImmuneKnockdownRate = 0;
			ImmuneKnockbackRate = 0;
		}
		/// <summary>
		/// Special ability flags of equipped items, or HHSpecialAbility_None without an inventory
		/// manager.
		/// </summary>
		public ItemSpecialAbilityType	EquippedSpecialAbilityFlags
		{
			get {
				return null == myInvManager ? ItemSpecialAbilityType.HHSpecialAbility_None : myInvManager.EquippedSpecialAbilityFlags;
			}
		}

		// Enemy, Targetting, Team//Replication info
		public virtual NxActor	Enemy
		{
			// Target of the controller, or null when unpossessed.
			get	{
				if (Controller != null) {return Controller.Enemy;}
				return null;
			}
		}
		
		public virtual HHGamePawn EnemyPawn {
			get	{
				if (Controller != null) {return Controller.Enemy as HHGamePawn;}
				return null;
			}
		}

		/// <summary>
		/// Base pawns are neither bosses nor raid bosses; subclasses override this. Bosses skip
		/// melee hit reactions and always play the death move.
		/// </summary>
		public virtual bool IsBoss { get { return false;} }
		
		public virtual bool IsRaidBoss { get { return false;} }

		/// <summary>
		/// A pawn counts as summoned when its AI controller has a master controller.
		/// </summary>
		public virtual bool IsSummoned { get { return MasterController != null;} }
		public virtual bool bBot
		{
			get {
				if (PlayerReplicationInfo == null) { return false;}
				return PlayerReplicationInfo.bBot;
			}
		}
		
		#region hide
		/// <summary>
		/// Set in PossessedBy when the controller is an HHAIController, and cleared in UnPossessed.
		/// </summary>
		public HHAIController		myAIController {get;private set;}
		
		public HHAIController		MasterController	{get{if (null != myAIController) {return myAIController.MasterController;} return null;}}
		public bool					isSummonedController{get{return null != MasterController;}}
		
		public HHGameWeapon			myWeapon	{get;private set;}
		
		/// <summary>
		/// True only while an AI controller reports an attack in progress.
		/// </summary>
		public bool	bDoingAttack	{get{return null != myAIController && myAIController.bDoingAttack;}}
		
		/// <summary>
		/// Pelvis transform from the bound Spine asset, or null when the asset has none.
		/// </summary>
		public Transform			PelvisSocket			{get;private set;}
		/// <summary>
		/// Computed at most once per Time.time value. The pelvis socket is used when present;
		/// otherwise Location raised by half the collision height, so a pawn at y 0 with height 2
		/// gives y 1.
		/// </summary>
		public Vector3				PelvisSocketLocation
		{
			get {
				if (Time.time != LastPelvisSocketLocationTime) {
					LastPelvisSocketLocationTime = Time.time;
					if (null != PelvisSocket) {LastPelvisSocketLocation = PelvisSocket.position;}
					else {
						LastPelvisSocketLocation = Location;
						LastPelvisSocketLocation.y += (GetCollisionHeight() * 0.5f);
					}
				}
				return LastPelvisSocketLocation;
			}
		}
		
		private float LastPelvisSocketLocationTime	{get;set;}
		private Vector3 LastPelvisSocketLocation = Vector3.zero;
		
		/// <summary>
		/// Lazily copies the asset's hit sockets and their count. If the asset has none the cache
		/// stays null and the lookup repeats on each read.
		/// </summary>
		public Transform[]			HitPointSockets	{
			get {
				if (null == _HitPointSockets) {
					_HitPointSockets = (null != spineCharacterAsset)? spineCharacterAsset.HitEffectSockets : null;
					HitPointSocketsLength = null != _HitPointSockets ? _HitPointSockets.Length : 0;
				}
				return _HitPointSockets;
			}
		}
		
		/// <summary>
		/// Chooses one socket at random through NxWorldInfo.Random.Range(0, Length - 1), or null
		/// when there are none.
		/// </summary>
		public Transform			HitPointSocket{
			get {
				if (HitPointSockets == null || HitPointSocketsLength == 0) { return null;}
				return HitPointSockets[NxWorldInfo.Random.Range(0, HitPointSocketsLength - 1)];
			}
		}
		
		/// <summary>
		/// Returns a randomized point for hit effects. Above ground it starts from a random hit
		/// socket, or from Location with y set to half the collision height, then jitters x and y
		/// by a quarter of the collision rect size. Burrowed pawns get only a small x jitter. In
		/// every case z is set one pixel unit in front of the pawn so the effect draws over it.
		/// </summary>
		public Vector3 				HitPointSocketLocation {
			get {
				Vector3 HitLocation = Location;
				if (!bBurrowed) {
					if (null == HitPointSocket)
					{
						HitLocation.y = GetCollisionHeight() * 0.5f;
						HitLocation.z = Location.z - HHGame.MakePixelPerfectUnit;
						Vector2 rv2 = NxWorldInfo.Random.insideUnitCircle;
						HitLocation.x += rv2.x * _Collision2DRect.width * 0.25f;
						HitLocation.y += rv2.y * _Collision2DRect.height * 0.25f;
					}
					else
					{
						HitLocation = HitPointSocket.position;
						HitLocation.z = Location.z - HHGame.MakePixelPerfectUnit;
						Vector2 rv2 = NxWorldInfo.Random.insideUnitCircle;
						HitLocation.x += rv2.x * _Collision2DRect.width * 0.25f;
						HitLocation.y += rv2.y * _Collision2DRect.height * 0.25f;
					}
				}
				else {
					Vector2 rv2 = NxWorldInfo.Random.insideUnitCircle * (GetCollisionRadius() * 0.25f);
					HitLocation.x += rv2.x * _Collision2DRect.width * 0.25f;
				}
				HitLocation.z = Location.z - HHGame.MakePixelPerfectUnit;
				return HitLocation; 
			}
		}

		
		/// <summary>
		/// Returns the asset's firing socket transforms, or null without a bound asset.
		/// </summary>
		public Transform[]			WeaponFiringSocketNames {
			get {
				if (null != spineCharacterAsset) {return spineCharacterAsset.WeaponFiringSockets;}
				else {return null;}
			}
		}

		/// <summary>
		/// Uses the skeleton renderer's bounds when available, so bounds follow the drawn character
		/// rather than the base actor shape.
		/// </summary>
		public override Bounds actorBounds {
			get {
				if (null != spineAnimation && null != spineAnimation.renderer) {
					return spineAnimation.renderer.bounds;
				}
				else
				{
					return base.actorBounds;
				}
			}
		}
		#endregion
		
		#region hide for simple movement
		public HHGamePawn		InteractionPawn {get; set;}
		public int				SpecialMoveFlags {get;set;}
		
		public HHFamilyInfo			CurrCharClassInfo {get; set;}
		#endregion
		
		public HHGamePawn(){
		}
		
		protected override Type	InventoryManagerClass { get { return typeof(HHInventoryManager); } }
		
		/// <summary>
		/// Releases the skeleton and pooled asset before the base teardown runs.
		/// </summary>
		public override void OnPreDestroy() {
			ReleaseResources();
			base.OnPreDestroy();
		}
		
		/// <summary>
		/// Unsubscribes the animation events before dropping the skeleton, so a pooled asset reused
		/// by another pawn does not call back into this one. It then returns the asset to
		/// HHSpineCharacterPool. Because the fields are nulled, a second call does nothing. Dying
		/// also calls it when the body has decayed.
		/// </summary>
		public override void ReleaseResources() {
			cachedBoxCollider2D = null;
			if (null != PawnMesh) {PawnMesh.localScale = Vector3.one;}
			if (null != spineAnimation) {
				spineAnimation.OnSystemFinished -= AnimEndNotify;
				spineAnimation.UpdateLocal -= UpdateRootBonesDelegate;
			}
			spineAnimation=null;
			if (null != spineCharacterAsset)
				NxSingleton<HHSpineCharacterPool>.instance.ReleaseSpineCharacter(spineCharacterAsset);
			spineCharacterAsset=null;
		}

		/// <summary>
		/// No alliance indicator by default; subclasses may provide one.
		/// </summary>
		public virtual UnityEngine.SpriteRenderer
			AllianceIndicator {
			get { return null; }
			set { }
		}
		public virtual void SetSelectionEnemyIndicator() { }
		
		#region OnAwake
		/// <summary>
		/// Applies the initial flip to the scale and records it as originScale3D. It keeps the hit
		/// overlay at least 0.05 seconds long, registers the pawn with HHAIController and sets wide
		/// default vision that SetCharacterClassFromInfo later narrows.
		/// </summary>
		protected override void OnAwake() {
			base.OnAwake();
			SetScale(IsFlip? -1f : 1f, 1f, 1f);
			originScale3D = Scale3D;
			
			HitOverlayColorDuration = Mathf.Max(HitOverlayColorDuration, 0.05f);
			
			HHAIController.AddPawn(this);
			
			SightRadius = 5f;
			PeripheralVision = -1f;
		}
		#endregion
		
		/// <summary>
		/// Box collider from the bound asset. It sizes collision in SetCharacterClassFromInfo and
		/// is disabled on death.
		/// </summary>
		public UnityEngine.BoxCollider2D cachedBoxCollider2D {get;protected set;}
		
		/// <summary>
		/// Bounds of the collision cylinder, refreshed in OnPostBeginPlay and whenever a character
		/// class is bound.
		/// </summary>
		public UnityEngine.Bounds PawnBounds
		{
			get {
				return _PawnBounds;
			}
		}
		
		/// <summary>
		/// Prefers the renderer's bounds and falls back to the collision bounds.
		/// </summary>
		public UnityEngine.Bounds PawnRendererBounds
		{
			get {
				if (spineAnimation && spineAnimation.gameObject.renderer)
				{
					return spineAnimation.gameObject.renderer.bounds;
				}
				return _PawnBounds;
			}
		}
		
		protected Bounds _PawnBounds = new Bounds();
		
		/// <summary>
		/// Finishes spawning. It gives the pawn a default controller at startup if alive and not
		/// told to skip possession, resets walking state, builds the special moves, creates the
		/// inventory manager, binds any waiting controller, registers the HP overlay with every HUD
		/// and re-registers with HHAIController. InitAnimTree runs before CreateInventoryManager
		/// here, so skill moves are built only if a manager already existed.
		/// </summary>
		public override void OnPostBeginPlay() {
			if (WorldInfo && WorldInfo.bStartup && Health > 0 && !bDontPossess) { SpawnDefaultController();}
			
			useGUILayout = false;
			
			gameObject.layer = LayerMask.NameToLayer("Player");
			OldY = Location.y;
			defaultBaseEyeHeight = BaseEyeHeight;
			EyeHeight = BaseEyeHeight;
			bGrounded = true;
			
			// initialize jumping
			CanJump = true;
			
			// Walking and grounded flags start in a neutral state; movement comes from
			// physWalking.
			bIsWalking = false;
			
			// default the pawn to rotating instantly
			RotationRate.x = 20000;
			RotationRate.y = 20000;
			RotationRate.z = 20000;
			
			this.bProjTarget = true;
			
			InitAnimTree();
			
            // Creates the manager whose type is given by InventoryManagerClass, an
            // HHInventoryManager.
            CreateInventoryManager();
			
			// A controller that does not yet control this pawn possesses it here, which runs
			// PossessedBy and loads the family info.
			if (!bDontPossess && Controller != null && Controller.Pawn != this) {
				Controller.Possess(this, false);
			}
			
			// Each player controller's HUD calls DrawRenderOverlay on this pawn from now on;
			// MatchStarting repeats the registration.
			for (var PC = NxPlayerController.AllPlayerControllers; PC != null; PC = PC.NextPC)
			{
				if (PC.MyHUD != null)
				{
					PC.MyHUD.AddActiveRenderOverlay(this);
				}
			}

			if (null != audio)
			{
				// Linear rolloff up to 75 units, so pawn sounds fade out evenly with distance.
				audio.maxDistance = 75f;
				audio.rolloffMode = AudioRolloffMode.Linear;
			}
			collisionCylinder.GetBounds(ref _PawnBounds);
			
			OldLocation = Location;
			
			// Lets the AI controller read the skill inventory now that the moves and inventory
			// exist.
			if (myAIController)
				myAIController.UpdateSkillInventory();
			
			HHAIController.AddPawn(this);
		}

		/// <summary>
		/// Registers the pawn with every HUD again when the match starts.
		/// </summary>
		public override void MatchStarting()
		{
			for (var PC = NxPlayerController.AllPlayerControllers; PC != null; PC = PC.NextPC)
				if (PC.MyHUD != null)
					PC.MyHUD.AddActiveRenderOverlay(this);
		}
		
		/// <summary>
		/// Green stands in for team color when the pawn has no team.
		/// </summary>
		public Color GetTeamColor()
		{
			var team = GetTeam();
			if(team == null) { return Color.green;}
			return team.TeamColor;
		}

		/// <summary>
		/// The game's team rules decide when a GameInfo exists; otherwise the base comparison
		/// applies.
		/// </summary>
		public override bool IsSameTeam(ITeamInfo Other){
			if (WorldInfo.GameInfo != null) {return WorldInfo.GameInfo.OnSameTeam((ITeamInfo)this, Other);}
			return base.IsSameTeam(Other);
		}
		public override bool IsSameTeam(IActor Other){
			if (WorldInfo.GameInfo != null) {return WorldInfo.GameInfo.OnSameTeam((IActor)this, Other);}
			return base.IsSameTeam(Other);
		}
		public HUD.HHPawnIndicatorHelper PawnIndicator{
			get; set;
		}
		
		/// <summary>
		/// Runs per HUD each frame. Off camera and inside the world, it shows an edge indicator
		/// pointing at the pelvis and releases the HP gauge. On camera, it releases the indicator
		/// and shows the HP gauge if health bars are on and either friendly bars are allowed or the
		/// viewer is not a teammate.
		/// </summary>
		public override void DrawRenderOverlay(NxPlayerController PC, NxHUD H, Vector3 CameraPosition, Vector3 CameraDir) {
			var helper = (null != PC) ? PC.MyHUD as HHTeamHUD : null;
			if (CheckOutOfCamera(false)) {
				if (!AtOutsideOfWorld()) {
					if (PawnIndicator == null) {
						PawnIndicator = helper.GetPawnIndicator();
						if (PawnIndicator != null) {
							PawnIndicator.gameObject.hideFlags = HideFlags.None;
							PawnIndicator.SetColor(GetTeamColor());
						}
					}
					
					if (PawnIndicator != null) {
						// The indicator flips when the camera is left of the pawn.
						// orthographicSize * aspect is half the visible width, which SetLocation
						// uses to place the indicator on the screen edge.
						PawnIndicator.bFlipped = PC.PlayerCameraTransform.position.x < Location.x;
						PawnIndicator.SetLocation(PelvisSocketLocation, PC.PlayerCameraTransform.position.x, PC.PlayerCamera.orthographicSize * PC.PlayerCamera.aspect);
					}
				}
				else if(PawnIndicator != null){
					helper.ReleasePawnIndicator(PawnIndicator);
					PawnIndicator=null;
				}
				
				if (HpHudObject != null){
					helper.ReleaseHPGauge(HpHudObject);
					HpHudObject=null;
				}
			}
			else {
				// Turning health bars off returns an existing gauge to the HUD pool.
				if (!helper.ShowHealthBar)
				{
					if (HpHudObject != null)
					{
						helper.ReleaseHPGauge(HpHudObject);
						HpHudObject = null;
					}
				}
				else if (helper.bSeeFriendlyHealthBar || !IsSameTeam((IActor)PC))
				{
					if (HpHudObject == null)
					{
						HpHudObject = helper.GetHPGauge();
						if (null != HpHudObject) {
							HpHudObject.color = GetTeamColor();
							HpHudObject.Attach(this);
						}
					}
				}
				
				// The fill never drops below 0.05 while shown: 1 of 100 HP gives 0.01, which
				// becomes 0.05.
				if (null != HpHudObject) {HpHudObject.value = Mathf.Clamp01(Mathf.Max((float)Health / (float)HealthMax, 0.05f));}
				
				
				if (null != PawnIndicator) {
					helper.ReleasePawnIndicator(PawnIndicator);
					PawnIndicator=null;
				}
			}
		}
		
		#region HP UI
		/// <summary>
		/// HP gauge borrowed from the HUD; it is handed back with ReleaseHPGauge and the reference
		/// cleared.
		/// </summary>
		public HHHPGauge HpHudObject{
			get {return _hpHudObject;}set {_hpHudObject = value;}
		}
		protected HHHPGauge _hpHudObject;

		#endregion
		
		/// <summary>
		/// Eye height and view-target changes do nothing for this pawn.
		/// </summary>
		public override void UpdateEyeHeight(float deltaTime) {}

		public override void BecomeViewTarget(NxPlayerController PC) {}

		public override void EndViewTarget(NxPlayerController PC) {}
				
		/// <summary>
		/// A fixed view places the camera at FixedViewLoc with z from CamZOffset. Otherwise the
		/// camera follows the pelvis. It always reports success.
		/// </summary>
		public override bool CalcCamera(float fDeltaTime, ref Vector3 out_CamLoc, ref Quaternion out_CamRot, ref float out_FOV) {
			if (bFixedView) {
				out_CamLoc = FixedViewLoc;
				out_CamRot = FixedViewRot;
				
				out_CamLoc.x = FixedViewLoc.x;
				out_CamLoc.y = FixedViewLoc.y;
				out_CamLoc.z = CamZOffset;
			}
			else
			{CalcThirdPersonCam(fDeltaTime, ref out_CamLoc, ref out_CamRot, ref out_FOV);}
			return true;
		}


		[NxConfig]
		protected float CamZOffset = -10f;
		
		public override bool CalcThirdPersonCam(float fDeltaTime, ref Vector3 out_CamLoc, ref Quaternion out_CamRot, ref float out_FOV) {
			// Uses fDeltaTime as the Lerp factor, so each call closes that fraction of the gap.
			// For example, camera x 0, pelvis x 10 and delta 0.02 move x to 0.2. The y target is
			// raised by CameraYOffset pixel units, and z is left alone.
			out_CamLoc.x = Mathf.Lerp(out_CamLoc.x, PelvisSocketLocation.x, fDeltaTime);
			out_CamLoc.y = Mathf.Lerp(out_CamLoc.y, PelvisSocketLocation.y + CameraYOffset * HHGame.MakePixelPerfectUnit, fDeltaTime);
			
			return true;
		}

		/// <summary>
		/// Family info comes from replication info when present, otherwise from the class bound
		/// last.
		/// </summary>
		public HHFamilyInfo GetFamilyInfo(){
			if (null != myPRI)
				return myPRI.CharClassInfo;
			else
				return CurrCharClassInfo;
		}
		
		#region V4, Mesh, Material and Animation Replication

		/// <summary>
		/// Jiggle driver from the Spine asset, assigned only when the game enables jiggle. AddPulse
		/// and RemovePulse use it.
		/// </summary>
		protected HHJiggleHelper JiggleHelper {get;set;}

		/// <summary>
		/// Swaps in a pooled Spine character for the given family info. It does nothing if Info is
		/// null or already bound, or if the pool gives no animation. Otherwise it releases the old
		/// mesh and asset, rewires the animation events, takes over sockets, scale, collider and
		/// avoidance agent, parents the mesh under this pawn, sets layers and shadow, and copies
		/// burrow, AI and vision settings.
		/// </summary>
		protected virtual void	SetCharacterClassFromInfo(HHFamilyInfo Info)
		{
			if (null != Info && Info != CurrCharClassInfo)
			{
				// A pooled character without a CharacterAnimation leaves the current class
				// untouched.
				var charPawn = NxSingleton<HHSpineCharacterPool>.instance.GetSpineCharacter(Info.SpineModelName);
				var newSkeletonAnimation = null != charPawn ? charPawn.CharacterAnimation : null;
				
				if (null != newSkeletonAnimation)
				{
					CurrCharClassInfo = Info;
					
					// Detaches the old mesh and resets its scale before it goes back to the pool.
					if (null != PawnMesh)
					{
						PawnMesh.parent = null;
						PawnMesh.localScale = Vector3.one;
						PawnMesh = null;
					}
					// The old skeleton's events are removed before the old asset is returned, so
					// it cannot notify this pawn after reuse.
					if (null != spineAnimation)
					{
						spineAnimation.OnSystemFinished -= AnimEndNotify;
						spineAnimation.UpdateLocal -= UpdateRootBonesDelegate;
						NxSingleton<HHSpineCharacterPool>.instance.ReleaseSpineCharacter(spineCharacterAsset);
					}
					
					spineAnimation = newSkeletonAnimation;
					// Resets the new asset's pooled state before it is wired to this pawn.
					charPawn.Reset();
					spineCharacterAsset = charPawn;
					// Root motion stays on; OnFixedUpdate reads RootMotionDelta and moves the pawn
					// transform with it.
					spineAnimation.bEnableRootMotionTranslation = true;
					spineAnimation.OnSystemFinished += AnimEndNotify;
					// UpdateRootBonesDelegate pins the root bone's X at 0 on every local update.
					spineAnimation.UpdateLocal += UpdateRootBonesDelegate;
					// Blend-out time for pending animations comes from the team game setting.
					spineAnimation.PendingBlendOutTime = HHTeamGame.msPendingBlendOutTime;
					PawnMesh = spineCharacterAsset.transform;
					
					PelvisSocket = spineCharacterAsset.PelvisSocket;
					
					DefaultMeshScale = spineCharacterAsset.MeshScale;
					DefaultMeshOffset = spineCharacterAsset.MeshOffset;
					
					cachedBoxCollider2D = spineCharacterAsset.PawnCollider;
					if (null != cachedBoxCollider2D) {
						// Radius is half the box width times mesh scale, and height is box height
						// times mesh scale; SetCollisionSize then multiplies both by the absolute
						// originScale3D. For example, box 1 x 2, mesh scale 0.5 and origin scale 1
						// give radius 0.25, height 1 and CollisionSize2D (0.5, 1).
						cachedBoxCollider2D.enabled = true;
						
						// Set Collision Size
						SetCollisionSize(
							cachedBoxCollider2D.size.x * 0.5f * 1f * DefaultMeshScale.x,
							cachedBoxCollider2D.size.y * DefaultMeshScale.y);
						// The cylinder center follows the box center scaled by mesh and actor
						// scale, with signs dropped so a flipped pawn keeps the same offset.
						collisionCylinder.Center = new Vector2(
							cachedBoxCollider2D.center.x * DefaultMeshScale.x * Mathf.Abs(Scale3D.x),
							cachedBoxCollider2D.center.y * DefaultMeshScale.y * Mathf.Abs(Scale3D.y));
						
						CollisionSize2D = new Vector2(collisionCylinder.CollisionRadius * 2f, collisionCylinder.CollisionHeight);
					}
					
					LocalAvoidanceAgent = spineCharacterAsset.LocalAvoidanceAgent;
					if (null != LocalAvoidanceAgent)
					{
						// The avoid radius is the absolute half box width times mesh scale times
						// 100 pixel units; for example, box 1 and mesh scale 0.5 give 25 *
						// MakePixelPerfectUnit.
						if (null != cachedBoxCollider2D)
							LocalAvoidanceAgent.SetAvdoidRadius(
								Mathf.Abs(cachedBoxCollider2D.size.x * DefaultMeshScale.x * 0.5f * 100 * HHGame.MakePixelPerfectUnit));
						// The agent starts flagged through bDeleteMe, which bIgnoreLocaclAvoidance
						// reports as true. The agent's Owner is this pawn.
						LocalAvoidanceAgent.bDeleteMe = true;
						LocalAvoidanceAgent.Owner = this;
					}
					collisionCylinder.GetBounds(ref _PawnBounds);
					
					PawnMesh.parent = gameObject.transform;
					PawnMesh.gameObject.tag = "Mesh";
					// The mesh layer follows bIsPlayer. The animation object also gets the player
					// layer when the pawn is summoned by a player's controller.
					PawnMesh.gameObject.layer = bIsPlayer ? CommonConstant.msPlayerLayer : CommonConstant.msEnemyLayer;
					spineCharacterAsset.CharacterAnimation.gameObject.layer = bIsPlayer || (null != MasterController && MasterController.bIsPlayer) ? CommonConstant.msPlayerLayer : CommonConstant.msEnemyLayer;
					
					PawnMesh.position = Location;
					PawnMesh.rotation = Quaternion.identity;
					
					PawnMesh.localScale = Vector3.one;
					
					spineCharacterAsset.gameObject.hideFlags = HideFlags.None;
					spineAnimation.SetOwner(this, false);
					
					// Jiggle is wired only when the running HHTeamGame enables it.
					if ((WorldInfo.GameInfo as HHTeamGame).bUseJiggle)
					{
						JiggleHelper = spineCharacterAsset.JiggleHelper;
					}
					
					// CreateShadow needs spineCharacterAsset, which is set above.
					CreateShadow();
					
					// Aniamtions
					HasEnteranceAnimation=spineCharacterAsset.HasEnteranceAnimation;
					HasExitAnimation=spineCharacterAsset.HasExitAnimation;
					
					// Burrow capabilities and animation names are copied from family info for
					// OnUpdate. After them, an AI strategy name is parsed with Enum.Parse, which
					// throws for a name not in EHHAIControllerState, and that call needs
					// myAIController.
					CanBurrow = CurrCharClassInfo.CanBurrow;
					
					HasBurrowedAttack = CurrCharClassInfo.HasBurrowedAttack;
					
					HasBurrowedMove = CurrCharClassInfo.HasBurrowedMove;
					BurrowedMoveAnim= CurrCharClassInfo.BurrowedMoveAnim;
					
					HasBurrowAnim = CurrCharClassInfo.HasBurrowAnim;
					BurrowAnim = CurrCharClassInfo.BurrowAnim;

					HasBurrowedAnim = CurrCharClassInfo.HasBurrowedAnim;
					BurrowedAnim = CurrCharClassInfo.BurrowedAnim;
					
					HasUnburrowAnim = CurrCharClassInfo.HasUnburrowAnim;
					UnburrowAnim = CurrCharClassInfo.UnburrowAnim;
					
					HasUnburrowedAnim = CurrCharClassInfo.HasUnburrowedAnim;
					UnburrowedAnim = CurrCharClassInfo.UnburrowedAnim;

					// AI setting
					if (CurrCharClassInfo.HasAIStrategy)
						myAIController.SetWalkingState(Enum.Parse(typeof(HHAIControllerStateMachine.EHHAIControllerState), CurrCharClassInfo.AIStrategy));
					
					bLockDirection = CurrCharClassInfo.bLockDirection;
					
					// Sight radius is the archetype's RR, or 500 without an archetype, converted
					// to pixel-perfect units.
					SightRadius = ((null != thisCharacterInfoArchetype)? thisCharacterInfoArchetype.RR : 500) * HHGame.MakePixelPerfectUnit;
					// Stored as GlobalMath.CosTab of the vision angle in radians, for comparison
					// with dot products in the attack checks. The -1 set in OnAwake lets every
					// direction pass that test.
					PeripheralVision = GlobalMath.CosTab(CurrCharClassInfo.PeripheralVision * Mathf.Deg2Rad);
				}
			}
		}
		
		/// <summary>
		/// Takes the shadow from the bound asset and switches it on; without an asset it does
		/// nothing.
		/// </summary>
		protected void CreateShadow() {
			if (null == spineCharacterAsset) {return;}
			
			BlobShadowObject = spineCharacterAsset.BlobShadow;
			if (BlobShadowObject != null) {BlobShadowObject.SetActiveSystem(true);}
		}
		
		/// <summary>
		/// Console command. It changes the shadow only when one exists and the requested visibility
		/// differs from the stored one.
		/// </summary>
		[NxConsoleCommand]
		public void	ToggleBlobShadow(bool bVisible)
		{
			if (null != BlobShadowObject && bDrawBlobShadow != bVisible) {
				bDrawBlobShadow = bVisible;
				BlobShadowObject.SetActiveSystem(bDrawBlobShadow);
			}
		}
		#endregion
		
		// Force loading the family info
		protected void LoadFamilyInfo() {SetCharacterClassFromInfo(GetFamilyInfo());}
		
		#region Weapon
		/// <summary>
		/// Returns the existing instance when the slot is filled, so the first class registered for
		/// a slot wins and later calls with another class get the old instance. New instances get
		/// this pawn as owner and are added to the registry. Null is returned for SM_None, SM_MAX,
		/// a null class or a class not derived from HHSpecialMove.
		/// </summary>
		public HHSpecialMove	CreateSM(ESpecialMove SMIdx, Type associateSpecialMoveClass){
			if (ESpecialMove.SM_None == SMIdx || ESpecialMove.SM_MAX == SMIdx || associateSpecialMoveClass == null || !associateSpecialMoveClass.IsSubclassOf(typeof(HHSpecialMove)))
				return null;
			
			if (null != SpecialMoves[(int)SMIdx])
				return SpecialMoves[(int)SMIdx];
			
			var newHHSpecialMove = Telnolor.Engine.GameSpecialMove.CreateInstance(associateSpecialMoveClass) as HHSpecialMove;
			SpecialMoves[(int)SMIdx] = newHHSpecialMove;
			newHHSpecialMove.CacheOwner( this );
			
			PawnSpecialMoves.Add(new SpecialMoveStruct{
				SpecialMove = SMIdx,
				SpecialMoveClassName = associateSpecialMoveClass.FullName,
				SpecialMoveClasstype = associateSpecialMoveClass,
			});
			
			return newHHSpecialMove;
		}
		
		/// <summary>
		/// Generic variant. If the slot already holds a move of another type, the as T cast returns
		/// null.
		/// </summary>
		public T CreateSM<T>(ESpecialMove SMIdx) where T : HHSpecialMove{
			if (ESpecialMove.SM_None == SMIdx || ESpecialMove.SM_MAX == SMIdx)
				return null;
			
			if (null != SpecialMoves[(int)SMIdx])
				return SpecialMoves[(int)SMIdx] as T;
			
			T instance = Telnolor.Engine.GameSpecialMove.CreateInstance<T>() as T;
			SpecialMoves[(int)SMIdx] = instance;
			instance.CacheOwner( this );
			
			PawnSpecialMoves.Add(new SpecialMoveStruct{
				SpecialMove = SMIdx,
				SpecialMoveClassName = typeof(T).FullName,
				SpecialMoveClasstype = typeof(T),
			});
			
			return instance;
		}
		
		/// <summary>
		/// No state machine behaviour class is used; special moves replace it.
		/// </summary>
		public override Type	StateMachineBehaviourExClass { get { return null;	} }
		
		// Animations and things should be initialized by the Special Moves since they will be unique to each character
		protected override void InitAnimTree() {
			// Fills the fixed slots: death and hit reaction through the overridable class
			// properties, the rest with concrete move types. SM_PlayCustomAnimation is also cached
			// in SM_PlayCustomAnim.
			CreateSM(ESpecialMove.SM_DeathAnim, SM_DeathAnimClass);
			CreateSM<HSM_Attack>(ESpecialMove.SM_Attack);
			
			CreateSM(ESpecialMove.SM_HitReaction, SM_HitReactionAnimClass);
			CreateSM<HSM_FullBodyHitReaction>(ESpecialMove.SM_FullBodyHitReaction);
			
			CreateSM<HSM_Knockback>(ESpecialMove.SM_Knockback);
			CreateSM<HSM_Knockdown>(ESpecialMove.SM_Knockdown);
			CreateSM<HSM_RecoverFromKnockdown>(ESpecialMove.SM_RecoverFromKnockdown);
			
			CreateSM<HSM_Stun>(ESpecialMove.SM_Stunned);
			
			SM_PlayCustomAnim = CreateSM<HSM_PlayCustomAnimation>(ESpecialMove.SM_PlayCustomAnimation);
			
			CreateSM<HSM_Enterance>(ESpecialMove.SM_Enterance);
			CreateSM<HSM_Exit>(ESpecialMove.SM_Exit);
			
			CreateSM<HSM_Burrow>(ESpecialMove.SM_Burrow);
			CreateSM<HSM_Unburrow>(ESpecialMove.SM_Unburrow);
			
			// Create skill special moves
			if (null != myInvManager) {
				// Skill moves take consecutive slots from SM_Skill01 in inventory order. Passive
				// skills are skipped without using a slot. For example, skills [active A, passive
				// B, active C] map A to SM_Skill01 and C to SM_Skill02.
				int idx = (int)ESpecialMove.SM_Skill01;
				for (var invLink = GetSkillInventory(); null != invLink; invLink = invLink.Next) {
					// Only non-passive skills get a move.
					if (invLink.Node.thisSkillType == SkillType.ST_Passive) {continue;}
					
					// Writes the slot directly rather than through CreateSM, so an existing
					// instance there is replaced. A class that is not an HSM_SkillMoveBase gives
					// null and stops the loop.
					SpecialMoves[idx] = GameSpecialMove.CreateInstance(invLink.Node.associateSpecialMoveClass) as HSM_SkillMoveBase;
					if (null != SpecialMoves[idx]) {
						SpecialMoves[idx].CacheOwner(this);
						PawnSpecialMoves.Add(new SpecialMoveStruct{
							SpecialMove = (ESpecialMove)idx,
							SpecialMoveClassName = invLink.Node.associateSpecialMoveClass.FullName,
							SpecialMoveClasstype = invLink.Node.associateSpecialMoveClass
						});
						
						// The move takes its animation name, movement lock and collision setting
						// from the skill inventory.
						SpecialMoves[idx].AnimName = invLink.Node.SpecialMoveAnimname;
						SpecialMoves[idx].bDisableMovement = invLink.Node.bDisableMovement;
						SpecialMoves[idx].bIgnoreCollision = invLink.Node.bIgnoreCollision;
						SpecialMoves[idx].SpecialMove = (ESpecialMove)idx;
						
						// Links the inventory back to the move (AI command class, move instance
						// and slot), which FindSpecialMove(inv) and CanDoSpecialSkillMove(inv)
						// rely on.
						invLink.Node.AICommandClass = SpecialMoves[idx].AICommandClass;
						(SpecialMoves[idx] as HSM_SkillMoveBase).SkillInventory = invLink.Node;
						invLink.Node.SpecialMove = (ESpecialMove)idx;
						
						// Rush attack, bombard and breath skills get a second dedicated move: the
						// dedicated move plays the skill's animation, and the skill slot's
						// animation becomes "Out1".
						if (invLink.Node.associateSpecialMoveClass.Equals(HHHelper.SM_SpecialRushAttackClass))
						{
							HSM_SkillMoveBase findHSM_SkillMoveBase = CreateSM<HSM_RushAttack>(ESpecialMove.SM_RushAttack);
							findHSM_SkillMoveBase.SkillInventory = invLink.Node;
							SpecialMoves[idx].AnimName = "Out1";
							findHSM_SkillMoveBase.AnimName = invLink.Node.SpecialMoveAnimname;
						}
						else if (invLink.Node.associateSpecialMoveClass.Equals(HHHelper.SM_SpecialBombardClass))
						{
							HSM_SkillMoveBase findHSM_SkillMoveBase = CreateSM<HSM_Bombard>(ESpecialMove.SM_Bombard);
							findHSM_SkillMoveBase.SkillInventory = invLink.Node;
							SpecialMoves[idx].AnimName = "Out1";
							findHSM_SkillMoveBase.AnimName = invLink.Node.SpecialMoveAnimname;
						}
						else if (invLink.Node.associateSpecialMoveClass.Equals(HHHelper.SM_SpecialBreathOfDragonClass))
						{
							HSM_SkillMoveBase findHSM_SkillMoveBase = CreateSM<HSM_BreathOfDragon>(ESpecialMove.SM_BreathOfDragon);
							findHSM_SkillMoveBase.SkillInventory = invLink.Node;
							SpecialMoves[idx].AnimName = "Out1";
							findHSM_SkillMoveBase.AnimName = invLink.Node.SpecialMoveAnimname;
						}
						
						++idx;
					}
					else{break;}
					// Stops after SM_Skill10, since the index may not reach SM_MAX.
					if ((int)ESpecialMove.SM_MAX <= idx){break;}
				}
			}
		}
		
		// Possessed by is used to figure out my Team
		public override void PossessedBy (NxController C, bool bVehicleTransition)
		{
			// Order matters: the base call binds the controller, then the controller and
			// replication info are cached, the pawn joins its team, and LoadFamilyInfo runs last
			// because it needs myPRI for the family info and myAIController for an AI strategy.
			base.PossessedBy(C, bVehicleTransition);
			
			bUpdateEyeHeight = false;
			
			SetMovementPhysics();
			
			myAIController = C as HHAIController;
			myPRI = C.PlayerReplicationInfo as HHPlayerReplicationInfo;
			
			var HHTI = GetTeam() as HHTeamInfo;
			if(HHTI != null ) {HHTI.AddMember(this);}
			
			LoadFamilyInfo();
		}
		
		public override void UnPossessed ()
		{
			// Clears the cached controller and replication info before the base unbinds, so later
			// stat reads fall back to defaults.
			myAIController = null;
			myPRI = null;
			
			base.UnPossessed();
		}
		
		public override void SetMovementPhysics ()
		{
			// Walking is the only movement mode used; PlayDying switches to None.
			PhysicsState = EPhysics.Walking;
		}
		
		#endregion
		
		#region Update
		
		/// <summary>
		/// Same as OnUpdate's move tick and idle animation choice, but the delta is also scaled by
		/// CustomTimeDilation and Time.timeScale.
		/// </summary>
		private void OnUpdateSpecialMove(float deltaTime){
			deltaTime *= CustomTimeDilation * Time.timeScale * SpeedRateMultiplier;
			
			if (ESpecialMove.SM_None != SpecialMove && null != SpecialMoves[(int)SpecialMove]) {
				SpecialMoves[(int)SpecialMove].Tick(deltaTime);
			}
			else if (null != spineAnimation && EPhysics.Walking == PhysicsState) {
				// Idle loop choice: a burrowed pawn that is moving uses BurrowedMoveAnim, then
				// BurrowedAnim, then "Move"; a burrowed pawn at rest uses BurrowedAnim, then
				// "Stand"; above ground it uses "Move" or "Stand". Each loop plays at
				// SpeedRateMultiplier.
				if (bBurrowed){
					if (IsMoving()){
						if (HasBurrowedMove)	{spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, BurrowedMoveAnim, true, false);}
						else if (HasBurrowedAnim)		{spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, BurrowedAnim, true, false);}
						else spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, "Move", true, false);
					}
					else if (HasBurrowedAnim){
						spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, BurrowedAnim, true, false);
					}
					else spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, "Stand", true, false);
				}
				else if (IsMoving()) {spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, "Move", true, false);}
				else {spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, "Stand", true, false);}
			}
		}

		protected override void OnUpdate(float deltaTime)
		{
			// The base update and the move tick both get time scaled by SpeedRateMultiplier, so a
			// multiplier of 1.5 advances the current move 1.5 times as fast.
			deltaTime *= SpeedRateMultiplier;
			
			base.OnUpdate(deltaTime);
			
			// An active move owns animation; idle loops play only while walking and no move runs.
			if (ESpecialMove.SM_None != SpecialMove && null != SpecialMoves[(int)SpecialMove]) {
				SpecialMoves[(int)SpecialMove].Tick(deltaTime);
			}
			else if (null != spineAnimation && EPhysics.Walking == PhysicsState) {
				if (bBurrowed){
					if (IsMoving()){
						if (HasBurrowedMove)	{spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, BurrowedMoveAnim, true, false);}
						else if (HasBurrowedAnim)		{spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, BurrowedAnim, true, false);}
						else spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, "Move", true, false);
					}
					else if (HasBurrowedAnim){
						spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, BurrowedAnim, true, false);
					}
					else spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, "Stand", true, false);
				}
				else if (IsMoving()) {spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, "Move", true, false);}
				else {spineAnimation.PlayAnimation(SpeedRateMultiplier, 0, "Stand", true, false);}
			}
		}
		
		protected override void OnFixedUpdate(float deltaTime) {
			deltaTime *= SpeedRateMultiplier;
			OldLocation = Location;

			// Root motion is consumed only while a move runs, root translation is on and the move
			// does not disable physics.
			Vector3 rootMotionDelta = null != spineAnimation ? spineAnimation.RootMotionDelta : Vector3.zero;
			if (ESpecialMove.SM_None != SpecialMove && null != SpecialMoves[(int)SpecialMove])
			{
				if (null != spineAnimation && spineAnimation.bEnableRootMotionTranslation && !SpecialMoves[(int)SpecialMove].bDisablePhysics && null != transform)
				{
					// Vertical root motion is dropped, so the pawn moves only on the ground plane.
					rootMotionDelta.y = 0f;
					if (!MathHelperInternal.IsZero(rootMotionDelta))
					{
						// A flipped pawn negates the delta so animation motion follows its facing.
						rootMotionDelta *= IsFlip? -1 : 1;
						// Moves with bIgnoreCollision translate straight through others.
						if (SpecialMoves[(int)SpecialMove].bIgnoreCollision)
						{
							transform.Translate(rootMotionDelta);
						}
						else
						{
							// Sweeps a region from below the pawn by the vertical melee range up
							// to the moved position, extended half the collision width in the
							// direction of travel. Pawns found go into the shared
							// HHHelper.preallocatedActors buffer.
							var rayOriginLocation = transform.position + Vector3.down * HHTeamGame.WithinVerticalMeleeAttackRange;
							var rayDestLocation = rootMotionDelta;
							int foundActorCount = HHPhysics.OverlapKnockbackBySM(
								this,
								rayOriginLocation,
								transform.position + Vector3.up * HHTeamGame.WithinVerticalMeleeAttackRange + rootMotionDelta + Vector3.right * _Collision2DRect.width * 0.5f * (rootMotionDelta.x > 0f? 1f : -1f),
								HHHelper.preallocatedActors);
							if (foundActorCount > 0)
							{
								// Counts pawns still in the way. Teammates and enemies that are
								// pushed aside are removed from the count, and the pawn advances
								// only when it reaches zero. For example, 3 found (1 teammate, 2
								// enemies, 1 push fails) leave 1, so this step does not move.
								int updateRequestCount = foundActorCount;
								for(int index = 0; index < foundActorCount; index++)
								{
									HHGamePawn fw = HHHelper.preallocatedActors[index] as HHGamePawn;
									if (!WorldInfo.GameInfo.OnSameTeam((IActor)fw, (IActor)this))
									{
										if (fw.PerformKnockbackBySM(this, rayDestLocation, fw.Location))
										{
											--updateRequestCount;
										}
									}
									else
									{
										--updateRequestCount;
									}
								}
								if (0 == updateRequestCount)
								{
									transform.Translate(SimpleMove(rootMotionDelta));
								}
							}
							else
							{
								transform.Translate(SimpleMove(rootMotionDelta));
							}
						}
						
						// After a move, the position is clamped to the playable area and Velocity
						// is taken from the real displacement: 0.1 units in 0.02 seconds gives 5.
						if (OldLocation != transform.position)
						{
							transform.position = HHAIController.RestrictLocation(transform.position);
							Velocity = (transform.position - OldLocation) / deltaTime;
							UpdateLocalAvoidanceAgentVelocity();
						}
					}
				}
				// The move's fixed tick runs after root motion so it sees the updated position.
				SpecialMoves[(int)SpecialMove].FixedTick(deltaTime);
			}
			base.OnFixedUpdate(deltaTime);
			UpdateLocalAvoidanceAgentVelocity();
			// Depth-based scale from the level is applied to originScale3D each step, and the
			// avoidance radius follows the same factor.
			float scaleFactor = NxSingleton<HHLevelManager>.instance.AdjustActorScale(Location);
			SetScale(originScale3D * scaleFactor);
			
			if (null != LocalAvoidanceAgent) {LocalAvoidanceAgent.AdjustAvdoidRadius(scaleFactor);}
			
			// The AI controller checks path progress using the step's start and end positions.
			if (null != myAIController && myAIController.hasPath) {myAIController.ReachedDestination(OldLocation, Location);}
			OldLocation = Location;
		}
		
		private void LateUpdate()
		{
			// Freeze, color and spawn protection timers use scaled time, so a pawn at half speed
			// stays frozen twice as long in real time.
			float deltaTime = Time.deltaTime * CustomTimeDilation * SpeedRateMultiplier;

			UpdateFreeze(deltaTime);
			UpdateBodyMaterialColor(deltaTime);
			UpdateFlashEffect(deltaTime);
			
			// The protection visual is refreshed each frame the timer was positive, passing false
			// on the frame it runs out.
			if (!bDeleteMe && SpawnProtectionTimer > 0f)
			{
				SpawnProtectionTimer -= deltaTime;
				if (null != spineAnimation) {spineAnimation.ToggleSpawnProtection(SpawnProtectionTimer > 0f);}
			}
		}
		
		#endregion
		
		#region Damage and Knockback
		
		public override bool isMine {
			get{
				// The authority owns every pawn; elsewhere ownership follows the controller, and
				// an unpossessed pawn is not owned.
				if (NxHelper.isAuthourity()) {return true;}
				if (Controller != null) {return Controller.isMine;}
				return false;
			}
		}
		
		/// <summary>
		/// Refuses dead pawns, zero momentum, moves that disable both movement and physics, and
		/// knockback-immune pawns.
		/// </summary>
		public virtual bool CanKnockbackBySM(HHGamePawn EventInstigator, Vector3 Momentum, Vector3 HitPoint) {
			if (Health <= 0 || MathHelperInternal.IsZero(Momentum) || ESpecialMove.SM_None != SpecialMove && null != SpecialMoves[(int)SpecialMove] && SpecialMoves[(int)SpecialMove].bDisableMovement && SpecialMoves[(int)SpecialMove].bDisablePhysics || bImmuneKnockback)
				return false;
			return true;
		}
		
		/// <summary>
		/// Pushes the pawn by momentum shaped by its avoidance agent and clamped to the level. It
		/// returns true only if the pawn ended somewhere other than OldLocation, and the
		/// root-motion sweep treats that as the way being cleared.
		/// </summary>
		public virtual bool PerformKnockbackBySM(HHGamePawn EventInstigator, Vector3 Momentum, Vector3 HitPoint) {
			if (!CanKnockbackBySM(EventInstigator, Momentum, HitPoint)) {return false;}
			Momentum = SimpleMove(Momentum);
			if (MathHelperInternal.IsZero(Momentum)) {return false;}
			transform.position = LimitPlayerLocation(transform.position + Momentum);
			if (OldLocation != Location) {
				Velocity = (Location - OldLocation) / Time.deltaTime;
				UpdateLocalAvoidanceAgentVelocity();
			}
			return OldLocation != Location;
		}
		
		/// <summary>
		/// Facing right unless flipped.
		/// </summary>
		public Vector3 GetPawnDirection()
		{
			return (!IsFlip ? Vector3.right : Vector3.left);
		}
		
		/// <summary>
		/// Pixels per second after the speed multiplier: 120 at 1.25 gives 150.
		/// </summary>
		public override float GetPawnSpeed()
		{
			return (MovementSpeed * MaxSpeedModifier());
		}
		
		public override float MaxSpeedModifier()
		{
			return SpeedRateMultiplier;
		}
		
		public Vector3 GoalLocation { get; private set; }
		
		/// <summary>
		/// Free movement needs no active move; bCommandExecutable below also allows commands during
		/// a move.
		/// </summary>
		public virtual bool bCanMovable {get{return ESpecialMove.SM_None == SpecialMove && Health > 0 && !Freezed && !IsStunned() && !IsKnockdown() && !IsKnockback();}}
		
		public virtual bool bCommandExecutable {get{return Health > 0 && !Freezed && !IsStunned() && !IsKnockdown() && !IsKnockback();}}
		
		/// <summary>
		/// A target with no horizontal offset stops the pawn. Otherwise the goal is stored, but the
		/// pawn turns only if the target is at least one collision radius away, so tiny offsets do
		/// not flip facing. With radius 0.5, a target 0.3 away sets the goal without turning.
		/// </summary>
		public void SetMoveTo(
			Vector3 from,
			Vector3 to)
		{
			Vector3 Dir = to - from;
			Dir.y = 0;
			if (MathHelperInternal.IsZero(Dir))
			{
				Acceleration = Vector3.zero;
				Velocity = Vector3.zero;
			}
			else
			{
				GoalLocation = to;

				if (MathHelperInternal.SizeSquared2D(to - from) >= MathHelperInternal.Squared(GetCollisionRadius()))
					SetDirection(Dir);
			}
		}
		
		public void ForcedStopWalking()
		{
			// Stops the AI walk, zeroes motion and tells the avoidance agent. Deleted pawns are
			// left alone.
			if (bDeleteMe) {return;}
			myAIController.ForcedStopWalking();
			Acceleration = Vector3.zero;
			Velocity = Vector3.zero;
			UpdateLocalAvoidanceAgentVelocity();
		}
		
		/// <summary>
		/// True while the current move locks movement.
		/// </summary>
		public bool bDisableMovement {
			get { return SpecialMove != ESpecialMove.SM_None && null != SpecialMoves[(int)SpecialMove] && SpecialMoves[(int)SpecialMove].bDisableMovement; }
		}
		
		public override void performPhysics(float DeltaSeconds) {
			if (bDeleteMe) {return;}
			
			// The controller's move timer counts down by the same physics delta.
			startNewPhysics(DeltaSeconds, 0);
			
			if (null != Controller) {
				Controller.MoveTimer -= DeltaSeconds;
			}
		}
		
		/// <summary>
		/// Simulated proxies get no physics here.
		/// </summary>
		protected override void performSimulatedPhysics(float DeltaSeconds){}
		
		/// <summary>
		/// Stops dead without a controller or while the current move locks movement. Otherwise it
		/// turns Acceleration into a 2D direction, updates Velocity with the pawn's speed and the
		/// area's friction, steps the position, clamps it to the level and re-derives Velocity from
		/// the actual distance since OldLocation.
		/// </summary>
		public override void physWalking(float deltaTime, int Iterations) {
			if (null == Controller || ESpecialMove.SM_None != SpecialMove && null != SpecialMoves[(int)SpecialMove] && SpecialMoves[(int)SpecialMove].bDisableMovement) {
				Acceleration = Vector3.zero;
				Velocity = Vector3.zero;
				return;
			}
			
			Vector3 pos = Location;
			Vector3 delta = Vector3.zero;
			
			Vector3 AccelDir = MathHelperInternal.IsZero(Acceleration) ? Acceleration : MathHelperInternal.Normal2D(Acceleration);
			CalcVelocity(
				ref AccelDir,
				deltaTime,
				GetPawnSpeed() * HHGame.MakePixelPerfectUnit,
				HHPhysicsArea.GetFriction(this.Location),
				0,
				true,
				0);
			
			// Velocity is kept flat before integrating.
			_Velocity.y=0;
			delta = Velocity * deltaTime;
			
			// With no movement this step, the function returns before the mesh sync below.
			if (MathHelperInternal.IsZero(delta)) {return;}
			
			pos += delta;
			transform.position = LimitPlayerLocation(pos);
			
			if (PhysicsState == EPhysics.Walking) {
				Velocity = (Location - OldLocation) / deltaTime;
				_Velocity.y=0;
			}

			// Keeps the mesh on the pawn's position.
			if (null != PawnMesh)
			{
				PawnMesh.position = Location;
			}
		}
		
		protected override void CalcVelocity(
			ref Vector3 AccelDir, float DeltaTime, float MaxSpeed, float Friction, int bFluid, bool bBrake, int bBuoyant)
		{
			// Acceleration is the direction times AccelRate, so a zero direction means braking.
			Acceleration = AccelDir * AccelRate;
			
			// Braking runs in substeps of at most 0.033 seconds. Each substep shrinks velocity by
			// 2 * dt * friction and averages only the samples still pointing the original way. For
			// example, speed 10, friction 5 and dt 0.05 give 6.7 then 5.561, and the weighted
			// result is about 6.31.
			if (bBrake && MathHelperInternal.IsZero(Acceleration))
			{
				Vector3 OldVelocity = Velocity;
				Vector3 NewVelocity = Vector3.zero;
				
				float TimeLeft = DeltaTime;
				while (TimeLeft > 0.0f)
				{
					float	SubTimeStep	= TimeLeft > 0.033f ? 0.033f : TimeLeft;
					TimeLeft -= SubTimeStep;
					
					Velocity = Velocity - 2 * Velocity * SubTimeStep * Friction;
					
					if (Vector3.Dot(Velocity, OldVelocity) > 0.0f) {NewVelocity += SubTimeStep * Velocity / DeltaTime;}
				}
				
				Velocity = NewVelocity;
				
				// Stops outright if braking reversed direction or left a squared speed below 0.1,
				// that is a speed under about 0.32.
				if (Vector3.Dot(OldVelocity, Velocity) < 0.0f || Velocity.sqrMagnitude < (0.1f))
					Velocity=Vector3.zero;
			}
			else
			{
				// While accelerating, velocity is turned toward the input direction with its speed
				// kept, at a rate set by friction.
				Velocity = Velocity - (Velocity - AccelDir * Velocity.magnitude) * DeltaTime * Friction;
			}
			
			// bFluid is 0 from physWalking, so this only adds Acceleration * DeltaTime.
			Velocity = Velocity * (1f - bFluid * Friction * DeltaTime) + Acceleration * DeltaTime;
			
			// The speed cap applies only while there is input, so braking is never clamped.
			if (!MathHelperInternal.IsZero(Acceleration) && (Velocity.sqrMagnitude > MaxSpeed * MaxSpeed)) {
				Velocity = Velocity.normalized * MaxSpeed;
			}
			// slow down when moving in a diagonal direction
			float rfSlowDown = 0.5f + Mathf.Abs(GlobalMath.CosTab(Mathf.Atan2(AccelDir.z, AccelDir.x))) * 0.5f;
			// The factor is 0.5 plus half of the absolute CosTab of the heading angle; it scales
			// the whole velocity after the speed cap.
			Velocity = Velocity * rfSlowDown;
		}

		#endregion
		
		#region SkelAnim ADDITIONALS
		
		/// <summary>
		/// Pins the skeleton's root bone X at 0 on every local update of the bound skeleton.
		/// </summary>
		protected virtual void UpdateRootBonesDelegate(SkeletonRenderer skeleton)
		{
			skeleton.skeleton.RootBone.X = 0;
		}
		
		/// <summary>
		/// True only when the asset names a won-the-match animation and the skeleton has it.
		/// </summary>
		public bool	HasWonTheMatchAnim	{ get {return null != spineCharacterAsset ? null != GetAnimation(spineCharacterAsset.PawnAnim_WonTheMatch) : false; } }
		
		public string GetWonTheMatchAnimName()
		{
			return null != spineCharacterAsset ? spineCharacterAsset.PawnAnim_WonTheMatch : string.Empty;
		}
		
		public string[] GetHitReactionAnimNames()
		{
			return null != spineCharacterAsset ? spineCharacterAsset.PawnAnim_HitReaction : null;
		}
		
		public string GetFullBodyHitReactionAnimName()
		{
			return null != spineCharacterAsset ? spineCharacterAsset.PawnAnim_FullBodyHitReaction : null;
		}
		
		public string GetRoarAnimName()
		{
			return null != spineCharacterAsset ? spineCharacterAsset.PawnAnim_Roar : null;
		}
		
		/// <summary>
		/// These wrappers return a duration from the skeleton, or 0 when no skeleton is bound.
		/// </summary>
		public float PlayAnimation(int trackIndex, string  AnimName, bool loop) {
			if (null != spineAnimation) {return spineAnimation.PlayAnimation(trackIndex, AnimName, loop);}
			else {return 0;}
		}
		public float PlayAnimation(float Rate, int trackIndex, string  AnimName, bool loop) {
			if (null != spineAnimation) {return spineAnimation.PlayAnimation(Rate, trackIndex, AnimName, loop);}
			else {return 0;}
		}
		public float PlayAnimation(float Rate, int trackIndex, string  AnimName, bool loop, bool bOverride) {
			if (null != spineAnimation) {return spineAnimation.PlayAnimation(Rate, trackIndex, AnimName, loop, bOverride);}
			else {return 0;}
		}
		public float PlayQueueAnimation(int trackIndex, string AnimName, bool loop, float delay) {
			if (null != spineAnimation) {return spineAnimation.PlayQueueAnimation(trackIndex, AnimName, loop, delay);}
			else {return 0;}
		}
		public float PlayAnimationByDuration(float duration, int trackIndex,  string  AnimName, bool loop) {
			if (null != spineAnimation) {return spineAnimation.PlayAnimationByDuration(duration, trackIndex, AnimName, loop);}
			else {return 0;}
		}
		public float PlayAnimationByDuration(float duration, int trackIndex,  string  AnimName, bool loop, bool bOverride) {
			if (null != spineAnimation) {return spineAnimation.PlayAnimationByDuration(duration, trackIndex, AnimName, loop, bOverride);}
			else {return 0;}
		}
		public float PlayQueueAnimationByDuration(float duration, int trackIndex, string AnimName, bool loop, float delay) {
			if (null != spineAnimation) {return spineAnimation.PlayQueueAnimationByDuration(duration, trackIndex, AnimName, loop, delay);}
			else {return 0;}
		}

		/// <summary>
		/// Subscribed to OnSystemFinished. It forwards to the current move only for this pawn's own
		/// skeleton and only while a move runs.
		/// </summary>
		public void		AnimEndNotify(SpineExtends.HHSkeletonAnimation skeletonAnimation, Spine.AnimationState state, int trackIndex, int loopCount)
		{
			if (skeletonAnimation == spineAnimation && ESpecialMove.SM_None != SpecialMove) {
				SpecialMoves[(int)SpecialMove].SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
			}
		}

		/// <summary>
		/// Effect notifies go to the current move.
		/// </summary>
		public void	AnimNotify_PlayEffect(NxEmitterBase playEmitter)
		{
			if (ESpecialMove.SM_None != SpecialMove) {
				SpecialMoves[(int)SpecialMove].AnimNotify_PlayEffect(playEmitter);
			}
		}
		
		public void AnimNotify_PlayBombardEffects(
			SpineExtends.HHSpineAnimNotifyScriptable_PlayBombardEffects animNotifyData,
			SpineExtends.HHSkeletonAnimation thisSkeletonAnimation,
			Spine.TrackEntry trackEntry)
		{
			if (ESpecialMove.SM_None != SpecialMove) {
				SpecialMoves[(int)SpecialMove].AnimNotify_PlayBombardEffect(animNotifyData, thisSkeletonAnimation, trackEntry);
			}
		}
		
		public void AnimNotify_PlayFiringEffect(
			SpineExtends.HHSpineAnimNotifyScriptable_PlayFiringEffect animNotifyData,
			SpineExtends.HHSkeletonAnimation thisSkeletonAnimation,
			Spine.TrackEntry trackEntry)
		{
			// Firing effects go to the weapon, not the move, and only while a move runs.
			if (ESpecialMove.SM_None != SpecialMove && null != myWeapon) {
				myWeapon.AnimNotify_PlayFiringEffect(animNotifyData, thisSkeletonAnimation, trackEntry);
			}
		}
		
		public bool AnimNotify_PlayFootDownEffect(
			SpineExtends.HHSpineAnimNotifyScriptable_PlayFootDownEffect animNotifyData,
			SpineExtends.HHSkeletonAnimation thisSkeletonAnimation,
			Spine.TrackEntry trackEntry)
		{
			// Tells the notify whether to play: true when there is no local player controller or
			// the pawn is not on the local player's team.
			return null == HHNetworkPlayer.LocalPC || !HHNetworkPlayer.LocalPC.IsSameTeam((IActor)this);
		}
		
		public void AnimNotify_PlayBuffEnforceEffect(
			SpineExtends.HHSpineAnimNotifyScriptable_BuffEnforce animNotifyData,
			SpineExtends.HHSkeletonAnimation thisSkeletonAnimation,
			Spine.TrackEntry trackEntry)
		{
			if (ESpecialMove.SM_None != SpecialMove && null != SpecialMoves[(int)SpecialMove]) {
				SpecialMoves[(int)SpecialMove].AnimNotify_PlayBuffEnforceEffect(animNotifyData, thisSkeletonAnimation, trackEntry);
			}
		}
		
		/// <summary>
		/// Guided projectiles are drawn by the current move through AnimNotify_DrawGuidedProjectile
		/// instead.
		/// </summary>
		public void DrawGuidedProjectile(SpineExtends.HHSpineAnimNotifyScriptable_GuidedProjectile animNotifyData){}
		
		public void AnimNotify_DrawGuidedProjectile(
			SpineExtends.HHSpineAnimNotifyScriptable_GuidedProjectile animNotifyData,
			SpineExtends.HHSkeletonAnimation thisSkeletonAnimation,
			Spine.TrackEntry trackEntry)
		{
			if (ESpecialMove.SM_None != SpecialMove && null != SpecialMoves[(int)SpecialMove]) {
				SpecialMoves[(int)SpecialMove].AnimNotify_DrawGuidedProjectile(animNotifyData, thisSkeletonAnimation, trackEntry);
			}
		}
		
		public void AnimNotify_TakeDamage(
			SpineExtends.HHSpineAnimNotifyScriptable_TakeDamage animNotifyData,
			SpineExtends.HHSkeletonAnimation thisSkeletonAnimation,
			Spine.TrackEntry trackEntry)
		{
			if (ESpecialMove.SM_None != SpecialMove && null != SpecialMoves[(int)SpecialMove]) {
				SpecialMoves[(int)SpecialMove].AnimNotify_TakeDamage(animNotifyData, thisSkeletonAnimation, trackEntry);
			}
		}
		
		/// <summary>
		/// Takes an afterimage of the current skeleton pose from the pool, starting to fade at
		/// once.
		/// </summary>
		public SpineExtends.HHSkeletonAfterimageRenderer SpawnAfterimage(Color32 inColor, float inFadeSpeed)
		{
			return NxMonoSingleton<HHSpineAfterimagePool>.instance.SpawnAfterimage(spineAnimation, inColor, inFadeSpeed, 0f);
		}
		
		public SpineExtends.HHSkeletonAfterimageRenderer SpawnAfterimage(Color32 inColor, float inFadeSpeed, float inFadeDelay)
		{
			return NxMonoSingleton<HHSpineAfterimagePool>.instance.SpawnAfterimage(spineAnimation, inColor, inFadeSpeed, inFadeDelay);
		}
		
		/// <summary>
		/// Direct slot lookup with no range or null check.
		/// </summary>
		public HHSpecialMove FindSpecialMove(ESpecialMove AMove) {return SpecialMoves[(int)AMove];}
		public HHSpecialMove FindSpecialMove(HHSkillInventory inv) {
			return FindSpecialMove(inv.SpecialMove);
		}
		
		/// <summary>
		/// Like AnimEndNotify but without checking which skeleton raised the event.
		/// </summary>
		protected void SM_AnimEndNotify(
			SpineExtends.HHSkeletonAnimation skeletonAnimation,
			Spine.AnimationState state, int trackIndex,
			int loopCount)
		{
			if (ESpecialMove.SM_None != SpecialMove) {
				SpecialMoves[(int)SpecialMove].SM_AnimEndNotify(skeletonAnimation, state, trackIndex, loopCount);
			}
		}
		
		/// <summary>
		/// Linear search of the registry by exact class; a subclass does not match. The first
		/// matching entry decides the slot.
		/// </summary>
		public HHSpecialMove FindSpecialMove(Type InSpecialMoveClasstype)
		{
			if (null == InSpecialMoveClasstype) {return null;}
			var maxSpecialMoves=PawnSpecialMoves.Count;
			for (var i=0; i < maxSpecialMoves; ++i)
			{
				if (PawnSpecialMoves[i].SpecialMoveClasstype.Equals(InSpecialMoveClasstype))
				{
					return SpecialMoves[(int)PawnSpecialMoves[i].SpecialMove];
				}
			}
			return null;
		}
		
		/// <summary>
		/// A pawn can summon when any registered move is of the summon class.
		/// </summary>
		public bool HasSummonSpecialMove(){return null != FindSpecialMove(HHHelper.SM_SummonClass);}

		public HSM_PlayCustomAnimation SM_PlayCustomAnim {get;private set;}
		
		/// <summary>
		/// Short form with no duration and no loop count.
		/// </summary>
		public bool PlayCustomAnimation(string customAnimation, bool bForced)
		{
			return PlayCustomAnimation(customAnimation, bForced, 0f, 0);
		}
		
		public bool PlayCustomAnimation(
			string customAnimation,
			bool bForced,
			float AnimationDuration,
			int loopCount)
		{
			// Falls back to the slot instance if the cached reference is missing.
			if (null == SM_PlayCustomAnim) {SM_PlayCustomAnim = SpecialMoves[(int)ESpecialMove.SM_PlayCustomAnimation] as HSM_PlayCustomAnimation;}
			if (null == SM_PlayCustomAnim) {return false;}
			Spine.Animation newAnim = GetAnimation(customAnimation);
			if (null == newAnim) {return false;}
			// Returns true whenever the animation exists, even when the move was not allowed to
			// start; false only when the move or the animation is missing.
			if (bForced || CanDoSpecialMove(ESpecialMove.SM_PlayCustomAnimation)) {
				SM_PlayCustomAnim.AnimName = customAnimation;
				SM_PlayCustomAnim.AnimationDuration = AnimationDuration;
				SM_PlayCustomAnim.loopCount = loopCount;
				DoSpecialMove(ESpecialMove.SM_PlayCustomAnimation, bForced);
			}
			return true;
		}

		#region Special Move Functions
		
		public bool SimpleCanDoSpecialMove(ESpecialMove AMove)
		{
			// The idle move is always allowed; other moves only need a registry entry.
			if (ESpecialMove.SM_None == AMove) {return true;}
			return HHGenericHelper.Find(PawnSpecialMoves, AMove) != null;
		}
		
		public bool	CanDoSpecialSkillMove(ESpecialMove AMove){
			// Skill moves need the pawn alive, skills not blocked, and no stun, knockdown or
			// knockback, and the slot must hold an HSM_SkillMoveBase.
			if (ESpecialMove.SM_None == AMove || Health <= 0 || CommonConstant.ECanNotBeUsedSkillType.eCanNotBeUsed_None != bCanNotBeUsedSkill || IsStunned() || IsKnockdown() || IsKnockback()) {return false;}
			if (!(SpecialMoves[(int)AMove] is HSM_SkillMoveBase)) {return false;}
			return CanDoSpecialMove(AMove, false);
		}
		
		public bool	CanDoSpecialSkillMove(HHSkillInventory inv){
			if (null == inv) {return false;}
			return CanDoSpecialSkillMove(inv.SpecialMove);
		}
		
		/// <summary>
		/// The same pawn-state gate as CanDoSpecialSkillMove without checking any particular move.
		/// </summary>
		public bool	SimpleCanDoSpecialSkillMove(){
			if (Health <= 0 || CommonConstant.ECanNotBeUsedSkillType.eCanNotBeUsed_None != bCanNotBeUsedSkill || IsStunned() || IsKnockdown() || IsKnockback()) {return false;}
			return true;
		}
		
		public bool	CanDoSpecialMove(ESpecialMove AMove) {return CanDoSpecialMove(AMove, false);}
		
		/// <summary>
		/// SM_None always passes. Other moves need the pawn to have physics (PlayDying sets it to
		/// None, blocking every unforced move), a registry entry with a class and an instance,
		/// which is rebuilt if missing. The current move must allow chaining, and the move's own
		/// check must pass.
		/// </summary>
		public bool	CanDoSpecialMove(ESpecialMove AMove, bool bForceCheck) {
			if (ESpecialMove.SM_None == AMove) {return true;}
			var moveIndex = PawnSpecialMoves.FindIndex(x => x.SpecialMove == AMove);
			if (PhysicsState != EPhysics.None && moveIndex != -1) {
				if (null != PawnSpecialMoves[moveIndex].SpecialMoveClasstype && VerifySMHasBeenInstanced(AMove))
				{
					return CanChainSpecialMove(AMove) && SpecialMoves[(int)AMove].CanDoSpecialMove(bForceCheck);
				}
			}
			return false;
		}
		
		/// <summary>
		/// Allowed when idle, or when the current move chains into or yields to the next, or the
		/// next move overrides the current one.
		/// </summary>
		public bool CanChainSpecialMove(ESpecialMove NextMove)
		{
			return
				ESpecialMove.SM_None == SpecialMove ||
				SpecialMoves[(int)SpecialMove].CanChainMove(NextMove) ||
				SpecialMoves[(int)SpecialMove].CanOverrideMoveWith(NextMove) ||
				SpecialMoves[(int)NextMove].CanOverrideSpecialMove(SpecialMove);
		}
		
		/// <summary>
		/// Rebuilds a missing instance from its registry entry. With no usable entry the slot is
		/// left null and false returned. SM_None gives false.
		/// </summary>
		public bool	VerifySMHasBeenInstanced(ESpecialMove AMove) {
			if (ESpecialMove.SM_None != AMove) {
				if ((int)AMove >= SpecialMoves.Length || null == SpecialMoves[(int)AMove]) {
					var idx = PawnSpecialMoves.FindIndex(x => x.SpecialMove == AMove);
					if (idx != -1 && null != PawnSpecialMoves[idx].SpecialMoveClasstype) {
						SpecialMoves[(int)AMove] = GameSpecialMove.CreateInstance(PawnSpecialMoves[idx].SpecialMoveClasstype) as HHSpecialMove;
						SpecialMoves[(int)AMove].CacheOwner(this);
					}
					else {
						SpecialMoves[(int)AMove] = null;
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Packs move, partner pawn and flags so a request can be stored as pending and replayed
		/// unchanged.
		/// </summary>
		public SMStruct	FillSMStructFromParams(ESpecialMove InSpecialMove, HHGamePawn InInteractionPawn){
			return FillSMStructFromParams(InSpecialMove, InInteractionPawn, 0);
		}
		
		public SMStruct	FillSMStructFromParams(ESpecialMove InSpecialMove, HHGamePawn InInteractionPawn, int InSpecialMoveFlags){
			return new SMStruct() {
				SpecialMove = InSpecialMove,
				InteractionPawn = InInteractionPawn,
				Flags = InSpecialMoveFlags,
			};
		}
		
		public string SMStructToString(SMStruct InSMStruct) {
			return string.Format("[SpecialMove: {0}, InteractionPawn: {1}, SpecialMoveFlags: {2}]",
				InSMStruct.SpecialMove, InSMStruct.InteractionPawn, InSMStruct.Flags);
		}
		
		public string	SpecialMoveToString(ESpecialMove InSpecialMove, HHGamePawn InInteractionPawn, int InSpecialMoveFlags) {
			return string.Format("[SpecialMove: {0}, InteractionPawn: {1}, SpecialMoveFlags: {2}]",
				InSpecialMove, InInteractionPawn, InSpecialMoveFlags);
		}
		
		public void	DoSpecialMove(ESpecialMove NewMove) {DoSpecialMove(NewMove, false);}
		public void	DoSpecialMove(ESpecialMove NewMove, bool bForceMove) {DoSpecialMove(NewMove, bForceMove, null);}
		public void	DoSpecialMove(ESpecialMove NewMove, bool bForceMove, HHGamePawn InInteractionPawn) {
			DoSpecialMove(NewMove, bForceMove, InInteractionPawn, 0);
		}
		public void	DoSpecialMove(ESpecialMove NewMove, bool bForceMove, HHGamePawn InInteractionPawn, int InSpecialMoveFlags) {
			DoSpecialMove(NewMove, bForceMove, InInteractionPawn, InSpecialMoveFlags, false);
		}
		/// <summary>
		/// Central move switch. Requests for the move already running only update flags and
		/// partner. Requests arriving while a move is ending are queued. Unforced requests that can
		/// neither override nor chain are logged and dropped. Otherwise the current move is ended,
		/// a queued move may run instead of ending to idle, and the new move is assigned and
		/// started.
		/// </summary>
		public void	DoSpecialMove(
			ESpecialMove NewMove,
			bool bForceMove,
			HHGamePawn InInteractionPawn,
			int InSpecialMoveFlags,
			bool bSkipReplication) {
			// Moves that have no registry entry cannot be instanced and are ignored.
			if (ESpecialMove.SM_None != NewMove && !VerifySMHasBeenInstanced(NewMove)) return;

			ESpecialMove PrevMove;
			ESpecialMove FirstPendingMove;
			SMStruct		newSpecialMoveStruct = FillSMStructFromParams(NewMove, InInteractionPawn, InSpecialMoveFlags);
			// A replay clears the pending slot first so the same move cannot be replayed again.
			if (bIsPendingMove) {
				PendingSpecialMoveStruct = FillSMStructFromParams(ESpecialMove.SM_None, null, 0);
			}

			// Already doing it, just update special move flags
			if (NewMove == SpecialMove) {
				// Re-requesting the running move only refreshes its flags; the move is told
				// through SpecialMoveFlagsUpdated.
				if (ESpecialMove.SM_None != NewMove && InSpecialMoveFlags != SpecialMoveFlags) {
					SpecialMoveFlags = InSpecialMoveFlags;
					SpecialMoves[(int)NewMove].SpecialMoveFlagsUpdated();
				}
				if (InInteractionPawn != InteractionPawn) {InteractionPawn = InInteractionPawn;}
				return;
			}
			
			// We are currently in an end function, pend the move for now
			if (bEndingSpecialMove) {
				// The latest request in the ending window replaces any earlier queued one.
				PendingSpecialMoveStruct = newSpecialMoveStruct;
				return;
			}
			
			// A move that may override the current one is forced; otherwise it is chained or lost
			if (!bIsPendingMove && !bForceMove && ESpecialMove.SM_None != SpecialMove && ESpecialMove.SM_None != NewMove) {
				// If either move allows an override, the request is forced. Otherwise a chainable
				// request is queued and anything else is dropped with a warning, and the current
				// move keeps running.
				if (SpecialMoves[(int)SpecialMove].CanOverrideMoveWith(NewMove) || SpecialMoves[(int)NewMove].CanOverrideSpecialMove(SpecialMove)) {
					bForceMove = true;
				} else {
					if (SpecialMoves[(int)SpecialMove].CanChainMove(NewMove)) {
						PendingSpecialMoveStruct = newSpecialMoveStruct;
					} else {
						Debug.LogWarning(Time.time + " - " + this + 
							" DoSpeicalMove() Cannot override, cannot chain."+NewMove+"is lost!"+
							" SpecialMove:"+SpecialMove+"Pending:"+SMStructToString(PendingSpecialMoveStruct));
					}
					return;
				}
			}

			// Check if it is possible to change to a different special move
			// Can always change to a 0 move
			if (ESpecialMove.SM_None == NewMove || bForceMove || CanDoSpecialMove(NewMove, false)) {
				// Ending runs with SpecialMove already set to SM_None and bEndingSpecialMove set,
				// so end callbacks see no running move and queue any requests they make. When
				// ending to idle with a move queued, the queued move is passed as the next move.
				PrevMove = SpecialMove;
				if (ESpecialMove.SM_None != SpecialMove && !bIsPendingMove) {
					bEndingSpecialMove = true;

					SpecialMove = ESpecialMove.SM_None;
					SpecialMoveEnded(PrevMove, ESpecialMove.SM_None == NewMove && PendingSpecialMoveStruct.SpecialMove != ESpecialMove.SM_None ? PendingSpecialMoveStruct.SpecialMove : NewMove);
					bEndingSpecialMove = false;
				}

				// Ending to idle with a queued move: the old value is restored, the queued move is
				// replayed as a pending move, and LastCanDoSpecialMoveTime is backdated one second
				// first.
				if (ESpecialMove.SM_None == NewMove && ESpecialMove.SM_None != PendingSpecialMoveStruct.SpecialMove) {
					SpecialMove = PrevMove;
					FirstPendingMove = PendingSpecialMoveStruct.SpecialMove; // Save this move from being overwritten
					bIsPendingMove = true;

					// Force it to work
					
					SpecialMoves[(int)PendingSpecialMoveStruct.SpecialMove].LastCanDoSpecialMoveTime = Time.time - 1f;
					DoSpecialMoveFromStruct(PendingSpecialMoveStruct, false);
					
					bIsPendingMove = false;

					// If the replay set the queued move, the work is done. Otherwise execution
					// continues and the original request, possibly SM_None, is assigned below.
					if (SpecialMove == FirstPendingMove) {return;}
					// Else it failed and we've been overwritten with a new value, continue
				}
				
				// Start this special move
				SpecialMove = newSpecialMoveStruct.SpecialMove;
				// Assigns the request's partner pawn and flags along with the move;
				// SpecialMoveAssigned records the previous move and time.
				InteractionPawn = newSpecialMoveStruct.InteractionPawn;
				SpecialMoveFlags = newSpecialMoveStruct.Flags;
				SpecialMoveAssigned(SpecialMove, PrevMove);

				
				// Only real moves get a start callback. A forced start also discards any queued
				// move so nothing chains after it.
				if (ESpecialMove.SM_None != SpecialMove) {
					SpecialMoveStarted(SpecialMove, PrevMove, bForceMove);
					if (bForceMove) {
						PendingSpecialMoveStruct = FillSMStructFromParams(ESpecialMove.SM_None, null, 0);
					}
				}
			}
		}
		
		/// <summary>
		/// Replays a stored request with its partner and flags.
		/// </summary>
		public void	DoSpecialMoveFromStruct(SMStruct InSpecialMoveStruct) {DoSpecialMoveFromStruct(InSpecialMoveStruct, false);}
		public void	DoSpecialMoveFromStruct(SMStruct InSpecialMoveStruct, bool bForceMove) {
			DoSpecialMove(InSpecialMoveStruct.SpecialMove, bForceMove, InSpecialMoveStruct.InteractionPawn, InSpecialMoveStruct.Flags, false);
		}
		
		public void SpecialMoveAssigned(ESpecialMove NewMove, ESpecialMove PrevMove)
		{
			PreviousSpecialMove = PrevMove;
			PreviousSpecialMoveTime = Time.time;
		}
		
		/// <summary>
		/// The player controller, if any, hears about the start before the move itself.
		/// </summary>
		public void SpecialMoveStarted(ESpecialMove NewMove, ESpecialMove PrevMove, bool bForced){
			if (ESpecialMove.SM_None != NewMove) {
				HHPlayerController playerController = Controller as HHPlayerController;
				if (null != playerController) {playerController.SpecialMoveStarted(NewMove);}
				if (null != SpecialMoves[(int)NewMove]) {
					SpecialMoves[(int)NewMove].SpecialMoveStarted(bForced, PrevMove);
				}
			}
		}
		
		/// <summary>
		/// Only the ended move is told, with the move coming next.
		/// </summary>
		public void SpecialMoveEnded(ESpecialMove PrevMove, ESpecialMove NextMove) {
			if (ESpecialMove.SM_None != PrevMove && null != SpecialMoves[(int)PrevMove]) {
				SpecialMoves[(int)PrevMove].SpecialMoveEnded(PrevMove, NextMove);
			}
		}
		
		public void	EndSpecialMove() {EndSpecialMove(ESpecialMove.SM_None);}
		
		public void	EndSpecialMove(ESpecialMove SpecialMoveToEnd) {
			// Only do stuff if there is actually a special move going on
			if (IsDoingASpecialMove()) {
				// If the pending special move is the one they are trying to end, cancel the pending move
				if (ESpecialMove.SM_None != SpecialMoveToEnd && PendingSpecialMoveStruct.SpecialMove == SpecialMoveToEnd) {PendingSpecialMoveStruct = FillSMStructFromParams(ESpecialMove.SM_None, null, 0);}
				
				// Ending a specific move also cancels it if it is only queued; the running move is
				// stopped only when it matches or no move was named. Stopping is a forced switch
				// to SM_None, which can still start a queued move.
				if (ESpecialMove.SM_None == SpecialMoveToEnd || IsDoingSpecialMove(SpecialMoveToEnd)) {DoSpecialMove(ESpecialMove.SM_None, true, null, 0, false);}
			}
		}
		
		public void	LocalEndSpecialMove() {LocalEndSpecialMove(ESpecialMove.SM_None);}
		
		/// <summary>
		/// Only locally controlled pawns end moves here; SM_None means the running move.
		/// </summary>
		public void	LocalEndSpecialMove(ESpecialMove SpecialMoveToEnd) {
			if (!IsLocallyControlled()) {return;}
			if (ESpecialMove.SM_None == SpecialMoveToEnd) {SpecialMoveToEnd = SpecialMove;}
			if (ESpecialMove.SM_None != SpecialMoveToEnd) {EndSpecialMove(SpecialMoveToEnd);}
		}
		
		/// <summary>
		/// Both report false while a move is being ended.
		/// </summary>
		public bool	IsDoingSpecialMove(ESpecialMove AMove){return SpecialMove == AMove && !bEndingSpecialMove;}
		public bool	IsDoingASpecialMove(){return ESpecialMove.SM_None != SpecialMove && !bEndingSpecialMove;}
		
		/// <summary>
		/// True while any of the ten skill slots is running.
		/// </summary>
		public bool	IsDoingSkillSpecialMove(){
			return IsDoingSpecialMove(ESpecialMove.SM_Skill01) ||
					IsDoingSpecialMove(ESpecialMove.SM_Skill02) ||
					IsDoingSpecialMove(ESpecialMove.SM_Skill03) ||
					IsDoingSpecialMove(ESpecialMove.SM_Skill04) ||
					IsDoingSpecialMove(ESpecialMove.SM_Skill05) ||
					IsDoingSpecialMove(ESpecialMove.SM_Skill06) ||
					IsDoingSpecialMove(ESpecialMove.SM_Skill07) ||
					IsDoingSpecialMove(ESpecialMove.SM_Skill08) ||
			        IsDoingSpecialMove(ESpecialMove.SM_Skill09) ||
			        IsDoingSpecialMove(ESpecialMove.SM_Skill10);
		}
		
		public float SM_Play(string AnimName, float Rate)
		{
			return SM_Play(AnimName, Rate, true, false, 0f);
		}
		/// <summary>
		/// With bOverride the animation replaces track 0; otherwise it is queued. A non-positive
		/// duration, as returned when the skeleton cannot play it, falls back to a looping "Stand".
		/// </summary>
		public float SM_Play(string AnimName, float Rate, bool bOverride, bool bLooping, float PlayBlendOutTime)
		{
			float returnAnimDuration=0f;
			if (!string.IsNullOrEmpty(AnimName) && spineAnimation != null) {
				if (bOverride){
					returnAnimDuration = spineAnimation.PlayAnimation(Rate, 0, AnimName, bLooping, true);
				}
				else{
					returnAnimDuration = spineAnimation.PlayQueueAnimation(Rate, 0, AnimName, bLooping, 0f);
				}
				
				if (0f >= returnAnimDuration)
					spineAnimation.PlayAnimation(Rate, 0, "Stand", true, false);
			}
			
			return returnAnimDuration;
		}
		
		public void SM_PlayByDuration(string AnimName, float Duration)
		{
			SM_PlayByDuration(AnimName, Duration, true, false, 0f);
		}
		
		/// <summary>
		/// Plays with the length stretched to Duration; no fallback animation is played.
		/// </summary>
		public void SM_PlayByDuration(string AnimName, float Duration, bool bOverride, bool bLooping, float PlayBlendOutTime)
		{
			if (!string.IsNullOrEmpty(AnimName) && spineAnimation != null) {
				if (bOverride){
					spineAnimation.PlayAnimationByDuration(Duration, 0, AnimName, bLooping, true);
				}
				else{
					spineAnimation.PlayQueueAnimationByDuration(Duration, 0, AnimName, bLooping, 0f);
				}
			}
		}
		
		// Get Spine Animation
		public float GetCurrentAnimationDuration()
		{
			if (null != spineAnimation)
			{
				return spineAnimation.currentAnimDuration;
			}
			
			return 0f;
		}

		public float GetCurrentAnimationLeftTime()
		{
			if (null != spineAnimation)
			{
				return spineAnimation.currentAnimLeftTime;
			}
			
			return 0f;
		}
		
		/// <summary>
		/// Returns -1 without a skeleton, so callers can tell that apart from time 0.
		/// </summary>
		public float GetCurrentAnimationTime()
		{
			if (null != spineAnimation)
			{
				return spineAnimation.currentAnimTime;
			}
			
			return -1f;
		}
		
		/// <summary>
		/// Without a skeleton the rate reads as 1.
		/// </summary>
		public float GetCurrentAnimationSpeedRate()
		{
			if (null != spineAnimation)
			{
				return spineAnimation.currentAnimSpeedRate;
			}
			
			return 1f;
		}
		
		public string[] GetAnimationNameByPrefix(string prefix)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetAnimationNameByPrefix(prefix);
			}
			return null;
		}
		
		public System.Collections.Generic.List<string> GetAnimationNameListByPrefix(string prefix)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetAnimationNameListByPrefix(prefix);
			}
			return null;
		}
		
		public Spine.Animation[] GetAnimationByPrefix(string prefix)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetAnimationByPrefix(prefix);
			}
			return null;
		}
		
		public System.Collections.Generic.List<Spine.Animation> GetAnimationListByPrefix(string prefix)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetAnimationListByPrefix(prefix);
			}
			return null;
		}
		
		public Spine.Animation GetAnimation(string AnimName)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetAnimation(AnimName);
			}
			return null;
		}
		
		/// <summary>
		/// Unchecked lookups by enum or raw index.
		/// </summary>
		public HHSpecialMove	GetSpecialMoves(ESpecialMove AMove)
		{
			return SpecialMoves[(int)AMove];
		}
		
		public HHSpecialMove	GetSpecialMoves(int index)
		{
			return SpecialMoves[index];
		}

		/// <summary>
		/// Socket and bone queries go to the skeleton; without one they return false or null and
		/// leave the out parameters unchanged.
		/// </summary>
		public override bool GetSocketWorldLocation(string InSocketName, ref Vector3 OutLocation)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetSocketWorldLocation(InSocketName, ref OutLocation);
			}
			return false;
		}

		public override bool GetSocketWorldLocationAndRotation(string InSocketName, ref Vector3 OutLocation, ref Quaternion OutRotation)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetSocketWorldLocationAndRotation(InSocketName, ref OutLocation, ref OutRotation);
			}
			return false;
		}
		
		public bool GetSocketWorldLocationAndRotation(Transform SkeletalSocket, ref Vector3 OutLocation, ref Quaternion OutRotation)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetSocketWorldLocationAndRotation(SkeletalSocket, ref OutLocation, ref OutRotation);
			}
			return false;
		}
		
		public Spine.Bone GetBone(string InBoneName)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetBone(InBoneName);
			}
			return null;
		}
		
		public bool GetBoneWorldLocation(string InBoneName, ref Vector3 OutLocation)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetBoneWorldLocation(InBoneName, ref OutLocation);
			}
			return false;
		}
		
		public override bool GetBoneWorldLocationAndRotation(string InBoneName, ref Vector3 OutLocation, ref Quaternion OutRotation)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetBoneWorldLocationAndRotation(InBoneName, ref OutLocation, ref OutRotation);
			}
			return false;
		}
		
		public bool GetBoneWorldLocationAndRotation(Spine.Bone InBone, ref Vector3 OutLocation, ref Quaternion OutRotation)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetBoneWorldLocationAndRotation(InBone, ref OutLocation, ref OutRotation);
			}
			return false;
		}
		
		public override bool GetSocketWorldLocationAndRotationByPrefix(string InSocketPrefix, ref Vector3 OutLocation, ref Quaternion OutRotation)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetSocketWorldLocationAndRotationByPrefix(InSocketPrefix, ref OutLocation, ref OutRotation);
			}
			return false;
		}

		public override bool HasSocketByName(string InSocketName)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.HasSocketByName(InSocketName);
			}
			return false;
		}
		
		public Transform	GetSocket(string InSocketName)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetSocketByName(InSocketName);
			}
			return null;
		}
		
		public override string[] GetSocketNameByPrefix(string prefix)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetSocketNameByPrefix(prefix);
			}
			return null;
		}
		
		public override System.Collections.Generic.List<string> GetSocketNameListByPrefix(string prefix)
		{
			if (null != spineAnimation)
			{
				return spineAnimation.GetSocketNameListByPrefix(prefix);
			}
			return null;
		}
		
		#endregion
		
		/// <summary>
		/// Keeps a typed reference to the new weapon for firing-effect notifies and
		/// AddDefaultInventory.
		/// </summary>
		public override void WeaponChanged(NxWeapon newWeapon){
			base.WeaponChanged(newWeapon);
			myWeapon = newWeapon as HHGameWeapon;
		}
		
		/// <summary>
		/// Ends the pawn's life unless the game prevents it. It returns false when the pawn is
		/// being deleted, there is no GameInfo, or PreventDeath holds it at 1 HP; otherwise it
		/// drops treasure, leaves the team, reports the kill, notifies the inventory and starts the
		/// dying presentation.
		/// </summary>
		protected override bool Died(NxController Killer, string damageType, Vector3 HitLocation) {
			
			SpawnProtectionTimer = 0f;
			RemovePulse();
			
			// An empty damage type becomes the base NxDamageType name, so damage-type lookups
			// still find an entry.
			if (string.IsNullOrEmpty(damageType)) {damageType = typeof(NxDamageType).Name;}
			
			if (bDeleteMe || null == NxSingleton<NxWorldInfo>.instance.GameInfo) {return false;}
			
			// World-caused deaths such as falls are credited to the last hitter when there is no
			// killer or the pawn killed itself.
			if (WorldInfo.GetDamageTypeValue<bool>(damageType, "bCausedByWorld")) {
				if (null == Killer || Killer == Controller) {
					if (null != LastHitBy) {Killer = LastHitBy;}
				}
			}
			
			LastHitBy = Killer != null ? Killer : LastHitBy;
			
			// A prevented death leaves at least 1 HP.
			if (NxSingleton<NxWorldInfo>.instance.GameInfo.PreventDeath(this, Killer, damageType, HitLocation)) {
				Health = Mathf.Max(Health, 1);
				return false;
			}
			
			// Health is never left positive after death.
			Health = Mathf.Min(0, Health);

			if (null != Weapon) {Weapon.HolderDied();}
			
			// Treasure boxes are dropped before the inventory is told of the death.
			ThrowOnDeath();

			if (null != myAIController) {
				myAIController.bHoldPosition = false;
				myAIController.ResetCommandList();
			}

			var HHTI = GetTeam() as HHTeamInfo;
			if (null != HHTI) {HHTI.RemoveMember(this);}
			
			// The kill is reported with this pawn's controller, or its owner when unpossessed.
			if (null != Controller) {NxSingleton<NxWorldInfo>.instance.GameInfo.Killed(Killer, Controller, this, damageType);}
			else {NxSingleton<NxWorldInfo>.instance.GameInfo.Killed(Killer, Owner as NxController, this, damageType);}
			
			if (null != InvManager) {InvManager.OwnerDied();}
			// Cleared so any later read casts InvManager again.
			myInvManager = null;
			
			PlayDying(damageType, HitLocation);
			
			return true;
		}

		protected override void PlayDying(string damageTypeName, Vector3 HitLoc) {

			// Runs once per death; bPlayDeath guards repeats.
			if (bPlayDeath){return;}
			Unfreeze();
			bStunned=false;
			if (null != LocalAvoidanceAgent) {LocalAvoidanceAgent.bDeleteMe = true;}
			// Stops stun, freeze, avoidance and any running move before the death move is forced.
			EndSpecialMove();
			
			Acceleration = Vector3.zero; // prevent movement
			if (null != cachedBoxCollider2D) {cachedBoxCollider2D.enabled = false;}

			// With physics None, CanDoSpecialMove refuses every later unforced move.
			PhysicsState = EPhysics.None;
			bPlayDeath = true;
			// Non-boss pawns dying where effects are not relevant are deleted at once. Pawns not
			// knocked down, and every boss, play the death move. A knocked-down pawn expires after
			// one second, tinted with black * 0.25, which is (0,0,0,0.25).
			if (!HHTeamGame.EffectIsRelevant(Location) && !IsBoss) {
				bDeleteMe = true;
			}
			else if (!IsKnockedDown() || IsBoss) {
				DoSpecialMove(ESpecialMove.SM_DeathAnim, true);
				((HSM_Death)SpecialMoves[(int)ESpecialMove.SM_DeathAnim]).PlayDeathAnimation(damageTypeName, HitLoc);
			}
			else {
				LifeSpan = 1f;
				if (spineAnimation != null) {spineAnimation.SetOverlayColor(Color.black * 0.25f, 0.75f);}
			}
			
			if (null != Weapon) {
				Weapon.DetachMuzzleFlash();
				Weapon.DetachWeaponMesh();
			}
			
			Weapon = null;
			myWeapon = null;
			if (null != InvManager) {InvManager.Reset();}
			
			// The dying sound plays only where effects are relevant.
			if (HHTeamGame.EffectIsRelevant(Location)) {PlayDyingSound();}
			if (null != Controller) {DetachFromController(false);}
		}
		
		public void DecayDeadBody()
		{
			// Queues the Dying coroutine with a 1-second decay.
			NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(Dying(1f));
		}

		/// <summary>
		/// Applies area damage scaled by distance from HurtOrigin, with a momentum that points away
		/// from the origin and upward.
		/// </summary>
		public override void TakeRadiusDamage(
			NxController InstigatedBy,
			float BaseDamage,
			float DamageRadius,
			string DamageType,
			float Momentum,
			Vector3 HurtOrigin,
			bool bFullDamage,
			NxActor DamageCauser,
			object OptionObject)
		{
			float damageScale = 0f;
			// Direction from the origin to the pawn. If the pawn sits on the origin, the
			// instigating pawn's facing is used, or else the opposite of this pawn's own facing.
			Vector3 momentunDir = (Location - HurtOrigin);
			float distance = MathHelperInternal.Size2D(momentunDir);
			momentunDir = momentunDir.normalized;
			if (MathHelperInternal.IsZero(momentunDir)) {
				if (null != InstigatedBy && null != InstigatedBy.Pawn) {
					momentunDir = (InstigatedBy.Pawn as HHGamePawn).GetPawnDirection();
				} else {
					momentunDir = GetPawnDirection();
					momentunDir.x *= -1;
				}
			}
			// Adds an upward component before scaling.
			momentunDir.y += 1;
			var centerDistance = collisionCylinder.CollisionRadius;
			if (bFullDamage) {
				damageScale = 1f;
			} else {
				// Distance is measured from the pawn's edge. For example, distance 5, radius 1 and
				// DamageRadius 8 give 4/8, a scale of 0.5, so 100 base damage deals 50.
				// bFullDamage skips the falloff.
				distance = Mathf.Max(distance - centerDistance, 0);
				damageScale = Mathf.Clamp(1 - (distance / DamageRadius), 0f, 1f);
			}
			
			if (damageScale > 0.0f) {
				NxActor.NxHitInfo	HitInfo;
				float ModifiedDamage = damageScale * BaseDamage;
				HitInfo.collider = collider;
				// Momentum is direction times damage times Momentum. Point is zero, so TakeDamage
				// picks a hit socket location.
				HitInfo.normal = ModifiedDamage * Momentum * momentunDir;
				HitInfo.point = Vector3.zero;
				HitInfo.OptionObject = OptionObject;
				
				TakeDamage((int)(ModifiedDamage), InstigatedBy, HitInfo.point, HitInfo.normal, DamageType, DamageCauser, ref HitInfo);
			}
		}

		/// <summary>
		/// Damage order: evasion roll, defense by damage type, invulnerability,
		/// GameInfo.ReduceDamage, then AdjustDamage for crits, minimums, skills and lifesteal. The
		/// result is subtracted, notifications sent, stats recorded, and the pawn either dies or
		/// reacts with knockdown, knockback or a hit reaction.
		/// </summary>
		public override void TakeDamage(
			int DamageAmount,
			NxController InstigatedBy,
			Vector3 HitLocation,
			Vector3 Momentum,
			string damageType,
			NxActor DamageCauser,
			ref NxActor.NxHitInfo HitInfo)
		{
			int finalDamageAmount=0;
			NxController actualInstigatedBy=null;
			
			// Hits on dead pawns, or without a GameInfo, are ignored.
			if (null == NxSingleton<NxWorldInfo>.instance.GameInfo || Health <= 0) {return;}
			if (string.IsNullOrEmpty(damageType)) {damageType = typeof(NxDamageType).Name;}
			// A zero hit location is replaced by a randomized hit socket point.
			if (MathHelperInternal.IsZero(HitLocation)) {
				HitLocation = HitPointSocketLocation;
			}
			
			// A successful evasion roll sends evade notices locally and through LocalPC, and
			// returns with no damage.
			HHSkillInventoryArchetype hitSKillInventoryArchetype = HitInfo.OptionObject is HHHitInfo ? ((HHHitInfo)HitInfo.OptionObject).thisSkillInventoryArchetype : null;

			// Evasion
			if (TotalEvasionRate >= NxWorldInfo.Random.value) {NotifyEvadeHit(InstigatedBy, HitLocation, damageType);HHNetworkPlayer.LocalPC.NotifyEvadeHit(this, InstigatedBy, HitLocation, damageType);return;}
			
			// Adjust damage amounts to account for armor
			bool bIsPhysical = WorldInfo.GetDamageTypeValue<bool>(damageType, "bPhysical");
			bool bIsMagical = WorldInfo.GetDamageTypeValue<bool>(damageType, "bMagical");
			// Physical damage uses physical defense and magical damage uses magic defense. Damage
			// of neither kind loses physical defense as a flat amount unless bArmorStops is set:
			// 50 against 20 leaves 30. Invulnerable pawns take 0. For physical or magical damage
			// the ratio formula with damageCoefficient follows.
			int defensePower=0;
			if (bIsPhysical) {defensePower = TotalPhysicsDefensePower;}
			else if (bIsMagical){defensePower = TotalMagicDefensePower;}
			else if (!WorldInfo.GetDamageTypeValue<bool>(damageType, "bArmorStops", false)) {
				DamageAmount = Mathf.Max(0, DamageAmount - Mathf.Max(0, TotalPhysicsDefensePower));
			}
			// Invincibility
			if (bIsInvulnerable) {DamageAmount = 0;}
			else if (bIsPhysical || bIsMagical) {DamageAmount = (int)(DamageAmount * damageCoefficient / (defensePower != 0 ? defensePower : 1));}
			
			// Mark damage amount, not limited below zero
			finalDamageAmount = Mathf.Max(0, DamageAmount);
			
			// Game Info's damage modifications
			NxSingleton<NxWorldInfo>.instance.GameInfo.ReduceDamage(
				ref finalDamageAmount,
				this,
				InstigatedBy,
				HitLocation,
				ref Momentum,
				damageType,
				DamageCauser);
			
			// Zero damage skips AdjustDamage, so invulnerable hits get no crit, no 20 to 30
			// minimum and no lifesteal.
			if (finalDamageAmount > 0) {AdjustDamage(ref finalDamageAmount, ref Momentum, InstigatedBy, HitLocation, damageType, ref HitInfo, DamageCauser);}
			
			Health -= finalDamageAmount;
			
			// Prevent death, when during skill.
			if (Health <= 0 && SpecialMoves[(int)SpecialMove] is HSM_SkillMoveBase){
				// During a skill move the pawn is held at 1 HP. At SM_None the slot is null, which
				// fails the type test.
				Health = Mathf.Max(Health, 1);
			}

			// Notify take hit
			if (null != hitSKillInventoryArchetype) {
				// Skill hits, critical hits and plain hits each send their own notification,
				// locally and to LocalPC.
				NotifyTakeHit(InstigatedBy, HitLocation, finalDamageAmount, damageType, Momentum);
				if (bTakenCriticalHit) {
					HHNetworkPlayer.LocalPC.NotifyTakeSkillCriticalHit(this, InstigatedBy, HitLocation, finalDamageAmount, damageType, Momentum, bDamageAbsorbRateWhenDuringSkill);
				} else {
					HHNetworkPlayer.LocalPC.NotifyTakeSkillHit(this, InstigatedBy, HitLocation, finalDamageAmount, damageType, Momentum, bDamageAbsorbRateWhenDuringSkill);
				}
			} else if (bTakenCriticalHit) {
				NotifyCriticalHit(InstigatedBy, HitLocation, finalDamageAmount, damageType, Momentum);
				HHNetworkPlayer.LocalPC.NotifyCriticalHit(this, InstigatedBy, HitLocation, finalDamageAmount, damageType, Momentum, bDamageAbsorbRateWhenDuringSkill);
			} else {
				NotifyTakeHit(InstigatedBy, HitLocation, finalDamageAmount, damageType, Momentum);
				HHNetworkPlayer.LocalPC.NotifyTakeHit(this, InstigatedBy, HitLocation, finalDamageAmount, damageType, Momentum, bDamageAbsorbRateWhenDuringSkill);
			}
			
			// stats
			if (finalDamageAmount > 0 && null != InstigatedBy && null != InstigatedBy.PlayerReplicationInfo){
				// Positive damage counts toward the attacker's DamageDealAmount stat.
				InstigatedBy.PlayerReplicationInfo.IncreaseStatName("DamageDealAmount", finalDamageAmount);
			}
			
			// Die
			if (Health <= 0) {
				// The first lethal hit runs Died. Later hits on a dying pawn only record the
				// hitter and play effects.
				if (!bPlayDeath) {
					actualInstigatedBy = InstigatedBy;
					Died(actualInstigatedBy, damageType, Momentum);
				}
				else {
					if (null != InstigatedBy && InstigatedBy != Controller) {LastHitBy = InstigatedBy;}
					PlayTakeHitEffects(finalDamageAmount, InstigatedBy, HitLocation, Momentum, damageType, DamageCauser, ref HitInfo);
				}
			}
			// Survive
			else {
				
				// Positive damage can apply the skill's powerdown timed inventory. Its source pawn
				// is the instigating pawn, else a damage causer that is a pawn, else the causer's
				// instigator.
				if (finalDamageAmount > 0){
					// give Timed and Passive Inventory
					if (null != hitSKillInventoryArchetype && null != hitSKillInventoryArchetype.timedInventoryArchetype &&
						hitSKillInventoryArchetype.timedInventoryArchetype.bIsPowerdownTimedInventory) {
						var basePawn = (null != InstigatedBy ? InstigatedBy.Pawn as HHGamePawn :
										(null != DamageCauser as HHGamePawn) ? DamageCauser as HHGamePawn :
										null != DamageCauser ? DamageCauser.Instigator as HHGamePawn : null);
						
						CreateTimedInventory(hitSKillInventoryArchetype.timedInventoryArchetype, basePawn);
					}
					
					// Play hit reaction or knockback/knockdown
					if (WorldInfo.GetDamageTypeValue<bool>(damageType, "bKnockdown") && CanKnockdown()) {
						// Reactions in priority order: knockdown, then knockback, then a melee hit
						// reaction for non-bosses. A pawn already in a hit reaction freezes for
						// 0.099 seconds instead.
						Knockdown(damageType, Momentum);
					}
					else if (WorldInfo.GetDamageTypeValue<bool>(damageType, "bKnockback") && CanKnockback()) {
						Knockback(damageType, Momentum);
					}
					else if (!IsBoss && WorldInfo.GetDamageTypeValue<bool>(damageType, "bMeleeDamage")) {	
						if (CanDoSpecialMove(ESpecialMove.SM_HitReaction)) {
							PlayHitReactionAnimation(damageType, Momentum);
						}
						else if (IsDoingSpecialMove(ESpecialMove.SM_HitReaction) || IsDoingSpecialMove(ESpecialMove.SM_FullBodyHitReaction)) {
							Freeze(0.099f);
						}
					}
					
					// Shakes the body through the jiggle helper on every damaging hit.
					AddPulse();
				}
				// The last hitter is remembered unless it is this pawn's own controller.
				if (null != InstigatedBy && InstigatedBy != Controller) {LastHitBy = InstigatedBy;}
				PlayTakeHitEffects(finalDamageAmount, InstigatedBy, HitLocation, Momentum, damageType, DamageCauser, ref HitInfo);
			}
		}

		public virtual void AddPulse(){
			if (null != JiggleHelper) {JiggleHelper.DoJiggle();}
		}
		public virtual void RemovePulse(){
			if (null != JiggleHelper) {JiggleHelper.StopJiggle();}
		}
		
		/// <summary>
		/// Runs only where effects are relevant and only for HHHitInfo hits. The critical effect is
		/// preferred on crits. Skill hits with damage also flash the body white, and the rest runs
		/// as a queued job.
		/// </summary>
		protected void PlayTakeHitEffects(int Damage, NxController InstigatedBy, Vector3 HitLocation, Vector3 Momentum, string DamageTypeName, NxActor DamageCauser, ref NxActor.NxHitInfo HitInfo) {
			if (HHTeamGame.EffectIsRelevant(HitLocation)) {
				HHMaterialImpactEffect ImpactEffect=null;
				if (!(HitInfo.OptionObject is HHHitInfo)) {return;}
				HHHitInfo hitInfo = (HHHitInfo)(HitInfo.OptionObject);
				if (bTakenCriticalHit) {ImpactEffect = hitInfo.CriticalImpactEffect;}
				if (null == ImpactEffect) {ImpactEffect = hitInfo.ImpactEffect;}
				
				// flash
				if (null != hitInfo.thisSkillInventoryArchetype && Damage > 0) {SetBodyFlashEffect(Color.white, HitOverlayColorDuration);}
				if (null != ImpactEffect) {NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(PlayTakeHitEffectsThread(Damage, InstigatedBy, HitLocation, Momentum, DamageTypeName, ImpactEffect));}
			}
		}
		
		/// <summary>
		/// Coroutine job. On the first frame it may alert AI bots, limited by
		/// MinTimeBetweenPainSounds, and places the impact emitter; on the next frame it plays the
		/// impact sound. It stops early if the pawn has been deleted meanwhile.
		/// </summary>
		private IEnumerator PlayTakeHitEffectsThread(int Damage,
													NxController InstigatedBy,
													Vector3 HitLocation,
													Vector3 Momentum,
													string DamageTypeName,
													HHMaterialImpactEffect ImpactEffect) {
			if (bDeleteMe || bDestroyMe || null == ImpactEffect) {
				yield break;
			}
			
			if (Damage > 0 && Time.time - LastPainSound >= MinTimeBetweenPainSounds) {
				LastPainSound = Time.time;

				// Send a notification if required
				if (null != InstigatedBy && null != InstigatedBy.Pawn) {
					for (NxAIController Controller = NxAIController.AllAIControllers;
							Controller != null;
							Controller = Controller.NextBot) {
						var Bot = Controller as HHAIController;
						// Bots are told of the hurt pawn, or of null once it is dead, along with
						// the instigator.
						if (null != Controller.Pawn && null != Bot) {Bot.NotifyHearHurtSounnd(Health > 0 ? this : null, InstigatedBy, HitLocation);}
					}
				}
			}

			NxEmitterBase PS_Impact = ImpactEffect.P_ImpactEffect;
			if (null != PS_Impact)	{
				PS_Impact.transform.parent = null;
				
				// Spine emitters get a random roll; the integer Range excludes 45, so angles run
				// from -45 to 44.
				if (null != PS_Impact as SpineExtends.HHSpineEmitter) {
					PS_Impact.Location = HitLocation;
					PS_Impact.Rotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-45, 45));
				} else {
					PS_Impact.Location = HitLocation;
					PS_Impact.Rotation = Quaternion.identity;
				}
				PS_Impact.SetOwner(this);
				PS_Impact.ActivateSystem();
			}

			yield return null;

			// Checked again after yielding, since the pawn may have died during the frame.
			if (bDeleteMe || bDestroyMe || null == ImpactEffect) {
				yield break;
			}

			// Sound plays only when SFX volume is on and the clip is ready.
			if (Singleton<HHPlayerSetting>.instance.VolumeSFX > 0)
			{
				// sound
				var ImpactSound = ImpactEffect.ImpactSound;
				if (null != ImpactSound && ImpactSound.isReadyToPlay) {
					PlayClipAtPoint(ImpactSound, HitLocation, Singleton<HHPlayerSetting>.instance.VolumeSFX);
				}
			}

			yield break;
		}
		
		protected virtual void AbsorbDamage(ref int InDamage, string DamageType, NxController InstigatedBy) {
			
			// During a skill move, damage drops by HHTeamGame.DamageAbsorbRateWhenDuringSkill but
			// stays at least 1: 100 at 0.3 becomes 70. The flag records whether anything was
			// absorbed.
			if (SpecialMoves[(int)SpecialMove] is HSM_SkillMoveBase) {
				int previousDamage = InDamage;
				InDamage = Mathf.Max(1, InDamage - (int)(InDamage * HHTeamGame.DamageAbsorbRateWhenDuringSkill));
				bDamageAbsorbRateWhenDuringSkill = previousDamage != InDamage;
			} else {
				bDamageAbsorbRateWhenDuringSkill = false;
			}
			
		}

		protected override void AdjustDamage(ref int InDamage, ref Vector3 Momentum, NxController InstigatedBy, Vector3 HitLocation, string DamageType, ref NxActor.NxHitInfo HitInfo, NxActor DamageCauser) {
			
			// Both flags are reset per hit before being set again below.
			bDamageAbsorbRateWhenDuringSkill = false;
			bTakenCriticalHit = false;
			
			// Players absorb only positive damage; other pawns always run the check.
			if (!bIsPlayer || 0 < InDamage) {AbsorbDamage(ref InDamage, DamageType, InstigatedBy);}
			
			// The attacker is the instigating pawn, else a damage causer that is a pawn, else the
			// causer's instigator.
			HHGamePawn attacker = null != InstigatedBy ? InstigatedBy.Pawn as HHGamePawn :
										(null != DamageCauser as HHGamePawn) ?  DamageCauser as HHGamePawn : 
										null != DamageCauser ? DamageCauser.Instigator as HHGamePawn : null;
			
			var hitSKillInventoryArchetype = HitInfo.OptionObject is HHHitInfo ? ((HHHitInfo)HitInfo.OptionObject).thisSkillInventoryArchetype : null;
			
			// With an attacker: crit roll, then the 20 to 30 minimum, then skill scaling, then
			// lifesteal. The minimum applies before skill scaling, so a 5-damage skill hit first
			// becomes 20 to 30 and is then scaled. Skill scaling is damage * SkillCoefficient +
			// Damage: 50 with 1.5 and 20 gives 95.
			if (null != attacker) {
				
				// critical hit
				if (attacker.TotalCriticalChanceRate >= NxWorldInfo.Random.value) {
					// The chance roll uses the attacker's total rate. The bonus is InDamage * the
					// attacker's CriticalDamageMultiplier: 100 with a stored 50 becomes 150.
					InDamage = InDamage + (int)(InDamage * attacker.CriticalDamageMultiplier);
					bTakenCriticalHit = true;
				}
				
				// Weak damage value
				if (InDamage < 30) {InDamage = NxWorldInfo.Random.Range(20, 30);}
				
				// use Skill damage
				if (null != hitSKillInventoryArchetype) {InDamage = (int)(InDamage * hitSKillInventoryArchetype.SkillCoefficient) + hitSKillInventoryArchetype.Damage;}
				
				// Bloodsucker
				if (0 < InDamage && 0f < attacker.TotalAbsorbHealthRate){
					
					// Lifesteal heals the attacker, clamped to HealthMax: rate 0.1 on 200 damage
					// heals 20.
					int absorbHP = (int)(attacker.TotalAbsorbHealthRate * InDamage);
					attacker.Health = Mathf.Clamp(attacker.Health + absorbHP, 0, attacker.HealthMax);
					
					// restore notify
					HHNetworkPlayer.LocalPC.NotifyTakeHit(this, InstigatedBy, HitLocation, InDamage, "HHDmgType_Bloodsucked", Vector3.up, false);
					// Sends a bloodsucked notice for the victim and a recovery notice at the
					// attacker's pelvis.
					HHNetworkPlayer.LocalPC.NotifyRecovery(attacker, InstigatedBy, attacker.PelvisSocketLocation, absorbHP, "HHDmgType_Bloodsucker");
				}
			} else {
				// Weak damage value
				if (InDamage < 30) {InDamage = NxWorldInfo.Random.Range(20, 30);}
				
				// use Skill damage
				if (null != hitSKillInventoryArchetype) {
					// Without an attacker there is no crit or lifesteal, only the minimum and
					// skill scaling.
					InDamage = (int)(InDamage * hitSKillInventoryArchetype.SkillCoefficient) + hitSKillInventoryArchetype.Damage;
				}
			}
		}
		
		public override void AddDefaultInventory() {
			// Needs both replication info and an inventory manager. It gives the weapon, default
			// skills within the level range, additional inventories, option-string inventories,
			// health regeneration and treasure box inventories. Berserk skins are applied last
			// whenever the inventory has berserk.
			if (null != myPRI && null != InvManager) {
				
				var WeaponArchetype = thisCharacterInfoArchetype != null ? thisCharacterInfoArchetype.GameWeaponArchetype : null;
				
				// A missing weapon archetype is looked up by the character's weapon index.
				if (WeaponArchetype == null && thisCharacterInfoArchetype != null) {
					WeaponArchetype = NxSingleton<HHArchetypeDataManager>.instance.GetGameWeaponInfo(thisCharacterInfoArchetype.WeaponIndex);
				}

				if (null != WeaponArchetype) {
					CreateGameWeapon(WeaponArchetype);
				} else {
					CreateDefaultGameWeapon();
					// A pawn with only the default weapon and no AI strategy is flagged as having
					// no weapon for AI attack decisions.
					if (null == CurrCharClassInfo || !CurrCharClassInfo.HasAIStrategy)
					{
						CanAIAttackFlags |= CommonConstant.EAIAttackFlag.EAIAttackFlag_NoWeapon;
					}
				}
				myWeapon = Weapon as HHGameWeapon;
				
				// Give the character all the default inventory they're supposed to have
				int pawnLevel = myPRI.PlayerLevel;
				var hhArchetypeDataMgr = NxSingleton<HHArchetypeDataManager>.instance;
				string[] arrayOfDefaultSkills = myPRI.DefaultSkillInventory;
				if (null != arrayOfDefaultSkills) {
					for (int index = 0, maxIndex = arrayOfDefaultSkills.Length; index < maxIndex; index++)
					{
						var skillTreeInventoryArchetype = hhArchetypeDataMgr.GetSkillInfo(arrayOfDefaultSkills[index]);
						// A skill is given only when MinOwnerLev <= level < MaxOwnerLev: with
						// range 1 to 10, level 10 is excluded.
						if (null != skillTreeInventoryArchetype &&
							skillTreeInventoryArchetype.MinOwnerLev <= pawnLevel && pawnLevel < skillTreeInventoryArchetype.MaxOwnerLev)
						{
							// Keep a skill inventory that already exists
							if (null == myInvManager.HasSkillInventoryOfClass(skillTreeInventoryArchetype.SID)) {
								CreateSkillInventory(skillTreeInventoryArchetype);
							}
						}
					}
				}
				
				// Entries in the list and in the option string go through the overloads below.
				AddDefaultInventory(myPRI.AdditionalInventory);
				AddDefaultInventory(myPRI.OptionObject);
				
				// A positive regeneration rate adds a passive health recovery inventory carrying
				// that rate.
				if (0f < myPRI.HealthRecoveryRatePerSec) {
					HHInvPassive_HealthRecovery passInv = CreateInventoryExt<HHInvPassive_HealthRecovery>(false, NetworkViewID.unassigned);
					if (null != passInv) {passInv.appliedValue = myPRI.HealthRecoveryRatePerSec;}
				}
				
				// treasure box skill item
				if (myPRI.HasTreasureBoxType == TreasureBoxType.TreasureBox_Trap &&
					null != myPRI.TrappedPawnGUID &&
					0 < myPRI.TrappedPawnGUID.Count) {
					HHTreasureBoxInv_Trap tbInv = CreateInventory<HHTreasureBoxInv_Trap>(true, NetworkViewID.unassigned);
					if (null != tbInv) tbInv.TrappedPawnGUID = myPRI.TrappedPawnGUID;
				}
				// Treasure box
				if (0 != myPRI.TreasureBoxUID) {
					HHTreasureBoxInventory newTreasureBoxInv=null;
					switch (myPRI.HasTreasureBoxType) {
						case TreasureBoxType.TreasureBox_Fire:
						case TreasureBoxType.TreasureBox_Guardian:
						case TreasureBoxType.TreasureBox_Acid:
							newTreasureBoxInv = CreateInventory<HHTreasureBoxInventory>(true, NetworkViewID.unassigned);
							break;
						default:
							break;
					}
					if (null != newTreasureBoxInv) {newTreasureBoxInv.TreasureBoxUID = myPRI.TreasureBoxUID;}
				}
			}
			
			if (null != spineAnimation && null != myInvManager && myInvManager.HasBerserk) {
				spineAnimation.GenerateReplaceableSkins("_Berserk");
			}
		}
		
		public void AddDefaultInventory(List<string> InDefaultInventory)
		{
			// Each entry is tried first as a skill ID within the level range. Anything else,
			// including a skill out of range, is tried as an HHInventory class name.
			if (null != InDefaultInventory && null != InvManager) {
				var HHArchetypeDataMgr = NxSingleton<HHArchetypeDataManager>.instance;
				int pawnLevel = null != myPRI ? myPRI.PlayerLevel : DefaultPlayerLevel;
				for (int index = 0, maxIndex = InDefaultInventory.Count; index < maxIndex; index++) {
					var skillTreeInventoryArchetype = HHArchetypeDataMgr.GetSkillInfo(InDefaultInventory[index]);
					if (null != skillTreeInventoryArchetype &&
						skillTreeInventoryArchetype.MinOwnerLev <= pawnLevel && pawnLevel < skillTreeInventoryArchetype.MaxOwnerLev){
						if (null == myInvManager.HasSkillInventoryOfClass(skillTreeInventoryArchetype.SID)) {
							CreateSkillInventory(skillTreeInventoryArchetype);
						}
					}
					else {
						var classType = InDefaultInventory[index].GetTypeClass();
						if (null != classType && classType.IsSubclassOf(typeof(HHInventory))) {
							InvManager.CreateInventoryExt(classType, false, NetworkViewID.unassigned);
						}
					}
				}
			}
		}
		
		public void AddDefaultInventory(string InDefaultInventory)
		{
			// Parses an '&'-separated option string. "Inventory" entries create an inventory class
			// and set its fields by reflection from '#'-separated key/value pairs. A
			// MetamorphosisCID entry for the next death level adds the metamorphosis inventory,
			// and "SID" entries give the listed skills within the level range.
			if(string.IsNullOrEmpty(InDefaultInventory))return;
			
			string First=string.Empty;
			string Key=string.Empty;
			string Value=string.Empty;
			// The expected key number is one above the stored death level: level 0 matches the key
			// MetamorphosisCID1.
			int metamorphosisCID=(null != myPRI)? myPRI.MetamorphosisInv_OnDeathLevel + 1 : 1;
			
			while(NxGameInfo.GrabOption(ref InDefaultInventory,ref First,'&'))
			{
				NxGameInfo.GetKeyValue(First,ref Key,ref Value);
				if(string.Equals(Key, "Inventory", StringComparison.OrdinalIgnoreCase)) {
					string New=NxGameInfo.ParseOption(Value,"class",'@');
					string NewValue=NxGameInfo.ParseOption(Value,"value",'@');
					var TempInventoryClass=New.GetTypeClass();
					
					if (null != TempInventoryClass && TempInventoryClass.IsSubclassOf(typeof(HHInventory))) {
						KInventory inventory = CreateInventoryExt(TempInventoryClass, false, NetworkViewID.unassigned);
						if (null != inventory && !string.IsNullOrEmpty(NewValue)) {
							string kvFirst=string.Empty;
							string kvKey=string.Empty;
							string kvValue=string.Empty;
							object obj=inventory;
							while(NxGameInfo.GrabOption(ref NewValue,ref kvFirst,'#'))
							{
								NxGameInfo.GetKeyValue(kvFirst,ref kvKey,ref kvValue);
								// An invalid field option is logged with the whole option string;
								// the inventory is kept.
								if(!AttributeExtensions.SetValue(TempInventoryClass, ref obj, kvKey,kvValue))
								{Debug.LogError(string.Format("{0} - {1} invalid option.\n{2}", TempInventoryClass.FullName, kvFirst, InDefaultInventory));}
							}
						}
					}
					else{Debug.LogError(string.Format("{0} - {1} invalid inventory class name.\n{2}", First, New, InDefaultInventory));}
				}
				else if (string.Equals(Key, string.Format("MetamorphosisCID{0}", metamorphosisCID), StringComparison.OrdinalIgnoreCase))
					CreateInventory( typeof(HHMetamorphosisInv_OnDeath), false, NetworkViewID.unassigned);
				else if (string.Equals(Key, "SID", StringComparison.OrdinalIgnoreCase)) {
					var HHArchetypeDataMgr = NxSingleton<HHArchetypeDataManager>.instance;
					int pawnLevel = null != myPRI ? myPRI.PlayerLevel : DefaultPlayerLevel;
					var SIDs=HHHelper.ToStringArray(Value);
					for (int index = 0, maxIndex = null != SIDs ? SIDs.Length : 0; index < maxIndex; index++) {
						var skillTreeInventoryArchetype = HHArchetypeDataMgr.GetSkillInfo(SIDs[index]);
						if (null != skillTreeInventoryArchetype &&
							skillTreeInventoryArchetype.MinOwnerLev <= pawnLevel && pawnLevel < skillTreeInventoryArchetype.MaxOwnerLev &&
							null == myInvManager.HasSkillInventoryOfClass(skillTreeInventoryArchetype.SID)) {
							CreateSkillInventory(skillTreeInventoryArchetype);
						}
					}
				}
			}
		}
		
		protected virtual HHGameWeapon CreateGameWeapon(HHGameWeaponArchetype newGameWeaponArchetype) {
			if (null != myInvManager) {return myInvManager.CreateGameWeapon(newGameWeaponArchetype);}
			return null;
		}
		
		protected HHDefaultGameWeapon CreateDefaultGameWeapon() {
			if (null != myInvManager) {return myInvManager.CreateDefaultGameWeapon();}
			return null;
		}
		
		public HHSkillInventory CreateSkillInventory(HHSkillInventoryArchetype newSkillInventoryArchetype) {
			if (null != myInvManager) {return myInvManager.CreateSkillInventory(newSkillInventoryArchetype);}
			return null;
		}
		
		public HHTimedInventory CreateTimedInventory(HHSkillInventory.TimedInventoryArchetype timedInventoryArchetype) {
			return CreateTimedInventory(timedInventoryArchetype, null);
		}
		
		/// <summary>
		/// Chained archetypes are created first through Next. Powerdowns are refused for
		/// invulnerable or debuff-immune pawns or on a successful immunity roll, and stuns need
		/// CanStunned. A refused pickup disposes the new item and returns the existing one of the
		/// same class; a failed add returns null.
		/// </summary>
		public HHTimedInventory CreateTimedInventory(HHSkillInventory.TimedInventoryArchetype timedInventoryArchetype, HHGamePawn OtherPawn) {
			if (null != timedInventoryArchetype) {
				if (null != timedInventoryArchetype.Next) {CreateTimedInventory(timedInventoryArchetype.Next, OtherPawn);}
				if (timedInventoryArchetype.bIsPowerdownTimedInventory) {
					if (bIsInvulnerable || bIsImmuneDebuff || ImmunePowerdownRate >= NxWorldInfo.Random.value) {return null;}
				}
				if (null != timedInventoryArchetype.classType && timedInventoryArchetype.classType.Equals(HHHelper.InvDebuff_StunnedClass) && !CanStunned()) {return null;}
					
				HHTimedInventory newTimedInventory = HHGenericHelper.CreateTimedInventory(timedInventoryArchetype, this);
				
				if (null != newTimedInventory) {
					newTimedInventory.OtherPawn = OtherPawn;
					if (!InvManager.HandlePickupQuery(newTimedInventory, null)) {
						newTimedInventory.InvManager = null;
						newTimedInventory.Instigator = null;
						newTimedInventory.OtherPawn = null;
						newTimedInventory.Dispose();
						newTimedInventory = InvManager.FindInventoryType( timedInventoryArchetype.classType, false ) as HHTimedInventory;
					}
					else if (!myInvManager.AddInventory(newTimedInventory, true)) {
						Debug.LogWarning("HHGamePawn::CreateTimedInventory - Couldn't Add newly created inventory "+newTimedInventory.GetType().Name);
						newTimedInventory.InvManager = null;
						newTimedInventory.Instigator = null;
						newTimedInventory.OtherPawn = null;
						newTimedInventory.Dispose();
						newTimedInventory = null;
					}
					return newTimedInventory;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Chained archetypes are created first. Unlike timed inventory, a refused pickup returns
		/// null.
		/// </summary>
		public HHPassiveInventory CreatePassiveInventory(HHSkillInventory.PassiveInventoryArchetype passiveInventoryArchetype, HHGamePawn OtherPawn) {
			if (null != passiveInventoryArchetype) {
				if (null != passiveInventoryArchetype.Next) {CreatePassiveInventory(passiveInventoryArchetype.Next as HHSkillInventory.PassiveInventoryArchetype, OtherPawn);}
				HHPassiveInventory newPassiveInventory = HHGenericHelper.CreatePassiveInventory(passiveInventoryArchetype, this);
				if (null != newPassiveInventory) {
					if (!InvManager.HandlePickupQuery(newPassiveInventory, null)) {
						newPassiveInventory.InvManager = null;
						newPassiveInventory.Instigator = null;
						newPassiveInventory.Dispose();
						newPassiveInventory = null;
					}
					else if (!myInvManager.AddInventory(newPassiveInventory, true)) {
						Debug.LogWarning("HHGamePawn::CreateTimedInventory - Couldn't Add newly created inventory "+newPassiveInventory.GetType().Name);
						newPassiveInventory.InvManager = null;
						newPassiveInventory.Instigator = null;
						newPassiveInventory.Dispose();
						newPassiveInventory = null;
					}
					return newPassiveInventory;
				}
			}
			return null;
		}
			
		public NxLinkedList<HHSkillInventory> GetSkillInventory()	{
			if(null != myInvManager){return myInvManager.GetSkillInventory();}
			return null;
		}
		
		/// <summary>
		/// A player order clears hold position. Player orders and bosses play a sound by skill
		/// kind: heal, attack commands, power-up or power-down. The result of the AI skill command
		/// is returned.
		/// </summary>
		public bool TrySpellSkill(HHSkillInventory skillInv, bool InOrderByPlayer)
		{
			if (InOrderByPlayer && null != myAIController) {myAIController.bHoldPosition = false;}
			if (null != myInvManager && null != skillInv && null != skillInv.AICommandClass && skillInv.SimpleCanSpellSkill())
			{
				if (InOrderByPlayer || IsBoss)
				{
					if (skillInv.thisSkillInventoryArchetype.HasHeal)
					{
						PlaySpellHealSound();
					}
					else if(skillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_MeleeAttackClass) ||
					   skillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_RangeAttackClass) ||
					   skillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_MeteorShowerClass) ||
					   skillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_BombardClass) ||
					   skillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_RushAttackClass) ||
					   skillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_SummonClass) ||
					   skillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_BreathOfDragonClass) ||
					   skillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_WrathoftheForestClass))
					{
						PlaySpellAttackSound();
					}
					else if(skillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_PowerUpClass))
					{
						PlaySpellBuffSound();
					}
					else if(skillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_PowerDownClass))
					{
						PlaySpellDebuffSound();
					}
				}
				return HHAICmd_Skill_Base.SpellSkill(myAIController, skillInv.AICommandClass, skillInv, false, InOrderByPlayer);
			}
			return false;
		}
		
		/// <summary>
		/// Casts the skill of a group as a player order; sounds play for player pawns and bosses.
		/// </summary>
		public void TrySpellSkill(byte NewGroup) {
			if (null != myAIController) {myAIController.bHoldPosition = false;}
			var foundSkillInv = GetSpellSkill(NewGroup);
			if (null != foundSkillInv && null != foundSkillInv.AICommandClass) {
				
				if (bIsPlayer || IsBoss)
				{
					if (foundSkillInv.thisSkillInventoryArchetype.HasHeal)
					{
						PlaySpellHealSound();
					}
					else if(foundSkillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_MeleeAttackClass) ||
					   foundSkillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_RangeAttackClass) ||
					   foundSkillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_MeteorShowerClass) ||
					   foundSkillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_BombardClass) ||
					   foundSkillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_RushAttackClass) ||
					   foundSkillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_SummonClass) ||
					   foundSkillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_BreathOfDragonClass) ||
					   foundSkillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_WrathoftheForestClass))
					{
						PlaySpellAttackSound();
					}
					else if(foundSkillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_PowerUpClass))
					{
						PlaySpellBuffSound();
					}
					else if(foundSkillInv.AICommandClass.Equals(HHHelper.AICmd_Skill_PowerDownClass))
					{
						PlaySpellDebuffSound();
					}
				}
				HHAICmd_Skill_Base.SpellSkill(myAIController, foundSkillInv.AICommandClass, foundSkillInv, false, true);
			}
		}
		/// <summary>
		/// Skill queries go to the inventory manager and return null or false without one.
		/// </summary>
		public HHSkillInventory GetSkill(byte NewGroup)	{if(null != myInvManager){return myInvManager.GetSkill(NewGroup);}return null;}
		public HHSkillInventory GetSpellSkill(byte NewGroup)	{if(null != myInvManager){return myInvManager.GetSpellSkill(NewGroup);}return null;}

		public bool	HasBuffSkills()	{if(null != myInvManager){return myInvManager.HasBuffSkills();}return false;}
		public List<HHSkillInventory> GetBuffSkills()	{if(null != myInvManager){return myInvManager.GetBuffSkills();}return null;}
		public void GetBuffSkills(ref List<HHSkillInventory> foundSkillInventorys)	{if(null != myInvManager){myInvManager.GetBuffSkills(ref foundSkillInventorys);}}
		public HHSkillInventory CanBuffSkill()	{if(null == myInvManager){return null;}return myInvManager.CanBuffSkill();}
		
		public bool	HasHealSkill()	{if(null != myInvManager){return myInvManager.HasHealSkill();}return false;}
		public HHSkillInventory CanHealSkill()	{if(null == myInvManager){return null;}return myInvManager.CanHealSkill();}
		
		public bool	HasDebuffSkills()	{if(null != myInvManager){return myInvManager.HasDebuffSkills();}return false;}
		public List<HHSkillInventory> GetDebuffSkills()	{if(null != myInvManager){return myInvManager.GetDebuffSkills();}return null;}
		public void GetDebuffSkills(ref List<HHSkillInventory> foundSkillInventorys)	{if(null != myInvManager){myInvManager.GetDebuffSkills(ref foundSkillInventorys);}}
		public HHSkillInventory CanDebuffSkill()	{if(null == myInvManager){return null;}return myInvManager.CanDebuffSkill();}

		public bool HasAttackSkills()	{if(null == myInvManager){return false;}return myInvManager.HasAttackSkills();}
		public HHSkillInventory CanAttackSkill()	{if(null == myInvManager){return null;}return myInvManager.CanAttackSkill();}
		
		public bool	HasSummonSkill(){if(null == myInvManager){return false;}return myInvManager.HasSummonSkill();}
		public HHSkillInventory CanSummonSkill()	{if(null == myInvManager){return null;}return myInvManager.CanSummonSkill();}
		
		public HHSkillInventory GetEffectiveSkill()	{if(null == myInvManager){return null;}return myInvManager.GetEffectiveSkill();}

		public override UnityEngine.Rect GetCollision2DRect(Vector2 offset)
		{
			return GetCollision2DRect(offset.x, offset.y);
		}
		
		public override UnityEngine.Rect GetCollision2DRect(float offsetX, float offsetY)
		{
			// Positions the shared rect so it is centered on offsetX and ends at offsetY: width 2,
			// height 1 at (5, 3) gives x 4, y 2. Every call reuses the same rect.
			_Collision2DRect.x = offsetX - _Collision2DRect.width * 0.5f;
			_Collision2DRect.y = offsetY - _Collision2DRect.height;
			return _Collision2DRect;
		}
		
		public override void SetCollisionSize(float newRadius, float newHeight) {
			// Scales by the absolute origin scale so a flipped pawn keeps a positive size.
			collisionCylinder.CollisionRadius = newRadius * Mathf.Abs(originScale3D.x);
			collisionCylinder.CollisionHeight = newHeight * Mathf.Abs(originScale3D.y);
			
			// The 2D rect uses the unscaled diameter and the vertical melee range as its height.
			SetCollision2DRect(0f, 0f, newRadius * 2f, HHTeamGame.WithinVerticalMeleeAttackRange);
		}
		
		public Vector2 CollisionSize2D
		{
			get;protected set;
		}
		
		/// <summary>
		/// Multiplies by the current scale, so depth scaling and the burrow quartering both show
		/// here.
		/// </summary>
		public override float GetCollisionHeight() {return collisionCylinder.CollisionHeight * Scale3D.y;}
		
		public float GetCollisionDiameter() {
			return 2f * collisionCylinder.CollisionRadius;
		}
		
		/// <summary>
		/// Reached when the 2D distance is within the two collision radii added together.
		/// </summary>
		public override bool ReachedDestination(NxActor GoalActor)
		{
			if (null != GoalActor) {
				return MathHelperInternal.SizeSquared2D(GoalActor.Location - transform.position) <=
						MathHelperInternal.Squared(GoalActor.GetCollisionRadius() + this.GetCollisionRadius());
			}
			return false;
		}
		
		public override bool ReachedDestination(
			Vector3 TestPosition,
			Vector3 Dest,
			NxActor GoalActor,
			bool bCheckHandle)
		{
			if (null != GoalActor) {
				return MathHelperInternal.SizeSquared2D(GoalActor.Location - TestPosition) <=
						MathHelperInternal.Squared(GoalActor.GetCollisionRadius() + this.GetCollisionRadius());
			}
			// Without a goal actor, the segment from TestPosition to Dest is tested against a
			// circle of HHTeamGame.stoppingDistance around Dest.
			return HHHelper.IntersectLineCircle2D(TestPosition, Dest, Dest, HHTeamGame.stoppingDistance);
		}
		
		/// <summary>
		/// Moving means nonzero velocity or an active AI move command.
		/// </summary>
		public virtual bool IsMoving()
		{
			if (!MathHelperInternal.IsZero(Velocity)) return true;
			if (null != myAIController && myAIController.IsMoveCommandActivated()) return true;
			return false;
		}
		
		#region Stun
		public virtual bool		CanStunned()
		{
			// Needs no invulnerability or immunity, a roll above ImmuneStunRate, not already
			// stunned, and the stun move to be allowed.
			return !bIsInvulnerable && !bImmuneStun && NxWorldInfo.Random.value > ImmuneStunRate &&
					!IsStunned() && CanDoSpecialMove(ESpecialMove.SM_Stunned, false);
		}
		
		public bool IsStunned(){ return Health > 0 && bStunned;}
		
		public void DoStun()
		{
			bStunned=true;
		}
		
		public void Stun()
		{
			// The flag is set even on a dead pawn, but the stun move starts only while alive.
			DoStun();
			if (Health > 0)
			{
				DoSpecialMove(ESpecialMove.SM_Stunned, true, null, 0);
			}
		}
		
		public void RecoveryFromStun()
		{
			// Recovering also resets the AI attack counter and ends the running move if alive.
			ResetAttackCounter();
			bStunned=false;
			if (Health > 0)
			{
				EndSpecialMove();
			}
		}
		#endregion
		
		#region Material and Color
		/// <summary>
		/// Zeroing the timers lets the next update fall back to the default color.
		/// </summary>
		public void ClearBodyMatColor(){
			RemainingBodyMatDuration = 0f;
			BodyMatFadeDuration = 0f;
		}
		/// <summary>
		/// Sets the overlay at once and resets the tracked colors to default. Since they then
		/// match, UpdateBodyMaterialColor does not overwrite this overlay until a timed color
		/// starts.
		/// </summary>
		public void SetBodyMatColor(Color NewBodyMatColor){
			BodyMatColor = DefaultBodyMatColor;
			CurrentBodyMatColor = DefaultBodyMatColor;
			RemainingBodyMatDuration = 0f;
			
			if (spineAnimation) {spineAnimation.SetOverlayColor(NewBodyMatColor);}
		}

		/// <summary>
		/// Holds the color for the first half of the duration, then fades it. The r++ makes the
		/// tracked color differ from the target so the next update pushes it.
		/// </summary>
		public virtual void SetBodyMatColor(Color NewBodyMatColor, float NewOverlayDuration){
			RemainingBodyMatDuration = NewOverlayDuration;
			BodyMatFadeDuration = 0.5f * RemainingBodyMatDuration;
			BodyMatColor = NewBodyMatColor;
			CurrentBodyMatColor = BodyMatColor;
			CurrentBodyMatColor.r++;
		}
		
		float	RemainingBodyMatDuration = 0.0f;
		float	BodyMatFadeDuration = 0.0f;
		/// <summary>
		/// While time remains, the full color shows until the fade window; then the tracked color
		/// is reset so the comparison fires each frame and the color is scaled by the remaining
		/// fraction. With duration 1, fade starts at 0.5, and at 0.25 remaining the RGB is halved.
		/// </summary>
		protected virtual void UpdateBodyMaterialColor(float DeltaSeconds)
		{
			bool bMaterialColorFade = false;

			// Adjust BodyMatColor based on whether there is an overlay present
			if (RemainingBodyMatDuration > 0.0f)
			{
				if (RemainingBodyMatDuration < BodyMatFadeDuration)
				{
					if (RemainingBodyMatDuration < 0f)
					{
						BodyMatColor = DefaultBodyMatColor;
					}
					else
					{
						bMaterialColorFade = true;
						CurrentBodyMatColor = DefaultBodyMatColor;
					}
				}
				RemainingBodyMatDuration -= DeltaSeconds;
			}
			else
			{
				// Without time left, the target returns to the default color.
				BodyMatColor = DefaultBodyMatColor;
			}
			
			// update the value if changed
			if (CurrentBodyMatColor != BodyMatColor)
			{
				CurrentBodyMatColor = BodyMatColor;
				if (bMaterialColorFade)
				{
					// Remaining time was already decremented, so the ratio reflects the end of
					// this frame.
					float FadeRatio	= RemainingBodyMatDuration / BodyMatFadeDuration;
					CurrentBodyMatColor.r *= FadeRatio;
					CurrentBodyMatColor.g *= FadeRatio;
					CurrentBodyMatColor.b *= FadeRatio;
				}

				if (spineAnimation) {spineAnimation.SetOverlayColor(CurrentBodyMatColor);}
			}
		}
		
		float	RemainingFlashMatDuration = 0.0f;
		float	FlashMatFadeDuration = 0.0f;
		
		float	CurrentFlashFadeScale = 0.0f;
		
		bool	bFlashFadeOut = false;
		
		public void SetBodyFlashEffect(Color flashColor, float duration) 
		{
			// A flash still showing is extended by half the new duration instead of restarting.
			if (CurrentFlashFadeScale > 0f) {
				RemainingFlashMatDuration += duration * 0.5f;
			}
			else {
				RemainingFlashMatDuration = duration;
				// The fade covers the last third: a 0.2-second flash holds until about 0.066
				// seconds remain.
				FlashMatFadeDuration = 0.33f * RemainingFlashMatDuration;
				CurrentFlashFadeScale = 1f;
				CurrentFlashColor = flashColor;
				if (spineAnimation) {spineAnimation.SetFlashColor(CurrentFlashColor, CurrentFlashFadeScale);}
			}
		}
        
		public void UpdateFlashEffect(float deltaTime)
		{
			// No work while no flash is showing.
			if (0f == CurrentFlashFadeScale) {
				return;
			}
			
			bFlashFadeOut = false;
			
			if (RemainingFlashMatDuration > 0f)
			{
				if (RemainingFlashMatDuration < FlashMatFadeDuration)
				{
					bFlashFadeOut = true;
				}
				RemainingFlashMatDuration -= deltaTime;
			}
			else
			{
				// Once the time runs out the scale drops to 0 and later calls return early.
				CurrentFlashFadeScale = 0f;
			}
			
			if (bFlashFadeOut)
			{
				// Linear fade: with a fade window of 0.066, 0.033 remaining gives 0.5.
				CurrentFlashFadeScale = RemainingFlashMatDuration / FlashMatFadeDuration;
			}
			
			if (spineAnimation) {spineAnimation.SetFlashColor(CurrentFlashFadeScale);}
		}
		
		/// <summary>
		/// OnAwake keeps it at least 0.05 seconds.
		/// </summary>
		[NxConfig]
		protected	float	HitOverlayColorDuration = 0.2f; // How long to display the hit color overlay
		#endregion
		
		public void SetGrayscaledColor(bool GrayScale)
		{
			if (null != spineAnimation) {
				spineAnimation.SetGrayscaledColor(GrayScale);
			}
		}
		
		// Change direction
		public void SetDirection(Vector3 facingDirection)
		{
			// Facing is the sign of originScale3D.x. The scale flips only when the facing must
			// change, and a zero x direction counts as facing left.
			if (bLockDirection) {return;}

			var asScale3D = originScale3D;
			if (0f < facingDirection.x) {
				if (0 > asScale3D.x) {
					_originScale3D.Set(Mathf.Abs(asScale3D.x), asScale3D.y, asScale3D.z);
					SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustActorScale(Location));
				}
			}else if (0 < asScale3D.x) {
				_originScale3D.Set(-1f * Mathf.Abs(asScale3D.x), asScale3D.y, asScale3D.z);
				SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustActorScale(Location));
			}
		}
		
		// Change direction
		public void ChangeDirection(Vector3 targetActor)
		{
			// Faces toward the given point by comparing x positions.
			if (bLockDirection) {return;}
			
			var asScale3D = originScale3D;
			if (targetActor.x > Location.x) {
				if (0 > asScale3D.x) {
					_originScale3D.Set(Mathf.Abs(asScale3D.x), asScale3D.y, asScale3D.z);
					SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustActorScale(Location));
				}
			}else if (0 < asScale3D.x) {
				_originScale3D.Set(-1f * Mathf.Abs(asScale3D.x), asScale3D.y, asScale3D.z);
				SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustActorScale(Location));
			}
		}
		
		// Change direction
		public void ChangeDirection()
		{
			// Faces the current enemy; without one the facing is kept.
			if (bLockDirection) {return;}

			if (null != Enemy) {
				var asScale3D = originScale3D;
				if (Enemy.Location.x > Location.x) {
					if (0 > asScale3D.x) {
						_originScale3D.Set(Mathf.Abs(asScale3D.x), asScale3D.y, asScale3D.z);
						SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustActorScale(Location));
					}
				}else if (0 < asScale3D.x) {
					_originScale3D.Set(-1f * Mathf.Abs(asScale3D.x), asScale3D.y, asScale3D.z);
					SetScale(originScale3D * NxSingleton<HHLevelManager>.instance.AdjustActorScale(Location));
				}
			}
		}

		/// <summary>
		/// Faces the enemy and fires a random fire mode of the weapon.
		/// </summary>
		public override bool BotFire(bool bFinished) {
			if (null != Weapon) {
				ChangeDirection();
				StartFire(
					(byte)NxWorldInfo.Random.Range(
						0,
						Weapon.WeaponFireTypes.Length - 1));
			}
			return true;
		}

		/// <summary>
		/// With direction locked, a target outside the vision cone fails. Horizontal reach is the
		/// skill range plus 90% of the target radius: range 2 and radius 1 reach 2.9. Depth (z)
		/// must be within the vertical range.
		/// </summary>
		public bool CanAttackEnoughClose(NxActor Other, float SkillHorzRange, float SkillVertRange) {
			if (bLockDirection)
			{
				Vector3 dirToEnemy = (Other.Location - Location).normalized;
				Vector3 GoalFacingDirection = GetPawnDirection();
				float dotPerpheral= Vector2.Dot(dirToEnemy, GoalFacingDirection);
				if( dotPerpheral < PeripheralVision){ return  false;}
			}
			float dist = Mathf.Abs(Other.Location.x - Location.x);
			if (dist <= SkillHorzRange + Other.GetCollisionRadius() * 0.9f) {
				if (Mathf.Abs(Other.Location.z - Location.z) <= SkillVertRange) {return true;}
			}
			return false;
		}

		public bool CanAttackEnoughClose(Vector3 OtherLocation,
											float OtherCollisionRadius,
											float SkillHorzRange,
											float SkillVertRange) {
			if (bLockDirection)
			{
				Vector3 dirToEnemy = (OtherLocation - Location).normalized;
				Vector3 GoalFacingDirection = GetPawnDirection();
				float dotPerpheral= Vector2.Dot(dirToEnemy, GoalFacingDirection);
				if( dotPerpheral < PeripheralVision){ return  false;}
			}
			// Same checks for a raw position, with distances passed through MathHelper.Precision.
			float dist = MathHelper.Precision(Mathf.Abs(OtherLocation.x - Location.x));
			if (dist <= SkillHorzRange + OtherCollisionRadius * 0.9f) {
				if (MathHelper.Precision(Mathf.Abs(OtherLocation.z - Location.z)) <= SkillVertRange) {return true;}
			}
			return false;
		}

		/// <summary>
		/// Needs a weapon and a projectile target that is not an invulnerable pawn, plus the facing
		/// check when locked; the weapon decides the rest.
		/// </summary>
		public override bool CanAttack(NxActor Other) {
			if (null == Weapon || null == Other || !Other.bProjTarget) {return false;}
			if (null != Other as HHGamePawn && (Other as HHGamePawn).bIsInvulnerable) {return false;}
			
			if (bLockDirection)
			{
				Vector3 dirToEnemy = (Other.Location - Location).normalized;
				Vector3 GoalFacingDirection = GetPawnDirection();
				float dotPerpheral= Vector2.Dot(dirToEnemy, GoalFacingDirection);
				if( dotPerpheral < PeripheralVision){ return  false;}
			}
			
			return Weapon.CanAttack(Other);
		}
		
		public override bool TooCloseToAttack(NxActor Other) {
			if (null == Other) {return false;}
			
			// is under minimum dinstance
			float MinDist = (Other.GetCollisionRadius() + this.GetCollisionRadius()) * 0.9f;
			// Too close when the x gap is under 90% of the two radii added together.
			float dist = MathHelper.Precision(Mathf.Abs(Other.Location.x - Location.x));
			if (dist < MinDist) {return true;}
			
			return false;
		}
		
		public override bool TooCloseToAttack(NxActor Other, float fAdjustDistance) {
			if (null == Other) {return false;}
			
			// is under minimum dinstance
			float MinDist = (Other.GetCollisionRadius() + this.GetCollisionRadius()) * 0.9f;
			
			// A pawn without a melee weapon that is at least 1 unit away in depth and outside the
			// minimum gap is not too close; otherwise the adjust distance widens the minimum.
			if (!bMeleeWeapon && MathHelper.Precision(Mathf.Abs(Other.Location.z - Location.z)) >= 1f) {
				if (MathHelper.Precision(Mathf.Abs(Other.Location.x - Location.x)) >= MinDist) {return false;}
			}
			float dist = MathHelper.Precision(Mathf.Abs(Other.Location.x - Location.x));
			if (dist < MinDist + fAdjustDistance) {return true;}
			
			return false;
		}
		
		public override bool FireOnRelease() {
			if (null != Weapon) {return Weapon.FireOnRelease();}
			return false;
		}
		
		public Vector3 LimitViewLocation(Vector3 ViewLocation) {
			if (null != HHNetworkPlayer.LocalPC) {
				return HHNetworkPlayer.LocalPC.LimitViewLocation(ViewLocation);
			}
			
			return ViewLocation;
		}
		
		public virtual Vector3 LimitPlayerLocation(Vector3 PlayerLocation) {
			// y is overwritten with z before clamping, through the AI controller or the global
			// restriction.
			PlayerLocation.y = PlayerLocation.z;
			if (null != myAIController) {
				return myAIController.LimitPlayerLocation(PlayerLocation);
			}
			return HHAIController.RestrictLocation(PlayerLocation);
		}
		
		public virtual Vector3 LimitPlayerLocation(Vector3 PlayerLocation, Vector3 BoxExtent){
			if (null != myAIController) {
				return myAIController.LimitPlayerLocation(PlayerLocation);
			}
			return HHAIController.RestrictLocation(PlayerLocation);
		}
		
		#region KnockDown
		
		/// <summary>
		/// IsKnockedDown covers only the knockdown move; IsKnockdown also covers the recovery.
		/// </summary>
		public bool IsKnockedDown() {return IsDoingSpecialMove(ESpecialMove.SM_Knockdown);}
		
		public virtual bool	CanKnockdown()
		{
			// Needs no invulnerability or immunity, a roll above ImmuneKnockdownRate, and the
			// knockdown move to be allowed.
			return !bIsInvulnerable && !bImmuneKnockdown && NxWorldInfo.Random.value > ImmuneKnockdownRate &&
					CanDoSpecialMove(ESpecialMove.SM_Knockdown, false);
		}
		
		public bool IsKnockdown(){return IsDoingSpecialMove(ESpecialMove.SM_Knockdown) || IsDoingSpecialMove(ESpecialMove.SM_RecoverFromKnockdown);}
		
		public void Knockdown(string DamageType, Vector3 Momentum)
		{
			// Forced so it interrupts the current move.
			DoSpecialMove(ESpecialMove.SM_Knockdown, true);
			((HSM_Knockdown)SpecialMoves[(int)ESpecialMove.SM_Knockdown]).PlayKnockdown(DamageType, Momentum);
		}

		#endregion
		
		#region Knockback
		
		public virtual bool	CanKnockback()
		{
			// Same gate as knockdown with the knockback immunity and rate.
			return !bIsInvulnerable && !bImmuneKnockback && NxWorldInfo.Random.value > ImmuneKnockbackRate &&
					CanDoSpecialMove(ESpecialMove.SM_Knockback, false);
		}
		
		public bool IsKnockback(){return IsDoingSpecialMove(ESpecialMove.SM_Knockback);}
		
		public void Knockback(string DamageType, Vector3 Momentum)
		{
			DoSpecialMove(ESpecialMove.SM_Knockback, true);
			((HSM_Knockback)SpecialMoves[(int)ESpecialMove.SM_Knockback]).PlayKnockback(DamageType, Momentum);
		}
		
		#endregion
		
		public void PlayFullBodyHitReactionAnimation(string DamageType, Vector3 Momentum)
		{
			DoSpecialMove(ESpecialMove.SM_FullBodyHitReaction, true);
			((HSM_FullBodyHitReaction)SpecialMoves[(int)ESpecialMove.SM_FullBodyHitReaction]).PlayHitReaction(DamageType, Momentum);
			// Hit reactions also reset the AI attack counter with a 0.5 multiplier.
			ResetAttackCounter(0.5f);
		}
		
		public void PlayHitReactionAnimation(string DamageType, Vector3 Momentum)
		{
			DoSpecialMove(ESpecialMove.SM_HitReaction, true);
			((HSM_HitReaction)SpecialMoves[(int)ESpecialMove.SM_HitReaction]).PlayHitReaction(DamageType, Momentum);
			ResetAttackCounter(0.5f);
		}

		private void ThrowOnDeath(){
			// Drops every throwable treasure box upward from the pawn's position.
			if (null == myInvManager) {return;}
			var HHTreasureInvs = myInvManager.GetInventorys<HHTreasureBoxInventory>();
			for(var link=HHTreasureInvs; null != link; link=link.Next) {
				if (null != link.Node && link.Node.CanThrow()) { TossInventory(link.Node, Vector3.up);}
			}
		}
		
		public override void TossInventory(IInventory Inv, Vector3 ForceVelocity){
			if (null != Inv) {Inv.DropFrom(Location, ForceVelocity);}
		}

		public override void Reset() {
			// Clears equipment bonus rates before the base reset.
			ResetEquippedSpecialAbilityEffects();
			base.Reset();
		}
		
		public void ResetAttackCounter(){if (null != myAIController) {myAIController.ResetAttackCounter();}}
		public void ResetAttackCounter(float multiplier){
			if (null != myAIController) {myAIController.ResetAttackCounter(multiplier);}
		}
		
		/// <summary>
		/// Base pawns have no roar or victory animation; subclasses return a duration.
		/// </summary>
		public virtual float PlayRoarAnimation() {return 0f;}
		
		public bool CanWonTheMatchAnimation()
		{
			return CanDoSpecialMove(ESpecialMove.SM_WonTheMatch, false);
		}
		
		public virtual float PlayWonTheMatchAnimation()
		{
			return 0f;
		}
	
		public override void HidePawnMesh() {
			Visible(false);
		}
		
		public override void ShowPawnMesh() {
			Visible(true);
		}
		
		public override Vector3 PawnMeshLocalPosition() {return null != PawnMesh ? PawnMesh.localPosition : Vector3.zero;}
		#endregion

		#region Burrow
		
		public void PlayEnteranceAnimation() {
			// The entrance move takes its animation name from the asset and starts forced.
			if (CanDoSpecialMove(ESpecialMove.SM_Enterance)){
				SpecialMoves[(int)ESpecialMove.SM_Enterance].AnimName = spineCharacterAsset.PawnAnim_Enterance;
				DoSpecialMove(ESpecialMove.SM_Enterance, true);
			}
		}
		
		public bool HasEnteranceAnimation {get;protected set;}
		public void PlayExitAnimation() {
			if (CanDoSpecialMove(ESpecialMove.SM_Exit)){
				SpecialMoves[(int)ESpecialMove.SM_Exit].AnimName = spineCharacterAsset.PawnAnim_Exit;
				DoSpecialMove(ESpecialMove.SM_Exit, true);
			}
		}
		public bool HasExitAnimation {get;protected set;}
		
		public void PlayBurrowAnimation() {
			// Burrow and unburrow start unforced, after their checks.
			if (CanDoSpecialMove(ESpecialMove.SM_Burrow)){
				DoSpecialMove(ESpecialMove.SM_Burrow);
			}
		}
		
		public void PlayUnburrowAnimation() {
			if (CanDoSpecialMove(ESpecialMove.SM_Unburrow)){
				DoSpecialMove(ESpecialMove.SM_Unburrow);
			}
		}
		
		#endregion
		
		public override void OnDestroy() {
			HHBulletTimeManager.OnPawnDestroyed(this);
			
			// Turns back on the shadow that Dying hid.
			ToggleBlobShadow(true);
			
			HHAIController.RemovePawn(this);
			
			base.OnDestroy();
		}
		
		/// <summary>
		/// Protection lasts while the timer is positive; LateUpdate counts it down and Died or
		/// selfDestructed zero it.
		/// </summary>
		public bool	bSpawnProtection {get{return SpawnProtectionTimer > 0f;}}
		private float	SpawnProtectionTimer = 0f;
		public void SpawnProtection(float protectionDuration)	{
			SpawnProtectionTimer = protectionDuration;
		}
		
		/// <summary>
		/// Spawns a pooled emitter for an animation notify: the override asset when given, else the
		/// notify's package. Spine emitters are placed from the notify alone, other emitters from
		/// their prefab-local pose. On placement failure the emitter goes back to the pool and
		/// false is returned.
		/// </summary>
		public bool AnimNotify_PlayEffect(SpineExtends.HHSpineAnimNotifyScriptable_PlayEffects animNotifyData, string overrideEffectAsset)
		{
			NxEmitterBase emitterInst = null;
			
			if (string.IsNullOrEmpty(overrideEffectAsset))
				emitterInst = NxSingleton<NxEmitterPool>.instance.GetEmitter(animNotifyData.SpineEffectAssetPackage);
			else
				emitterInst = NxSingleton<NxEmitterPool>.instance.GetEmitter(overrideEffectAsset);
			
			if (null == emitterInst)
			{
				return false;
			}
			
			Vector3 outWorldLocation = Vector3.zero;
			Quaternion outWorldRotation = Quaternion.identity;
			Vector3 outWorldScale = UnityEngine.Vector3.one;
			
			SpineExtends.HHSpineEmitter spineEmitter = emitterInst as SpineExtends.HHSpineEmitter;
			if (null != spineEmitter)
			{
				if (!GetWorldLocationAndRotation(
					animNotifyData,
					out outWorldLocation,
					out outWorldRotation,
					out outWorldScale))
				{
					NxSingleton<NxEmitterPool>.instance.ReleaseEmitter(emitterInst);
					return false;
				}
				
				// Spine emitters default to the "Effect" animation and take the notify's overlay
				// color and render queue.
				spineEmitter.AnimName = string.IsNullOrEmpty(animNotifyData.animationName) ? "Effect": animNotifyData.animationName;
				spineEmitter.SetOverlayColor(animNotifyData.SpineEffectOverlayColor);
				spineEmitter.CustomRenderQueue = animNotifyData.CustomRenderQueue;
			}
			else
			{
				Quaternion localRotation = emitterInst.transform.localRotation;
				Vector3 localPosition = emitterInst.transform.localPosition;
				if (!GetWorldLocationAndRotation(
					animNotifyData,
					localPosition,
					localRotation,
					out outWorldLocation,
					out outWorldRotation,
					out outWorldScale))
				{
					NxSingleton<NxEmitterPool>.instance.ReleaseEmitter(emitterInst);
					return false;
				}
			}
			
			// The emitter's size follows the world scale's x.
			emitterInst.startSizeMultiplier = outWorldScale.x;
			emitterInst.transform.rotation = outWorldRotation;
			emitterInst.transform.position = outWorldLocation;
			
			// A socket attachment wins; bone attachment happens only when bAttached is set.
			if (!string.IsNullOrEmpty(animNotifyData.attachSocketname)) {spineAnimation.AttachComponentToSocket(emitterInst, animNotifyData.attachSocketname);}
			else if (!string.IsNullOrEmpty(animNotifyData.attachBonename) && animNotifyData.bAttached) {spineAnimation.AttachComponentToBone(emitterInst, animNotifyData.attachBonename);}
			
			emitterInst.SetOwner(this);
			emitterInst.loop = animNotifyData.loop;
			// Effects play at the pawn's fire rate multiplier.
			emitterInst.playbackSpeed = FireRateMultiplier;
			// Non-Spine emitters are toggled off and on to restart them.
			if (null == spineEmitter) {
				emitterInst.gameObject.SetActive(false);
				emitterInst.gameObject.SetActive(true);
			}
			
			emitterInst.ActivateSystem();
			
			return true;
		}
		
		#region Get WorldLocation and Rotation
		/// <summary>
		/// Places an effect relative to a socket, a bone or the skeleton root, combining the
		/// emitter's local pose with the notify's offset, roll and adjust scale. Position uses the
		/// absolute scale while the returned scale keeps signs. z is set one pixel unit in front of
		/// the pawn.
		/// </summary>
		protected bool GetWorldLocationAndRotation(
			SpineExtends.HHSpineAnimNotifyScriptable_PlayEffects animNotifyData,
			Vector3 localPosition,
			Quaternion localRotation,
			out Vector3 outLocation,
			out Quaternion outRotation,
			out Vector3 outScale)
		{
			outLocation = Vector3.zero;
			outRotation = Quaternion.identity;
			outScale = Vector3.one;
			
			Matrix4x4 outSocketMatrix = Matrix4x4.identity;
			// The socket branch ignores SpineEffectOffset and roll.
			if (!string.IsNullOrEmpty(animNotifyData.attachSocketname))
			{
				if(spineAnimation.GetSocketWorldMatrix(animNotifyData.attachSocketname, ref outSocketMatrix))
				{
					Matrix4x4 addedMat = outSocketMatrix *
						Matrix4x4.TRS(localPosition, localRotation, MathHelper.Abs(animNotifyData.SpineEffectAdjustScale));
					
					outLocation = MathHelperInternal.GetPosition(addedMat);
					outLocation.z = Location.z - HHGame.MakePixelPerfectUnit;
					outScale = MathHelperInternal.GetScale(outSocketMatrix *
						Matrix4x4.TRS(Vector3.zero, Quaternion.identity, animNotifyData.SpineEffectAdjustScale));
					outRotation = Quaternion.Euler(localRotation.eulerAngles +
						HHMathHelper.IsFlipedHorz(spineAnimation, this));
				}
				else
				{
					Debug.LogWarning(
						string.Format("{0}-HSM_SkillMoveBase({1}) : GetWorldLocationAndRotation() Invalid Socketname: {2}",
						this, animNotifyData, animNotifyData.attachSocketname));
					return false;
				}
			}
			else if (!string.IsNullOrEmpty(animNotifyData.attachBonename))
			{
				if(spineAnimation.GetBoneWorldMatrix(animNotifyData.attachBonename, ref outSocketMatrix))
				{
					Matrix4x4 calcMat = Matrix4x4.TRS(localPosition + animNotifyData.SpineEffectOffset,
						Quaternion.Euler(localRotation.eulerAngles + HHMathHelper.IsFlipedVert(animNotifyData.SpineEffectAdjustScale) +
						Vector3.forward * animNotifyData.SpineEffectAdjustRoll), MathHelper.Abs(animNotifyData.SpineEffectAdjustScale));
					Matrix4x4 addedMat = outSocketMatrix * calcMat;
					outLocation = MathHelperInternal.GetPosition(addedMat);
					outLocation.z = Location.z - HHGame.MakePixelPerfectUnit;
					outScale = MathHelperInternal.GetScale(outSocketMatrix *
						Matrix4x4.TRS(Vector3.zero, Quaternion.identity, animNotifyData.SpineEffectAdjustScale));
					outRotation = Quaternion.Euler(localRotation.eulerAngles +
						HHMathHelper.IsFlipedHorz(spineAnimation, this));
				}
				else
				{
					Debug.LogWarning(
						string.Format("{0}-HSM_SkillMoveBase({1}) : GetWorldLocationAndRotation() Invalid Boneanme: {2}",
						this, animNotifyData, animNotifyData.attachBonename));
					return false;
				}
			}
			else
			{
				Matrix4x4 calcMat = Matrix4x4.TRS(localPosition + animNotifyData.SpineEffectOffset,
					Quaternion.Euler(localRotation.eulerAngles + HHMathHelper.IsFlipedVert(animNotifyData.SpineEffectAdjustScale) +
					Vector3.forward * animNotifyData.SpineEffectAdjustRoll), MathHelper.Abs(animNotifyData.SpineEffectAdjustScale));
				var addedMat = spineAnimation.localToWorldMatrix * calcMat;
				outLocation = MathHelperInternal.GetPosition(addedMat);
				outLocation.z = Location.z - HHGame.MakePixelPerfectUnit;
				outScale = MathHelperInternal.GetScale(spineAnimation.localToWorldMatrix *
					Matrix4x4.TRS(Vector3.zero, Quaternion.identity, animNotifyData.SpineEffectAdjustScale));
				outRotation = Quaternion.Euler(localRotation.eulerAngles +
					HHMathHelper.IsFlipedHorz(spineAnimation, this));
			}
			
			return true;
		}
		
		/// <summary>
		/// Same anchors without a local pose; the rotation is read from the combined matrix instead
		/// of being built from Euler angles.
		/// </summary>
		protected bool GetWorldLocationAndRotation(
			SpineExtends.HHSpineAnimNotifyScriptable_PlayEffects animNotifyData,
			out Vector3 outLocation,
			out Quaternion outRotation,
			out Vector3 outScale)
		{
			outLocation = Vector3.zero;
			outRotation = Quaternion.identity;
			outScale = Vector3.one;
			
			
			Matrix4x4 outSocketMatrix = Matrix4x4.identity;
			if (!string.IsNullOrEmpty(animNotifyData.attachSocketname))
			{
				if(spineAnimation.GetSocketWorldMatrix(animNotifyData.attachSocketname, ref outSocketMatrix))
				{
					Matrix4x4 addedMat = outSocketMatrix * Matrix4x4.TRS(Vector3.zero,
						Quaternion.identity, MathHelper.Abs(animNotifyData.SpineEffectAdjustScale));
					outLocation = MathHelperInternal.GetPosition(addedMat);
					outLocation.z = Location.z - HHGame.MakePixelPerfectUnit;
					outScale = MathHelperInternal.GetScale(addedMat);
					outRotation = HHHelper.Rotation(addedMat);
				}
				else
				{
					Debug.LogWarning(
						string.Format("{0}-HSM_SkillMoveBase({1}) : GetWorldLocationAndRotation() Invalid Socketname: {2}",
						this, animNotifyData, animNotifyData.attachSocketname));
					return false;
				}
			}
			else if (!string.IsNullOrEmpty(animNotifyData.attachBonename))
			{
				if(spineAnimation.GetBoneWorldMatrix(animNotifyData.attachBonename, ref outSocketMatrix))
				{
					Matrix4x4 calcMat = Matrix4x4.TRS(animNotifyData.SpineEffectOffset,
						Quaternion.Euler(HHMathHelper.IsFlipedVert(animNotifyData.SpineEffectAdjustScale) +
						Vector3.forward * animNotifyData.SpineEffectAdjustRoll), MathHelper.Abs(animNotifyData.SpineEffectAdjustScale));
					Matrix4x4 addedMat = outSocketMatrix * calcMat;
					outLocation = MathHelperInternal.GetPosition(addedMat);
					outLocation.z = Location.z - HHGame.MakePixelPerfectUnit;
					outScale = MathHelperInternal.GetScale(outSocketMatrix *
						Matrix4x4.TRS(Vector3.zero, Quaternion.identity, animNotifyData.SpineEffectAdjustScale));
					outRotation = HHHelper.Rotation(addedMat);
				}
				else
				{
					Debug.LogWarning(
						string.Format("{0}-HSM_SkillMoveBase({1}) : GetWorldLocationAndRotation() Invalid Boneanme: {2}",
						this, animNotifyData, animNotifyData.attachBonename));
					return false;
				}
			}
			else
			{
				Matrix4x4 calcMat = Matrix4x4.TRS(animNotifyData.SpineEffectOffset,
					Quaternion.Euler(HHMathHelper.IsFlipedVert(animNotifyData.SpineEffectAdjustScale) +
					Vector3.forward * animNotifyData.SpineEffectAdjustRoll), MathHelper.Abs(animNotifyData.SpineEffectAdjustScale));
				Matrix4x4 addedMat = spineAnimation.localToWorldMatrix * calcMat;
				outLocation = MathHelperInternal.GetPosition(addedMat);
				outLocation.z = Location.z - HHGame.MakePixelPerfectUnit;
				outScale = MathHelperInternal.GetScale(spineAnimation.localToWorldMatrix *
					Matrix4x4.TRS(Vector3.zero, Quaternion.identity, animNotifyData.SpineEffectAdjustScale));
				outRotation = HHHelper.Rotation(addedMat);
			}
			
			return true;
		}
		#endregion
		
		#region Pawn for Boss Bombard
		/// <summary>
		/// Starts the self-destruct move if allowed.
		/// </summary>
		public void selfDestruct() {
			if (CanDoSpecialMove(ESpecialMove.SM_SelfDestruct)){
				DoSpecialMove(ESpecialMove.SM_SelfDestruct, true);
			}
		}
		#endregion
		
		/// <summary>
		/// Immediate death without PreventDeath or a death move. It reports a suicide with this
		/// pawn as both killer and victim, drops treasure, leaves the team and marks the pawn
		/// deleted; unlike PlayDying it leaves the controller attached.
		/// </summary>
		public bool selfDestructed()
		{
			bPlayDeath = true;

			SpawnProtectionTimer = 0f;
			RemovePulse();
			
			if (bDeleteMe || null == NxSingleton<NxWorldInfo>.instance.GameInfo) {return false;}
			
			Health = Mathf.Min(0, Health);
			
			if (null != Weapon) {Weapon.HolderDied();}
			
			ThrowOnDeath();

			if (null != myAIController) {
				myAIController.bHoldPosition = false;
				myAIController.ResetCommandList();
			}
			
			var HHTI = GetTeam() as HHTeamInfo;
			if (null != HHTI) {HHTI.RemoveMember(this);}
			
			if (null != Controller) {NxSingleton<NxWorldInfo>.instance.GameInfo.Killed(Controller, Controller, this, "NxDmgType_Suicided");}
			else {NxSingleton<NxWorldInfo>.instance.GameInfo.Killed((Owner as NxController), (Owner as NxController), this, "NxDmgType_Suicided");}
			
			if (null != InvManager) {InvManager.OwnerDied();}
			myInvManager = null;
			
			Unfreeze();
			if (null != LocalAvoidanceAgent) {LocalAvoidanceAgent.bDeleteMe = true;}
			
			Acceleration = Vector3.zero; // prevent movement
			if (null != cachedBoxCollider2D) {cachedBoxCollider2D.enabled = false;}

			PhysicsState = EPhysics.None;
			bPlayDeath = true;
			
			bDeleteMe = true;
			if (null != Weapon) {
				Weapon.DetachMuzzleFlash();
				Weapon.DetachWeaponMesh();
			}
			
			Weapon = null;
			myWeapon = null;
			
			return true;
		}
		
		/// <summary>
		/// Waits the decay duration, hides the shadow, then raises the skeleton's distortion from 0
		/// until it reaches 0.9 over about 0.9 of the duration. It releases the pooled skeleton and
		/// marks the pawn deleted; a missing skeleton ends the ramp early.
		/// </summary>
		protected virtual IEnumerator Dying(float DecayDeadBodyDuration) {
			var timerDecayDeadBody = DecayDeadBodyDuration + Time.time;
			do {
				yield return null;
			}while(timerDecayDeadBody > Time.time);
			
			ToggleBlobShadow(false);
			
			timerDecayDeadBody = 0f;
			var bDecayed = 0f;
			while(true) {
				timerDecayDeadBody += Time.deltaTime;
				// Distortion is elapsed time over the duration: 0.45 seconds into a 1-second decay
				// gives 0.45.
				bDecayed = timerDecayDeadBody / DecayDeadBodyDuration;
				if (null != spineAnimation)
					spineAnimation.SetDestroyDistortion(bDecayed);
				else
					break;
				if (0.9f <= bDecayed) {
					break;
				}
				yield return null;
			}
			
			ReleaseResources();
			
			bDeleteMe = true;
			yield break;
		}
	}
}
