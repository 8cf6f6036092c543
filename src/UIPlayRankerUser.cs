/*
 * Shows one entry on the replay ranking board: photo, name, rank number and a score that rises as
 * the game plays. The local player's entry takes scores from live PlayScore events. Other entries
 * replay recorded note judgments and actions against the note manager's clock, scoring each note
 * with ScoreRate. Each entry compares its score with the entry above it and flags the board for a
 * reorder when it passes it. It then slides to the slot that UIPlayRanker gives it.
 */
using UnityEngine;
using PriveRen;

/// <summary>
/// 리플레이 기능에서 다른 유저들의 플레이 정보를 보여준다.
/// </summary>
public class UIPlayRankerUser : MonoBehaviour, System.IComparable<UIPlayRankerUser> {
    public UIPlayRanker playRanker;
    public UIPlayUserPhoto userPhoto;
    public TextMesh textName;
    public UISpriteNumber userRanking;
    public UISpriteScore userScore;
    public UITweener missTweener;

    PlayRanker m_ranker;
    /// <summary>
    /// Unrounded running score; userScore shows it rounded.
    /// </summary>
    float m_realScore;
    /// <summary>
    /// Upper bound for replayed note scores: the recorded final score when known, else
    /// ScoreRate.MAX_SCORE.
    /// </summary>
    float m_totalScore;
    int m_combo;

    bool m_bMoving;
    bool m_bPlaying;
    Vector3 m_targetPos;
    int m_rankIndex;

    Transform m_transform;
    ScoreRate m_scoreRate;

    /// <summary>
    /// Entry directly above on the board, or itself when first; set by SetPos and MoveTo.
    /// </summary>
    UIPlayRankerUser m_topRanker;
    UINoteManager m_noteMgr;
	PriveRen.Replay.IReplayNote m_notes;
    PriveRen.Replay.IReplayAction m_actions;

    public int CompareTo(UIPlayRankerUser other)
    {
        // Higher score ranks first. On a tie the local player ranks first, and otherwise the lower
        // stored ranking number does.
        if (userScore.value == other.userScore.value)
        {
            if(m_ranker.isMe || other.m_ranker.isMe)
            {
                // If this entry is the player and the other is not, false.CompareTo(true) gives
                // −1, so this entry sorts first.
                return other.m_ranker.isMe.CompareTo(m_ranker.isMe);
            }
            return m_ranker.ranking.CompareTo(other.m_ranker.ranking);
        }
        return other.userScore.value.CompareTo(userScore.value);
    }

    void Awake()
    {
        m_transform = transform;
        m_targetPos = m_transform.localPosition;
        // Until SetPos runs, the entry compares against itself and never flags a reorder.
        m_topRanker = this;
    }

    void OnEnable()
    {
        UINoteManager.onPlay += OnPlay;
        UINoteManager.onStop += OnStop;
    }

    void OnDisable()
    {
        UINoteManager.onPlay -= OnPlay;
        UINoteManager.onStop -= OnStop;
        if(m_ranker != null && m_ranker.isMe)
        {
            PlayScore.onScoreEvent -= OnScore;
            PlayScore.onMissEvent -= OnMiss;
        }
        m_ranker = null;
    }

    void Update()
    {
        if (m_bMoving)
        {
            Vector3 pos = m_transform.localPosition;
            // Slides vertically toward the target at 150 units per second and snaps to it when a
            // step would overshoot. The return skips replay processing on the frame the slide
            // ends.
            if (pos.y > m_targetPos.y)
            {
                pos.y -= Time.deltaTime * 150f;
                if (pos.y <= m_targetPos.y)
                {
                    m_bMoving = false;
                    m_transform.localPosition = m_targetPos;
                    return;
                }
                else
                {
                    m_transform.localPosition = pos;
                }
            }
            else
            {
                pos.y += Time.deltaTime * 150f;
                if (pos.y >= m_targetPos.y)
                {
                    m_bMoving = false;
                    m_transform.localPosition = m_targetPos;
                    return;
                }
                else
                {
                    m_transform.localPosition = pos;
                }
            }
        }

        if (m_bPlaying)
        {
			// At most one recorded note and one action are handled per frame, once their time has
			// passed on the playback clock.
			if(m_notes.Count > 0 && m_noteMgr.currentTime >= m_notes.Time)
			{
                if (m_notes.Decision != NoteDecision.MISS)
                {
                    // Combo is read before the increment, so the first hit scores at combo 0.
                    m_realScore += (float)m_scoreRate.DecideScore(m_notes.Decision, m_combo);
                    m_combo++;
                    if(m_realScore > m_totalScore)
                    {
                        m_realScore = m_totalScore;
                    }
                    // Rounded half up, e.g. 1234.6 shows 1235.
                    userScore.value = (int)(m_realScore + 0.5);
                    if (m_realScore > m_topRanker.m_realScore)
                    {
                        playRanker.isDirtyRank = true;
                    }
                }
                else
                {
                    OnMiss();
                }
                m_notes.Next();
            }
            if(m_actions.Count > 0 && m_noteMgr.currentTime >= m_actions.Time)
            {
                m_actions.Fire();
            }
        }
    }

