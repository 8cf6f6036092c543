namespace PriveRen.Network
{
	/// <summary>Send a stamp to a social friend, by the friend's social id. Nothing is read from the reply.</summary>
	public class NetSendStamp
	{
		public const string method = "sendStamp";

		public class Param
		{
			public string fuid;
		}
	}
}
