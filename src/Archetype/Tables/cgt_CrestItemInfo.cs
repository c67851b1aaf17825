using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// A crest item by its item code: its grade, main stat, bonus (sub) stat, whether it is a crest
	/// piece or a gem, its shape in the crest frame, the level a character needs to wear it, its
	/// icon and the text keys of its name and description.
	/// Filled from the game data files (Resources GameData/CrestItemInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_CrestItemInfo
	{
		public string ItemCode { get; set; }
		public int ItemGrade { get; set; }
		public int StatType { get; set; }
		public int SubStatType { get; set; }
		public int CrestItemType { get; set; }
		public int CrestFormType { get; set; }
		public int LevelLimit { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string Icon { get; set; }
	}
}
