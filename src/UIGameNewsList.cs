/*
 * Scrolling list of news entries. On enable it hooks the back button and
 * UIGameNewsItem.onViewItem. In the callback given to OpenTween it copies the news items into
 * m_viewList once, and only after news has initialized, then hands the count to the scroll view,
 * which calls OnIndexChanged to fill recycled rows. Viewing an entry closes this panel and opens
 * the contents panel.
 */
using System.Collections.Generic;
using UnityEngine;

using PriveRen;

/// <summary>
/// News list.
/// </summary>
public class UIGameNewsList : UIPopupPanel
{
	public UIScrollView2	scrollView;
	public UIGameNewsContents	newsContents;

	FastList<GameNews.NewsItem>		m_viewList;

	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClose;
		UIGameNewsItem.onViewItem += OnItemView;

		OpenTween(() => 
		{
			if (m_viewList == null && GameApp.gameNews.initialized == true)
			{
				List<GameNews.NewsItem>		tempItems = GameApp.gameNews.items;

				m_viewList = new FastList<GameNews.NewsItem>(tempItems.Count);

				for (int i = 0; i < tempItems.Count; ++i)
					m_viewList.Add(tempItems[i]);

				scrollView.Init(m_viewList.Count, OnIndexChanged);
			}
		});
	}

	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonClose;
		UIGameNewsItem.onViewItem -= OnItemView;
	}

	public void OpenNews()
	{
		gameObject.SetActive(true);
	}

	public void OnButtonClose()
	{
		CloseTween();
	}

	void OnItemView(GameNews.NewsItem item)
	{
		CloseTween();
		newsContents.OpenNews(item);
	}

	// List Item

	void OnIndexChanged(GameObject item, int index)
	{
		if (m_viewList.Count == 0)
			return;

		// A row asked for an index past the list is hidden rather than filled.
		if (index < m_viewList.Count)
		{
			item.GetComponent<UIGameNewsItem>().Init(m_viewList[index]);

			if (item.activeSelf == false)
			    item.SetActive(true);
		}
		else
		{
			if (item.activeSelf == true)
				item.SetActive(false);
		}
	}
}
