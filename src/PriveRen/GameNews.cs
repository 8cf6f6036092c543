/*
 * The game's news (notices with the songs and stones they introduce). LoadNews fetches the list
 * once a session from the server's /news (a JSON array of news items); which items the player has
 * opened is kept in GamePrefs, and the count of unopened ones drives the badges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PriveRen
{
	public class GameNews
	{
		private const string ViewedKey = "news_viewed";

		public class NewMusic
		{
			public int musicid;
			public int noteid;
		}

		public class NewsItem
		{
			public int id;
			public string title;
			public string date;
			public string notice;
			public List<NewMusic> newMusics;
			public List<int> newStones;

			// Opened by the player on this device (not part of the server's data).
			public bool isView;
		}

		/// <summary>
		/// Raised with the new count of unopened news when it changes.
		/// </summary>
		public event Action<int> onChangeNewsNotice;

		public bool initialized { get; private set; }

		public List<NewsItem> items { get; private set; }

		public int newNoticeCount { get; private set; }

		public GameNews()
		{
			items = new List<NewsItem>();
		}

		public static string newsURL
		{
			get { return GameApp.serverURL + "/news"; }
		}

		/// <summary>
		/// Fetches the news; on failure the list stays as it was and initialized stays false, so a
		/// later call tries again.
		/// </summary>
		public IEnumerator LoadNews()
		{
			WWW www = new WWW(newsURL);
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				List<NewsItem> list = null;
				try
				{
					list = Prime31.Json.decodeObject<List<NewsItem>>(www.text);
				}
				catch (Exception e)
				{
					Debug.LogWarning("GameNews: invalid news : " + e.Message);
				}

				if (list != null)
				{
					list.RemoveAll(item => item == null);
					List<int> viewed = GamePrefs.GetObject<List<int>>(ViewedKey);
					for (int i = 0; i < list.Count; ++i)
					{
						list[i].isView = viewed.Contains(list[i].id);
					}

					items = list;
					initialized = true;
					UpdateNoticeCount();
				}
			}
			else
			{
				Debug.LogWarning("GameNews: " + www.error);
			}
			www.Dispose();
		}

		/// <summary>
		/// Marks a news item opened.
		/// </summary>
		public void SetView(int id)
		{
			NewsItem item = items.Find(news => news.id == id);
			if (item == null || item.isView)
			{
				return;
			}

			item.isView = true;

			List<int> viewed = GamePrefs.GetObject<List<int>>(ViewedKey);
			if (!viewed.Contains(id))
			{
				viewed.Add(id);
				GamePrefs.SetObject(ViewedKey, viewed);
			}

			UpdateNoticeCount();
		}

		private void UpdateNoticeCount()
		{
			int count = 0;
			for (int i = 0; i < items.Count; ++i)
			{
				if (!items[i].isView)
				{
					++count;
				}
			}

			newNoticeCount = count;
			if (onChangeNewsNotice != null)
			{
				onChangeNewsNotice(count);
			}
		}
	}
}
