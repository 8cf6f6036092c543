/*
 * Loading screen for a play session. It shows the music title, artist, level and difficulty, runs
 * one or two UILoader jobs, and fills a progress bar from their weighted progress. StartLoad
 * chooses the jobs and starts each with the shared OnProgress and OnComplete callbacks.
 * ReloadRanker does the same with the ranker loader alone. WaitForComplete checks every 0.1 until
 * every job is done and the bar reads 1, or until a job fails, then passes success to the caller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using PriveRen;

public class UISingleLoading : UILoading
{
    [System.Serializable]
    public class MusicInfo
    {
        public UILabel musicTitle;
        public UILabel musicArtist;
        public UILabel musicLevel;
        public UILabel musicDifficulty;
    }

    private struct LoadInfo
    {
        /// <summary>
        /// The job's share of the bar. The ratios in one list add up to 1.
        /// </summary>
        public float ratio;
        public UILoader loader;

        public LoadInfo(float ratio, UILoader loader)
        {
            this.ratio = ratio;
            this.loader = loader;
        }
    }

    public MusicInfo musicInfo;
    public UILoadingBar noteProgress;
    public UINoteLoader noteLoader;
    public UIRankerLoader rankerLoader;

    private bool m_loadComplete = false;
    private bool m_loadFailed = false;
    private List<LoadInfo> m_loadList = new List<LoadInfo>();

    public override void StartLoad(System.Action<bool> callback)
    {
        SetMusicInfo();

        m_loadList = new List<LoadInfo>(2);

        // Ranker replays are loaded only in single mode, with the ranker option on and at least
        // one ranker. They take 20% of the bar and the note data takes the other 80%.
        if (PlayInfo.gameMode == GameMode.SINGLE && Me.gameOption.singleRanker && PlayInfo.replayRanker.Count > 0)
        {
            m_loadList.Add(new LoadInfo(0.2f, rankerLoader));
            m_loadList.Add(new LoadInfo(0.8f, noteLoader));
        }
        else
        {
            m_loadList.Add(new LoadInfo(1, noteLoader));
        }

        noteProgress.value = 0;

        for (int i = 0; i < m_loadList.Count; i++)
        {
            m_loadList[i].loader.Load(OnProgress, OnComplete);
        }

        StartCoroutine(WaitForComplete(callback));
    }

    public void ReloadRanker(System.Action<bool> callback)
    {
        SetMusicInfo();

        m_loadList = new List<LoadInfo>(1);
        m_loadList.Add(new LoadInfo(1, rankerLoader));
        noteProgress.value = 0;

        rankerLoader.Load(OnProgress, OnComplete);

        StartCoroutine(WaitForComplete(callback));
    }

    private IEnumerator WaitForComplete(System.Action<bool> callback)
    {
        var wait = new WaitForSeconds(0.1f);

        // A failure ends the wait early. Otherwise the loop needs both the completion flag and a
        // full bar.
        while (m_loadComplete == false || noteProgress.value < 1.0f)
        {
            if (m_loadFailed == true)
            {
                break;
            }

            yield return wait;
        }

        if (callback != null)
        {
            callback(!m_loadFailed);
        }
    }

    private void OnProgress(float value)
    {
        float allProgress = 0;
        for (int i = 0; i < m_loadList.Count; i++)
        {
            // The value argument is not used. Each loader's own progress is weighted instead, so a
            // ranker loader at 0.5 and a note loader at 0.25 give 0.2 × 0.5 + 0.8 × 0.25 = 0.3.
            allProgress += m_loadList[i].loader.progress * m_loadList[i].ratio;
        }

        noteProgress.value = allProgress;
    }

    private void OnComplete(bool success)
    {
        // One failing job is enough to make the whole load report false.
        if (success == false)
        {
            m_loadFailed = true;
        }
        else
        {
            for (int i = 0; i < m_loadList.Count; i++)
            {
                // Each success rechecks every loader, so only the last loader to finish sets
                // completion and fills the bar.
                if (m_loadList[i].loader.complete == false)
                {
                    return;
                }
            }

            m_loadComplete = true;

            noteProgress.value = 1.0f;
        }
    }

    private void SetMusicInfo()
    {
        // Without music or note data, the title falls back to TUTORIAL or the note path, and the
        // other labels are cleared.
        if (PlayInfo.curMusic.music != null && PlayInfo.curMusic.note != null)
        {
            musicInfo.musicTitle.text = PlayInfo.curMusic.music.title;
            musicInfo.musicArtist.text = PlayInfo.curMusic.music.artist;
            musicInfo.musicLevel.text = PlayInfo.curMusic.note.level.ToString();
            musicInfo.musicDifficulty.text = PlayInfo.curMusic.note.ToString();
        }
        else
        {
            if(PlayInfo.gameMode == GameMode.TUTORIAL)
            {
                musicInfo.musicTitle.text = "TUTORIAL";
            }
            else
            {
                musicInfo.musicTitle.text = PlayInfo.notePath;
            }

            musicInfo.musicArtist.text = string.Empty;
            musicInfo.musicLevel.text = string.Empty;
            musicInfo.musicDifficulty.text = string.Empty;
        }
    }
}
