using System.Collections.Generic;

namespace PriveRen.Network
{
	/// <summary>Profiles of the followed players asked for, in the shape of NetGetFollowers' reply.</summary>
	public class NetGetFollowing
	{
		public const string method = "getFollowing";

		public class Param
		{
			public List<int> uids;
		}

		public List<NetGetFollowers.User> users;
	}
}
