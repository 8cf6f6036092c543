/*
 * Row in the news list for one entry that shows title, date and a new marker while unread. Tapping
 * it marks the entry viewed, but only the first time, and raises the static onViewItem shared by
 * every row; with no listener the tap does nothing.
 */
using System;
using UnityEngine;

using PriveRen;

/// <summary>
/// News item.
/// </summary>
public class UIGameNewsItem : MonoBehaviour
{
	public UILabel		labelTitle;
	public UILabel		labelDate;
	public GameObject	newObject;

	GameNews.NewsItem	m_item;

	public static Action<GameNews.NewsItem>	onViewItem;

	public void Init(GameNews.NewsItem item)
	{
		m_item = item;

		labelTitle.text = item.title;
		labelDate.text = item.date;
		newObject.SetActive(!item.isView);
	}

	public void OnButtonView()
	{
		if (onViewItem != null)
		{
			if (m_item.isView == false)
			{
				newObject.SetActive(false);

				GameApp.gameNews.SetView(m_item.id);
			}
			onViewItem(m_item);
		}
	}
}
