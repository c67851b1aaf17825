/*
 * Keeps a list of damage-blocking zones that belong to an owner's team, each with a pooled
 * particle effect. CreateInstance copies the owner's team, sets the radius, starts the effect at a
 * location, links the instance into a static singly linked list, and schedules OnAutoDestroy after
 * LifeSpan. OnAutoDestroy unlinks the instance and returns its emitter to the pool. While a zone
 * is linked, the static ReduceDamage walks the whole list for each damage event. It sets the
 * damage to zero when the injured pawn is on the zone's team and inside its radius.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine.Effects;
using Telnolor.HiddenHeart;
using Telnolor.Helper;
using Telnolor.Network;
using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Pool;
using Telnolor.Timer;
using Telnolor.HiddenHeart.Level;

namespace Telnolor.HiddenHeart
{
	public class HHDarkSwarmActor
	{
		public HHDarkSwarmActor()
			: base()
		{

		}

		/// <summary>
		/// Head of the list of live instances, newest first; null when none are active.
		/// </summary>
		static HHDarkSwarmActor _AllDarkSwarmActors = null;
		public static HHDarkSwarmActor AllDarkSwarmActors
		{
			get
			{
				return _AllDarkSwarmActors;
			}
		}

		/// <summary>
		/// Link to the next older instance; only AddDarkSwarmActor and RemoveDarkSwarmActor change
		/// it.
		/// </summary>
		public HHDarkSwarmActor Next
		{
			get;
			private set;
		}

		static void AddDarkSwarmActor(HHDarkSwarmActor inActor)
		{
			if (inActor == null)
			{
				return;
			}

			if (_AllDarkSwarmActors == null)
			{
				_AllDarkSwarmActors = inActor;
				inActor.Next = null;
			}
			else
			{
				// Scans the whole list so the same instance is never linked twice, which would
				// create a cycle.
				for (HHDarkSwarmActor game = _AllDarkSwarmActors; game != null; game = game.Next)
				{
					if (game == inActor)
					{
						return;
					}
				}

				// Prepends, so the newest zone is checked first in ReduceDamage.
				inActor.Next = _AllDarkSwarmActors;
				_AllDarkSwarmActors = inActor;
			}
		}

		static void RemoveDarkSwarmActor(HHDarkSwarmActor inActor)
		{
			if (inActor == null || _AllDarkSwarmActors == null)
			{
				return;
			}

			// remove this game from all games
			if (_AllDarkSwarmActors == inActor)
			{
				// Removing the head just advances the head to the next node.
				_AllDarkSwarmActors = inActor.Next;
				inActor.Next = null;
			}
			else
			{
				// Walks to the node whose Next is the target; if the target is not in the list,
				// nothing changes.
				for (HHDarkSwarmActor game = _AllDarkSwarmActors; game != null; game = game.Next)
				{
					if (game.Next == inActor)
					{
						game.Next = inActor.Next;
						// Detaches the removed instance so it keeps no link into the list.
						inActor.Next = null;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Read directly by ReduceDamage for the distance test; set by ActivateSystem.
		/// </summary>
		private Vector3 Location
		{
			get;
			set;
		}

		NxActor _Owner;
		public NxActor Owner
		{
			get
			{
				return _Owner;
			}
			set
			{
				_Owner = value;
			}
		}

		private void SetOwner(NxActor owner)
		{
			Owner = owner;
			// Copies the owner's team at creation; owner must be non-null, which CreateInstance
			// checks first.
			SetTeam(owner.GetTeam());
		}

		public Vector3 GetLocation()
		{
			return Location;
		}

		public void SetLocation(Vector3 newLocation)
		{
			this.Location = newLocation;
		}

		float _CheckRadius = 1f;
		public float CheckRadius
		{
			get
			{
				return _CheckRadius;
			}
			set
			{
				_CheckRadius = value;
			}
		}

		/// <summary>
		/// Pooled emitter for the visual effect; null if the pool returned none or after
		/// DeactivateSystem.
		/// </summary>
		NxEmitterBase AttachedParticleSystem;

		public static HHDarkSwarmActor CreateInstance(NxActor inOwner, Vector3 location, float LifeSpan, float CheckRadius, string ProjFlightPackage)
		{
			if(inOwner==null)
			{
				return null;
			}
			
			var newDarkSwarmActor = new HHDarkSwarmActor();
			newDarkSwarmActor.SetOwner(inOwner);
			newDarkSwarmActor.CheckRadius = CheckRadius;
			// Location is set inside ActivateSystem, so it must run before the instance is linked
			// and can be tested by ReduceDamage.
			newDarkSwarmActor.ActivateSystem(ProjFlightPackage, location);
			AddDarkSwarmActor(newDarkSwarmActor);

			// Single non-looping timer; until it fires, the zone stays in the list and keeps
			// blocking damage.
			NxSingleton<NxTimer>.instance.SetTimer(LifeSpan, false, newDarkSwarmActor.OnAutoDestroy);

			return newDarkSwarmActor;
		}

		public byte GetTeamNum()
		{
			if (Team != null)
			{
				return Team.TeamIndex;
			}

			// if no team specified, try to get team num from owner
			if (Owner != null)
			{
				return Owner.GetTeamNum();
			}

			// Fallback when neither a team nor an owner is set.
			return 255;
		}

		NxTeamInfo Team;
		public NxTeamInfo GetTeam()
		{
			if (Team != null)
			{
				return Team;
			}

			// if no team specified, try to get team from owner
			if (Owner != null)
			{
				return Owner.GetTeam();
			}

			return null;
		}

		public void SetTeam(NxTeamInfo newTeam)
		{
			Team = newTeam;
		}

		private void OnAutoDestroy()
		{
			RemoveDarkSwarmActor(this);
			DeactivateSystem();
		}

		/// <summary>
		/// Zeroes Damage in place when any live zone covers the injured pawn for its own team;
		/// other values are left untouched.
		/// </summary>
		public static void ReduceDamage(ref int Damage, NxGamePawn injured, Engine.Controller.NxController instigatedBy, Vector3 HitLocation, ref Vector3 Momentum, string DamageType, NxActor DamageCauser)
		{
			NxGameInfo GameInfo = NxSingleton<NxWorldInfo>.instance.GameInfo;
			// No zone applies before the match begins or after the game ends.
			if (injured == null ||
				GameInfo == null ||
				GameInfo.bGameEnded ||
				GameInfo.GameReplicationInfo.bMatchHasBegun == false)
			{
				return;
			}
			var AllActors = AllDarkSwarmActors;
			for (var selectActor = AllActors; selectActor != null; selectActor = selectActor.Next)
			{
				if (GameInfo.OnSameTeam(selectActor.GetTeam(),injured))
				{
					// Compares squared 2D distances against the squared sum of zone radius and
					// pawn collision radius. Example: CheckRadius 1, collision radius 0.5, so the
					// limit is 1.5² = 2.25; a pawn 1.2 away gives 1.44 ≤ 2.25, so Damage becomes
					// 0.
					if(MathHelperInternal.SizeSquared2D(selectActor.Location-injured.Location)<= MathHelperInternal.Squared(selectActor.CheckRadius+injured.GetCollisionRadius()))
					{
						Damage = 0;
						// One covering zone is enough, so the scan stops.
						break;
					}
				}
			}

		}

		private void ActivateSystem(string ProjFlightPackage,Vector3 location)
		{
			// Location is stored before the pool lookup, so the zone still protects even if no
			// emitter is available.
			Location = location;
			AttachedParticleSystem = NxEmitterPool.instance.GetEmitter(ProjFlightPackage);
			if (AttachedParticleSystem != null)
			{
				AttachedParticleSystem.Location = location;
				AttachedParticleSystem.ActivateSystem();
			}
		}

		// Timer : destroy this actor
		private void DeactivateSystem()
		{
			// Nulling the field afterwards makes a repeated call do nothing.
			if (AttachedParticleSystem != null)
			{
				AttachedParticleSystem.DeactivateSystem();

				// return the attached emitter
				if (NxEmitterPool.instance)
				{
					NxEmitterPool.instance.ReleaseEmitter(AttachedParticleSystem);
				}
				AttachedParticleSystem = null;
			}
		}
	}
}
