/*
 * Keeps a static cache of shop events fetched from the server, holding only events that can still
 * be bought and are inside their time window. RequestEventItems refills the cache and then fires
 * onEventShopUpdate and the caller's callback. FindItems and ConsumeItem read and trim the same
 * list afterwards, so they find nothing until a request has completed.
 */
using System;
using System.Collections.Generic;
using PriveRen.Network;

namespace PriveRen
{
	/// <summary>
	/// Shop event manager.
	/// </summary>
	public static class ShopEventManager
	{
		static List<ShopEvent> s_itemList = new List<ShopEvent>(10);

		/// <summary>
		/// Ons the event shop update.
		/// </summary>
		public static event Action onEventShopUpdate;

		public static void RequestEventItems (Action callback)
		{
			// Cleared before the request is sent, so the cache stays empty while waiting and after
			// a failed request; listeners and the callback still run when the server returns an
			// error.
			s_itemList.Clear ();
			GameNet.Request<NetGetShopEvent> ("getShopEvent", null, (int error, NetGetShopEvent data) => {
				if (error == 0) {
					var now = ServerTime.Now;
					for (int i=0; i<data.events.Length; i++) {
						ShopEvent item = data.events [i];
						// A limit of 0 means no purchase limit; otherwise an event whose purchase
						// count has reached its limit, e.g. 3 of 3, is skipped.
						if (item.limit != 0 && item.purchasecount >= item.limit) {
							continue;
						}
						// Events that are not forever are kept only strictly between startTime and
						// endTime; a time equal to either bound counts as outside.
						if (!item.forever && (now <= item.startTime || now >= item.endTime)) {
							continue;
						}
						s_itemList.Add (item);
					}
				}
				if (onEventShopUpdate != null) {
					onEventShopUpdate.Invoke ();
				}
				if (callback != null) {
					callback.Invoke ();
				}
			}, true);
		}

		/// <summary>
		/// Finds the items.
		/// </summary>
		/// <returns>The items.</returns>
		/// <param name="productid">Productid.</param>
		public static List<ShopEvent> FindItems(string productid) {
			// Returns null, not an empty list, when no available item matches. Matching items
			// whose isAvailable is false are collected and removed from the cache after the scan,
			// so the indexed loop is not disturbed.
			List<ShopEvent> result = null;
			List<ShopEvent> expires = null;
			for (int i=0; i<s_itemList.Count; i++) {
				if (s_itemList [i].productid.Equals (productid)) {
					if (s_itemList [i].isAvailable) {
						if (result == null) {
							result = new List<ShopEvent> (5);
						}
						result.Add (s_itemList [i]);
					} else {
						if (expires == null) {
							expires = new List<ShopEvent> (5);
						}
						expires.Add (s_itemList [i]);
					}
				}
			}
			if (expires != null) {
				for (int i=0; i<expires.Count; i++) {
					s_itemList.Remove (expires [i]);
				}
			}
			return result;
		}

		/// <summary>
		/// Consumes the item.
		/// </summary>
		/// <param name="eventid">Eventid.</param>
		public static void ConsumeItem(int eventid) {
			// Only the first event with this eventid is touched. Events with limit 0 are left as
			// they are; a limited one is removed and listeners are notified once its count reaches
			// the limit.
			for (int i = 0; i < s_itemList.Count; i++) {
				if (s_itemList[i].eventid == eventid) {
					if (s_itemList[i].limit != 0) {
						s_itemList[i].purchasecount ++;
						if (s_itemList[i].purchasecount >= s_itemList[i].limit) {
							s_itemList.RemoveAt(i);
							if (onEventShopUpdate != null) {
								onEventShopUpdate.Invoke();
							}
						}
					}
					break;
				}
			}
		}
	}
}
