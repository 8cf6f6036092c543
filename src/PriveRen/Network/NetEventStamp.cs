namespace PriveRen.Network
{
	/// <summary>Pushed: a friend sent the user a stamp.</summary>
	public class NetEventStamp
	{
		public const string method = "event_stamp";

		public int uid;
	}
}
