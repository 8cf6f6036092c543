/*
 * Drives a link note. A head moves to its first key and then slides along a chain of NoteLink
 * points, and each segment gets a UILinkTail from the pool. Play builds the tail list and
 * registers the head on its key. Update steps MOVING, then WAITING, where it walks m_curLink
 * segment by segment, then STOP, where the note goes back to the pool once the press effect ends.
 * While the head is held, the decision's score is paid in equal ticks at each combo time. Release,
 * a miss or a forced decision settle the rest through OnTouchUp, SetLinkMiss or SetLinkDecide. In
 * replay mode, recorded times queued in m_timeAction stand in for touches.
 */
using System.Collections.Generic;
using UnityEngine;

using PriveRen;

public class UILinkNote : UINote
{
    private const float SqrNoteScope = 5625f;
    private const float SqrPassingScope = 14400f;
    private const float SqrMovingScope = 25600f;
    private const float SqrTouchUpScope = 19600f;

    public override NoteType noteType
    {
        get { return NoteType.LINK; }
    }

    public UILinkPress notePress;
    public SpriteRenderer noteRenderer;
    public SpriteRenderer duelRenderer;
    public SpriteRenderer ringRenderer;
    private int m_iExtraScore;

    /// <summary>
    /// m_scoreRemain is the hold score still owed. m_scoreTick is the amount paid at each combo
    /// time.
    /// </summary>
    private double m_scoreRemain;
    private double m_scoreTick;

    private bool m_bPressed;
    private NoteKeyType m_curKey;
    private Vector3 m_moveFrom;
    private Vector3 m_moveTo;

    /// <summary>
    /// The link whose key the head is moving toward. It becomes null once the last link is passed.
    /// </summary>
    private NoteLink m_curLink;
    private List<UILinkTail> m_links = new List<UILinkTail>(10);
    private float m_linkTime;
    /// <summary>
    /// Replay callbacks keyed by time. Update fires each one whose time has passed, in order.
    /// </summary>
    private TimeAction m_timeAction = new TimeAction(3);
    /// <summary>
    /// Set while the miss sprite is shown, so the next Play puts the link sprite back.
    /// </summary>
    private bool m_bMiss;

    /// <summary>
    /// Time the head should reach the current link's key, taking noteSync into account.
    /// </summary>
    private float noteTime { get { return m_curLink.playTime - UINote.noteSync; } }
    private float duration { get { return UINote.showTime - UINote.noteSync; } }

    /// <summary>
    /// Holds the touch that pressed the head. Play sets it to -100 until a press happens.
    /// </summary>
    public int touchID { get; private set; }
    
    private void Awake()
    {
        
    }

    public override void Reset()
    {
        m_bPressed = false;
        m_state = NoteState.NONE;
        m_decide = NoteDecision.NONE;
        m_noteData = null;
        m_touchTime = 0.0f;
        m_scoreRemain = 0.0f;
        notePress.Stop();
        // Clears the references to the tails without stopping them. Stop does the stopping.
        m_links.Clear();
        
        if (gameObject.activeSelf == true)
        {
            gameObject.SetActive(false);
        }
    }

    public override void Stop()
    {
        if (m_state == NoteState.STOP || m_state == NoteState.NONE)
        {
            return;
        }

        RemoveKey(m_noteData.key, this);

        StopAllCoroutines();
        if (PlayInfo.recordData != null)
        {
            PlayInfo.recordData.AddScore(currentTime + 0.05f, currentScore);
        }
        m_state = NoteState.STOP;

        if (isReplay == false)
        {
            // If the note ends with a non-MISS decision and combo times are left, the rest of the
            // score is paid at once. For example, with 4 combo times and 1 already paid,
            // AddExtraScore(m_scoreRemain, 3).
            if (m_iExtraScore < m_noteData.comboTimes.Count && m_decide != NoteDecision.MISS && m_decide != NoteDecision.NONE)
            {
                AddExtraScore(m_scoreRemain, m_noteData.comboTimes.Count - m_iExtraScore);
            }
        }

        m_iExtraScore = 0;
        m_scoreTick = 0;
        m_scoreRemain = 0;

        notePress.Stop();

        for (int i = 0; i < m_links.Count; i++)
        {
            m_links[i].Stop();
        }

        m_links.Clear();

        noteRenderer.enabled = false;
        duelRenderer.enabled = false;

        releaseDepth = noteRenderer.sortingOrder;
    }
    
