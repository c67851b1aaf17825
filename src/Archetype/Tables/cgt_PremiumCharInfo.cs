using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The premium character advertised on the loading screens, with its top stats.
	/// Filled from the game data files (Resources GameData/PremiumCharInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_PremiumCharInfo
	{
		public int Idx { get; set; }
		public int CID { get; set; }
		public string HumanReadableText { get; set; }
		public int MaxLevel { get; set; }
		public int MaxGrade { get; set; }
		public int MaxHP { get; set; }
		public int MaxAttack { get; set; }
		public int MaxPhysicalDefence { get; set; }
		public int MaxMagicalDefence { get; set; }
	}
}
