namespace PriveRen.Network
{
	/// <summary>Take the stamp a friend sent; the reply is the user's new stamp count.</summary>
	public class NetGetStamp
	{
		public const string method = "getStamp";

		public class Param
		{
			public int uid;
		}

		public int stamp;
	}
}
