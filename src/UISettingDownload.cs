/*
 * Counts the song asset bundles already in Unity's cache and downloads the missing ones one at a
 * time, showing the overall and per-file progress. OnEnable sorts every Music entry into cached or
 * missing, and once the open tween ends it starts the download coroutine. Closing clears
 * m_bLoading, which ends the coroutine's wait loop and stops the sequence. OnDisable then disposes
 * any request still running and reports the final cached count and total to the caller's callback
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using PriveRen;


public class UISettingDownload : UIPopupPanel
{
    // inspector fields
    public UIProgressBar progressAll;
    public UIProgressBar progressDown;
    public UILabel labelMusicCount;

    // member fields
    private int m_musicCount;
    /// <summary>
    /// Total number of songs, used as the denominator for the label and the overall progress bar.
    /// </summary>
    private int m_musicTotal;
    /// <summary>
    /// True while the download coroutine runs; closing clears it so the coroutine stops at the next
    /// frame.
    /// </summary>
    private bool m_bLoading;
    private List<Music> m_musicList;
    /// <summary>
    /// The request in flight, kept as a field so OnDisable can dispose it if the popup closes
    /// mid-download.
    /// </summary>
    private WWW m_www;
    private Action<int/*count*/, int/*total*/> m_onClose;

    //=========================================================================
    #region MonoBehaviour
    //=========================================================================
    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;

        m_musicCount = 0;
        m_musicTotal = Music.TotalCount;
        List<Music> downList = new List<Music>(m_musicTotal);

        var enumer = Music.GetEnumerator();
        while (enumer.MoveNext())
        {
            // Version 1 is the only cache version checked here and requested in DownloadMusic, so
            // the two must match for a download to count as cached.
            if (Caching.IsVersionCached(enumer.Current.Value.assetURL, 1))
            {
                ++m_musicCount;
            }
            else
            {
                downList.Add(enumer.Current.Value);
            }
        }

        labelMusicCount.text = string.Format("Music {0}/{1}", m_musicCount, m_musicTotal);
        // For example, 12 of 30 songs cached gives the label "Music 12/30" and a bar value of 0.4.
        progressAll.value = (float)m_musicCount / m_musicTotal;
        progressDown.value = 0;

        // Downloads start only after the open tween finishes.
        OpenTween(delegate()
        {
            StartCoroutine(DownloadMusic(downList));
        });
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
        if (m_www != null)
        {
            if (m_www.isDone && m_www.assetBundle != null)
                m_www.assetBundle.Unload(true);

            m_www.Dispose();
            m_www = null;
        }

        // The callback runs once with the final counts and is then cleared, so a later close
        // reports nothing unless OpenMusicDown sets a new one.
        if (m_onClose != null)
        {
            m_onClose(m_musicCount, m_musicTotal);
            m_onClose = null;
        }
    }
    #endregion

    //=========================================================================
    #region Others
    //=========================================================================
    public void OpenMusicDown(Action<int/*count*/, int/*total*/> onClose)
    {
        // Must be set before activation, because OnEnable begins counting and downloading as soon
        // as the object is active.
        m_onClose = onClose;
        this.gameObject.SetActive(true);
    }

    public void OnButtonClose()
    {
        m_bLoading = false;
        CloseTween();
    }
    #endregion

    /// <summary>
    /// Walks the missing songs in order; a failed song is logged and skipped, and only successful
    /// ones raise the count.
    /// </summary>
    private IEnumerator DownloadMusic(List<Music> downList)
    {
        m_bLoading = true;
        for (int i = 0; i < downList.Count; ++i)
        {
            m_www = WWW.LoadFromCacheOrDownload(downList[i].assetURL, 1);

            // The wait ends early when the popup closes, leaving the request unfinished.
            while (!m_www.isDone && m_bLoading)
            {
                progressDown.value = m_www.progress;
                yield return null;
            }

            if (m_www.isDone)
            {
                if (string.IsNullOrEmpty(m_www.error))
                {
                    // The bundle is only needed in the cache, so its loaded contents are dropped
                    // at once.
                    m_www.assetBundle.Unload(true);
                    ++m_musicCount;
                    progressDown.value = 1f;
                    labelMusicCount.text = string.Format("Music {0}/{1}", m_musicCount, m_musicTotal);
                    progressAll.value = (float)m_musicCount / m_musicTotal;
                }
                else
                {
                    Debug.LogError(m_www.error);
                    Debug.LogError("music assetbundle load failed : " + downList[i].id);
                }
            }

            // Disposed after every song, so at most one request is open at a time.
            m_www.Dispose();
            m_www = null;

            if(!m_bLoading)
                break;
        }
        m_bLoading = false;
    }
}
