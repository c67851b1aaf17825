using System;

namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// An item sold in the shop, per view category.
	/// Filled from the game data files (Resources GameData/ShopItemInfo.json) or from the server's ConstData reply.
	/// </summary>
	[Serializable]
	public class cgt_ShopItemInfo
	{
		public int ItemIdx { get; set; }
		public int ViewCategory { get; set; }
		public int ViewState { get; set; }
		public int ViewOrder { get; set; }
		public int SellCategory { get; set; }
		public string ItemCode { get; set; }
		public string RefCode { get; set; }
		public string ItemName { get; set; }
		public int CurrencyType { get; set; }
		public float Price { get; set; }
		public int PurchaseRewardItemType { get; set; }
		public int RewardAmount { get; set; }
		public string ThumbImg { get; set; }
		public string Descriptions { get; set; }
		public string IAPProductIDs { get; set; }
	}
}
