using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// Base stats of one character (CID), player characters and monsters alike.
	/// Filled from the game data files (Resources GameData/CharacterInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_CharacterInfo
	{
		public int CID { get; set; }
		public int Type { get; set; }
		public int Category { get; set; }
		public int Class { get; set; }
		public int WeaponType { get; set; }
		public int Grade { get; set; }
		public string CharCode { get; set; }
		public string Name { get; set; }
		public string NameEng { get; set; }
		public string IconImg { get; set; }
		public int Level { get; set; }
		public int MSTAT { get; set; }
		public int HP { get; set; }
		public int AddHP { get; set; }
		public int STR { get; set; }
		public int DEX { get; set; }
		public int WIS { get; set; }
		public float AGI { get; set; }
		public float ASPD { get; set; }
		public float CRI { get; set; }
		public float CDMG { get; set; }
		public float PDEF { get; set; }
		public float MDEF { get; set; }
		public float RESI { get; set; }
		public float MSPD { get; set; }
		public float RR { get; set; }
		public float MR { get; set; }
		public float APS { get; set; }
		public int STAT_ATK { get; set; }
		public float ATK { get; set; }
		public float AddATK { get; set; }
		public int SellPrice { get; set; }
		public string Description { get; set; }
	}
}
