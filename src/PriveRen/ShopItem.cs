using System;
using UnityEngine;
using PriveRen;
using Prime31;

namespace PriveRen
{
	/// <summary>
	/// Shop goods.
	/// </summary>
	[Serializable]
	public class ShopGoods
	{
		public ShopGoods() {}

		#region access

		/// <summary>
		/// crystal
		/// </summary>
		/// <value>The crystal.</value>
		public int crystal { get; private set; }

		/// <summary>
		/// gold
		/// </summary>
		/// <value>The gold.</value>
		public int gold { get; private set; }

		/// <summary>
		/// diamond
		/// </summary>
		/// <value>The diamond.</value>
		public int diamond {get; private set;}

		/// <summary>
		/// Stone id list
		/// </summary>
		/// <value>The stones.</value>
		public int[] stones { get; private set; }

		/// <summary>
		/// Coupon count for easy music mode.
		/// </summary>
		/// <value>The easy.</value>
		public int easy { get; private set; }

		/// <summary>
		/// Coupon count for normal music mode.
		/// </summary>
		/// <value>The normal.</value>
		public int normal { get; private set; }

		/// <summary>
		/// Coupon count for hard music mode.
		/// </summary>
		/// <value>The hard.</value>
		public int hard { get; private set; }

		/// <summary>
		/// Coupon count for extreme music mode.
		/// </summary>
		/// <value>The extreme.</value>
		public int extreme { get; private set; }

		public MusicMode musicMode {
			get {
				if (extreme > 0) {
					return MusicMode.EXTREME;
				}
				if (hard > 0) {
					return MusicMode.HARD;
				}
				if (normal > 0) {
					return MusicMode.NORMAL;
				}
				if (easy > 0) {
					return MusicMode.EASY;
				}
				return MusicMode.ANOTHER;
			}
		}

		public int couponCount {
			get {
				if (extreme > 0) {
					return extreme;
				}
				if (hard > 0) {
					return hard;
				}
				if (normal > 0) {
					return normal;
				}
				if (easy > 0) {
					return easy;
				}
				return 0;
			}
		}

		public int totalCouponCount {
			get {
				return easy + normal + hard + extreme;
			}
		}

		#endregion

		/// <summary>
		/// Gets the goods count.
		/// </summary>
		/// <returns>The goods count.</returns>
		public int GetGoodsCount() {
			int count = 0;
			if (crystal > 0) {
				count ++;
			}
			if (gold > 0) {
				count ++;
			}
			if (diamond > 0) {
				count ++;
			}
			if (stones != null) {
				count += stones.Length;
			}
			if (easy > 0) {
				count ++;
			}
			if (normal > 0) {
				count ++;
			}
			if (hard > 0) {
				count ++;
			}
			if (extreme > 0) {
				count ++;
			}
			return count;
		}

		/// <summary>
		/// Gets the coupon count.
		/// </summary>
		/// <returns>The coupon count.</returns>
		public int GetCouponCount(MusicMode musicMode) {
			switch (musicMode) {
			case MusicMode.EASY:
				return easy;
			case MusicMode.NORMAL:
				return normal;
			case MusicMode.HARD:
				return hard;
			case MusicMode.EXTREME:
				return extreme;
			}
			return 0;
		}

		/// <summary>
		/// Gets the stone identifier.
		/// </summary>
		/// <returns>The stone identifier.</returns>
		public int GetStoneID() {
			if (stones != null && stones.Length > 0) {
				return stones[0];
			} else {
				return 0;
			}
		}

		/// <summary>
		/// Gets the stone.
		/// </summary>
		/// <returns>The stone.</returns>
		public Stone GetStone() {
			if (stones != null && stones.Length > 0) {
				return GameApp.stoneTable.Find(stones[0]);
			} else {
				return null;
			}
		}
	}

	/// <summary>
	/// Shop item.
	/// </summary>
	[Serializable]
	public class ShopItem
	{
		public enum ItemType {
			NONE,
			CRYSTAL,
			GOLD,
			STONE,
			COUPON,
			DIAMOND,
			EVENT
		}

		public enum Payment {
			CASH = 1,
			CRYSTAL,
			GOLD
		}

		public ShopItem(string[] temp) {
			productID = temp[0];
			itemType = (ItemType)Enum.Parse(typeof(ItemType), temp[1]);
			payment = (Payment)Enum.Parse(typeof(Payment), temp[2]);
			nameKey = string.Format("shopitem_{0}", productID);
			items = Json.decode<ShopGoods>(temp[4]);
			if (itemType == ItemType.CRYSTAL) {
				price = 0;
				spriteName = temp[5];
			} else {
				price = int.Parse(temp[3]);
				spriteName = string.Empty;
			}
		}

		public string name {
			get {
				return global::Localization.Get(nameKey);
			}
		}

		public string productID { get; private set; }

		public Payment payment { get; private set; }

		public ItemType itemType { get; private set; }

		public ShopGoods items { get; private set; }

		public int price { get; private set; }

		public string spriteName { get; private set; }

		public string nameKey { get; private set; }
	}
}
