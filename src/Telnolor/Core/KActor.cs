using System;
using Telnolor.Engine;
using Telnolor.Timer;
using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// An actor of the engine that is not a scene object (inventory, buffs, traps): made with
	/// CreateInstance for an owner, in the list of all actors until it is disposed. It is where its
	/// transform is, if it has one, else where its owner is.
	/// </summary>
	public class KActor : ScriptableObject, IActor, IDisposable
	{
		protected bool disposed;

		Type m_cachedType;
		/// <summary>The actor's class, found once.</summary>
		public Type cachedType { get { return m_cachedType ?? (m_cachedType = GetType()); } }

		public IActor NextActor { get; set; }
		public bool bDeleteMe { get; protected set; }
		public bool bProjTarget { get; set; }
		public float CustomTimeDilation { get; set; } = 1f;

		public NxActor Owner { get; set; }
		public NxGamePawn Instigator { get; set; }
		/// <summary>The scene object that shows this actor, if it has one.</summary>
		public Transform cachedTransform { get; set; }

		public NxWorldInfo WorldInfo { get { return NxWorldInfo.instance; } }

		/// <summary>A new actor of type T owned by owner; a pawn owner is its instigator, else the owner's.</summary>
		public static T CreateInstance<T>(NxActor owner) where T : KActor
		{
			return (T)CreateInstance(typeof(T), owner);
		}

		public static KActor CreateInstance(Type type, NxActor owner)
		{
			var actor = (KActor)ScriptableObject.CreateInstance(type);
			actor.Owner = owner;
			actor.Instigator = owner as NxGamePawn ?? (owner != null ? owner.Instigator : null);
			NxActor.AddActor(actor);
			return actor;
		}

		// --- where it is ---
		public virtual Transform GetTransform() { return cachedTransform; }
		public virtual Vector3 GetLocation()
		{
			if (cachedTransform != null) return cachedTransform.position;
			return Owner != null ? Owner.Location : Vector3.zero;
		}
		public virtual void SetLocation(Vector3 newLocation) { if (cachedTransform != null) cachedTransform.position = newLocation; }
		public virtual Quaternion GetRotation() { return cachedTransform != null ? cachedTransform.rotation : Quaternion.identity; }
		public virtual void SetRotation(Vector3 newRotation) { if (cachedTransform != null) cachedTransform.rotation = Quaternion.Euler(newRotation); }
		public virtual Vector3 GetScale() { return cachedTransform != null ? cachedTransform.localScale : Vector3.one; }
		public virtual void SetScale(Vector3 newScale) { if (cachedTransform != null) cachedTransform.localScale = newScale; }

		// --- team: the owner's ---
		public virtual NxTeamInfo GetTeam() { return Owner != null ? Owner.GetTeam() : null; }
		public virtual byte GetTeamNum() { return Owner != null ? Owner.GetTeamNum() : (byte)255; }
		public virtual bool IsSameTeam(IActor Other) { return Other != null && GetTeamNum() != 255 && GetTeamNum() == Other.GetTeamNum(); }
		public virtual bool IsSameTeam(ITeamInfo Other) { return Other != null && GetTeamNum() != 255 && GetTeamNum() == Other.GetTeamNum(); }

		// --- hooks ---
		/// <summary>Begins the actor's work, once it is set up.</summary>
		protected virtual void OnStart() { }
		/// <summary>A step of the actor's work; its holder calls it (the base has nothing to do).</summary>
		public virtual void OnUpdate(float deltaTime) { }

		// --- timers ---
		public void SetTimer(float inRate, bool inbLoop, Action inTimerFunc) { NxTimer.instance.SetTimer(inRate, inbLoop, inTimerFunc); }
		public void SetTimer<T>(float inRate, bool inbLoop, Action<T> inTimerFunc, T inParam) { NxTimer.instance.SetTimer(inRate, inbLoop, inTimerFunc, inParam); }
		public void ClearTimer(Action inTimerFunc) { if (NxTimer.instance != null) NxTimer.instance.ClearTimer(inTimerFunc); }
		public void ClearTimer<T>(Action<T> inTimerFunc) { if (NxTimer.instance != null) NxTimer.instance.ClearTimer(inTimerFunc); }

		// --- end ---
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed) return;
			disposed = true;
			bDeleteMe = true;
			NxActor.RemoveActor(this);
		}

		/// <summary>Disposes the actor and destroys it.</summary>
		public void NxDestroy()
		{
			Dispose();
			Destroy(this);
		}
	}
}
