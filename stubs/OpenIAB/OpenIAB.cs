// Stand-in for OpenIAB (OnePF) OpenIAB: the billing service. Billing is supported, the inventory is empty, and a purchase fails as a failed store purchase does.
using UnityEngine;

namespace OnePF
{
	/// <summary>
	/// In-app billing. Every call answers through OpenIABEventManager's events on a later frame. A
	/// purchase is never paid here: it fails with the store's error (response 6).
	/// </summary>
	public static class OpenIAB
	{
		/// <summary>The store's answer to a purchase that did not go through.</summary>
		const int BillingResponseError = 6;

		static Options s_options;
		static bool s_debugLogging;

		/// <summary>Binds the billing service; it answers that billing is supported.</summary>
		public static void init(Options options)
		{
			s_options = options ?? new Options();
			Log("init (" + s_options.storeKeys.Count + " store keys)");
			OpenIABEventManager.PostBillingSupported();
		}

		public static void unbindService()
		{
			s_options = null;
			Log("service unbound");
		}

		/// <summary>When on, the billing calls are written to the log.</summary>
		public static void enableDebugLogging(bool enabled)
		{
			s_debugLogging = enabled;
		}

		/// <summary>Asks what the player owns; the answer is an empty inventory.</summary>
		public static void queryInventory()
		{
			if (s_options == null)
				OpenIABEventManager.PostQueryInventoryFailed("Billing service is not bound");
			else
				OpenIABEventManager.PostQueryInventorySucceeded(new Inventory());
		}

		/// <summary>Buys a product: the store is never paid, so the purchase fails.</summary>
		public static void purchaseProduct(string sku, string developerPayload)
		{
			Log("purchase " + sku + " (fails: the stand-in is never paid)");
			if (s_options == null)
				OpenIABEventManager.PostPurchaseFailed(BillingResponseError, "Billing service is not bound");
			else
				OpenIABEventManager.PostPurchaseFailed(BillingResponseError, "Unable to buy item (response: 6:Error)");
		}

		/// <summary>Uses up a purchase that the store reported; the store reports none, so nothing can be consumed.</summary>
		public static void consumeProduct(Purchase purchase)
		{
			Log("consume " + (purchase != null ? purchase.Sku : "null"));
			OpenIABEventManager.PostConsumePurchaseFailed("Item not owned");
		}

		static void Log(string message)
		{
			if (s_debugLogging)
				Debug.Log("OpenIAB: " + message);
		}
	}
}
