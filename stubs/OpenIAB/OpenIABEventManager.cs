// Stand-in for OpenIAB (OnePF) OpenIABEventManager: the object that hands the billing service's answers to the game as events, on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OnePF
{
	/// <summary>
	/// The billing events. The store's answers never arrive inside the call that asked: they are queued
	/// and raised by a hidden OpenIABEventManager object in its next Update.
	/// </summary>
	public class OpenIABEventManager : MonoBehaviour
	{
		static readonly List<Action> s_pending = new List<Action>();
		static OpenIABEventManager s_instance;

		public static event Action billingSupportedEvent;
		/// <summary>Never raised here: the stand-in's store always supports billing.</summary>
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<Inventory> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<Purchase> purchaseSucceededEvent;
		public static event Action<int, string> purchaseFailedEvent;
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

		internal static void PostPurchaseSucceeded(Purchase purchase)
		{
			Post(() => purchaseSucceededEvent?.Invoke(purchase));
		}

		internal static void PostPurchaseFailed(int errorCode, string error)
		{
			Post(() => purchaseFailedEvent?.Invoke(errorCode, error));
		}

		internal static void PostConsumePurchaseSucceeded(Purchase purchase)
		{
			Post(() => consumePurchaseSucceededEvent?.Invoke(purchase));
		}

		internal static void PostConsumePurchaseFailed(string error)
		{
			Post(() => consumePurchaseFailedEvent?.Invoke(error));
		}

		static void Post(Action answer)
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("OpenIABEventManager");
				go.hideFlags = HideFlags.HideAndDontSave;
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<OpenIABEventManager>();
			}
			s_pending.Add(answer);
		}

		void Update()
		{
			if (s_pending.Count == 0)
				return;
			// Answers posted by these handlers wait for the next frame.
			Action[] due = s_pending.ToArray();
			s_pending.Clear();
			for (int i = 0; i < due.Length; ++i)
				due[i]();
		}

		void OnDestroy()
		{
			if (s_instance == this)
			{
				s_instance = null;
				s_pending.Clear();
			}
		}
	}
}
