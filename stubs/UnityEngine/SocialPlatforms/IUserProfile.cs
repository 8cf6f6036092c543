// Stand-in for UnityEngine.SocialPlatforms.IUserProfile (engine not available here): a user of a sign-in service.
namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}
}
