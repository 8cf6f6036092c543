/*
 * Cache of other players' public profiles (name, country, photo, points) by uid, filled from
 * getUserByUID replies and from profiles and top-3 lists already at hand, so ranking lists ask the
 * server only for players they have not seen.
 */
using System.Collections.Generic;
using PriveRen.Network;

namespace PriveRen
{
	public static class GameUser
	{
		/// <summary>
		/// A cached profile: the getUserByUID reply row.
		/// </summary>
		public class User : NetGetUserByUID.User
		{
		}

		private static Dictionary<int, User> s_users = new Dictionary<int, User>();

		public static bool Contains(int uid)
		{
			return s_users.ContainsKey(uid);
		}

		/// <summary>
		/// Adds or refreshes each row of a getUserByUID reply.
		/// </summary>
		public static void Add(NetGetUserByUID.User[] users)
		{
			if (users == null)
			{
				return;
			}

			for (int i = 0; i < users.Length; ++i)
			{
				if (users[i] != null)
				{
					Add(users[i].uid, users[i].name, users[i].nation, users[i].sp, users[i].bp, users[i].image);
				}
			}
		}

		public static void Add(int uid, string name, string nation, int sp, int bp, string image)
		{
			User user = new User();
			user.uid = uid;
			user.name = name;
			user.nation = nation;
			user.sp = sp;
			user.bp = bp;
			user.image = image;
			s_users[uid] = user;
		}

		/// <summary>
		/// The cached profile, or null when that player has not been seen.
		/// </summary>
		public static User GetUser(int uid)
		{
			User user;
			s_users.TryGetValue(uid, out user);
			return user;
		}
	}
}