    /// <summary>
    /// 초기화
    /// </summary>
    public void InitUser(PlayRanker ranker)
    {
        m_ranker = ranker;
        m_bMoving = false;

        if (!m_ranker.isMe)
        {
            userRanking.value = m_ranker.ranking;
        }
        textName.text = m_ranker.nickname;
        userPhoto.SetImage(m_ranker.image, m_ranker.nickname);
        userScore.value = 0;
    }

    void OnPlay()
    {
        m_realScore = 0f;
        m_totalScore = ScoreRate.MAX_SCORE;
        m_combo = 0;
        userScore.value = 0;
        missTweener.gameObject.SetActive(false);
        userScore.gameObject.SetActive(true);
        if (m_ranker.isMe)
        {
            // Removing before adding keeps the handlers from being subscribed twice when play
            // restarts.
            PlayScore.onScoreEvent -= OnScore;
            PlayScore.onMissEvent -= OnMiss;
            PlayScore.onScoreEvent += OnScore;
            PlayScore.onMissEvent += OnMiss;
        }
        else if(m_ranker.replayData != null)
        {
            m_noteMgr = UIPlaySceneManager.instance.noteManager;
            // Fresh per play, built from the current track's note count.
            m_scoreRate = new ScoreRate(PlayInfo.curMusic.noteTrack.noteCount, 0);
            m_notes = m_ranker.replayData.iNotes;
            m_notes.First();
            m_actions = m_ranker.replayData.iActions;
            // Recorded actions send their score changes back through these handlers.
            m_actions.onAddScore = OnExtraScore;
            m_actions.onScore = OnScore;
            m_actions.First();
            if(m_ranker.replayData.m_result != null)
            {
                // Caps replayed scores at the score the recording actually reached.
                m_totalScore = m_ranker.replayData.m_result.score;
            }
            m_bPlaying = true;
        }
    }

    void OnStop()
    {
        if (m_bPlaying)
        {
            m_noteMgr = null;
            m_notes = null;
            m_actions.onAddScore = null;
            m_actions.onScore = null;
            m_actions = null;
            m_bPlaying = false;
        }
    }

    /// <summary>
    /// 위치 선정
    /// </summary>
    public void SetPos(int rankIndex, UIPlayRankerUser top)
    {
        // Places the entry at once, without sliding.
        m_rankIndex = rankIndex;
        m_topRanker = top;
        m_targetPos = playRanker.rankPos[rankIndex];
        m_transform.localPosition = m_targetPos;
    }

    /// <summary>
    /// 위치 이동
    /// </summary>
    public void MoveTo(int rankIndex, UIPlayRankerUser top)
    {
        m_topRanker = top;
        // The entry above is updated even when the slot is unchanged, since neighbours may have
        // changed.
        if (m_rankIndex != rankIndex)
        {
            m_targetPos = playRanker.rankPos[rankIndex];
            m_bMoving = true;
            m_rankIndex = rankIndex;
        }
    }

    void OnScore(int score)
    {
        // Absolute score from the live player or a recorded action, replacing the running total.
        m_realScore = score;
        userScore.value = score;
        if (m_realScore > m_topRanker.m_realScore)
        {
            playRanker.isDirtyRank = true;
        }
    }

    /// <summary>
    /// Adds a bonus to the running total, capped at ScoreRate.MAX_SCORE.
    /// </summary>
    void OnExtraScore(int score)
    {
        m_realScore += score;
        if(m_realScore > ScoreRate.MAX_SCORE)
        {
            m_realScore = ScoreRate.MAX_SCORE;
        }
        userScore.value = (int)(m_realScore + 0.5);
        if (m_realScore > m_topRanker.m_realScore)
        {
            playRanker.isDirtyRank = true;
        }
    }

    void OnMiss()
    {
        // Breaks the combo and swaps the score for the miss animation until OnMissTweenComplete
        // restores it.
        m_combo = 0;
        userScore.gameObject.SetActive(false);
        missTweener.gameObject.SetActive(true);
        missTweener.ResetToBeginning();
        missTweener.PlayForward();
    }

    
    /// <summary>
    /// Undoes OnMiss's swap, showing the score again in place of the miss animation.
    /// </summary>
    public void OnMissTweenComplete()
    {
        missTweener.gameObject.SetActive(false);
        userScore.gameObject.SetActive(true);
    }
}
