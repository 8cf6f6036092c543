/*
 * Per-song ranking list for one note mode, built on UIRankingList. OpenList shows the list and
 * reloads page 1 only when the song changes. RequestRanking sends getMusicRanking with the song id
 * and the mode. Rows are drawn through UIMusicRankingItem, which is also told whether the song is
 * unlocked for that mode.
 */
using UnityEngine;
using System;
using PriveRen;

public class UIRankingMusic : UIRankingList
{
    public MusicMode musicMode;
    /// <summary>
    /// The song whose ranking is loaded; OpenList compares against it to decide whether a reload is
    /// needed.
    /// </summary>
    private int m_musicid = 0;
    private bool m_isUnlock = false;

    public void OpenList(int musicid)
    {
        gameObject.SetActive(true);
        bool unlock = !Me.musicRecord.IsLock(musicid, (int)musicMode);
        if (m_musicid != musicid)
        {
            // A new song resets the lock flag, clears the rows and starts again from page 1.
            m_isUnlock = unlock;
            m_musicid = musicid;
            ClearList();
            RequestFirstRanking();
        }
        else if (m_isUnlock != unlock && viewList.Count > 0)
        {
            // Same song, but its lock state changed: the existing rows are redrawn with the new
            // flag, without a new request.
            m_isUnlock = unlock;
            scrollView.Init(viewList.Count, OnIndexChanged);
        }
    }

    public void CloseList()
    {
        gameObject.SetActive(false);
    }

    protected override void RequestRanking(int start, int end, Action<int, string[]> callback)
    {
        var param = new PriveRen.Network.NetGetMusicRanking.Param();
        param.musicid = m_musicid;
        // The mode enum value is sent as the note id.
        param.noteid = (int)musicMode;
        param.rankingStart = start;
        param.rankingEnd = end;

        PriveRen.Network.GameNet.Request<PriveRen.Network.NetGetMusicRanking>("getMusicRanking", param, (error, data) =>
        {
            callback(error, data.users);
        }, false);
    }

    protected override void OnIndexChanged(GameObject item, int index)
    {
        // Nothing is bound while the list is empty; indices past its end hide the recycled row.
        if (viewList.Count == 0)
        {
            return;
        }

        if (index < viewList.Count)
        {
            item.GetComponent<UIMusicRankingItem>().SetUser(viewList[index], m_isUnlock);
            if (item.activeSelf == false)
            {
                item.SetActive(true);
            }
        }
        else
        {
            if (item.activeSelf)
            {
                item.SetActive(false);
            }
        }
    }
}
