namespace PriveRen.SocialPlatforms
{
	/// <summary>A friend of the signed-in user on a service.</summary>
	public interface ISocialFriend
	{
		string id { get; }
		string name { get; }
	}
}
