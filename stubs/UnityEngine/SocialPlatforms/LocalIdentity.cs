// Stand-in part of the sign-in services (Game Center, Google Play Games, Facebook; none here): the local identity
// they sign in, from the environment: GAME_SOCIAL_ID, GAME_SOCIAL_NAME, GAME_SOCIAL_FRIENDS ("id" or "id:name", comma-separated).
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
	internal static class LocalIdentity
	{
		/// <summary>The user's id, or null when none is set (sign-in is then refused).</summary>
		public static string id
		{
			get
			{
				var value = Environment.GetEnvironmentVariable("GAME_SOCIAL_ID");
				return string.IsNullOrEmpty(value) ? null : value;
			}
		}

		/// <summary>The user's name; the id when none is set.</summary>
		public static string name
		{
			get
			{
				var value = Environment.GetEnvironmentVariable("GAME_SOCIAL_NAME");
				return string.IsNullOrEmpty(value) ? id : value;
			}
		}

		/// <summary>The friends as (id, name); a friend without a name is named by the id.</summary>
		public static List<KeyValuePair<string, string>> friends
		{
			get
			{
				var list = new List<KeyValuePair<string, string>>();
				var value = Environment.GetEnvironmentVariable("GAME_SOCIAL_FRIENDS") ?? string.Empty;
				foreach (var entry in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					var parts = entry.Trim().Split(new[] { ':' }, 2);
					if (parts[0].Length > 0)
						list.Add(new KeyValuePair<string, string>(parts[0], parts.Length > 1 ? parts[1] : parts[0]));
				}
				return list;
			}
		}
	}
}
