// Stand-in for OpenIAB (OnePF) OpenIABEventManager: hands the billing service's answers to the game as events, on a later frame.
using System;
using UnityEngine;

namespace OnePF
{
	/// <summary>
	/// The billing events. The store's answers never arrive inside the call that asked: they are raised
	/// on the next frame (PlayerLoop.NextFrame).
	/// </summary>
	public class OpenIABEventManager : MonoBehaviour
	{

		public static event Action billingSupportedEvent;
		/// <summary>Never raised here: the stand-in's store always supports billing.</summary>
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<Inventory> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		/// <summary>Never raised here: the stand-in's store is never paid.</summary>
		public static event Action<Purchase> purchaseSucceededEvent;
		public static event Action<int, string> purchaseFailedEvent;
		/// <summary>Never raised here: there is no purchase to consume.</summary>
		public static event Action<Purchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void PostBillingSupported()
		{
			Post(() => billingSupportedEvent?.Invoke());
		}

		internal static void PostQueryInventorySucceeded(Inventory inventory)
		{
			Post(() => queryInventorySucceededEvent?.Invoke(inventory));
		}

		internal static void PostQueryInventoryFailed(string error)
		{
			Post(() => queryInventoryFailedEvent?.Invoke(error));
		}

		internal static void PostPurchaseFailed(int errorCode, string error)
		{
			Post(() => purchaseFailedEvent?.Invoke(errorCode, error));
		}

		internal static void PostConsumePurchaseFailed(string error)
		{
			Post(() => consumePurchaseFailedEvent?.Invoke(error));
		}

		static void Post(Action answer)
		{
			PlayerLoop.NextFrame(answer);
		}
	}
}
