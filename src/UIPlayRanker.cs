/*
 * Lays out a live ranking board for replay play: the local player in the first slot, then recorded
 * rankers from PlayInfo.replayRanker. The slots' starting positions become the rank positions.
 * Each UIPlayRankerUser raises isDirtyRank when it passes the entry above it. LateUpdate then
 * sorts the list and moves every entry to its new slot, at most once every 1.5 s while playing.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 리플레이 랭킹
/// </summary>
public class UIPlayRanker : MonoBehaviour {
    /// <summary>
    /// Minimum seconds between two reorders of the board.
    /// </summary>
    const float rankingUpdateTime = 1.5f;

    public UIPlayRankerUser[] userList;

    /// <summary>
    /// Rank positions taken from each slot's starting local position; index 0 is first place.
    /// </summary>
    UnityEngine.Vector2[] m_posList;
    List<UIPlayRankerUser> m_ranker = new List<UIPlayRankerUser>(6);
    bool m_playing;
    float m_updateTime;

    public Vector2[] rankPos
    {
        get
        {
            return m_posList;
        }
    }

    /// <summary>
    /// Raised by any ranker; it stays set during the cooldown and is handled once the cooldown
    /// ends.
    /// </summary>
    public bool isDirtyRank { get; set; }

    void Awake()
    {
    }

    void Start()
    {
        m_posList = new Vector2[userList.Length];
        for(int i = 0; i < userList.Length; i++)
        {
            m_posList[i] = userList[i].transform.localPosition;
        }
    }

    void OnEnable()
    {
        // Events are hooked only when replay rankers exist, so a board without rankers never fills
        // or plays.
        if (PriveRen.PlayInfo.replayRanker.Count > 0)
        {
            UINoteManager.onInit += OnInit;
            UINoteManager.onPlay += OnPlay;
            UINoteManager.onStop += OnStop;
        }
    }

    void OnDisable()
    {
        UINoteManager.onInit -= OnInit;
        UINoteManager.onPlay -= OnPlay;
        UINoteManager.onStop -= OnStop;
        m_playing = false;
    }

    void LateUpdate()
    {
        if (!m_playing)
        {
            return;
        }

        if(m_updateTime > 0f)
        {
            m_updateTime -= Time.deltaTime;
        }
        else if (isDirtyRank)
        {
            // The sort uses UIPlayRankerUser.CompareTo, which puts higher scores first.
            m_ranker.Sort();
            UIPlayRankerUser prev = m_ranker[0];
            for(int i = 0; i < m_ranker.Count; i++)
            {
                // Each entry gets the entry just above it (the first gets itself) as the one it
                // must overtake to mark the board dirty.
                m_ranker[i].MoveTo(i, prev );
                prev = m_ranker[i];
            }
            m_updateTime = rankingUpdateTime;
            isDirtyRank = false;
        }
    }

    void OnInit()
    {
        m_ranker.Clear();
        if (PriveRen.PlayInfo.replayRanker.Count > 0)
        {
            // Placeholder record for the local player: ranking 0, no replay data, and isMe set, so
            // its score comes from live PlayScore events.
            PriveRen.PlayRanker blank = new PriveRen.PlayRanker();
            blank.ranking = 0;
            blank.uid = PriveRen.Me.uid;
            blank.nickname = PriveRen.Me.name;
            blank.image = PriveRen.Me.image;
            blank.replayData = null;
            blank.isMe = true;

            userList[0].gameObject.SetActive(true);
            userList[0].InitUser(blank);
            m_ranker.Add(userList[0]);
            // Adds recorded rankers in list order until every slot is filled; extra rankers are
            // left out.
            for (int i = 0; i < PriveRen.PlayInfo.replayRanker.Count && m_ranker.Count < userList.Length; i++)
            {
                int idx = m_ranker.Count;
                userList[idx].gameObject.SetActive(true);
                userList[idx].InitUser(PriveRen.PlayInfo.replayRanker[i]);
                m_ranker.Add(userList[idx]);
            }
        }
        for (int i = m_ranker.Count; i < userList.Length; i++)
        {
            userList[i].gameObject.SetActive(false);
        }

        if(m_ranker.Count > 0)
        {
            UIPlayRankerUser prev = m_ranker[0];
            for(int i = 0; i < m_ranker.Count; i++)
            {
                // Snaps entries to their slots without animation, using the same "entry above"
                // chain as LateUpdate.
                m_ranker[i].SetPos(i, prev);
                prev = m_ranker[i];
            }
        }
    }

    void OnPlay()
    {
        if (m_ranker.Count > 0)
        {
            // Only a filled board starts playing. A zero cooldown lets the first dirty flag
            // reorder at once.
            m_playing = true;
            m_updateTime = 0f;
        }
    }

    void OnStop()
    {
        m_playing = false;
    }
}
