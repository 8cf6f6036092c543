using System.Collections.Generic;

namespace PriveRen.Network
{
	/// <summary>A page (start..end, inclusive) of the players with that name.</summary>
	public class NetFindUserByName
	{
		public const string method = "findUserByName";

		public class Param
		{
			public string name;
			public int start;
			public int end;
		}

		public class User
		{
			public int uid;
			public int sp;
			public string nation;
			public string image;
			public int bp;
		}

		public List<User> users;
	}
}
