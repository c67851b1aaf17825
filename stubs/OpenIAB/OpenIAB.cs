// Stand-in for OpenIAB (OnePF) OpenIAB: the billing service. Billing is supported, the inventory is empty, and a purchase fails as a failed store purchase does, unless a test's own call sets purchases to succeed.
using System.Collections.Generic;
using UnityEngine;

namespace OnePF
{
	/// <summary>
	/// In-app billing. Every call answers through OpenIABEventManager's events on a later frame. A
	/// purchase is never paid here: it fails with the store's error (response 6), unless a test has
	/// called SetPurchasesSucceedForTest(true).
	/// </summary>
	public static class OpenIAB
	{
		/// <summary>The store's answer to a purchase that did not go through.</summary>
		const int BillingResponseError = 6;

		/// <summary>The package that the stand-in's store sells for (no package id exists off the device).</summary>
		const string StorePackageName = "stand-in.package";

		static Options s_options;
		static bool s_debugLogging;
		static bool s_purchasesSucceed;
		static int s_orderCount;
		static readonly List<Purchase> s_owned = new List<Purchase>();

		/// <summary>
		/// For tests only: whether the next purchases succeed (the store reports a purchase that the
		/// game then verifies and consumes). Off by default; nothing in the game or the start sets it.
		/// </summary>
		public static void SetPurchasesSucceedForTest(bool succeed)
		{
			s_purchasesSucceed = succeed;
		}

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

		/// <summary>Buys a product; the developer payload comes back in the purchase's JSON.</summary>
		public static void purchaseProduct(string sku, string developerPayload)
		{
			Log("purchase " + sku + (s_purchasesSucceed ? " (succeeds: set by a test)" : " (fails: the stand-in is never paid)"));
			if (s_options == null)
			{
				OpenIABEventManager.PostPurchaseFailed(BillingResponseError, "Billing service is not bound");
				return;
			}
			if (!s_purchasesSucceed)
			{
				OpenIABEventManager.PostPurchaseFailed(BillingResponseError, "Unable to buy item (response: 6:Error)");
				return;
			}

			string store = OpenIAB_Android.STORE_GOOGLE;
			foreach (string key in s_options.storeKeys.Keys)
			{
				store = key;
				break;
			}
			string orderId = "STAND-IN." + (++s_orderCount);
			Purchase purchase = new Purchase
			{
				ItemType = "inapp",
				PackageName = StorePackageName,
				Sku = sku,
				AppstoreName = store,
				Signature = string.Empty,
			};
			purchase.OriginalJson = "{\"orderId\":\"" + orderId + "\",\"packageName\":\"" + Escape(purchase.PackageName)
				+ "\",\"productId\":\"" + Escape(sku) + "\",\"purchaseState\":0,\"developerPayload\":\"" + Escape(developerPayload)
				+ "\",\"purchaseToken\":\"" + orderId + "\"}";
			s_owned.Add(purchase);
			OpenIABEventManager.PostPurchaseSucceeded(purchase);
		}

		/// <summary>Uses up a purchase that the store reported; any other purchase cannot be consumed.</summary>
		public static void consumeProduct(Purchase purchase)
		{
			Log("consume " + (purchase != null ? purchase.Sku : "null"));
			if (purchase != null && s_owned.Remove(purchase))
				OpenIABEventManager.PostConsumePurchaseSucceeded(purchase);
			else
				OpenIABEventManager.PostConsumePurchaseFailed("Item not owned");
		}

		static void Log(string message)
		{
			if (s_debugLogging)
				Debug.Log("OpenIAB: " + message);
		}

		static string Escape(string text)
		{
			return (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
		}
	}
}
