using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// A weapon: per fire mode (comma-separated) fire types, intervals, animations, projectiles and damage types.
	/// Filled from the game data files (Resources GameData/WeaponInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_WeaponInfo
	{
		public int Idx { get; set; }
		public string WeaponUID { get; set; }
		public int bMeleeWeapon { get; set; }
		public string WeaponFireTypesArray { get; set; }
		public string FireIntervalArray { get; set; }
		public string WeaponFireAnimsArray { get; set; }
		public string WeaponFiringEventsArray { get; set; }
		public string ProjectileIdxsArray { get; set; }
		public string MuzzleFlashEffectsArray { get; set; }
		public string DamageTypesArray { get; set; }
		public int DefaultImpactEffectIdx { get; set; }
		public int CriticalImpactEffectIdx { get; set; }
	}
}
