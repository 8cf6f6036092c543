using System.Collections.Generic;

namespace PriveRen.Network
{
	/// <summary>The uids of every player the user follows (no parameter).</summary>
	public class NetGetFollowingAll
	{
		public const string method = "getFollowingAll";

		public List<int> users;
	}
}
