using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The client side of a character: its family (model), weapon, sound group and default skills.
	/// Filled from the game data files (Resources GameData/ClientCharacterInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_ClientCharacterInfo
	{
		public int CID { get; set; }
		public int FamilyInfoIndex { get; set; }
		public int WeaponIndex { get; set; }
		public int PawnSoundGroupIdx { get; set; }
		public string DefaultInventoryArray { get; set; }
		public int IsService { get; set; }
	}
}
