using Telnolor.Engine;
using Telnolor.Engine.Controller;
using Telnolor.Network;
using UnityEngine;

namespace Telnolor.Core
{
	/// <summary>
	/// Changes the game's rules: the game asks its first mutator (NxGameInfo.BaseMutator), and
	/// each one passes the question on to NextMutator. The base mutator changes nothing.
	/// </summary>
	public class NxMutator : ScriptableObject
	{
		public NxMutator NextMutator;

		/// <summary>Adds a mutator at the end of the chain.</summary>
		public void AddMutator(NxMutator M)
		{
			if (M == null || M == this)
				return;
			if (NextMutator == null)
				NextMutator = M;
			else
				NextMutator.AddMutator(M);
		}

		/// <summary>A new pawn is set up.</summary>
		public virtual void ModifyPlayer(NxGamePawn Other)
		{
			if (NextMutator != null)
				NextMutator.ModifyPlayer(Other);
		}

		/// <summary>A kill was scored.</summary>
		public virtual void ScoreKill(NxController Killer, NxController Killed)
		{
			if (NextMutator != null)
				NextMutator.ScoreKill(Killer, Killed);
		}

		/// <summary>False keeps the game from ending.</summary>
		public virtual bool CheckEndGame(NxPlayerReplicationInfo Winner, string Reason)
		{
			return NextMutator == null || NextMutator.CheckEndGame(Winner, Reason);
		}

		/// <summary>True keeps the pawn from dying.</summary>
		public virtual bool PreventDeath(NxGamePawn Killed, NxController Killer, string damageType, Vector3 HitLocation)
		{
			return NextMutator != null && NextMutator.PreventDeath(Killed, Killer, damageType, HitLocation);
		}

		/// <summary>Changes the damage a pawn takes.</summary>
		public virtual void NetDamage(ref int Damage, NxGamePawn Injured, NxController InstigatedBy, Vector3 HitLocation, ref Vector3 Momentum, string DamageType, NxActor DamageCauser)
		{
			if (NextMutator != null)
				NextMutator.NetDamage(ref Damage, Injured, InstigatedBy, HitLocation, ref Momentum, DamageType, DamageCauser);
		}
	}
}
