/*
 * Offers a connection for players with no linked account. It always reports logged in, refuses
 * Login and friend loading, and does nothing on Logout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriveRen.SocialPlatforms.Guest
{
	public class GuestConnect : ISocialConnect
	{
		public GuestConnect ()
		{
			// Each instance makes a new random name, so separate GuestConnect objects have
			// different names.
			localUser = new User();
		}

		#region ISocialConnect implementation

		public bool IsLoggedIn {
			get {
				return true;
			}
		}

		public ISocialUser localUser { get; private set; }

		public void LoadFriends (Action<bool, List<ISocialFriend>> callback)
		{
			callback.Invoke(false, null);
		}

		public void Login (Action<bool> callback)
		{
			callback.Invoke(false);
		}

		public void Logout ()
		{
		}

		#endregion

		private class User: ISocialUser {
			public User() {
				string alpha = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
				string text = string.Empty;
				// One random capital letter followed by a number from 1000 to 9999, since Range's
				// upper bound is exclusive for ints, e.g. K4821.
				text += alpha[UnityEngine.Random.Range(0, alpha.Length)];
				name = text + UnityEngine.Random.Range(1000, 10000);
			}

			#region ISocialUser implementation

			public LinkCode linkCode {
				get {
					return LinkCode.NO;
				}
			}

			public string id {
				get {
					// The id comes from GameApp.uuid, not from any platform.
					return GameApp.uuid;
				}
			}

			public string name { get; private set; }

			public string image {
				get {
					return string.Empty;
				}
			}

			public string linkData {
				get {
					return string.Format("{0},{1}", name, image);
				}
			}

			#endregion
		}

	}
}
