// Stand-in for OpenIAB (OnePF) Purchase: a store purchase as the store reports it.
namespace OnePF
{
	public class Purchase
	{
		internal Purchase()
		{
		}

		/// <summary>"inapp" for a product bought once and consumed.</summary>
		public string ItemType { get; }

		public string PackageName { get; }

		public string Sku { get; }

		/// <summary>The store's own JSON of the purchase, as the game server verifies it.</summary>
		public string OriginalJson { get; }

		public string Signature { get; }

		public string AppstoreName { get; }
	}
}