    public override void Play(INote noteData)
    {
        m_noteData = noteData;
        m_state = NoteState.MOVING;
        m_decide = NoteDecision.NONE;
        m_curKey = noteData.key;
        m_moveTo = noteData.key.ToPosition();
        m_touchTime = 0.0f;
        m_curLink = noteData.link;
        notePress.Init();
        notePress.localPosition = startPosition;

        if (noteData.isDuel)
        {
            duelRenderer.sortingOrder = UINote.nextDepth;
            duelRenderer.color = duelStartColor;
            duelRenderer.enabled = true;
        }
        else
        {
            duelRenderer.enabled = false;
        }

        ringRenderer.sortingOrder = UINote.nextDepth;
        noteRenderer.sortingOrder = UINote.nextDepth;
        noteRenderer.color = startColor;

        // A previous miss left the miss sprite on this pooled renderer.
        if (m_bMiss)
        {
            noteRenderer.sprite = noteOption.noteSprites.noteLink;
            m_bMiss = false;
        }

        noteRenderer.enabled = true;

        m_iExtraScore = 0;
        touchID = -100;

        // Each link that has a successor gets one tail, so a chain of N links yields N - 1 tails.
        var link = m_noteData.link;
        while(link.nextLink != null)
        {
            var linkTail = UINote.notePool.GetNote(NoteType.LINKTAIL);
            linkTail.Play(this, link);
            m_links.Add(linkTail as UILinkTail);
            link = link.nextLink;
        }

        if (isReplay == true)
        {
            m_timeAction.Clear();

            // A time of zero or less means the replay has no event of that kind for this note.
            float touchTime = PlayInfo.replayData.TouchTime(m_noteData.id);
            float decideTime = PlayInfo.replayData.DecideTime(m_noteData.id);

            if (touchTime > 0)
            {
                m_timeAction.Add(touchTime, OnReplayTouch);
            }
            if (decideTime > 0)
            {
                m_timeAction.Add(decideTime, OnReplayDecide);
            }

            // The replay ends at the last tail's linkTime. Indexing m_links this way requires at
            // least two links.
            m_timeAction.Add(m_links[m_links.Count - 1].linkTime, OnReplayStop);
        }

        AddKey(noteData.key, this);

        gameObject.SetActive(true);
    }

    private void OnReplayTouch()
    {
        m_bPressed = true;
        m_decide = PlayInfo.replayData.Decision(m_noteData.id);

        notePress.Play();
        UINote.TouchEffect(m_noteData.key, m_noteData.type);
        NotePress(m_noteData.id, m_decide);
    }

    private void OnReplayDecide()
    {
        m_bPressed = false;

        ReplayDecide(m_curKey, m_decide);

        if (m_decide == NoteDecision.MISS)
        {
            SetLinkMiss();
        }

        NotePress(m_noteData.id, NoteDecision.NONE);
    }

    private void OnReplayStop()
    {
        Stop();
    }

