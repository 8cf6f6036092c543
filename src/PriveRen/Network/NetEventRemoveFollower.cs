namespace PriveRen.Network
{
	/// <summary>Pushed: a player stopped following the user.</summary>
	public class NetEventRemoveFollower
	{
		public const string method = "event_removeFollower";

		public int uid;
	}
}
