using UnityEngine;

namespace Telnolor.Engine
{
	/// <summary>What a weapon's projectile fire gives back: a shot that can be aimed and ended.</summary>
	public interface IProjectile
	{
		/// <summary>Starts the shot along initDir.</summary>
		void Init(Vector3 initDir);
		/// <summary>Ends the shot: its effects go and it leaves the game.</summary>
		void Shutdown();
	}
}
