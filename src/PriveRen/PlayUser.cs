/*
 * Holds one participant's profile (id, name, nation, image, single and battle points) and their
 * stones, plus a battle status read through pass-through properties. The three constructors differ
 * only in how stones arrive: none, a Stone list copied into a new list, or raw int arrays each
 * turned into a Stone. A null stone argument gives an empty list, so stones is set after every
 * constructor. The battle* properties all read battleUser, which holds the field's default until
 * SetBattleUser is called. PrimaryAttributeExtensions sorts attributes into self, attack, damage
 * and disturb groups.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PriveRen
{
	/// <summary>
	/// 플레이에 참여하는 유저의 데이터
	/// </summary>
	public class PlayUser
	{
		/// <summary>
		/// Assigned only by SetBattleUser; battleResult and the isBattle* properties forward
		/// straight to it.
		/// </summary>
		private Network.BattleNet.UserStatus battleUser;

		/// <summary>
		/// 초기화
		/// </summary>
		public PlayUser(int uid, string name, string nation, int sp, int bp, string image)
		{
			this.uid = uid;
			this.name = name;
			this.nation = nation;
			this.singlePoint = sp;
			this.battlePoint = bp;
			this.image = image;

			this.stones = new List<Stone>();
		}

		/// <summary>
		/// 스톤이 있는 초기화
		/// </summary>
		public PlayUser(int uid, string name, string nation, int sp, int bp, string image, List<Stone> userStone)
		{
			this.uid = uid;
			this.name = name;
			this.nation = nation;
			this.singlePoint = sp;
			this.battlePoint = bp;
			this.image = image;

			if (userStone != null)
			{
				// Only the list is copied, so later adds or removes on the caller's list do not
				// change this user's stones.
				this.stones = new List<Stone>(userStone);
			}
			else
			{
				this.stones = new List<Stone>();
			}
		}

		/// <summary>
		/// 스톤이 단순 배열 형태로 존재할 때
		/// </summary>
		public PlayUser(int uid, string name, string nation, int sp, int bp, string image, List<int[]> userStone)
		{
			this.uid = uid;
			this.name = name;
			this.nation = nation;
			this.singlePoint = sp;
			this.battlePoint = bp;
			this.image = image;

			if (userStone != null)
			{
				// Pre-sized to the array count; each int[] becomes one Stone through Stone's array
				// constructor, in the same order.
				this.stones = new List<Stone>(userStone.Count);
				for (int i = 0; i < userStone.Count; i++)
				{
					this.stones.Add( new Stone(userStone[i]) );
				}
			}
			else
			{
				this.stones = new List<Stone>();
			}
		}

		public int uid { get; private set; }
		public string name { get; private set; }
		public string nation { get; private set; }
		public string image { get; private set; }
		public int singlePoint { get; private set; }
		public int battlePoint { get; private set; }
		public List<Stone> stones { get; private set; }
		/// <summary>
		/// Stays null until the first AddFriend, so readers must handle null.
		/// </summary>
		public List<Texture> friends { get; private set; }

		public PlayResult battleResult { get { return battleUser.result; } }
		public bool isBattleDie { get { return battleUser.isDie; } }
		public bool isBattleLeave { get { return battleUser.isLeave; } }
		public bool isBattleOnline { get { return battleUser.isOnline; } }

		
		/// <summary>
		/// 유저의 스톤 중 특정 속성의 사용 가능 여부
		/// </summary>
		public bool HasStone(PrimaryAttribute attr)
		{
			// Linear scan that returns on the first stone with a matching attribute; an empty list
			// gives false.
			for (int i = 0; i < stones.Count; i++)
			{
				if (stones[i].attribute == attr)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 배틀에 참여한 친구 아이템 추가
		/// </summary>
		public void AddFriend(Texture tex)
		{
			// Creates the list lazily on the first friend added.
			if (friends == null)
			{
				friends = new List<Texture>();
			}
			friends.Add(tex);
		}

		public void SetBattleUser(Network.BattleNet.UserStatus user)
		{
			this.battleUser = user;
		}
	}


	public static class PrimaryAttributeExtensions
	{
		public static bool IsSelf(this PrimaryAttribute attr)
		{
			switch (attr)
			{
				// Heal, Shiled and Dispel belong to no other group here.
				case PrimaryAttribute.Heal:
				case PrimaryAttribute.Shiled:
				case PrimaryAttribute.Dispel:
					return true;
			}
			return false;
		}

		public static bool IsAttack(this PrimaryAttribute attr)
		{
			switch (attr)
			{
				// This set is exactly the IsDamage five plus the IsDisturb six, so adding an
				// attribute means keeping all three switches in step.
				case PrimaryAttribute.Meteor:
				case PrimaryAttribute.Blizzard:
				case PrimaryAttribute.Bomb:
				case PrimaryAttribute.Thunder:
				case PrimaryAttribute.Poison:
				case PrimaryAttribute.Quake:
				case PrimaryAttribute.Cloud:
				case PrimaryAttribute.Flash:
				case PrimaryAttribute.Speed:
				case PrimaryAttribute.Silence:
				case PrimaryAttribute.Friendly:
					return true;
			}
			return false;
		}

		public static bool IsDamage(this PrimaryAttribute attr)
		{
			switch (attr)
			{
				case PrimaryAttribute.Meteor:
				case PrimaryAttribute.Blizzard:
				case PrimaryAttribute.Bomb:
				case PrimaryAttribute.Thunder:
				case PrimaryAttribute.Poison:
					return true;
			}
			return false;
		}

		public static bool IsDisturb(this PrimaryAttribute attr)
		{
			switch (attr)
			{
				case PrimaryAttribute.Quake:
				case PrimaryAttribute.Cloud:
				case PrimaryAttribute.Flash:
				case PrimaryAttribute.Speed:
				case PrimaryAttribute.Silence:
				case PrimaryAttribute.Friendly:
					return true;
			}
			return false;
		}

	}

}
