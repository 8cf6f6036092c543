namespace PriveRen.Network
{
	/// <summary>Follow a player. Nothing is read from the reply.</summary>
	public class NetFollowing
	{
		public const string method = "following";

		public class Param
		{
			public int uid;
		}
	}
}
