/*
 * Defines the inventory items behind pawn skills and their timed buffs. HHSkillInventory wraps a
 * skill archetype and runs a cooldown. GivenTo picks the starting TimeRemaining for the skill type
 * and registers OnUpdate with the pawn's inventory updater, which counts it down. CastSpells
 * restarts the cooldown, and ItemRemovedFromInvManager hands the updater handle back.
 * HHTimedInventory reads per-instance settings from the archetype's OverrideOpt string and shows a
 * pooled overlay emitter while active. The immune inventories reject matching debuffs by chance
 * and merge duplicates of themselves by adding their appliedValue.
 */
using System;
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Effects;
using Telnolor.Helper;
using Telnolor.Engine.Inventory;
using Telnolor.HiddenHeart;
using Newtonsoft.Json;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Nearly every property reads _thisSkillInventoryArchetype, so it must be assigned before
	/// GivenTo, which reads its Range and RangeType without a null check.
	/// </summary>
	public class HHSkillInventory : HHInventory
	{
		private TimedInventoryArchetype _thisTimedInventoryArchetype;
		private Telnolor.HiddenHeart.Archetype.HHSkillInventoryArchetype _thisSkillInventoryArchetype;
		public float CheckRadius;
		public bool bIsPassiveSkill;
		public string ProjectileClassName;
		public HHGamePawn.ESpecialMove SpecialMove;
		/// <summary>
		/// Starts at -1 and is only read or written through InventoryGroup.
		/// </summary>
		int _InventoryGroup = -1;

		public HHSkillInventory()
		{
			// Unity's HideInHierarchy flag keeps the item out of the editor hierarchy view.
			hideFlags |= HideFlags.HideInHierarchy;
		}

		#region 아키타입 참조 프로퍼티
		public TimedInventoryArchetype thisTimedInventoryArchetype { get { return _thisTimedInventoryArchetype; } set { _thisTimedInventoryArchetype = value; } }
		public Telnolor.HiddenHeart.Archetype.HHSkillInventoryArchetype thisSkillInventoryArchetype { get { return _thisSkillInventoryArchetype; } set { _thisSkillInventoryArchetype = value; } }
		/// <summary>
		/// The archetype's AutoSkillPriority is weighted by -10000, so it outweighs the other terms
		/// while they stay below 10000. Example: priority 2, requires a target, Range 0, not whole
		/// range, SkillRange 300, predictiveDamage 50 gives -20000 - 1 + 0 + 0 + 300 + 50 = -19651.
		/// Whole-range skills add Screen.width in pixels. Without an archetype the result is 0, and
		/// IsWholeRangeType is never evaluated.
		/// </summary>
		public float AutoSkillPriority
		{
			get
			{
				return (thisSkillInventoryArchetype != null) ? 
					-10000 * thisSkillInventoryArchetype.AutoSkillPriority
                    + ((bRequireTarget) ? -1 : 1)
					+ thisSkillInventoryArchetype.Range 
					+ ((IsWholeRangeType) ? Screen.width : 0)
					+ thisSkillInventoryArchetype.SkillRange
					+ predictiveDamage : 0;
			}
		}
		/// <summary>
		/// Each of these accessors falls back to a neutral default (0, empty string or null) when
		/// no archetype is set.
		/// </summary>
		public int SkillIdx { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.Idx : 0; } }
        public string SkillID { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.SID : string.Empty; } }
        public Telnolor.HiddenHeart.Archetype.HHProjectileArchetype thisProjectileArchetype { get { return (thisSkillInventoryArchetype != null) ? thisSkillInventoryArchetype.thisProjectileArchetype : null; } }
        public bool bRequireLinear { get { return (thisProjectileArchetype != null) ? thisProjectileArchetype.bRequireLinear : false; } }
		/// <summary>
		/// Casts the archetype's numeric SkillType. The BASIC default reaches the player, raid-boss
		/// or zero branches of GivenTo.
		/// </summary>
		public SkillType thisSkillType { get { return (thisSkillInventoryArchetype != null)? (SkillType)thisSkillInventoryArchetype.SkillType : SkillType.BASIC; } }
		public bool ManualActive { get { return thisSkillType == SkillType.ACTIVE; } }
        /// <summary>
        /// Reads the archetype without a null check, so callers need an archetype to be present.
        /// </summary>
        public bool IsWholeRangeType { get { return thisSkillInventoryArchetype.RangeType == (sbyte)SkillRangeType.WHOIE_RANGE; } }
		/// <summary>
		/// Any positive value makes UpdateRequireTarget set bRequireTarget before any other rule is
		/// checked.
		/// </summary>
		float SeqInterval { get { return (thisSkillInventoryArchetype != null)? thisSkillInventoryArchetype.SeqInterval : 0.0f; } }
        public Type associateSpecialMoveClass { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.associateSpecialMoveClass : null; } }
        public Type AICommandClass { get; set; }
        public string SpecialMoveAnimname { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.SpecialMoveAnimname : string.Empty; } }
		/// <summary>
		/// Written only by UpdateRequireTarget during GivenTo, so it stays false until the item is
		/// given.
		/// </summary>
		public bool bRequireTarget { get; private set; }
        public float CoolTime { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.CoolTime : 0f; } }
		public bool bStopCoolTimer { get; set; }
        public string[] myDamageTypes { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.myDamageType : null; } }
		public bool bApplyRadiusDamage{get;protected set;}
        public float appliedValue
        {
            get
            {
                return myGamePawn.TotalAttackPower;
            }
        }
        /// <summary>
        /// Example: attack power 100, archetype Damage 50 and SkillCoefficient 2 give (100 + 50) *
        /// 2 * 0.1 = 30. Needs both myGamePawn and an archetype.
        /// </summary>
        public float DarkSwarmDuration
        {
            get
            {
                return (myGamePawn.TotalAttackPower + thisSkillInventoryArchetype.Damage) * thisSkillInventoryArchetype.SkillCoefficient * 0.1f;
            }
        }
		/// <summary>
		/// Attack power times the number of anim notify events. Example: 120 attack with 3 events
		/// gives 360; with no events it is 0.
		/// </summary>
		public float predictiveDamage { get { return appliedValue * ((SkillAnimNotifyEvents != null)? SkillAnimNotifyEvents.Length : 0) ; } }
        /// <summary>
        /// Defaults to true without an archetype, unlike the other flag accessors, which default to
        /// false.
        /// </summary>
        public bool bDisableMovement { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.bDisableMovement : true; } }
        public bool bIgnoreCollision { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.bIgnoreCollision : false; } }
		public SkillAnimNotifyEvent[] SkillAnimNotifyEvents { get { return (thisSkillInventoryArchetype != null) ? thisSkillInventoryArchetype.SkillAnimNotifyEvents : null; } }
        public TimedInventoryArchetype timedInventoryArchetype { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.timedInventoryArchetype : null; } }
		public PassiveInventoryArchetype passiveInventoryArchetype { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.timedInventoryArchetype as PassiveInventoryArchetype : null; } }
        public int InventoryGroup { get { return _InventoryGroup; } set { _InventoryGroup = value; } }
        #endregion

        /// <summary>
        /// Without an archetype these return their own property name as placeholder text.
        /// </summary>
        public string SkillName { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.Name : "SkillName"; } }
        public string SkillActionDescription { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.ActionDescription : "SkillActionDescription"; } }
        public string SkillDescription { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.Description : "SkillDescription"; } }
        public string SkillTooltipText { get { return (_thisSkillInventoryArchetype != null) ? _thisSkillInventoryArchetype.Text : "SkillTooltipText"; } }

		public override string GetHumanReadableName()
		{
			return SkillName;
		}

        /// <summary>
        /// Passive archetypes override TimedInventoryTooltip to return empty, so this is empty for
        /// them as well.
        /// </summary>
        public string GetCuriousSkillTooltip()
        {
            if (timedInventoryArchetype != null)
            {
                return timedInventoryArchetype.TimedInventoryTooltip;
            }
            return string.Empty;
        }
		
        /// <summary>
        /// 0 means ready. GivenTo replaces the value of 30 for each skill type, and OnUpdate counts
        /// it down.
        /// </summary>
        protected float TimeRemaining = 30.0f;
        #region added for ai
        public float remainedTime { get { return TimeRemaining; } }
        /// <summary>
        /// Checks the cooldown and pawn presence only. It skips the pawn's CanDoSpecialSkillMove
        /// check that CanSpellSkill adds.
        /// </summary>
        public bool SimpleCanSpellSkill()
        {
            if (myGamePawn == null || TimeRemaining > 0f)
            {
                return false;
            }
            return true;
        }
        #endregion

		/// <summary>
		/// The skill is castable only when the cooldown has fully elapsed and the pawn currently
		/// allows SpecialMove.
		/// </summary>
		public bool CanSpellSkill()
		{
			if (myGamePawn == null || TimeRemaining > 0f)
			{
				return false;
			}
			return myGamePawn.CanDoSpecialSkillMove(SpecialMove);
		}
		
		/// <summary>
		/// Does not check CanSpellSkill itself. It counts the use in the "SkillUsingCount" stat and
		/// restarts the cooldown at the full CoolTime.
		/// </summary>
		public void CastSpells()
		{
			if (Instigator != null && myGamePawn.PlayerReplicationInfo != null)
			{
				myGamePawn.PlayerReplicationInfo.IncreaseStatName("SkillUsingCount", 1);
			}
			TimeRemaining = CoolTime;
		}

		/// <summary>
		/// Gates the countdown in OnUpdate. GivenTo sets it from WorldInfo.bStartup, and
		/// MatchStarting sets it later if needed.
		/// </summary>
		bool bMatchStarted{get;set;}
		public override void MatchStarting()
		{
			bMatchStarted = true;
		}

        public bool CanHealSomeone() { return thisSkillInventoryArchetype != null && thisSkillInventoryArchetype.HasHeal; }
		public bool HasBerserk { get { return thisSkillInventoryArchetype != null && thisSkillInventoryArchetype.HasBerserk; } }

		#region Timed Inventory
		/// <summary>
		/// Handle returned by the pawn's UpdateInventory. It is given back through
		/// TimedInventoryRemovedFromInvManager when the item is removed.
		/// </summary>
		protected Coroutine UpdateTimedInventoryCoroutine { get; set; }
		/// <summary>
		/// Picks the initial cooldown by skill type, derives the targeting flags, and starts
		/// ticking for skills that are not passive.
		/// </summary>
		public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
		{	
			base.GivenTo(thisPawn, bDoNotActivate);
					// Passive skills are ready at once and spawn their passive inventory on the
					// pawn. Because passiveInventoryArchetype uses an `as` cast, a plain
					// TimedInventoryArchetype also counts as missing and throws.
					if (thisSkillType == SkillType.PASSIVE)
					{
						TimeRemaining = 0f;
						if (passiveInventoryArchetype != null)
						{
							myGamePawn.CreatePassiveInventory(passiveInventoryArchetype, null);
						}
						else
						{
							throw new NullReferenceException("PassiveInventory Archetype is NULL.");
						}
					}
					else if (thisSkillType == SkillType.ACTIVE)
					{
						// Active skills start on a full cooldown.
						TimeRemaining = CoolTime;
					}
					else if (myGamePawn != null && myGamePawn.bIsPlayer)
					{
                        if ((WorldInfo.GameInfo as HHTeamGame) != null && (WorldInfo.GameInfo as HHTeamGame).bUseGlobalCoolTime)
                        {
                            TimeRemaining = thisPawn.PlayerReplicationInfo != null && thisPawn.PlayerReplicationInfo.Deaths == 0 ? Mathf.Max(0, (WorldInfo.GameInfo as HHTeamGame).GlobalCoolTime) : 0;
                        }
                        else
                        {
                            TimeRemaining = CoolTime * 0.5f;
                        }
					}
					else if (myGamePawn != null && myGamePawn.IsRaidBoss)
					{
						TimeRemaining = CoolTime;
					}
					else
					{
						TimeRemaining = 0f;
					}

					// Any positive archetype Range marks the skill as dealing radius damage.
					bApplyRadiusDamage = thisSkillInventoryArchetype.Range > 0;
					UpdateRequireTarget();
					// Skills given after startup tick at once. Skills given earlier wait for
					// MatchStarting.
					bMatchStarted = WorldInfo.bStartup;
					// Passive skills get no updater, so their TimeRemaining stays 0.
					if (thisSkillType != SkillType.PASSIVE)
					{
						// See HHGamePawn.UpdateInventory
						UpdateTimedInventoryCoroutine = thisPawn.UpdateInventory(OnUpdate);
					}
		}


		/// <summary>
		/// The countdown is skipped while stopped, before the match starts, without an owner, when
		/// already ready, or while a player instigator is outside the world.
		/// </summary>
		void OnUpdate(float deltaTime)
		{
			if (bStopCoolTimer || !bMatchStarted || Owner == null || TimeRemaining <= 0f 
				|| (Instigator.bIsPlayer && Instigator.AtOutsideOfWorld())
				)
			{
				return;
			}

			if (WorldInfo && WorldInfo.GameInfo && WorldInfo.GameInfo.MatchIsInProgress())
			{
				CustomTimeDilation = Owner.CustomTimeDilation;
				// Scaled by the owner's dilation and Unity's timeScale. Example: delta 0.1,
				// dilation 0.5 and timeScale 1 subtract 0.05.
				TimeRemaining -= deltaTime * CustomTimeDilation * UnityEngine.Time.timeScale;
				if (TimeRemaining <= 0f)
				{
					// Clamping to 0 keeps the TimeRemaining > 0 checks consistent and makes
					// GetCoolTime return exactly 1.
					TimeRemaining = 0f;
				}
			}
		}

        /// <summary>
        /// The updater handle is returned only when an Instigator exists, and this happens before
        /// the base cleanup runs.
        /// </summary>
        public override void ItemRemovedFromInvManager()
        {
            if (Instigator != null)
            {
                Instigator.TimedInventoryRemovedFromInvManager(UpdateTimedInventoryCoroutine);
            }
            base.ItemRemovedFromInvManager();
        }
		/// <summary>
		/// Rules apply in precedence order: sequence interval, then projectile, then range type.
		/// Paths that assign nothing, such as a non-penetrating projectile or an unlisted range
		/// type, keep the previous value.
		/// </summary>
		private void UpdateRequireTarget()
		{
            if (SeqInterval > 0.0f)
            {
                bRequireTarget = true;
            }
            else if (thisProjectileArchetype != null)
			{
                // 해당 능력이 강제 공격모션에 의한 발동 타입일 때
				if (associateSpecialMoveClass != null && associateSpecialMoveClass.IsEqualOrSubclass(HHHelper.SM_WrathoftheForestClass))
				{
					// With the WrathoftheForest move, only a player's whole-range skill goes
					// without a target.
					if (thisSkillInventoryArchetype.RangeType != (sbyte)SkillRangeType.WHOIE_RANGE || !Instigator.bIsPlayer)
						bRequireTarget = true;
                    else
                        bRequireTarget = false;
				}
				else if (thisProjectileArchetype.IsPenetration != 0)
					bRequireTarget = true;
			}
			else
			{
				// Player projectile and radius skills aim freely, while non-players need a target.
				// Self skills need one unless they use a CastPowerupMagic move.
				switch ((SkillRangeType)thisSkillInventoryArchetype.RangeType)
				{
					case SkillRangeType.SELF: 
						if (associateSpecialMoveClass != null && associateSpecialMoveClass.IsEqualOrSubclass(HHHelper.SM_CastPowerupMagicClass))
							bRequireTarget = false;
						else
							bRequireTarget = true;
						break;

					case SkillRangeType.PROJECTILE: 
					case SkillRangeType.RADIUS:
						if (Instigator.bIsPlayer)
							bRequireTarget = false;
						else
							bRequireTarget = true;
						break;

					case SkillRangeType.WHOIE_RANGE:
						bRequireTarget = false;
                        break;
				}
			}
		}


		/// <summary>
		/// Returns the elapsed fraction of the cooldown, from 0 to 1. Example: CoolTime 10 with 2.5
		/// remaining gives 1 - 0.25 = 0.75. The early return gives 1 when ready.
		/// </summary>
		protected float GetCoolTime()
		{
			if (TimeRemaining <= 0f)
			{
				return 1f;
			}

			return 1f - TimeRemaining / CoolTime;
		}
		#endregion

		#region Omit Collision for Same Inventory
		/// <summary>
		/// Denies a second skill item with the same SID, so a pawn holds one item per skill ID.
		/// Both items need archetypes.
		/// </summary>
		public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
		{
			var item = InventoryItem as HHSkillInventory;
			if (item != null && item.thisSkillInventoryArchetype.SID == thisSkillInventoryArchetype.SID)
			{
				return true;
			}
			return false;
		}
		#endregion
		#region TimedInventoryArchetype
		/// <summary>
		/// Data record for a timed effect: a class name resolved to a Type on demand, a value, a
		/// duration and an OverrideOpt option string. Next can chain records; nothing here follows
		/// it.
		/// </summary>
		public class TimedInventoryArchetype
		{
			public string className = string.Empty;
			public float appliedValue;
			public float timeRemaining;
			public string OverrideOpt = string.Empty;
			public int curiousSkillType = 0;
			private Type _classType = null;
			private bool _bIsPowerdownTimedInventory = false;
			private string _TimedInventoryTooltip = String.Empty;
			
			public CuriousSkillType thisCuriousSkillType { get{return (CuriousSkillType)curiousSkillType;} set {curiousSkillType = (int)value;} }
			public virtual bool bIsPowerdownTimedInventory { get { return _bIsPowerdownTimedInventory; } }
			public bool HasBerserk { get { return curiousSkillType == 3; } }
			/// <summary>
			/// A successful lookup is cached. A null result is looked up again on the next access.
			/// </summary>
			public Type classType { get { 
				if (_classType == null)
				{
					_classType = className.GetTypeClass(false, true);
				}
				return _classType;
			
			} }
			public TimedInventoryArchetype Next;

            public TimedInventoryArchetype() { }


			public TimedInventoryArchetype(string className, float appliedValue, float timeRemaining, string OverrideOpt, int curiousSkillType)
			{
				this.className = className;
				this.appliedValue = appliedValue;
				this.timeRemaining = timeRemaining;
				this.OverrideOpt = OverrideOpt;
				this.curiousSkillType = curiousSkillType;

				// Set only by this constructor. The parameterless constructor leaves the flag
				// false.
				this._bIsPowerdownTimedInventory = classType != null && classType.IsSubclassOf(HHHelper.Inv_DebuffBaseClass);
				Next = null;
			}
			/// <summary>
			/// Looks up the description by classType.FullName and caches it once it is non-empty.
			/// An empty result is looked up again on each call.
			/// </summary>
			public virtual string TimedInventoryTooltip
			{
			
				get
				{
					if (string.IsNullOrEmpty(_TimedInventoryTooltip))
					{
						_TimedInventoryTooltip = NxSingleton<Archetype.HHArchetypeDataManager>.instance.GetCuriousSkillDescription(classType.FullName);
					}
					return _TimedInventoryTooltip;
				}
			}
			
		}
		/// <summary>
		/// Has no tooltip. Its runtime type is what HHSkillInventory.passiveInventoryArchetype
		/// selects on.
		/// </summary>
		public class PassiveInventoryArchetype : TimedInventoryArchetype
		{
			#region Methods
			public override string TimedInventoryTooltip { get { return String.Empty; } }
			#endregion
		}
		#endregion
	}

	#region Timed Inventory
	/// <summary>
	/// A timed buff on a pawn. thisTimedInventoryArchetype must be set before GivenTo, which reads
	/// OverrideOpt and falls back to data-manager lookups keyed by cachedType.FullName.
	/// </summary>
	public class HHTimedInventory : KTimedInventory
	{
		private HHSkillInventory.TimedInventoryArchetype _thisTimedInventoryArchetype;
		public HHSkillInventory.TimedInventoryArchetype thisTimedInventoryArchetype {get { return _thisTimedInventoryArchetype; }
			set { 
				_thisTimedInventoryArchetype = value;
			}
		}
		[JsonProperty]
		public string SpineOverlayEmitterPackage = String.Empty;
		[JsonProperty]
		[System.ComponentModel.Description("Effect will be attached to the socket name")]
		public string AttachmentSockekName = String.Empty;
		HHGamePawn _myGamePawn;
		protected Transform AttachmentSockek;
		public HHGamePawn OtherPawn {get;set;}
		public HHGamePawn myGamePawn
		{
			// Cast from Instigator on demand. It stays null, and is retried, while Instigator is
			// not an HHGamePawn.
			get { if (_myGamePawn == null) { _myGamePawn = Instigator as HHGamePawn; } return _myGamePawn; }
			set 
			{
				_myGamePawn = value;
			}
		}
		public NxEmitterBase P_OverlayEffect;
		protected Vector3 OverlayEffectOffset = Vector3.zero;
		/// <summary>
		/// -1 means the AnimLoopCount option was absent.
		/// </summary>
		protected int CustomAnimLoopCount = -1;
		protected string CustomAnimName {get;private set;}
		protected bool bOnAnimEndFreeze {get;set;}
		protected bool bFreeze{get;set;}
		protected Vector3 adjustOverlayEffectScale = Vector3.one;
		
		public override float DefualtTimeRemaining
		{
			get
			{
				if (thisTimedInventoryArchetype != null)
				{
					return thisTimedInventoryArchetype.timeRemaining;
				}
				return 0.0f;
			}
		}
		
		public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
		{
			
			if (NxGameInfo.HasOption(thisTimedInventoryArchetype.OverrideOpt, "OverlayEffect"))
			{
				SpineOverlayEmitterPackage = NxGameInfo.ParseOption(thisTimedInventoryArchetype.OverrideOpt, "OverlayEffect");
			}
			else
			{
				SpineOverlayEmitterPackage = NxSingleton<Archetype.HHArchetypeDataManager>.instance.GetCuriousSkillOverlayEffect(cachedType.FullName);
			}
			if (NxGameInfo.HasOption(thisTimedInventoryArchetype.OverrideOpt, "SockekName"))
			{
				AttachmentSockekName = NxGameInfo.ParseOption(thisTimedInventoryArchetype.OverrideOpt, "SockekName");
			}
			else
			{
				AttachmentSockekName = NxSingleton<Archetype.HHArchetypeDataManager>.instance.GetCuriousSkillOverlayEffectAttachmentSockekName(cachedType.FullName);
			}
			
			// A named socket the pawn lacks is replaced with "Center". Empty names and "root"
			// (case-insensitive) are kept.
			if (!string.IsNullOrEmpty(AttachmentSockekName) && !string.Equals(AttachmentSockekName, "root", StringComparison.OrdinalIgnoreCase) && !thisPawn.HasSocketByName(AttachmentSockekName))
			{
				AttachmentSockekName = "Center";
			}
			
			if (NxGameInfo.HasOption(thisTimedInventoryArchetype.OverrideOpt, "AnimName"))
			{
				CustomAnimName = NxGameInfo.ParseOption(thisTimedInventoryArchetype.OverrideOpt, "AnimName");
			}
			if (NxGameInfo.HasOption(thisTimedInventoryArchetype.OverrideOpt, "AnimLoopCount"))
			{
				CustomAnimLoopCount = NxGameInfo.GetIntOption(thisTimedInventoryArchetype.OverrideOpt, "AnimLoopCount", -1);
			}
			
			// bOnAnimEndFreeze is read only when a custom animation is set. Otherwise bFreeze may
			// be read, so at most one of the two is set here.
			if (!string.IsNullOrEmpty(CustomAnimName) && NxGameInfo.HasOption(thisTimedInventoryArchetype.OverrideOpt, "bOnAnimEndFreeze"))
			{
				bOnAnimEndFreeze = NxGameInfo.GetBoolOption(thisTimedInventoryArchetype.OverrideOpt, "bOnAnimEndFreeze", false);
			}
			else if (NxGameInfo.HasOption(thisTimedInventoryArchetype.OverrideOpt, "bFreeze"))
			{
				bFreeze = NxGameInfo.GetBoolOption(thisTimedInventoryArchetype.OverrideOpt, "bFreeze", false);		
			}
			
			base.GivenTo(thisPawn, bDoNotActivate);
			// The socket is looked up after the base call, through myGamePawn.
			AttachmentSockek = myGamePawn.GetSocket(AttachmentSockekName);
		}
		
		/// <summary>
		/// The first call fills PowerupStatName from the data manager, and later calls return the
		/// cached text.
		/// </summary>
		public override string GetPowerupStatName()
		{
			if (string.IsNullOrEmpty(PowerupStatName))
			{
				PowerupStatName = NxSingleton<Archetype.HHArchetypeDataManager>.instance.GetCuriousSkillDescription(cachedType.FullName);
				return PowerupStatName;
			}
			return PowerupStatName;
		}
		
		
		/// <summary>
		/// Counts down with the instigator's dilation and timeScale and calls TimeExpired on
		/// reaching 0. Without an Instigator, or with no time left, it resets dilation to 1 and
		/// calls TimeExpired on every call.
		/// </summary>
		public override void OnUpdate(float deltaTime)
		{
			if (Instigator != null && TimeRemaining > 0)
			{
				if (P_OverlayEffect != null)
				{
					// Sets the world position to OverlayEffectOffset on each tick while active.
					P_OverlayEffect.transform.position = OverlayEffectOffset;
				}
				
				CustomTimeDilation = Instigator.CustomTimeDilation;
				TimeRemaining -= (deltaTime * CustomTimeDilation * UnityEngine.Time.timeScale);
				if (TimeRemaining <= 0)
				{
					TimeExpired();
				}
			}
			else
			{
				CustomTimeDilation = 1.0f;
				TimeExpired();
			}
			
		}
		
		/// <summary>
		/// Drops the pawn and archetype references before the base removal logic.
		/// </summary>
		public override void ItemRemovedFromInvManager()
		{
			OtherPawn = null;
			thisTimedInventoryArchetype = null;
			base.ItemRemovedFromInvManager();
		}
		
		/// <summary>
		/// Acts only when bFreeze is set. Applying freezes the pawn for TimeRemaining; removing
		/// passes the negative of what is left, so a 5-second freeze removed with 2 seconds left
		/// calls Freeze(-2).
		/// </summary>
		public override void AdjustTimedPower(NxGamePawn Pawn, bool bRemove)
		{
			var hhpawn = Pawn as HHGamePawn;
			if (hhpawn != null && bFreeze)
			{
				if (bRemove)
				{
					if (TimeRemaining > 0f)
					{
						hhpawn.Freeze(-TimeRemaining); 
					}
				}
				else
				{
					hhpawn.Freeze(TimeRemaining); 
				}  
			} 
		}
		
		/// <summary>
		/// Nothing is shown without an emitter package name. Otherwise a looping emitter is taken
		/// from the pool.
		/// </summary>
		public override void AddTimedPowerupEffects(NxGamePawn Pawn)
        {
            if(string.IsNullOrEmpty(SpineOverlayEmitterPackage))
            {
                return;
            }
 
            P_OverlayEffect = NxSingleton<Telnolor.Pool.NxEmitterPool>.instance.GetEmitter(SpineOverlayEmitterPackage);
            if (P_OverlayEffect != null)
            {
                // Scale is the smaller of radius * 1.45 and height * 0.35. Example: radius 40 and
                // height 200 give min(58, 70) = 58. Only the x component reaches
                // startSizeMultiplier.
                float collectionScale = (Pawn != null? Mathf.Min((Pawn.GetCollisionRadius() * 1.45f), (Pawn.GetCollisionHeight() * 0.35f)) : 1.0f);
                adjustOverlayEffectScale.Set(collectionScale, collectionScale, 1.0f);
                P_OverlayEffect.loop = true;
                    // "Powerup" is preferred, with "Effect" as the fallback animation.
                    if(P_OverlayEffect.HasAnimation("Powerup"))
                    {
                        P_OverlayEffect.SetAnimName("Powerup");
                    }
                    else
                    {
                        P_OverlayEffect.SetAnimName("Effect");
                    }
                    P_OverlayEffect.transform.position = OverlayEffectOffset;                
                P_OverlayEffect.startSizeMultiplier = adjustOverlayEffectScale.x;
                P_OverlayEffect.ActivateSystem();
            }
        }

		/// <summary>
		/// Emitters with a "PowerupOver" animation play it once and rely on the pool's finished
		/// handler. Others go straight back to the pool if it exists. The field is cleared either
		/// way.
		/// </summary>
		public override void RemoveTimedPowerupEffects(NxGamePawn Pawn)
		{
			
			if (P_OverlayEffect != null)
			{
				bool Bypassed = true;
				
				if (P_OverlayEffect.HasAnimation("PowerupOver"))
				{
					P_OverlayEffect.OnSystemFinished += Telnolor.Pool.NxEmitterPool.OnParticleSystemFinished;
					P_OverlayEffect.loop = false;
					P_OverlayEffect.SetAnimName("PowerupOver");
					P_OverlayEffect.PlayAnimation(0, "PowerupOver", false);
					Bypassed = false;
				}
				
				if (Bypassed &&  NxSingleton<Telnolor.Pool.NxEmitterPool>.instance)
				{
					NxSingleton<Telnolor.Pool.NxEmitterPool>.instance.ReleaseEmitter(P_OverlayEffect);
				}
			}
			P_OverlayEffect = null;
		}

		/// <summary>
		/// Only the instance-based overload below is supported.
		/// </summary>
		public override bool DenyPickupQuery(Type ItemClass, NxActor Pickup)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Denies another item of exactly this runtime type, so the effect does not stack.
		/// </summary>
		public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
		{
			if (InventoryItem.GetType() == cachedType)
			{
				return true;
			}
			return false;
		}
	}
	#region custom timed inventories
	/// <summary>
	/// A bleed debuff is denied when Random.value &lt;= appliedValue, so 0.3 denies about 30% of
	/// them. A duplicate of this type is denied and its appliedValue is added to this one.
	/// </summary>
	public class HHInvImmune_Bleed : HHImmuneInventory
	{
		public HHInvImmune_Bleed() : base(){}
		
		public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
		{
			if (InventoryItem as HHInvDebuff_Bleed != null)
			{
				return (NxWorldInfo.Random.value <= appliedValue);
			}
			else if (InventoryItem.GetType() == cachedType)
			{
				appliedValue += (InventoryItem as HHPassiveInventory).appliedValue;
				return true;
			}
			return false;
		}
	}
	
	/// <summary>
	/// Denies any HHInv_DebuffBase by the same chance test and mirrors the summed rate into the
	/// pawn's ImmuneCuriousRate. Example: 0.2 plus a duplicate's 0.15 gives 0.35. Removal sets the
	/// rate back to 0.
	/// </summary>
	public class HHInvImmune_Curious : HHImmuneInventory
	{
		public HHInvImmune_Curious() : base(){}
	
		public override void GivenTo (Telnolor.Engine.NxGamePawn thisPawn, bool bDoNotActivate)
		{
			base.GivenTo (thisPawn, bDoNotActivate);
			myGamePawn.ImmuneCuriousRate = appliedValue;	
		}

		public override void ItemRemovedFromInvManager ()
		{
			myGamePawn.ImmuneCuriousRate = 0.0f;
			base.ItemRemovedFromInvManager();
		}
		
		public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
		{
			if (InventoryItem as HHInv_DebuffBase != null)
			{
				return (NxWorldInfo.Random.value <= appliedValue);
			}
			else if (InventoryItem.GetType() == cachedType)
			{
				appliedValue += (InventoryItem as HHPassiveInventory).appliedValue;
				myGamePawn.ImmuneCuriousRate = appliedValue;
				return true;
			}
			return false;
		}
	}
	/// <summary>
	/// Rolls only against HHInvDebuff_ExposeWeakness and merges duplicates by adding appliedValue.
	/// </summary>
	public class HHInvImmune_DefenseDown : HHImmuneInventory
	{
		public HHInvImmune_DefenseDown() : base(){}
		
		public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
		{
			if (InventoryItem as HHInvDebuff_ExposeWeakness != null)
			{
				return (NxWorldInfo.Random.value <= appliedValue);
			}
			else if (InventoryItem.GetType() == cachedType)
			{
				appliedValue += (InventoryItem as HHPassiveInventory).appliedValue;
				return true;
			}
			return false;
		}
	}
	/// <summary>
	/// Rejects no debuffs. It only merges duplicates and keeps the pawn's ImmuneKnockbackRate equal
	/// to the sum, resetting it to 0 on removal.
	/// </summary>
	public class HHInvImmune_Knockback : HHImmuneInventory
	{
		public HHInvImmune_Knockback() : base(){}
		
		public override void GivenTo (Telnolor.Engine.NxGamePawn thisPawn, bool bDoNotActivate)
		{
			
			base.GivenTo (thisPawn, bDoNotActivate);
			myGamePawn.ImmuneKnockbackRate = appliedValue;
		}

		public override void ItemRemovedFromInvManager ()
		{
			myGamePawn.ImmuneKnockbackRate = 0.0f;
			base.ItemRemovedFromInvManager();
		}
		
		public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
		{
			if (InventoryItem.GetType() == cachedType)
			{
				appliedValue += (InventoryItem as HHPassiveInventory).appliedValue;
				myGamePawn.ImmuneKnockbackRate = appliedValue;
				return true;
			}
			return false;
		}
	}
	/// <summary>
	/// Keeps the pawn's ImmuneKnockdownRate equal to the summed appliedValue, resets it to 0 on
	/// removal, and denies duplicates.
	/// </summary>
	public class HHInvImmune_Knockdown : HHImmuneInventory
	{
		public HHInvImmune_Knockdown() : base(){}
		
		public override void GivenTo (Telnolor.Engine.NxGamePawn thisPawn, bool bDoNotActivate)
		{
			base.GivenTo (thisPawn, bDoNotActivate);
			myGamePawn.ImmuneKnockdownRate = appliedValue;
		}

		public override void ItemRemovedFromInvManager ()
		{
			myGamePawn.ImmuneKnockdownRate = 0.0f;
			base.ItemRemovedFromInvManager();
		}
		
		public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
		{
			if (InventoryItem.GetType() == cachedType)
			{
				appliedValue += (InventoryItem as HHPassiveInventory).appliedValue;
				myGamePawn.ImmuneKnockdownRate = appliedValue;
				return true;
			}
			return false;
		}
	}
	/// <summary>
	/// Rolls only against HHInvDebuff_DullBlade and merges duplicates by adding appliedValue.
	/// </summary>
	public class HHInvImmune_PowerDown : HHImmuneInventory
	{
		public HHInvImmune_PowerDown() : base(){}
		
		public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
		{
			if (InventoryItem as HHInvDebuff_DullBlade != null)
			{
				return (NxWorldInfo.Random.value <= appliedValue);
			}
			else if (InventoryItem.GetType() == cachedType)
			{
				appliedValue += (InventoryItem as HHPassiveInventory).appliedValue;
				return true;
			}
			return false;
		}
	}
	/// <summary>
	/// Keeps the pawn's ImmuneStunRate equal to the summed appliedValue, resets it to 0 on removal,
	/// and denies duplicates.
	/// </summary>
	public class HHInvImmune_Stun : HHImmuneInventory
	{
		public HHInvImmune_Stun() : base(){}
		
		public override void GivenTo (Telnolor.Engine.NxGamePawn thisPawn, bool bDoNotActivate)
		{	
			
			base.GivenTo (thisPawn, bDoNotActivate);
			myGamePawn.ImmuneStunRate = appliedValue;
		}

		public override void ItemRemovedFromInvManager ()
		{
			
			myGamePawn.ImmuneStunRate = 0.0f;
			base.ItemRemovedFromInvManager();
		}
		
		public override bool DenyPickupQuery(IInventory InventoryItem, NxActor Pickup)
		{
			if (InventoryItem.GetType() == cachedType)
			{
				appliedValue += (InventoryItem as HHPassiveInventory).appliedValue;
				myGamePawn.ImmuneStunRate = appliedValue;
				return true;
			}
			return false;
		}
	}
	/// <summary>
	/// These passive classes add no members. All their behaviour comes from HHPassiveInventory, and
	/// they differ only by type.
	/// </summary>
	public class HHInvPassive_AutoSkills : HHPassiveInventory
	{
		public HHInvPassive_AutoSkills() : base(){}
	}
	public class HHInvPassive_CastCoolDown : HHPassiveInventory
	{
		public HHInvPassive_CastCoolDown() : base(){}
	}
	public class HHInvPassive_DamageReflect : HHPassiveInventory
	{
		public HHInvPassive_DamageReflect() : base(){}
	}
	public class HHInvPassive_HealthAbsorb : HHPassiveInventory
	{
		public HHInvPassive_HealthAbsorb() : base(){}
	}
	#endregion
	
	#endregion
}
