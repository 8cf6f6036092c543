/*
 * Connects the game to Game Center through Unity's Social API, using its local user for sign-in
 * and friends. The profile is cached per instance and rebuilt from Social.localUser whenever
 * authentication is present, always with an empty image. Logout only drops this cache, so
 * IsLoggedIn, which reads the platform state, stays true afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriveRen.SocialPlatforms.GameCenter
{
	public class GameCenterConnect : ISocialConnect
	{
		private SocialUser m_localUser;

		public GameCenterConnect ()
		{
		}

		#region ISocialConnect implementation

		public bool IsLoggedIn {
			get {
				return Social.localUser.authenticated;
			}
		}

		public ISocialUser localUser {
			get {
				// Builds the profile the first time it is read after authentication, for example
				// when Init signed in without Login.
				if (m_localUser == null && Social.localUser.authenticated) {
					m_localUser = new SocialUser(Social.localUser.id, Social.localUser.userName, string.Empty);
				}
				return m_localUser;
			}
		}

		public static void Init(Action callback) {
			if (Social.localUser.authenticated) {
				callback.Invoke();
			} else {
				// The callback runs whether or not authentication succeeded.
				Social.localUser.Authenticate((bool success) => {
					callback.Invoke();
				});
			}
		}

		public void LoadFriends (Action<bool, List<ISocialFriend>> callback)
		{
			if (Social.localUser.authenticated) {
				Social.localUser.LoadFriends((bool success) => {
					if (success) {
						// Friend ids and user names are copied into the game's own friend objects.
						List<ISocialFriend> list = new List<ISocialFriend>(Social.localUser.friends.Length);
						for (int i=0; i<Social.localUser.friends.Length; i++) {
							list.Add(new SocialFriend(Social.localUser.friends[i].id, Social.localUser.friends[i].userName));
						}
						callback.Invoke(true, list);
					} else {
						callback.Invoke(false, null);
					}
				});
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
			if (Social.localUser.authenticated) {
				m_localUser = new SocialUser(Social.localUser.id, Social.localUser.userName, string.Empty);
				callback.Invoke(true);
			} else {
				// Cleared first so that a failed attempt leaves no stale profile.
				m_localUser = null;
				Social.localUser.Authenticate((bool success) => {
					if (success) {
						m_localUser = new SocialUser(Social.localUser.id, Social.localUser.userName, string.Empty);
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
		}

		#endregion

		class SocialUser : ISocialUser {
			public SocialUser(string id, string name, string image) {
				this.id = id;
				this.name = name;
				this.image = image;
			}

			#region ISocialUser implementation

			public LinkCode linkCode {
				get {
					return LinkCode.GC;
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

		class SocialFriend : ISocialFriend {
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
