// Stand-in for UnityEngine.SocialPlatforms.Local (engine not available here): the default sign-in service, which
// signs in the local identity.
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine.SocialPlatforms
{
	public class Local : ISocialPlatform
	{
		private readonly LocalUser m_localUser = new LocalUser();

		public ILocalUser localUser
		{
			get { return m_localUser; }
		}
	}
}
