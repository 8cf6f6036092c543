using System.Collections.Generic;

namespace PriveRen.Network
{
	/// <summary>Profiles of the user's social friends (by uid), with their stamp gift state.</summary>
	public class NetGetFrinends
	{
		public const string method = "getFriends";

		public class Param
		{
			public List<int> uids;
		}

		public class User
		{
			public int uid;
			public string name;
			public int sp;
			public string nation;
			public string image;
			public int bp;
			/// <summary>A stamp from this friend waits to be taken.</summary>
			public bool received;
			/// <summary>0 offline, 1 online, 2 and 3 playing.</summary>
			public int status;
			/// <summary>Server time when a stamp can be sent to this friend again.</summary>
			public long remaintime;
		}

		public List<User> users;
	}
}
