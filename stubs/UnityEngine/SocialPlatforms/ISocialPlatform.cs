// Stand-in for UnityEngine.SocialPlatforms.ISocialPlatform (engine not available here): a sign-in service.
namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
	}
}
