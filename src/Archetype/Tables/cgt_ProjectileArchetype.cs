using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// A projectile: motion, speed, radii, damage type, impact effects and assets.
	/// Filled from the game data files (Resources GameData/ProjectileArchetype.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_ProjectileArchetype
	{
		public int Idx { get; set; }
		public string ProjectileUID { get; set; }
		public int IsPenetration { get; set; }
		public float Speed { get; set; }
		public int Motion { get; set; }
		public float CheckRadius { get; set; }
		public float DamageRadius { get; set; }
		public string MyDamageType { get; set; }
		public int DefaultImpactEffectIdx { get; set; }
		public int CriticalImpactEffectIdx { get; set; }
		public string ProjFlightPackage { get; set; }
		public string EventSoundPackages { get; set; }
		public string ProjExplosionPackage { get; set; }
		public string ExplosionSoundPackage { get; set; }
		public float TossY { get; set; }
	}
}
