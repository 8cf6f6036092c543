/*
 * Connects the game to Google Play Games by installing that plugin as Unity's active social
 * platform. Login authenticates through the plugin's local user and caches a profile whose avatar
 * address is rewritten. LoadFriends copies the plugin's friend list into the game's own friend
 * objects. Logout clears the cache and also signs out of the plugin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GooglePlayGames;

namespace PriveRen.SocialPlatforms.GooglePlay
{
	public class GooglePlayConnect : ISocialConnect
	{
		private SocialUser m_localUser;

		public GooglePlayConnect ()
		{
			// Activation and debug logging happen only when the plugin is not already active;
			// later instances skip both.
			if (Social.Active != PlayGamesPlatform.Instance) {
				PlayGamesPlatform.DebugLogEnabled = true;
				PlayGamesPlatform.Activate();
			}
		}

		#region ISocialConnect implementation

		public bool IsLoggedIn {
			get {
				return PlayGamesPlatform.Instance.IsAuthenticated();
			}
		}

		public ISocialUser localUser {
			get {
				// Builds the profile on first read when authentication happened outside Login.
				if (m_localUser == null && PlayGamesPlatform.Instance.IsAuthenticated()) {
					PlayGamesLocalUser user = PlayGamesPlatform.Instance.localUser as PlayGamesLocalUser;
					m_localUser = new SocialUser(user.id, user.userName, user.AvatarURL);
				}
				return m_localUser;
			}
		}

		public static void Init(Action callback) {
			// Activates the plugin if needed, then runs the callback synchronously without signing
			// in.
			if (Social.Active != PlayGamesPlatform.Instance) {
				PlayGamesPlatform.Activate();
			}
			callback.Invoke();
		}

		/// <summary>
		/// Loads the friends.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void LoadFriends (Action<bool, List<ISocialFriend>> callback)
		{
			if (PlayGamesPlatform.Instance.IsAuthenticated()) {
				PlayGamesLocalUser user = PlayGamesPlatform.Instance.localUser as PlayGamesLocalUser;
				// If the plugin's local user is not a PlayGamesLocalUser, the call is treated as a
				// failure.
				if (user != null) {
					user.LoadFriends((bool success) => {
						if (success) {
							List<ISocialFriend> list = new List<ISocialFriend>(user.friends.Length);
							for (int i=0; i<user.friends.Length; i++) {
								list.Add(new SocialFriend(user.friends[i].id, user.friends[i].userName));
							}
							callback.Invoke(true, list);
						} else {
							callback.Invoke(false, null);
						}
					});
				} else {
					callback.Invoke(false, null);
				}
			} else {
				callback.Invoke(false, null);
			}
		}

		/// <summary>
		/// Login the specified callback.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void Login (Action<bool> callback)
		{
			if (PlayGamesPlatform.Instance.IsAuthenticated()) {
				PlayGamesLocalUser user = PlayGamesPlatform.Instance.localUser as PlayGamesLocalUser;
				m_localUser = new SocialUser(user.id, user.userName, user.AvatarURL);
				callback.Invoke(true);
			} else {
				// Cleared first so that a failed attempt leaves no stale profile.
				m_localUser = null;
				PlayGamesPlatform.Instance.localUser.Authenticate((bool success) => {
					if (success) {
						PlayGamesLocalUser user = PlayGamesPlatform.Instance.localUser as PlayGamesLocalUser;
						m_localUser = new SocialUser(user.id, user.userName, user.AvatarURL);
					}
					callback.Invoke(success);
				});
			}
		}

		/// <summary>
		/// Logout this instance.
		/// </summary>
		public void Logout ()
		{
			m_localUser = null;
			if (PlayGamesPlatform.Instance.IsAuthenticated()) {
				PlayGamesPlatform.Instance.SignOut();
			}
		}

		#endregion

		class SocialUser : ISocialUser {
			public SocialUser(string id, string name, string image) {
				this.id = id;
				this.name = name;
				// Every /s64 segment in the avatar address is rewritten to /s128.
				this.image = image.Replace("/s64", "/s128");
			}

			#region ISocialUser implementation

			public LinkCode linkCode {
				get {
					return LinkCode.GP;
				}
			}

			public string id { get; private set; }

			public string name { get; private set; }

			public string image { get; private set; }

			public string linkData {
				get {
					return string.Format("{0},{1}", name, image);
				}
			}

			#endregion
		}

		class SocialFriend: ISocialFriend {
			public SocialFriend(string id, string name) {
				this.id = id;
				this.name = name;
			}

			#region ISocialFriend implementation

			public string id { get; private set; }

			public string name { get; private set; }

			#endregion
		}
	}
}
