/*
 * Loads note charts and stores the resulting NoteTrack where play reads it. Load picks one source:
 * the tutorial bundle, every song of a song list in parallel, the current song's bundle, or a
 * local file, and fails when none applies. Bundles come through the WWW cache at version 1. For
 * song lists, the nested LoadInfo holds every download until all songs report whether they are
 * cached, then weights each song's share of overall progress and signals completion when the last
 * song finishes.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using PriveRen;

public class UINoteLoader : UILoader
{
	/// <summary>
	/// Per-song progress by list index, used for song-list loads only.
	/// </summary>
	public Action<int, float> OnNoteProgress;

	LoadInfo m_loadInfo;
	
	void OnDisable()
	{
		// Clears state when disabled so the next Load starts fresh.
		progress = 0f;
		m_loadInfo = null;
	}
	
	public override void Load(Action<float> onProgress, Action<bool> onComplete)
	{
		progress = 0f;
		complete = false;

		// Source order matters: tutorial first, then a song list, then the current song, then a
		// file path.
		if (PlayInfo.gameMode == GameMode.TUTORIAL)
		{    
			var url = GameApp.musicTable.tutorialURL;
			var assetName = GameApp.musicTable.tutorialAssetName;

			if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(assetName))
			{
				if (onComplete != null)
					onComplete(false);
			}
			else
			{
				StartCoroutine(LoadFromAsset(url, assetName, onProgress, onComplete));
			}
		}
		else if(PlayInfo.musicList != null)
		{
			// Created before the coroutines start, since each registers with it by index.
			m_loadInfo = new LoadInfo(PlayInfo.musicList.Count);

			for (int i = 0; i < PlayInfo.musicList.Count; ++i)
			{
				StartCoroutine(LoadFromAsset(i, 
				                             PlayInfo.musicList[i],
				                             onProgress, 
				                             onComplete));
			}
		}
		else if (PlayInfo.curMusic.music != null && PlayInfo.curMusic.note != null)
		{
			var url = PlayInfo.curMusic.music.assetURL;
			var assetName = PlayInfo.curMusic.note.fileName;

			StartCoroutine(LoadFromAsset(url, 
			                             assetName, 
			                             onProgress, 
			                             onComplete));
		}
		else if (PlayInfo.notePath != null)
		{
			StartCoroutine(LoadFromFile(PlayInfo.notePath, 
			                            onProgress, 
			                            onComplete));
		}
		else
		{
			if (onComplete != null)
				onComplete(false);
		}
	}

	IEnumerator LoadFromAsset(int index, 
	                          PlayMusic playMusic, 
	                          Action<float> onProgress, 
	                          Action<bool> onComplete)
	{
		// Waits a frame so Load returns before any work starts.
		yield return null;

		var url = playMusic.music.assetURL;
		var assetName = playMusic.note.fileName;

		// Version 1 matches the version passed to LoadFromCacheOrDownload below, so the check
		// looks at the same cache entry.
		m_loadInfo.ReadyLoad(index, Caching.IsVersionCached(url, 1));
		// Each song waits here until all have reported cache status, since the weights need the
		// full counts.
		while(!m_loadInfo.isReady)
		{
			yield return null;
		}

		NoteTrack noteTrack = null;
		var www = WWW.LoadFromCacheOrDownload(url, 1);
		var loadProgress = 0f;
		while (!www.isDone)
		{
			loadProgress = www.progress;

			if (OnNoteProgress != null)
				OnNoteProgress(index, www.progress);

			// The weighted total goes out through onProgress; see LoadInfo.SetProgress.
			progress = m_loadInfo.SetProgress(index, www.progress);
			if (onProgress != null)
				onProgress(progress);

			yield return null;
		}

		if (String.IsNullOrEmpty(www.error))
		{
			noteTrack = NoteTrack.Create(www.assetBundle, assetName, Me.gameOption.mirror);
			www.assetBundle.Unload(false); // 메모리 해제는 NoteTrack에서 처리
		}
		else
		{
			Debug.LogError(www.error + " " + url);

			if (onComplete != null)
				onComplete(false);

			// One failed song fails the whole load, so the other songs' coroutines are stopped
			// too.
			StopAllCoroutines();
		}

		www.Dispose();

		// A download can finish before progress reads 1; it is forced to 1 so per-song bars fill
		// and the weighted total sums to full.
		if (loadProgress < 1f)
		{
			loadProgress = 1f;

			if (OnNoteProgress != null)
				OnNoteProgress(index, loadProgress);

			progress = m_loadInfo.SetProgress(index, loadProgress);

			if (onProgress != null)
				onProgress(progress);
		}

		yield return null;

		if (noteTrack != null)
		{
			playMusic.noteTrack = noteTrack;

			// onComplete(true) fires only for the song that completes the set, so success is
			// reported once.
			complete = m_loadInfo.SetComplete(index);
			if (complete)
			{
				if (onComplete != null)
					onComplete(true);
			}
		}
		else
		{
			if (onComplete != null)
				onComplete(false);

			StopAllCoroutines();
		}
	}

	IEnumerator LoadFromAsset(string url, 
	                          string assetName, 
	                          Action<float> onProgress, 
	                          Action<bool> onComplete)
	{
		yield return null;

		NoteTrack noteTrack = null;
		var www = WWW.LoadFromCacheOrDownload(url, 1);
		while (!www.isDone)
		{
			// Progress only rises, so a lower reading never moves the bar back.
			if (progress < www.progress)
			{
				progress = www.progress;
				if (onProgress != null)
					onProgress(progress);
			}

			yield return null;
		}

		// Forced to full even on error, so the bar ends full before the result is reported.
		if (progress < 1f)
		{
			progress = 1f;
			if (onProgress != null)
				onProgress(progress);
		}

		if (String.IsNullOrEmpty(www.error))
		{
			noteTrack = NoteTrack.Create(www.assetBundle, assetName, Me.gameOption.mirror);
			www.assetBundle.Unload(false); // 메모리 해제는 NoteTrack에서 처리
		}
		else
		{
			Debug.LogError(www.error + " " + url);
		}

		www.Dispose();

		yield return null;

		if (noteTrack != null)
		{
			PlayInfo.curMusic.noteTrack = noteTrack;

			complete = true;
			if (onComplete != null)
				onComplete(true);
		}
		else
		{
			if (onComplete != null)
				onComplete(false);
		}
	}

	IEnumerator LoadFromFile(string filename, Action<float> onProgress, Action<bool> onComplete)
	{
		yield return null;

		var noteTrack = NoteTrack.Create(filename, Me.gameOption.mirror);

		// A file read has no partial progress, so it jumps straight to full.
		progress = 1f;
		if (onProgress != null)
			onProgress(progress);

		yield return null;

		if (noteTrack != null)
		{
			PlayInfo.curMusic.noteTrack = noteTrack;

			complete = true;
			if (onComplete != null)
				onComplete(true);
		}
		else
		{
			if (onComplete != null)
				onComplete(false);
		}
	}

	/// <summary>
	/// Splits overall progress between songs: cached songs share 10% and uncached ones 90%, or one
	/// group takes 100% when the other is empty. Example: one cached and two uncached give ratios
	/// 0.1, 0.45 and 0.45; with three uncached each gets 1/3.
	/// </summary>
	public class LoadInfo
	{
		const float cachedRatio = 0.1f;
		const float uncachedRatio = 0.9f;

		class LoadData
		{
			public float progress;
			public bool complete;
			public bool cached;
			public bool ready;
			public float ratio;
		}

		LoadData[] m_loadData;

		public LoadInfo(int count)
		{
			isReady = false;
			m_loadData = new LoadData[count];
			for (int i = 0; i < count; ++i)
			{
				m_loadData[i] = new LoadData();
			}
		}

		public bool isReady { get; private set; }

		/// <summary>
		/// Records one song's cache status; only the last song to report computes the ratios and
		/// sets isReady, while earlier calls return early.
		/// </summary>
		public void ReadyLoad(int index, bool cached)
		{
			m_loadData[index].ready = true;
			m_loadData[index].cached = cached;

			int cachedCount = 0;
			for (int i = 0; i < m_loadData.Length; ++i)
			{
				if (!m_loadData[i].ready)
					return;

				if (m_loadData[i].cached)
					++cachedCount;
			}

			int uncachedCount = m_loadData.Length - cachedCount;
			for (int i = 0; i < m_loadData.Length; ++i)
			{
				if (m_loadData[i].cached)
				{
					// uncachedCount == 0 means every song is cached, so they split the whole
					// range.
					m_loadData[i].ratio = (uncachedCount == 0 ? 1f : cachedRatio) / cachedCount;
				}
				else
				{
					m_loadData[i].ratio = (cachedCount == 0 ? 1f : uncachedRatio) / uncachedCount;
				}
			}

			isReady = true;
		}

		/// <summary>
		/// Returns the weighted sum of all recorded progress; example: ratios 0.1, 0.45, 0.45 with
		/// progress 1, 0.5, 0 give 0.1 + 0.225 = 0.325.
		/// </summary>
		public float SetProgress(int index, float value)
		{
			m_loadData[index].progress = value;

			var progress = 0f;
			for (int i = 0; i < m_loadData.Length; ++i)
			{
				progress += m_loadData[i].progress * m_loadData[i].ratio;
			}

			return progress;
		}

		/// <summary>
		/// Marks one song done and returns true only once every song has been marked.
		/// </summary>
		public bool SetComplete(int index)
		{
			m_loadData[index].complete = true;

			for (int i = 0; i < m_loadData.Length; ++i)
			{
				if (!m_loadData[i].complete)
					return false;
			}

			return true;
		}
	}
}
