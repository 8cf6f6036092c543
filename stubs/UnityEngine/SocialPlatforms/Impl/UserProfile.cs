// Stand-in for UnityEngine.SocialPlatforms.Impl.UserProfile (engine not available here): a user's id and name.
namespace UnityEngine.SocialPlatforms.Impl
{
	public class UserProfile : IUserProfile
	{
		public UserProfile(string id, string userName)
		{
			this.id = id;
			this.userName = userName;
		}

		public string userName { get; protected set; }

		public string id { get; protected set; }
	}
}
