/*
 * Connects the game to Facebook through the Facebook Unity SDK. Login first initialises the SDK if
 * needed, then asks for the user_friends read permission, and finally fetches the player's id and
 * name from the Graph API. The resulting profile lives in a static field, so every FacebookConnect
 * instance shares one logged-in user. IsLoggedIn is true only after that last fetch has succeeded,
 * while LoadFriends and Logout work on the SDK session directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using Facebook.Unity;

namespace PriveRen.SocialPlatforms.Facebook
{
	/// <summary>
	/// Facebook connect.
	/// </summary>
	public class FacebookConnect : ISocialConnect
	{
		/// <summary>
		/// Shared by all instances; it is set only by CallFBGetMe and cleared only by Logout.
		/// </summary>
		private static ISocialUser s_localUser;

		public FacebookConnect() {}

		#region ISocialConnect implementation

		/// <summary>
		/// Gets a value indicating whether this instance is logged in.
		/// </summary>
		/// <value><c>true</c> if this instance is logged in; otherwise, <c>false</c>.</value>
		public bool IsLoggedIn {
			get {
				return FB.IsLoggedIn && s_localUser != null;
			}
		}

		/// <summary>
		/// local user
		/// </summary>
		/// <value>The local user.</value>
		public ISocialUser localUser {
			get {
				return s_localUser;
			}
		}

		/// <summary>
		/// Runs the callback at once when the SDK is already initialised, otherwise after FB.Init
		/// finishes; it does not log in.
		/// </summary>
		public static void Init(Action callback) {
			if (FB.IsInitialized) {
				callback.Invoke();
			} else {
				FB.Init (() => {
					callback.Invoke();
				}, OnHideUnity);
			}
		}

		/// <summary>
		/// Login the specified callback.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void Login (Action<bool> callback)
		{
			// Each branch ends in CallFBGetMe on success, so the callback reports true only once
			// the profile has been stored.
			if (FB.IsInitialized) {
				if (FB.IsLoggedIn) {
					CallFBGetMe(callback);
				} else {
					CallFBLogin(callback);
				}
			} else {
				CallFBInit(callback);
			}
		}

		/// <summary>
		/// Logout this instance.
		/// </summary>
		public void Logout ()
		{
			// When the SDK session has already ended, the cached profile is kept.
			if (FB.IsLoggedIn) {
				s_localUser = null;
				FB.LogOut ();
			}
		}

		public void LoadFriends (Action<bool, List<ISocialFriend>> callback)
		{
			if (FB.IsLoggedIn) {
				// A missing or empty friend list still counts as success and yields an empty list;
				// only a Graph error reports false with null.
				FB.API ("/me/friends?limit=5000", HttpMethod.GET, (IGraphResult result) => {
					if (result.Error != null) {
						Debug.LogError(result.Error);
						callback.Invoke(false, null);
					} else {
						FBFriends data = Json.decode<FBFriends>(result.RawResult);
						if (data.data != null && data.data.Count > 0) {
							List<ISocialFriend> list = new List<ISocialFriend>(data.data.Count);
							for (int i=0; i<data.data.Count; i++) {
								list.Add(new SocialFriend(data.data[i].id, data.data[i].name));
							}
							callback.Invoke(true, list);
						} else {
							callback.Invoke(true, new List<ISocialFriend>());
						}
					}
				});
			} else {
				callback.Invoke(false, null);
			}
		}

		#endregion

		/// <summary>
		/// Calls the FB init.
		/// </summary>
		/// <param name="callback">Callback.</param>
		private void CallFBInit(Action<bool> callback) {
			FB.Init(() => {
				CallFBLogin(callback);
			}, OnHideUnity);
		}

		/// <summary>
		/// Calls the FB login.
		/// </summary>
		/// <param name="callback">Callback.</param>
		private void CallFBLogin(Action<bool> callback) {
			FB.LogInWithReadPermissions(
				new List<string>() {
					"user_friends"
				},
				delegate(ILoginResult result) {
					if (FB.IsLoggedIn) {
						CallFBGetMe(callback);
					} else {
						// A cancelled login with no error text and a failed one both report false;
						// only the failed one is logged.
						if (!string.IsNullOrEmpty(result.Error)) {
							Debug.LogError(result.Error);
							callback.Invoke(false);
						} else {
							callback.Invoke(false);
						}
					}
				}
			);
		}

		/// <summary>
		/// Calls the FB get me.
		/// </summary>
		/// <param name="callback">Callback.</param>
		private void CallFBGetMe(Action<bool> callback) {
			FB.API("/me?fields=id,name", HttpMethod.GET,
				delegate(IGraphResult result) {
					if (result.Error != null) {
						Debug.LogError (result.Error);
						callback (false);
					} else {
						// The profile is stored before the callback runs, so IsLoggedIn is already
						// true inside it.
						FBUser user = Json.decode<FBUser> (result.RawResult);
						s_localUser = new SocialUser (user.id, user.name);
						callback (true);
					}
				});
		}

		/// <summary>
		/// Passed to FB.Init: sets Time.timeScale to 0 to freeze game time while the SDK hides the
		/// game, and back to 1 when it is shown again.
		/// </summary>
		private static void OnHideUnity(bool isGameShown) {
			if (!isGameShown) {
				Time.timeScale = 0;
			} else {
				Time.timeScale = 1;
			}
		}

		public class FBUser {
			public string id;
			public string name;
		}

		public class FBFriends {
			public List<UserData> data;

			public class UserData {
				public string name;
				public string id;
			}
		}

		private class SocialUser : ISocialUser {
			public SocialUser(string id, string name) {
				this.id = id;
				this.name = name;
			}

			#region ISocialUser implementation

			public LinkCode linkCode {
				get {
					return LinkCode.FB;
				}
			}

			public string id { get; private set; }

			/// <summary>
			/// Gets the name.
			/// </summary>
			/// <value>The name.</value>
			public string name { get; private set; }

			/// <summary>
			/// Gets the image.
			/// </summary>
			/// <value>The image.</value>
			public string image {
				get {
					// Builds a 128 by 128 profile picture address from the Facebook id.
					return string.Format("https://graph.facebook.com/{0}/picture?width=128&height=128", id);
				}
			}

			public string linkData {
				get {
					// Name and image joined by a comma.
					return string.Format("{0},{1}", name, image);
				}
			}

			#endregion
		}

		private class SocialFriend: ISocialFriend {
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
