namespace PriveRen.Network
{
	/// <summary>Stop following a player. Nothing is read from the reply.</summary>
	public class NetUnFollowing
	{
		public const string method = "unfollowing";

		public class Param
		{
			public int uid;
		}
	}
}
