using System.Collections.Generic;

namespace PriveRen.Network
{
	/// <summary>A page (start..end, inclusive) of the players who follow the user.</summary>
	public class NetGetFollowers
	{
		public const string method = "getFollowers";

		public class Param
		{
			public int start;
			public int end;
		}

		public class User
		{
			public int uid;
			public string name;
			public string image;
			public string nation;
			public int sp;
			public int bp;
			public long logouttime;
			/// <summary>0 offline, 1 online, 2 and 3 playing.</summary>
			public int status;
		}

		public List<User> users;
	}
}
