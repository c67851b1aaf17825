// Stand-in for VoxelBusters NativePlugins CrossPlatformNotification and eNotificationRepeatInterval: a local notification as the game fills it in.
using System;
using System.Collections;
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
	/// <summary>How often a local notification fires again.</summary>
	public enum eNotificationRepeatInterval
	{
		NONE,
		EVERY_DAY,
	}

	/// <summary>
	/// A local notification: its text, when it fires, how it repeats and its user info. Its ID is the
	/// user info's "np-notification-identifier" entry.
	/// </summary>
	public class CrossPlatformNotification
	{
		internal const string IdentifierKey = "np-notification-identifier";

		public class iOSSpecificProperties
		{
			public bool HasAction { get; set; }

			public string AlertAction { get; set; }
		}

		public class AndroidSpecificProperties
		{
			public string ContentTitle { get; set; }

			public string TickerText { get; set; }

			public string LargeIcon { get; set; }
		}

		public string AlertBody { get; set; }

		/// <summary>Local time at which it fires.</summary>
		public DateTime FireDate { get; set; }

		public eNotificationRepeatInterval RepeatInterval { get; set; }

		public IDictionary UserInfo { get; set; }

		public string SoundName { get; set; }

		public iOSSpecificProperties iOSProperties { get; set; }

		public AndroidSpecificProperties AndroidProperties { get; set; }

		/// <summary>The ID in the user info; one is given (and written there) when it has none.</summary>
		internal string GetNotificationID(Func<string> newID)
		{
			string id = UserInfo != null ? UserInfo[IdentifierKey] as string : null;
			if (string.IsNullOrEmpty(id))
			{
				id = newID();
				if (UserInfo == null)
					UserInfo = new Dictionary<string, string>();
				UserInfo[IdentifierKey] = id;
			}
			return id;
		}

		internal bool HasID(string id)
		{
			return UserInfo != null && string.Equals(UserInfo[IdentifierKey] as string, id);
		}
	}
}
