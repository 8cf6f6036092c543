using System.Collections.Generic;

namespace PriveRen.Network
{
	/// <summary>The players whose account is linked to those social ids of that service (a LinkCode name).</summary>
	public class NetFindUserbyLink
	{
		public const string method = "findUserByLink";

		public class Param
		{
			public string linkcode;
			public List<string> linkids;
		}

		public class User
		{
			public int uid;
			public string linkid;
		}

		public List<User> users;
	}
}
