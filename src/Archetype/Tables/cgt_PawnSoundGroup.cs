using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Comma-separated sound package names of a pawn, per category.
	/// Filled from the game data files (Resources GameData/PawnSoundGroup.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_PawnSoundGroup
	{
		public int Idx { get; set; }
		public string PawnSoundGroupUID { get; set; }
		public string SelectionSounds { get; set; }
		public string MoveSounds { get; set; }
		public string RoarSounds { get; set; }
		public string DyingSounds { get; set; }
		public string HitSounds { get; set; }
		public string SpellAttackSounds { get; set; }
		public string SpellBuffSounds { get; set; }
		public string SpellDebuffSounds { get; set; }
		public string SpellHealSounds { get; set; }
	}
}
