using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// A hit effect: comma-separated particle and sound packages.
	/// Filled from the game data files (Resources GameData/ImpactEffect.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_ImpactEffect
	{
		public int Idx { get; set; }
		public string human_Readable_name { get; set; }
		public string Name { get; set; }
		public string ParticleTemplatePackage { get; set; }
		public string ImpactSoundPackage { get; set; }
		public string Description { get; set; }
	}
}
