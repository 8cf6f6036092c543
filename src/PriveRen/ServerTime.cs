/*
 * The server's clock on this device. Login hands over the server's time (milliseconds since the
 * Unix epoch, as are all times the server sends); Now is the local clock moved by the difference
 * measured then. Times are shown in the device's local time zone.
 */
using System;

namespace PriveRen
{
	public static class ServerTime
	{
		private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		// Server clock minus local clock, as measured at the last Reset.
		private static TimeSpan s_offset = TimeSpan.Zero;

		public static DateTime Now
		{
			get { return DateTime.Now + s_offset; }
		}

		public static DateTime Today
		{
			get { return Now.Date; }
		}

		public static DateTime Tomorrow
		{
			get { return Today.AddDays(1); }
		}

		/// <summary>
		/// Takes the server's current time; 0 (not sent) keeps the local clock.
		/// </summary>
		public static void Reset(long servertime)
		{
			s_offset = servertime > 0 ? ToDateTime(servertime) - DateTime.Now : TimeSpan.Zero;
		}

		/// <summary>
		/// A server time (ms since the Unix epoch) as local time.
		/// </summary>
		public static DateTime ToDateTime(long time)
		{
			return s_epoch.AddMilliseconds(time).ToLocalTime();
		}

		/// <summary>
		/// How long ago a server time was, in the largest whole unit: "5 minutes ago", "2 days ago".
		/// The texts come from Localization (keys time_ago_*, "{0}" for the number) when it has them.
		/// </summary>
		public static string ToAgoString(long time)
		{
			TimeSpan ago = Now - ToDateTime(time);
			if (ago.TotalDays >= 1)
			{
				return Format("time_ago_days", "{0} days ago", (int)ago.TotalDays);
			}
			if (ago.TotalHours >= 1)
			{
				return Format("time_ago_hours", "{0} hours ago", (int)ago.TotalHours);
			}
			if (ago.TotalMinutes >= 1)
			{
				return Format("time_ago_minutes", "{0} minutes ago", (int)ago.TotalMinutes);
			}
			return Format("time_ago_now", "just now", 0);
		}

		private static string Format(string key, string fallback, int value)
		{
			string format = Localization.Exists(key) ? Localization.Get(key) : fallback;
			return string.Format(format, value);
		}
	}
}
