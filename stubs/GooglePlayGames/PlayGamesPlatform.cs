// Stand-in for GooglePlayGames.PlayGamesPlatform (no Google Play Games here): a sign-in service that signs in the
// local identity.
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform s_instance;

		private readonly PlayGamesLocalUser m_localUser = new PlayGamesLocalUser();

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get { return s_instance ?? (s_instance = new PlayGamesPlatform()); }
		}

		/// <summary>Makes it Social.Active.</summary>
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser
		{
			get { return m_localUser; }
		}

		public bool IsAuthenticated()
		{
			return m_localUser.authenticated;
		}

		public void SignOut()
		{
			m_localUser.SignOut();
		}
	}
}
