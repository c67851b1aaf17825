using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// One row of the localized text table (the server sends the Korean one in ConstData).
	/// Filled from the game data files (Resources GameData/LocalizedText.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_LocalizedText
	{
		public int LocalizedTextCategory { get; set; }
		public string TextKey { get; set; }
		public string TextValue { get; set; }
		public string NormalColor { get; set; }
		public string GradationTopColor { get; set; }
		public string GradationBottomColor { get; set; }
		public string OutlineColor { get; set; }
		public string ShadowColor { get; set; }
	}
}
