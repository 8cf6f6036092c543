using System;
using System.Collections.Generic;

namespace PriveRen.SocialPlatforms
{
	/// <summary>A sign-in service (Facebook, Google Play, Game Center, or the guest account).</summary>
	public interface ISocialConnect
	{
		bool IsLoggedIn { get; }
		ISocialUser localUser { get; }
		/// <summary>Signs in; the callback tells whether it succeeded.</summary>
		void Login(Action<bool> callback);
		void Logout();
		/// <summary>Loads the signed-in user's friends on the service.</summary>
		void LoadFriends(Action<bool, List<ISocialFriend>> callback);
	}
}
