namespace PriveRen.SocialPlatforms
{
	/// <summary>The user signed in to a service.</summary>
	public interface ISocialUser
	{
		LinkCode linkCode { get; }
		string id { get; }
		string name { get; }
		/// <summary>Picture URL; empty when none.</summary>
		string image { get; }
		/// <summary>"name,image", sent with the link.</summary>
		string linkData { get; }
	}
}
