// Stand-in for UnityEngine.Analytics.Analytics (engine not available here): keeps the events it is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		/// <summary>The custom events sent, in order: name and a copy of the data.</summary>
		public static readonly List<KeyValuePair<string, Dictionary<string, object>>> sentEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();

		public static string userId { get; private set; }

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			var data = eventData != null ? new Dictionary<string, object>(eventData) : new Dictionary<string, object>();
			sentEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, data));
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult SetUserId(string userId)
		{
			Analytics.userId = userId;
			return AnalyticsResult.Ok;
		}
	}
}
