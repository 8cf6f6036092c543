// Stand-in for Prime31's EtceteraAndroid (no Android here): keeps the local notifications scheduled and cancelled.
using System.Collections.Generic;

namespace Prime31
{
	public static class EtceteraAndroid
	{
		private static int s_lastRequestCode;

		/// <summary>Notifications scheduled and not cancelled.</summary>
		public static readonly List<AndroidNotificationConfiguration> scheduledNotifications = new List<AndroidNotificationConfiguration>();

		/// <summary>Notifications cancelled, in the order they were cancelled.</summary>
		public static readonly List<AndroidNotificationConfiguration> cancelledNotifications = new List<AndroidNotificationConfiguration>();

		/// <summary>Schedules the notification and returns its id (its requestCode).</summary>
		public static int scheduleNotification(AndroidNotificationConfiguration config)
		{
			config.requestCode = ++s_lastRequestCode;
			scheduledNotifications.Add(config);
			return config.requestCode;
		}

		public static void cancelNotification(int notificationId)
		{
			var index = scheduledNotifications.FindIndex(n => n.requestCode == notificationId);
			if (index < 0)
				return;
			cancelledNotifications.Add(scheduledNotifications[index]);
			scheduledNotifications.RemoveAt(index);
		}

		public static void cancelAllNotifications()
		{
			cancelledNotifications.AddRange(scheduledNotifications);
			scheduledNotifications.Clear();
		}
	}
}
