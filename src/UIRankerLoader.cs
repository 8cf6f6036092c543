/*
 * Downloads the replay for each ranker in PlayInfo.replayRanker, with one coroutine per ranker
 * running in parallel, and reports their averaged progress. Each coroutine fills the RankerData
 * slot at its index. Once every slot is complete, all replays are stored through
 * PlayInfo.SetRankerData and onComplete(true) fires. A failed download stores a null replay and
 * still counts as complete. With no rankers, the loader reports full progress and completes at
 * once.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using PriveRen;
using PriveRen.Replay;

public class UIRankerLoader : UILoader
{
    private struct MusicRanker
    {
        public int ranking;
        public int uid;

        public MusicRanker(int ranking, int uid)
        {
            this.ranking = ranking;
            this.uid = uid;
        }
    }

    private class RankerData
    {
        public int uid { get; set; }

        public float progress = 0;
        public bool complete = false;
        public ReplayData replayData;
    }

    private const int RankerMaxCount = 5;

    private List<RankerData> m_rankerList;

    private System.Action<float> m_onProgress;
    private System.Action<bool> m_onComplete;

    private void OnDisable()
    {
        progress = 0;
        m_rankerList = null;
        m_onProgress = null;
        m_onComplete = null;
    }

    private void SetProgress(int index, float value)
    {
        // Each download reports only its own slot. The shared progress is the plain average of the
        // slots, so three rankers at 1, 0.5 and 0 give 0.5.
        m_rankerList[index].progress = value;

        float allProgress = 0;
        for (int i = 0; i < m_rankerList.Count; i++)
        {
            allProgress += m_rankerList[i].progress;
        }

        progress = allProgress / m_rankerList.Count;

        if (m_onProgress != null)
        {
            m_onProgress(progress);
        }
    }

    private void SetComplete(int index, ReplayData replayData)
    {
        m_rankerList[index].complete = true;
        m_rankerList[index].replayData = replayData;

        // The method returns early until every slot is complete, so the download that finishes
        // last stores all replays and reports completion.
        for (int i = 0; i < m_rankerList.Count; i++)
        {
            if (m_rankerList[i].complete == false)
            {
                return;
            }
        }

        for (int i = 0; i < m_rankerList.Count; i++)
        {
            PlayInfo.SetRankerData(m_rankerList[i].uid, m_rankerList[i].replayData);
        }

        complete = true;

        if (m_onComplete != null)
        {
            m_onComplete(true);
        }
    }

    public override void Load(System.Action<float> onProgress, System.Action<bool> onComplete)
    {
        progress = 0;
        complete = false;
        m_onProgress = onProgress;
        m_onComplete = onComplete;

        if (PlayInfo.replayRanker.Count > 0)
        {
            if (m_onProgress != null)
            {
                m_onProgress(0);
            }

            // Slots are added in the same order as replayRanker, so index i in LoadReplay matches
            // ranker i.
            m_rankerList = new List<RankerData>(PlayInfo.replayRanker.Count);
            for (int i = 0; i < PlayInfo.replayRanker.Count; i++)
            {
                var data = new RankerData();
                data.uid = PlayInfo.replayRanker[i].uid;
                m_rankerList.Add(data);

                StartCoroutine(LoadReplay(i));
            }
        }
        else
        {
            progress = 1.0f;
            if (m_onProgress != null)
            {
                m_onProgress(progress);
            }

            complete = true;

            if (m_onComplete != null)
            {
                m_onComplete(true);
            }
        }
    }

    private IEnumerator LoadReplay(int index)
    {
        // The first yield puts the request off by one frame, until after Load has returned.
        yield return null;

        // The request key joins the ranker uid, music id and note id with dashes, and it is
        // appended to replayURL.
        string key = string.Format("{0}-{1}-{2}", m_rankerList[index].uid, PlayInfo.curMusic.musicid, PlayInfo.curMusic.noteid);

        string url = string.Empty;
        url = Path.Combine(GameApp.replayURL, key);

        WWW www = new WWW(url);
        while (www.isDone == false)
        {
            SetProgress(index, www.progress);
            yield return null;
        }

        // The slot is set to full after the loop, because the last progress value read before
        // isDone may be below 1.
        SetProgress(index, 1.0f);

        if (string.IsNullOrEmpty(www.error))
        {
            SetComplete(index, ReplayData.FromBytes(www.bytes));
        }
        else
        {
            // An error yields a null replay, but the slot is still marked complete, so the load as
            // a whole reports success.
            SetComplete(index, null);
        }

        www.Dispose();
    }
}
