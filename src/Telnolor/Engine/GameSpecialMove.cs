using System;
using UnityEngine;

namespace Telnolor.Engine
{
	/// <summary>
	/// A special move of a pawn (an attack, a reaction, a skill...), Gears-of-War style: the pawn
	/// makes one instance a move (CreateInstance), gives it itself (InitSpecialMove: PawnOwner), asks
	/// it whether it may start (CanDoSpecialMove, answered by InternalCanDoSpecialMove and kept for
	/// the rest of the frame), and ticks the running one (Tick each frame, FixedTick each fixed frame,
	/// PrePerformPhysics/PostProcessPhysics around its physics).
	/// </summary>
	public class GameSpecialMove : ScriptableObject
	{
		/// <summary>The pawn that does the move.</summary>
		public NxGamePawn PawnOwner;
		/// <summary>What the pawn gave the move when it set it up (the game's own data).</summary>
		public object Handle;
		/// <summary>When CanDoSpecialMove last asked InternalCanDoSpecialMove (Time.time); set it back to ask again.</summary>
		public float LastCanDoSpecialMoveTime = -1f;
		bool m_bLastCanDoSpecialMove;

		/// <summary>A new move of moveClass (a subclass of GameSpecialMove), or null.</summary>
		public static new GameSpecialMove CreateInstance(Type moveClass)
		{
			if (moveClass == null || moveClass.IsAbstract || !typeof(GameSpecialMove).IsAssignableFrom(moveClass))
				return null;
			return ScriptableObject.CreateInstance(moveClass) as GameSpecialMove;
		}

		public static new T CreateInstance<T>() where T : GameSpecialMove
		{
			return CreateInstance(typeof(T)) as T;
		}

		/// <summary>The move belongs to InPawn from now on.</summary>
		public virtual void InitSpecialMove(NxGamePawn InPawn, object InHandle)
		{
			PawnOwner = InPawn;
			Handle = InHandle;
			LastCanDoSpecialMoveTime = -1f;
		}

		/// <summary>
		/// The move may start now. The answer of InternalCanDoSpecialMove is kept for the rest of
		/// the frame, unless bForceCheck asks again. False without an owner.
		/// </summary>
		public bool CanDoSpecialMove(bool bForceCheck)
		{
			if (PawnOwner == null)
				return false;
			if (bForceCheck || LastCanDoSpecialMoveTime != Time.time)
			{
				m_bLastCanDoSpecialMove = InternalCanDoSpecialMove();
				LastCanDoSpecialMoveTime = Time.time;
			}
			return m_bLastCanDoSpecialMove;
		}

		public bool CanDoSpecialMove()
		{
			return CanDoSpecialMove(false);
		}

		/// <summary>The move's own rule for starting; the base move may always start.</summary>
		protected virtual bool InternalCanDoSpecialMove()
		{
			return true;
		}

		/// <summary>The pawn changed the flags of the running move; the base move does not use them.</summary>
		public virtual void SpecialMoveFlagsUpdated()
		{
		}

		/// <summary>Each frame while the move runs; the base move does nothing over time.</summary>
		public virtual void Tick(float DeltaTime)
		{
		}

		/// <summary>Each fixed frame while the move runs; the base move does nothing.</summary>
		public virtual void FixedTick(float DeltaTime)
		{
		}

		/// <summary>Before the pawn's physics of the frame; the base move leaves it alone.</summary>
		public virtual void PrePerformPhysics(float DeltaTime)
		{
		}

		/// <summary>After the pawn's physics of the frame; the base move leaves it alone.</summary>
		public virtual void PostProcessPhysics(float DeltaTime)
		{
		}
	}
}
