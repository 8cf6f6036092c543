// Stand-in for GooglePlayGames.PlayGamesLocalUser (no Google Play Games here): the local identity, with no avatar.
using UnityEngine.SocialPlatforms.Impl;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : LocalUser
	{
		public string AvatarURL
		{
			get { return string.Empty; }
		}
	}
}
