namespace PriveRen.Network
{
	/// <summary>Pushed: a player started following the user.</summary>
	public class NetEventAddFollower
	{
		public const string method = "event_addFollower";

		public int uid;
	}
}
