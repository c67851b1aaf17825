using System.Globalization;
using UnityEngine;

namespace Telnolor.Helper.GameAnalytics
{
	/// <summary>
	/// The game's analytics: screens, events and sold items, as hits of a session. A session starts
	/// with the first hit and ends with StopSession (the next hit starts a new one). No analytics
	/// service is reached from here: every hit is written to the log, with its session and number.
	/// </summary>
	public static class HHGameAnalyticsHelper
	{
		private static int _SessionNumber = 0;
		private static int _SessionHits = 0;
		private static bool _SessionOpen = false;

		/// <summary>A screen (scene or popup) that the player opened; the callers pass its class name.</summary>
		public static void LogScreen(string title)
		{
			Send("screen", Text(title));
		}

		public static void LogEvent(string category, string action, string label)
		{
			LogEvent(category, action, label, 0);
		}

		/// <summary>An event: what happened (category), the step (action), the detail (label) and a number.</summary>
		public static void LogEvent(string category, string action, string label, long value)
		{
			Send("event", string.Format(CultureInfo.InvariantCulture, "{0} / {1} / {2} = {3}", Text(category), Text(action), Text(label), value));
		}

		/// <summary>An item of a purchase: the shop row, its name, code and type, unit price, count and currency.</summary>
		public static void LogItem(string transactionID, string name, string sku, string category, double price, long quantity, string currencyCode)
		{
			Send("item", string.Format(CultureInfo.InvariantCulture, "{0}: {1} ({2}, {3}) {4} x {5} {6}",
				Text(transactionID), Text(name), Text(sku), Text(category), price, quantity, Text(currencyCode)));
		}

		/// <summary>Ends the session (on logout); hits after this belong to a new session.</summary>
		public static void StopSession()
		{
			if (!_SessionOpen)
				return;
			Debug.Log(string.Format("[Analytics] session {0} ended after {1} hits", _SessionNumber, _SessionHits));
			_SessionOpen = false;
		}

		private static void Send(string hitType, string hit)
		{
			if (!_SessionOpen)
			{
				_SessionOpen = true;
				++_SessionNumber;
				_SessionHits = 0;
			}
			++_SessionHits;
			Debug.Log(string.Format("[Analytics] session {0} #{1} {2}: {3}", _SessionNumber, _SessionHits, hitType, hit));
		}

		private static string Text(string value)
		{
			return value ?? string.Empty;
		}
	}
}