    private void Update()
    {
        switch (m_state)
        {
            case NoteState.NONE:
            {
                break;
            }
            case NoteState.MOVING:
            {
                if (currentTime < noteTime)
                {
                    // tick runs from 0 at curLink.playTime minus showTime to 1 at noteTime, and
                    // the head eases along the shared animation curve.
                    float tick = 1 - (noteTime - UINote.currentTime) / duration;
                    notePress.localPosition = Vector3.Lerp(startPosition, m_moveTo, noteOption.animationCurve.Evaluate(tick));
                    noteRenderer.color = Color.Lerp(startColor, Color.white, tick);

                    if (m_noteData.isDuel == true)
                    {
                        var from = duelStartColor;
                        var to = duelColor;
                        // Both ends of the duel flash fade from 40% to full alpha as the head
                        // approaches, and the flash pulses ten times per second of game time.
                        from.a = to.a = Mathf.Lerp(0.4f, 1.0f, tick);
                        duelRenderer.color = Color.Lerp(from, to, Mathf.PingPong(Time.time * 10.0f, 1.0f));
                    }
                }
                else
                {
                    noteRenderer.color = Color.white;
                    notePress.localPosition = m_moveTo;
                    m_state = NoteState.WAITING;

                    if (m_noteData.isDuel == true)
                    {
                        duelRenderer.enabled = false;
                    }

                    // In auto play the head is pressed as soon as it arrives.
                    if (UINote.isAuto == true)
                    {
                        OnTouchDown();
                    }
                }

                break;
            }
            case NoteState.WAITING:
            {
                if (m_curLink != null)
                {
                    if (currentTime < noteTime)
                    {
                        // On the first WAITING frame noteTime has already passed, so the else
                        // branch below runs first and sets m_moveFrom, m_linkTime and the next
                        // target. After that the head moves linearly across each segment.
                        float tick = 1 - (noteTime - UINote.currentTime) / m_linkTime;
                        notePress.localPosition = Vector3.Lerp(m_moveFrom, m_moveTo, tick);

                        if (isReplay == false)
                        {
                            if (m_bPressed == true)
                            {
                                int scoreCount = 0;

                                // Every combo time passed since the last frame is paid. For
                                // example, a frame that skips two combo times adds two ticks in
                                // one AddExtraScore call.
                                while (m_iExtraScore < m_noteData.comboTimes.Count && currentTime >= m_noteData.comboTimes[m_iExtraScore])
                                {
                                    m_scoreRemain -= m_scoreTick;
                                    scoreCount++;
                                    m_iExtraScore++;
                                }

                                if (scoreCount > 0)
                                {
                                    AddExtraScore(m_scoreTick * scoreCount, scoreCount);
                                }
                            }
                            else if (m_decide == NoteDecision.NONE && currentTime > m_noteData.link.playTime + coolTime)
                            {
                                SendDecide(NoteDecision.MISS, m_curKey);

                                if (m_decide == NoteDecision.MISS)
                                {
                                    SetLinkMiss();
                                }
                                else
                                {
                                    SetLinkDecide(m_decide);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (m_curLink.nextLink != null)
                        {
                            notePress.localPosition = m_moveTo;
                            // GetLinkTime is taken from the link just reached, before advancing,
                            // so it times the segment that starts there.
                            m_linkTime = m_curLink.GetLinkTime();
                            m_moveFrom = m_moveTo;
                            m_curLink = m_curLink.nextLink;
                            m_curKey = m_curLink.key;
                            m_moveTo = m_curLink.key.ToPosition();
                        }
                        else
                        {
                            m_curLink = null;
                        }
                    }
                }
                else if (isReplay == false)
                {
                    // After the last link, the note waits for the last tail to be decided, then
                    // releases any hold and stops.
                    if (m_links[m_links.Count - 1].isDecided == true)
                    {
                        if (m_bPressed == true)
                        {
                            OnTouchUp();
                        }

                        Stop();
                    }
                }

                break;
            }
            case NoteState.STOP:
            {
                // The note stays in STOP until the press effect finishes, and only then returns to
                // the pool.
                if (notePress.isPlaying == false)
                {
                    RemoveNote(m_noteData.type, this);
                    Reset();

                    return;
                }

                break;
            }
        }

        // Replay events run after the state logic, and several events can fire in the same frame.
        if (isReplay == true && m_state != NoteState.NONE)
        {
            while (m_timeAction.Count > 0 && currentTime >= m_timeAction.Time)
            {
                m_timeAction.Fire.Invoke();
                m_timeAction.Next();
            }
        }
    }

    public override bool OnTouchDown()
    {
        if (m_bPressed == true)
        {
            return false;
        }

        if (isDecided == true)
        {
            return false;
        }

        // The judgment uses the head's current z and the note's own playTime.
        m_decide = CheckDecide(notePress.localPosition.z, m_noteData.playTime);

        if (m_decide == NoteDecision.NONE)
        {
            return false;
        }

        touchID = UICamera.currentTouchID;

        m_bPressed = true;

        if (m_decide != NoteDecision.MISS)
        {
            notePress.Play();

            m_touchTime = UINote.currentTime;
            m_scoreRemain = GetDecideScore(m_decide);

            if (m_scoreRemain > 0.0f && m_noteData.comboTimes.Count > 0)
            {
                // The score is split evenly across the combo times, so a score of 100 with 4 combo
                // times gives ticks of 25. With no combo times, no hold score is paid.
                m_scoreTick = m_scoreRemain / m_noteData.comboTimes.Count;
            }
            else
            {
                m_scoreTick = 0.0f;
            }

            NotePress(m_noteData.id, m_decide);

            // If the first tail starts on this key, that tail is pressed together with the head.
            if (m_links.Count > 0 && m_links[0].linkKey == m_noteData.key)
            {
                m_links[0].OnTouchDown(true);
            }
        }
        else
        {
            // A MISS at touch down goes straight to release, which settles the note as missed.
            OnTouchUp();
        }

        return true;
    }

    public override bool OnTouchUp()
    {
        if (m_bPressed == false)
        {
            return false;
        }

        m_bPressed = false;
        bool allLinksDecided = true;

        for (int i = 0; i < m_links.Count; i++)
        {
            if (m_links[i].isDecided == false)
            {
                allLinksDecided = false;
                break;
            }
        }

        // If every tail is decided, the head's own decision is sent. An earlier release is sent as
        // MISS.
        if (allLinksDecided == true)
        {
            SendDecide(m_decide, m_curKey);

            Stop();
        }
        else
        {
            SendDecide(NoteDecision.MISS, m_curKey);

            // If m_decide is not MISS after the send, the note stops. Otherwise every tail is
            // marked missed.
            if (m_decide != NoteDecision.MISS)
            {
                Stop();
            }
            else
            {
                SetLinkMiss();
            }
        }

        NotePress(m_noteData.id, NoteDecision.NONE);

        return true;
    }

    public override bool SetMiss()
    {
        // A note that has already missed returns false and changes nothing.
        if (m_decide == NoteDecision.MISS)
        {
            return false;
        }

        SendDecide(NoteDecision.MISS, m_curKey);

        if (m_decide == NoteDecision.MISS)
        {
            SetLinkMiss();
            return true;
        }
        else
        {
            SetLinkDecide(m_decide);
            return true;
        }
    }

    private void SetLinkMiss()
    {
        // A note in NONE has already been reset and has no note data to use.
        if (m_state == NoteState.NONE)
        {
            return;
        }

        m_bPressed = false;
        m_bMiss = true;
        notePress.Stop();
        noteRenderer.sprite = noteOption.noteSprites.noteMiss;
        NotePress(m_noteData.id, NoteDecision.NONE);

        for(int i = 0; i < m_links.Count; i++)
        {
            m_links[i].SetMiss();
        }
    }

    private void SetLinkDecide(NoteDecision decide)
    {
        // The score is based on m_decide, while the tails receive the decide argument.
        m_scoreRemain = UINote.GetDecideScore(m_decide);

        if (m_scoreRemain > 0.0f && m_noteData.comboTimes.Count > 0)
        {
            m_scoreTick = m_scoreRemain / m_noteData.comboTimes.Count;
        }
        else
        {
            m_scoreTick = 0.0f;
        }

        m_bPressed = false;
        
        NotePress(m_noteData.id, NoteDecision.NONE);

        for (int i = 0; i < m_links.Count; i++)
        {
            m_links[i].SetForceDecide(decide);
        }
    }
}
