// Stand-in for VoxelBusters NativePlugins NotificationService: local notifications kept in a list that can be read back; none is shown, each one scheduled or cancelled is told on the console.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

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

		/// <summary>Schedules a notification and returns its ID.</summary>
		public string ScheduleLocalNotification(CrossPlatformNotification notification)
		{
			if (notification == null)
				return null;
			string id = notification.GetNotificationID(() => "np-" + (++m_generatedIDs));
			CancelLocalNotification(id);
			m_scheduled.Add(notification);
			Debug.Log(string.Format("NativePlugins: local notification {0} \"{1}\" scheduled in {2} min", id, notification.AlertBody, Math.Round((notification.FireDate - DateTime.Now).TotalMinutes)));
			return id;
		}

		public void CancelLocalNotification(string notificationID)
		{
			if (m_scheduled.RemoveAll(n => n.HasID(notificationID)) > 0)
				Debug.Log("NativePlugins: local notification " + notificationID + " cancelled");
		}

		public void CancelAllLocalNotification()
		{
			Debug.Log("NativePlugins: all " + m_scheduled.Count + " local notifications cancelled");
			m_scheduled.Clear();
		}
	}
}
