// Stand-in for Facebook.Unity.FB (no Facebook SDK here): logs in the local identity (refused when none is set) and
// answers "/me" and "/me/friends" from it, on the engine's main thread as the SDK does.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Facebook.Unity
{
	public static class FB
	{
		private static string s_userId;
		private static string s_userName;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return s_userId != null && s_userId == UnityEngine.SocialPlatforms.LocalIdentity.id; }	// lapses when the setting changes
		}

		public static void Init(Action onInitComplete, Action<bool> onHideUnity)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				EngineLoop.Post(onInitComplete);
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
		{
			s_userId = LocalIdentity.id;
			s_userName = LocalIdentity.name;
			var result = IsLoggedIn
				? new FacebookResult(JsonConvert.SerializeObject(new Dictionary<string, object> { { "user_id", s_userId } }), null, false)
				: new FacebookResult(null, "Login refused: no local identity (GAME_SOCIAL_ID) is set.", true);
			Answer(callback, result);
		}

		public static void LogOut()
		{
			s_userId = null;
			s_userName = null;
		}

		/// <summary>Answers "/me" (id, name) and "/me/friends" ({"data":[{"name","id"}...]}) for the logged-in identity.</summary>
		public static void API(string query, HttpMethod method, Action<IGraphResult> callback)
		{
			var path = query.Split('?')[0].TrimEnd('/');
			object body = null;
			if (IsLoggedIn && path == "/me")
			{
				body = new Dictionary<string, object> { { "id", s_userId }, { "name", s_userName } };
			}
			else if (IsLoggedIn && path == "/me/friends")
			{
				var data = new List<object>();
				foreach (var friend in LocalIdentity.friends)
					data.Add(new Dictionary<string, object> { { "name", friend.Value }, { "id", friend.Key } });
				body = new Dictionary<string, object> { { "data", data }, { "summary", new Dictionary<string, object> { { "total_count", data.Count } } } };
			}
			var result = body != null
				? new FacebookResult(JsonConvert.SerializeObject(body), null, false)
				: new FacebookResult(null, IsLoggedIn ? "Unsupported Graph API query: " + query : "Not logged in.", false);
			Answer(callback, result);
		}

		private static void Answer<T>(Action<T> callback, T result)
		{
			if (callback != null)
				EngineLoop.Post(() => callback(result));
		}
	}
}
