// Stand-in for OpenIAB (OnePF) Purchase: a store purchase as the store reports it.
namespace OnePF
{
	public class Purchase
	{
		internal Purchase()
		{
		}

		/// <summary>"inapp" for a product bought once and consumed.</summary>
		public string ItemType { get; internal set; }

		public string PackageName { get; internal set; }

		public string Sku { get; internal set; }

		/// <summary>The store's own JSON of the purchase, as the game server verifies it.</summary>
		public string OriginalJson { get; internal set; }

		public string Signature { get; internal set; }

		public string AppstoreName { get; internal set; }
	}
}
