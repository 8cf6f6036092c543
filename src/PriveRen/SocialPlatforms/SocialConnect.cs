/*
 * Maps a LinkCode to a platform connection. InitSocial prepares the matching SDK and GetConnect
 * creates a new connection object. RequestFacebookFriends chains Facebook init, a login check and
 * friend loading while the input wait is shown. Unknown codes either finish at once or fall back
 * to the guest connection.
 */
using System;
using System.Collections.Generic;
using PriveRen.Network;

namespace PriveRen.SocialPlatforms
{
	/// <summary>
	/// Social connect.
	/// </summary>
	public static class SocialConnect
	{
		#region public methods

		public static void InitSocial(LinkCode code, Action callback) {
			switch (code) {
			case LinkCode.FB:
				Facebook.FacebookConnect.Init(callback);
				break;
			case LinkCode.GP:
				GooglePlay.GooglePlayConnect.Init(callback);
				break;
			case LinkCode.GC:
				GameCenter.GameCenterConnect.Init(callback);
				break;
			default:
				callback.Invoke();
				break;
			}
		}

		/// <summary>
		/// Gets the connect.
		/// </summary>
		/// <returns>The connect.</returns>
		/// <param name="code">Code.</param>
		public static ISocialConnect GetConnect(LinkCode code) {
			switch (code) {
			case LinkCode.FB:
				return new Facebook.FacebookConnect();
			case LinkCode.GP:
				return new GooglePlay.GooglePlayConnect();
			case LinkCode.GC:
				return new GameCenter.GameCenterConnect();
			}
			// Any code not listed above, including NO, gets a guest connection; each call returns
			// a new instance.
			return new Guest.GuestConnect();
		}

		/// <summary>
		/// Requests the friends.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void RequestFacebookFriends(Action<bool, List<string>> callback) {
			// The wait key added here is removed on every completion path below.
			UIInputWait.Add ("RequestFacebookFriends", false);
			Facebook.FacebookConnect.Init (() => {
				var connect = GetConnect(LinkCode.FB);
				// True only if an earlier Login already fetched the Facebook profile, since Init
				// does not log in; otherwise the result is false with null.
				if (connect.IsLoggedIn) {
					connect.LoadFriends((bool success, List<ISocialFriend> friends) => {
						UIInputWait.Remove("RequestFacebookFriends");
						if (success) {
							// Only the friends' ids are passed on.
							List<string> result = new List<string>();
							List<ISocialFriend> list = new List<ISocialFriend>(friends);
							for (int i=0; i<list.Count; i++) {
								result.Add(list[i].id);
							}
							if (callback != null) {
								callback.Invoke(true, result);
							}
						} else if (callback != null) {
							callback.Invoke(false, null);
						}
					});
				} else {
					UIInputWait.Remove("RequestFacebookFriends");
					if (callback != null) {
						callback.Invoke(false, null);
					}
				}
			});
		}
		#endregion
	}
}
