using System;
using Telnolor.Engine;
using Telnolor.Engine.Configurations;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.Timer;
using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// An actor of the engine in the scene: where it is and how it moves, who owns it and who
	/// caused it, its collision, its team and the damage it takes. Every live actor is in the list
	/// that starts at AllActors. Its [NxConfig] fields are read from the settings when it wakes.
	/// The Unity messages call the engine's hooks: Awake OnAwake, Start OnPostBeginPlay (once) and
	/// OnStart, Update OnUpdate and FixedUpdate OnFixedUpdate with the actor's own time step.
	/// </summary>
	public class NxActor : NxActorBase, IActor, ICollider
	{
		/// <summary>What a hit struck: the collider, the point, the push direction and the game's own data.</summary>
		public struct NxHitInfo
		{
			public Collider collider;
			public Vector3 point;
			public Vector3 normal;
			public object OptionObject;
		}

		/// <summary>The first of all live actors (NxActor and KActor); follow NextActor.</summary>
		public static IActor AllActors { get; private set; }

		internal static void AddActor(IActor actor)
		{
			actor.NextActor = AllActors;
			AllActors = actor;
		}

		internal static void RemoveActor(IActor actor)
		{
			IActor previous = null;
			for (IActor it = AllActors; it != null; previous = it, it = it.NextActor)
			{
				if (!ReferenceEquals(it, actor)) continue;
				if (previous == null) AllActors = it.NextActor;
				else previous.NextActor = it.NextActor;
				actor.NextActor = null;
				return;
			}
		}

		Transform m_cachedTransform;
		bool m_bBegunPlay;
		bool m_bRegistered;
		protected Rect _Collision2DRect;
		public NxCollisionCylinder collisionCylinder = new NxCollisionCylinder();

		Type m_cachedType;
		/// <summary>The actor's class, found once.</summary>
		public Type cachedType { get { return m_cachedType ?? (m_cachedType = GetType()); } }

		public IActor NextActor { get; set; }
		public bool bDeleteMe { get; set; }
		[SerializeField]
		protected bool _bProjTarget;
		public bool bProjTarget { get { return _bProjTarget; } set { _bProjTarget = value; } }
		public float CustomTimeDilation { get; set; } = 1f;

		/// <summary>The actor that owns this one (its spawner, or its holder).</summary>
		public NxActor Owner { get; set; }
		/// <summary>The pawn that caused this actor (a projectile's or a weapon's shooter).</summary>
		public NxGamePawn Instigator { get; set; }

		NxWorldInfo m_WorldInfo;
		/// <summary>The level's world info (found on first use; an actor may be handed one).</summary>
		public NxWorldInfo WorldInfo
		{
			get
			{
				if (m_WorldInfo == null) m_WorldInfo = NxWorldInfo.instance;
				return m_WorldInfo;
			}
			set { m_WorldInfo = value; }
		}

		public Transform cachedTransform
		{
			get
			{
				if (m_cachedTransform == null) m_cachedTransform = transform;
				return m_cachedTransform;
			}
		}

		// --- where it is ---
		public Quaternion Rotation { get { return cachedTransform.rotation; } set { cachedTransform.rotation = value; } }
		public Vector3 Scale3D { get { return cachedTransform.localScale; } set { cachedTransform.localScale = value; } }
		protected Vector3 _Velocity;
		public virtual Vector3 Velocity { get { return _Velocity; } set { _Velocity = value; } }
		public Vector3 Acceleration;
		public EPhysics PhysicsState = EPhysics.PHYS_None;

		/// <summary>The actor faces left: it is mirrored on x.</summary>
		public bool IsFlip { get { return Scale3D.x < 0f; } }

		public virtual Transform GetTransform() { return cachedTransform; }
		public virtual Vector3 GetLocation() { return Location; }
		public virtual void SetLocation(Vector3 newLocation) { Location = newLocation; }
		public virtual Quaternion GetRotation() { return Rotation; }
		public virtual void SetRotation(Vector3 newRotation) { Rotation = Quaternion.Euler(newRotation); }
		public virtual Vector3 GetScale() { return Scale3D; }
		public virtual void SetScale(Vector3 newScale) { Scale3D = newScale; }
		public void SetScale(float x, float y, float z) { SetScale(new Vector3(x, y, z)); }

		// --- collision ---
		public virtual float GetCollisionRadius() { return collisionCylinder.CollisionRadius * Mathf.Abs(Scale3D.x); }
		public virtual float GetCollisionHeight() { return collisionCylinder.CollisionHeight * Mathf.Abs(Scale3D.y); }
		public virtual Vector3 GetCollisionCenter()
		{
			return Location + new Vector3(collisionCylinder.Center.x, collisionCylinder.Center.y + GetCollisionHeight() * 0.5f, 0f);
		}
		public virtual void SetCollisionSize(float newRadius, float newHeight)
		{
			collisionCylinder.CollisionRadius = newRadius;
			collisionCylinder.CollisionHeight = newHeight;
			SetCollision2DRect(0f, 0f, newRadius * 2f, newHeight);
		}
		public void SetCollision2DRect(float x, float y, float width, float height)
		{
			_Collision2DRect = new Rect(x, y, width, height);
		}
		/// <summary>The actor's 2D collision box with its top centre at offset (its location when zero).</summary>
		public virtual Rect GetCollision2DRect(float offsetX, float offsetY)
		{
			return new Rect(offsetX - _Collision2DRect.width * 0.5f, offsetY - _Collision2DRect.height, _Collision2DRect.width, _Collision2DRect.height);
		}
		public virtual Rect GetCollision2DRect(Vector2 offset) { return GetCollision2DRect(offset.x, offset.y); }
		public Rect GetCollision2DRect() { return GetCollision2DRect(Location.x, Location.y + _Collision2DRect.height); }
		/// <summary>The box the actor takes up in the world.</summary>
		public virtual Bounds actorBounds
		{
			get
			{
				var bounds = new Bounds();
				collisionCylinder.Owner = cachedTransform;
				collisionCylinder.GetBounds(ref bounds);
				return bounds;
			}
		}

		// --- team ---
		public virtual NxTeamInfo GetTeam() { return null; }
		public virtual byte GetTeamNum() { NxTeamInfo team = GetTeam(); return team != null ? team.GetTeamNum() : (byte)255; }
		public virtual bool IsSameTeam(IActor Other) { return Other != null && GetTeamNum() != 255 && GetTeamNum() == Other.GetTeamNum(); }
		public virtual bool IsSameTeam(ITeamInfo Other) { return Other != null && GetTeamNum() != 255 && GetTeamNum() == Other.GetTeamNum(); }

		// --- damage ---
		/// <summary>The actor takes damage; an actor that can be hurt overrides this (the base takes none).</summary>
		public virtual void TakeDamage(int DamageAmount, NxController InstigatedBy, Vector3 HitLocation, Vector3 Momentum, string damageType, NxActor DamageCauser, ref NxHitInfo HitInfo)
		{
		}

		/// <summary>
		/// Damage from an explosion at HurtOrigin: it falls off with the distance to the actor's
		/// collision, unless bFullDamage, and pushes the actor away from the origin.
		/// </summary>
		public virtual void TakeRadiusDamage(NxController InstigatedBy, float BaseDamage, float DamageRadius, string DamageType, float Momentum, Vector3 HurtOrigin, bool bFullDamage, NxActor DamageCauser, object OptionObject)
		{
			Vector3 direction = Location - HurtOrigin;
			float distance = direction.magnitude;
			Vector3 dir = distance > 0f ? direction / distance : Vector3.zero;
			float damageScale = bFullDamage ? 1f : Mathf.Clamp01(1f - Mathf.Max(0f, distance - GetCollisionRadius()) / Mathf.Max(DamageRadius, 1e-4f));
			if (damageScale <= 0f) return;
			var hitInfo = new NxHitInfo { point = Location - GetCollisionRadius() * dir, normal = dir, OptionObject = OptionObject };
			TakeDamage(Mathf.RoundToInt(BaseDamage * damageScale), InstigatedBy, hitInfo.point, damageScale * Momentum * dir, DamageType, DamageCauser, ref hitInfo);
		}

		// --- camera ---
		/// <summary>Where a camera that views this actor stands; false: the actor leaves it to the camera.</summary>
		public virtual bool CalcCamera(float fDeltaTime, ref Vector3 out_CamLoc, ref Quaternion out_CamRot, ref float out_FOV) { return false; }
		/// <summary>A player's camera begins to view this actor (a viewed actor that cares overrides it).</summary>
		public virtual void BecomeViewTarget(NxPlayerController PC) { }
		/// <summary>A player's camera stops viewing this actor.</summary>
		public virtual void EndViewTarget(NxPlayerController PC) { }

		// --- sound ---
		public void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip != null && volume > 0f) AudioSource.PlayClipAtPoint(clip, position, volume);
		}
		public void PlayOneShot(AudioClip clip, float volume)
		{
			if (clip == null || volume <= 0f) return;
			AudioSource source = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
			source.PlayOneShot(clip, volume);
		}

		// --- timers ---
		public void SetTimer(float inRate, bool inbLoop, Action inTimerFunc) { NxTimer.instance.SetTimer(inRate, inbLoop, inTimerFunc); }
		public void SetTimer<T>(float inRate, bool inbLoop, Action<T> inTimerFunc, T inParam) { NxTimer.instance.SetTimer(inRate, inbLoop, inTimerFunc, inParam); }
		public void SetTimer(float inRate, bool inbLoop, string inFuncName) { NxTimer.instance.SetTimer(inRate, inbLoop, inFuncName, this); }
		public void ClearTimer(Action inTimerFunc) { if (NxTimer.instance != null) NxTimer.instance.ClearTimer(inTimerFunc); }
		public void ClearTimer(string inFuncName) { if (NxTimer.instance != null) NxTimer.instance.ClearTimer(inFuncName, this); }

		// --- states ---
		/// <summary>The class of the state machine behaviour this actor adds to its object (null: none).</summary>
		public virtual Type StateMachineBehaviourExClass { get { return null; } }
		/// <summary>The state the actor's state machine starts in.</summary>
		public virtual object InitialState { get { return null; } }

		// --- life ---
		float m_lifeSpan;
		/// <summary>Seconds left before the actor destroys itself (0: it lives on). Setting it starts the count.</summary>
		public float LifeSpan
		{
			get { return m_lifeSpan; }
			set
			{
				m_lifeSpan = Mathf.Max(0f, value);
				m_bLifeSpanRunning = m_lifeSpan > 0f;
			}
		}
		bool m_bLifeSpanRunning;
		/// <summary>The actor's LifeSpan is running out: it is on its way to be destroyed.</summary>
		public virtual bool bDestroyMe { get { return m_bLifeSpanRunning; } }

		/// <summary>The LifeSpan has run out; the actor is destroyed.</summary>
		protected virtual void LifeSpanExpired() { NxDestroy(); }

		void Awake()
		{
			if (!m_bRegistered)
			{
				m_bRegistered = true;
				AddActor(this);
			}
			object self = this;
			if (NxConfigureFileManager.instance != null) NxConfigureFileManager.instance.SetConfigure(GetType(), ref self);
			OnAwake();
		}

		void Start()
		{
			BeginPlay();
			OnStart();
		}

		/// <summary>Runs OnPostBeginPlay once, at the actor's first Start.</summary>
		internal void BeginPlay()
		{
			if (m_bBegunPlay) return;
			m_bBegunPlay = true;
			OnPostBeginPlay();
		}

		void Update()
		{
			float deltaTime = Time.deltaTime * CustomTimeDilation;
			OnUpdate(deltaTime);
			if (m_bLifeSpanRunning && !bDeleteMe)
			{
				m_lifeSpan -= deltaTime;
				if (m_lifeSpan <= 0f)
				{
					m_bLifeSpanRunning = false;
					LifeSpanExpired();
				}
			}
		}
		void FixedUpdate() { OnFixedUpdate(Time.fixedDeltaTime * CustomTimeDilation); }

		protected virtual void OnAwake() { }
		protected virtual void OnStart() { }
		/// <summary>After the actor is spawned and placed, before its first frame.</summary>
		public virtual void OnPostBeginPlay() { }
		protected virtual void OnUpdate(float deltaTime) { }
		protected virtual void OnFixedUpdate(float deltaTime) { }
		/// <summary>Puts the actor back to its state before play (pools reuse actors).</summary>
		public virtual void Reset() { }
		/// <summary>Just before NxDestroy destroys the actor.</summary>
		public virtual void OnPreDestroy() { }

		/// <summary>Destroys the actor at the end of the frame; it is out of the game at once.</summary>
		public void NxDestroy()
		{
			if (bDeleteMe) return;
			bDeleteMe = true;
			OnPreDestroy();
			RemoveActor(this);
			Destroy(gameObject);
		}

		public virtual void OnDestroy()
		{
			bDeleteMe = true;
			RemoveActor(this);
		}
	}
}
