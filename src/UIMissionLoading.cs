/*
 * Loading screen for multi-song missions: StartLoad fills up to three song slots, starts
 * UINoteLoader with per-song progress wired to each slot's bar, and WaitForLoading polls until
 * every shown bar is full after the loader succeeds, or until it fails.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PriveRen;

public class UIMissionLoading : UILoading
{
	[System.Serializable]
	public class MusicInfo
	{
		public GameObject gameObject;
		public UILabel musicTitle;
		public UILabel musicArtist;
		public UILabel musicLevel;
		public UILabel musicDifficulty;
		public UILoadingBar loadingBar;
	}

	public UIGrid musicGrid;
	/// <summary>
	/// Slots match PlayInfo.musicList by index; example: two songs show slots 0 and 1 and hide slot
	/// 2.
	/// </summary>
	public MusicInfo[] musicInfo = new MusicInfo[3];
	public UINoteLoader noteLoader;
	
	bool m_noteComplete;
	bool m_loadFailed;

	/// <summary>
	/// Shown slots in song order, so a loader index addresses its bar directly.
	/// </summary>
	List<MusicInfo> m_loadList;

	public override void StartLoad(System.Action<bool> callback)
	{
		if (PlayInfo.musicList == null)
		{
			if (callback != null)
				callback(false);

			return;
		}

		m_loadList = new List<MusicInfo>(PlayInfo.musicList.Count);
		for (int i = 0; i < musicInfo.Length; ++i)
		{
			if (i < PlayInfo.musicList.Count)
			{
				var music = PlayInfo.musicList[i].music;
				var note = PlayInfo.musicList[i].note;
				musicInfo[i].gameObject.SetActive(true);
				musicInfo[i].musicTitle.text = music.title;
				musicInfo[i].musicArtist.text = music.artist;
				musicInfo[i].musicLevel.text = note.level.ToString();
				musicInfo[i].musicDifficulty.text = note.ToString();

				m_loadList.Add(musicInfo[i]);
			}
			else
			{
				musicInfo[i].gameObject.SetActive(false);
			}
		}

		musicGrid.Reposition();

		noteLoader.OnNoteProgress = OnNoteProgress;
		// Overall progress is not used here; per-song progress comes through OnNoteProgress.
		noteLoader.Load(null, OnNoteComplete);

		StartCoroutine(WaitForLoading(callback));
	}
	
	IEnumerator WaitForLoading(System.Action<bool> callback)
	{
		var wait = new WaitForSeconds(0.1f);

		while (true)
		{
			// Loader success alone is not enough; each shown bar must also read 1, which the
			// loader sets after each download.
			if (m_noteComplete)
			{
                int i = 0;
                for (i = 0; i < m_loadList.Count; ++i)
                {
                    if(m_loadList[i].loadingBar.value < 1.0f)
                        break;
                }

                if (i == m_loadList.Count)
                    break;
			}

			// Failure is checked on every pass, so a failed load ends the wait without the bars
			// filling.
			if (m_loadFailed)
			{
				break;
			}

			yield return wait;
		}
		
		if (callback != null)
			callback(!m_loadFailed);
	}
	
	void OnNoteProgress(int index, float value)
	{
		// Songs past the number of slots still load but have no bar, so their index is ignored.
		if (m_loadList != null && index < m_loadList.Count)
		{
			m_loadList[index].loadingBar.value = value;
		}
	}
	
	void OnNoteComplete(bool success)
	{
		if (success)
		{
			m_noteComplete = true;
		}
		else
		{
			m_loadFailed = true;
		}
	}
}
