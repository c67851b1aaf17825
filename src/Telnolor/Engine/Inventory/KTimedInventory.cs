using System;
using Telnolor.Core;
using UnityEngine;

namespace Telnolor.Engine.Inventory
{
	/// <summary>
	/// An inventory item that lasts a while (a buff, a debuff): when it is given to a pawn its time is
	/// set to DefualtTimeRemaining, its power is applied to the pawn and its effects are shown, and the
	/// pawn updates it every frame; its time runs at the pawn's time dilation and, when it is out,
	/// TimeExpired ends it. Taking it out of the inventory removes its power and its effects.
	/// </summary>
	public class KTimedInventory : KInventory
	{
		protected float TimeRemaining;
		/// <summary>The stat name shown for this powerup (filled in by GetPowerupStatName).</summary>
		protected string PowerupStatName;

		Coroutine m_updateCoroutine;
		NxGamePawn m_updatingPawn;

		/// <summary>How long the item lasts when given (the base lasts no time).</summary>
		public virtual float DefualtTimeRemaining
		{
			get { return 0f; }
		}

		/// <summary>The time that is left, in seconds (a method, so that it can be handed out as a Func&lt;float&gt;).</summary>
		public float remainedTime()
		{
			return TimeRemaining;
		}

		public virtual string GetPowerupStatName()
		{
			return string.IsNullOrEmpty(PowerupStatName) ? cachedType.Name : PowerupStatName;
		}

		public override void GivenTo(NxGamePawn thisPawn, bool bDoNotActivate)
		{
			base.GivenTo(thisPawn, bDoNotActivate);

			ClientSetTimeRemaining(DefualtTimeRemaining);
			AdjustTimedPower(thisPawn, false);
			AddTimedPowerupEffects(thisPawn);

			if (thisPawn != null)
			{
				m_updatingPawn = thisPawn;
				m_updateCoroutine = thisPawn.UpdateInventory(OnUpdate);
			}
		}

		public virtual void ClientSetTimeRemaining(float NewTimeRemaining)
		{
			TimeRemaining = NewTimeRemaining;
		}

		/// <summary>Counts the time down at the holder's time dilation; at zero (or without a holder) the item expires.</summary>
		public override void OnUpdate(float deltaTime)
		{
			if (disposed)
				return;
			if (Instigator != null && TimeRemaining > 0f)
			{
				CustomTimeDilation = Instigator.CustomTimeDilation;
				TimeRemaining -= deltaTime * CustomTimeDilation;
				if (TimeRemaining <= 0f)
					TimeExpired();
			}
			else
			{
				CustomTimeDilation = 1f;
				TimeExpired();
			}
		}

		/// <summary>The time is out: the item ends.</summary>
		protected virtual void TimeExpired()
		{
			if (!disposed)
				Dispose();
		}

		/// <summary>Applies (or, with bRemove, takes back) the item's power on the pawn; the base has no power.</summary>
		public virtual void AdjustTimedPower(NxGamePawn Pawn, bool bRemove)
		{
		}

		/// <summary>Shows the item's effects on the pawn; the base has none.</summary>
		public virtual void AddTimedPowerupEffects(NxGamePawn Pawn)
		{
		}

		/// <summary>Takes the item's effects off the pawn; the base has none.</summary>
		public virtual void RemoveTimedPowerupEffects(NxGamePawn Pawn)
		{
		}

		public override void ItemRemovedFromInvManager()
		{
			NxGamePawn pawn = Instigator != null ? Instigator : m_updatingPawn;
			AdjustTimedPower(pawn, true);
			RemoveTimedPowerupEffects(pawn);
			StopUpdating();
			base.ItemRemovedFromInvManager();
		}

		void StopUpdating()
		{
			if (m_updatingPawn != null && m_updateCoroutine != null)
				m_updatingPawn.TimedInventoryRemovedFromInvManager(m_updateCoroutine);
			m_updatingPawn = null;
			m_updateCoroutine = null;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			StopUpdating();
		}
	}
}
