using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The flight and explosion assets of a projectile.
	/// Filled from the game data files (Resources GameData/ProjectileAssetInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_ProjectileAssetInfo
	{
		public int Idx { get; set; }
		public string ProjectileUID { get; set; }
		public string ProjFlightPackage { get; set; }
		public string ProjExplosionPackage { get; set; }
		public string EventSoundPackages { get; set; }
		public string ExplosionSoundPackage { get; set; }
	}
}
