// Stand-in for UnityEngine.SocialPlatforms.Impl.LocalUser (engine not available here): signs in the local identity
// (refused when none is set), answering on the engine's main thread as a platform does.
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms.Impl
{
	public class LocalUser : UserProfile, ILocalUser
	{
		private IUserProfile[] m_friends = new IUserProfile[0];

		public LocalUser() : base(string.Empty, string.Empty)
		{
		}

		private bool m_authenticated;

		// the sign-in lapses when the setting's identity changes
		public bool authenticated { get { return m_authenticated && id == LocalIdentity.id; } private set { m_authenticated = value; } }

		public IUserProfile[] friends
		{
			get { return m_friends; }
		}

		public void Authenticate(Action<bool> callback)
		{
			var identity = LocalIdentity.id;
			if (identity != null)
			{
				id = identity;
				userName = LocalIdentity.name;
				authenticated = true;
			}
			Answer(callback, authenticated);
		}

		public void LoadFriends(Action<bool> callback)
		{
			if (authenticated)
			{
				var list = new List<IUserProfile>();
				foreach (var friend in LocalIdentity.friends)
					list.Add(new UserProfile(friend.Key, friend.Value));
				m_friends = list.ToArray();
			}
			Answer(callback, authenticated);
		}

		internal void SignOut()
		{
			authenticated = false;
			id = string.Empty;
			userName = string.Empty;
			m_friends = new IUserProfile[0];
		}

		private static void Answer(Action<bool> callback, bool success)
		{
			if (callback != null)
				EngineLoop.Post(() => callback(success));
		}
	}
}
