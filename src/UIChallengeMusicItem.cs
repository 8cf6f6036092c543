/*
 * Shows one challenge music entry from ItemData. Its static onClick fires only for entries not yet
 * selected, and UpdateSelected sets the marker and label tint from data.selected.
 */
using UnityEngine;
using System;

public class UIChallengeMusicItem : MonoBehaviour
{
	public class ItemData
	{
		public PriveRen.Music music;
		public PriveRen.Note note;
		public string levelText;
		public bool selected;

		public string title { get { return music.titleOnly; } }
		public int musicid { get { return music.id; } }
		public int noteid { get { return note.noteid; } }			
		public int level { get { return note.level; } }
	}
	public UITexture musicAlbum;
	public UILabel musicTitle;
	public UILabel musicLevel;
	public GameObject selectedObject;

	/// <summary>
	/// Static, so one listener hears clicks from every item and gets the clicked ItemData.
	/// </summary>
	static public event Action<ItemData> onClick;
	ItemData m_data;

	public void SetItem(ItemData data)
	{
		m_data = data;

		musicAlbum.mainTexture = data.music.texture;
		musicTitle.text = data.title;
		musicLevel.text = data.levelText;
		selectedObject.SetActive(data.selected);

		UpdateSelected();
	}

	void OnClick()
	{
		// Clicks on an unset or already selected entry are ignored.
		if (m_data != null && ! m_data.selected && onClick != null)
		{
			onClick(m_data);
		}
	}
	public void UpdateSelected()
	{
		if (m_data == null)
			return;

		if (m_data.selected)
		{
			selectedObject.SetActive(true);
			musicTitle.color = musicLevel.color = Color.white;
		}
		else
		{
			selectedObject.SetActive(false);
			// Unselected entries have their labels dimmed to light grey.
			musicTitle.color = musicLevel.color = new Color(0.8f, 0.8f, 0.8f, 1f);
		}
	}


}
