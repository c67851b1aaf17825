// Stand-in for VoxelBusters NativePlugins NotificationService: local notifications kept in a list that can be read back; none is shown.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VoxelBusters.NativePlugins
{
	/// <summary>
	/// Schedules and cancels local notifications by ID. Scheduling an ID that is already scheduled
	/// replaces it, as the device does.
	/// </summary>
	public class NotificationService
	{
		readonly List<CrossPlatformNotification> m_scheduled = new List<CrossPlatformNotification>();
		int m_generatedIDs;

		/// <summary>The notifications scheduled now, in the order they were scheduled.</summary>
		public ReadOnlyCollection<CrossPlatformNotification> ScheduledNotifications
		{
			get { return m_scheduled.AsReadOnly(); }
		}

		/// <summary>Schedules a notification and returns its ID.</summary>
		public string ScheduleLocalNotification(CrossPlatformNotification notification)
		{
			if (notification == null)
				return null;
			string id = notification.GetNotificationID(() => "np-" + (++m_generatedIDs));
			CancelLocalNotification(id);
			m_scheduled.Add(notification);
			return id;
		}

		public void CancelLocalNotification(string notificationID)
		{
			m_scheduled.RemoveAll(n => n.HasID(notificationID));
		}

		public void CancelAllLocalNotification()
		{
			m_scheduled.Clear();
		}
	}
}
