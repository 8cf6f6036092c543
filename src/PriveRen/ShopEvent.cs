/*
 * Describes one timed shop offer and tells whether it can be shown now, going by server time.
 */
using System;
using UnityEngine;

namespace PriveRen
{
	public class ShopEvent
	{
		public int eventid;
		public int type;
		public string productid;
		public int price;
		public ShopGoods items;
		public int limit;
		public int purchasecount;
		public long start;
		public long end;
		public bool forever;

		public ShopEvent()
		{
		}

		public bool isFirstItem
		{
			get { return type == 1; }
		}

		public bool isAvailable
		{
			// A forever offer ignores its window; otherwise the start counts as open and the end
			// as already closed.
			get { return forever || (ServerTime.Now >= startTime && ServerTime.Now < endTime); }
		}

		public DateTime startTime
		{
			get { return ServerTime.ToDateTime(start); }
		}

		public DateTime endTime
		{
			get { return ServerTime.ToDateTime(end); }
		}
	}
}
