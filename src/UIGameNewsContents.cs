/*
 * Shows one news entry in full: title with date, notice text, and optional rows of new music and
 * new stone items. OpenNews activates the panel, whose OnEnable hooks the back button to
 * OnButtonClose. Closing plays the close tween and reopens the news list, so the two panels hand
 * control back and forth. Item views are kept in m_musicItems and m_stoneItems across calls and
 * reused by index.
 */
using System.Collections.Generic;
using UnityEngine;

using PriveRen;

/// <summary>
/// Game news contents.
/// </summary>
public class UIGameNewsContents : UIPopupPanel
{
	public UIGameNewsList	newsList;
	public GameObject		musicPrefab;
	public GameObject		stonePrefab;

	// Separate Item

	public UILabel			labelTitle;
	public UILabel			labelNotice;

	// Music / TExtureObject

	public GameObject		musicObject;
	public GameObject		stoneObject;
	public UITable			musicTable;
	public UITable			stoneTable;
	public UITable			contentsTable;

	// Cashing Items

	List<UIGameNewsMusicItem>	m_musicItems = new List<UIGameNewsMusicItem>();
	List<UIStone>				m_stoneItems = new List<UIStone>();
	
	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClose;
		OpenTween(null);
	}

	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonClose;
	}

	public void OpenNews(GameNews.NewsItem item)
	{
		gameObject.SetActive(true);

		labelTitle.text = string.Format("{0} - {1}", item.title, item.date);
		labelNotice.text = item.notice;

		// New Music

		if (item.newMusics != null && item.newMusics.Count > 0)
		{
			musicObject.SetActive(true);

			int i = 0;

			// Reuses pooled items by index and creates new children only past the pool size; e.g.
			// a pool of 5 with 3 new musics reuses items 0–2, and the loop below hides 3 and 4.
			for (; i < item.newMusics.Count; ++i)
			{
				UIGameNewsMusicItem 	newMusic = null;

				if (i < m_musicItems.Count)
				{
					newMusic = m_musicItems[i];
					newMusic.gameObject.SetActive(true);
				}
				else
				{
					GameObject	obj = NGUITools.AddChild(musicTable.gameObject, musicPrefab);

					newMusic = obj.GetComponent<UIGameNewsMusicItem>();
					m_musicItems.Add(newMusic);
				}
				newMusic.Init(item.newMusics[i].musicid, item.newMusics[i].noteid); 
			}

			for (; i < m_musicItems.Count; ++i)
				m_musicItems[i].gameObject.SetActive(false);
			
			// Lays out the music rows again after their visibility changed; the outer contents
			// table is repositioned last, after both inner tables.
			musicTable.Reposition();
		} 
		else
		{
			musicObject.SetActive(false);                        
		}

		// New Stone

		if (item.newStones != null && item.newStones.Count > 0)
		{
			stoneObject.SetActive(true);

			int i = 0;

			for (; i < item.newStones.Count; ++i)
			{
				UIStone		newStone = null;

				if (i < m_stoneItems.Count)
				{
					newStone = m_stoneItems[i];
					newStone.gameObject.SetActive(true);
				}
				else
				{
					GameObject	obj = NGUITools.AddChild(stoneTable.gameObject, stonePrefab);

					newStone = obj.GetComponent<UIStone>();
					// The click handler is wired only when the stone is created, since reused
					// stones keep it.
					newStone.onStoneClick = OnStoneClick;

					m_stoneItems.Add(newStone);
				}

				newStone.stone = GameApp.stoneTable.Find(item.newStones[i]); 
			}

			for (; i < m_stoneItems.Count; ++i)
				m_stoneItems[i].gameObject.SetActive(false);

			stoneTable.Reposition();
		}
		else
		{
			stoneObject.SetActive(false);
		}

		contentsTable.Reposition();
	}

	public void OnButtonClose()
	{
		CloseTween();
		newsList.OpenNews();
	}

	void OnStoneClick(Stone stone)
	{
		if (UISceneManager.popMgr != null)
			UISceneManager.popMgr.OpenStoneInfo(stone);
	}
}
