/*
 * Runs one pooled tap note through its life: Play sets it up and moves it to MOVING. Update glides
 * it along the curve to its key position, then WAITING fades it out over the bad window and judges
 * a MISS if untouched. STOP waits for the hit particles before RemoveNote and Reset return it to
 * NONE and hide it. Plain notes are judged on touch down. Directional notes hold the judgement
 * until a swipe, and a swipe in the wrong direction or a release without a swipe turns it into a
 * MISS. In replay mode, recorded touch and decision times are fired from a TimeAction queue
 * instead of live input.
 */
using UnityEngine;
using PriveRen;

public class UIShortNote : UINote 
{
    private enum SpriteType
    {
        None,
        Short,
        Dir
    };

    public Transform moveTrans;
    public SpriteRenderer backRenderer;
    public SpriteRenderer noteRenderer;
    public SpriteRenderer duelRenderer;
    public ParticleSystem noteParticle;
    /// <summary>
    /// Identifies this class to the manager as the SHORT note type.
    /// </summary>
    public override NoteType noteType { get { return NoteType.SHORT; } }

    void Awake()
    {
        noteParticle.GetComponent<Renderer>().sortingLayerName = "ScreenParticle";
        noteRenderer.enabled = false;
        duelRenderer.enabled = false;
    }

    /// <summary>
    /// Remembers the sprite currently assigned across pool reuse, so Play swaps the sprite only
    /// when the note kind changes.
    /// </summary>
    SpriteType m_type;
    public override void Reset()
    {
        if (m_type == SpriteType.Dir)
        {
            // Only directional notes rotate moveTrans, so only they need the rotation cleared.
            moveTrans.localRotation = Quaternion.identity;
        }

        m_state = NoteState.NONE;
        m_decide = NoteDecision.NONE;
        m_noteData = null;
        m_touchTime = 0;

        if (gameObject.activeSelf)
            gameObject.SetActive(false);
    }

    public override void Stop()
    {
        // Guards against running twice, which would remove the key again and release a depth
        // twice.
        if (m_state == NoteState.STOP || m_state == NoteState.NONE) return;

        RemoveKey(m_noteData.key, this);
        m_state = NoteState.STOP;

        m_bPressed = false;
        noteRenderer.enabled = false;
        duelRenderer.enabled = false;
        backRenderer.enabled = false;

        // Releases the lowest depth this note took: for duel notes that is the note sprite,
        // otherwise the back sprite, which was assigned after it.
        releaseDepth = m_noteData.isDuel ? noteRenderer.sortingOrder : backRenderer.sortingOrder;
    }
    
    public override void Play(INote noteData)
    {
        m_noteData = noteData;

        m_state = NoteState.MOVING;
        m_decide = NoteDecision.NONE;
        m_bPressed = false;
        // The target position depends only on the key; the judgement later reads this transform's
        // z as the distance left.
        m_moveTo = m_noteData.key.ToPosition();
        m_touchTime = 0;

        moveTrans.localPosition = startPosition;

        if (m_noteData.isDuel)
        {
            // Depth call order stacks the sprites: the duel sprite takes a depth before the note
            // sprite and so draws above it; the back sprite takes a depth after it and draws
            // beneath.
            duelRenderer.sortingOrder = nextDepth;
            duelRenderer.color = duelStartColor;
            duelRenderer.enabled = true;
        }
        
        if (m_noteData.dir != NoteDirectionMode.NONE)
        {
            if(m_type != SpriteType.Dir)
            {
                m_type = SpriteType.Dir;
                noteRenderer.sprite =  noteOption.noteSprites.noteDir;
            }
            
            moveTrans.localRotation = noteData.dir.ToRotate();
        }
        else
        {
            if (m_type != SpriteType.Short)
            {
                m_type = SpriteType.Short;
                noteRenderer.sprite = noteOption.noteSprites.noteShort;
            }
        }

        noteRenderer.sortingOrder = nextDepth;
        noteRenderer.enabled = true;
        noteRenderer.color = startColor;

        if (!m_noteData.isDuel)
        {
            backRenderer.sortingOrder = nextDepth;
            backRenderer.enabled = true;
            backRenderer.color = Color.black;
            m_backColor = Color.black;
        }

        // Replay schedule: the recorded touch effect, then either the recorded decision or, with
        // no decision recorded, a plain stop once the bad window has passed.
        if (isReplay)
        {
            m_timeAction.Clear();
            float touchTime = PlayInfo.replayData.TouchTime(m_noteData.id);
            float decideTime = PlayInfo.replayData.DecideTime(m_noteData.id);

            if(touchTime > 0)
            {
                m_timeAction.Add(touchTime, OnReplayTouch);
            }
            if(decideTime > 0)
            {
                m_timeAction.Add(decideTime, OnReplayDecide);
            }
            else
            {
                m_timeAction.Add(m_noteData.playTime + badTime, OnReplayStop);
            }
        }

        AddKey(m_noteData.key, this);

        gameObject.SetActive(true);
    }

    private void OnReplayTouch()
    {
        TouchEffect(m_noteData.key, m_noteData.type);
        noteParticle.Emit(20);
    }

    private void OnReplayDecide()
    {
        m_decide = PlayInfo.replayData.Decision(m_noteData.id);
        m_decide = ReplayDecide(m_noteData.key, m_decide);
        Stop();
    }

    private void OnReplayStop()
    {
        Stop();
    }

    void Update() 
    {
        switch (m_state)
        {
            case NoteState.NONE:
                return;
            case NoteState.MOVING:
                float playTime = m_noteData.playTime - noteSync;
                if (currentTime < playTime)
                {
                    // Progress toward arrival, reaching 1 at playTime. Example: showTime 2,
                    // noteSync 0, playTime 10 and currentTime 9 give lerp = 1 - 1/2 = 0.5.
                    float lerp = 1f - (playTime - currentTime) / (showTime - noteSync);
                    moveTrans.localPosition = Vector3.Lerp(startPosition, m_moveTo, animationCurve.Evaluate(lerp));
                    noteRenderer.color = Color.Lerp(startColor, Color.white, lerp);

                    if (m_noteData.isDuel)
                    {
                        Color from = duelStartColor;
                        Color to = duelColor;
                        from.a = to.a = Mathf.Lerp(0.4f, 1f, lerp);
                        // Fades the duel tint in from 0.4 to full alpha while it blinks between
                        // its two colours ten times a second.
                        duelRenderer.color = Color.Lerp(from, to, Mathf.PingPong(Time.time * 10, 1f));
                    }
                    else
                    {
                        m_backColor.a = 1f - lerp;
                        backRenderer.color = m_backColor;
                    }
                }
                else
                {
                    moveTrans.localPosition = m_moveTo;
                    noteRenderer.color = Color.white;
                    m_state = NoteState.WAITING;

                    if (m_noteData.isDuel)
                    {
                        duelRenderer.enabled = false;
                    }
                    else
                    {
                        backRenderer.enabled = false;
                    }

                    // Auto play judges the note the moment it arrives.
                    if (isAuto)
                    {
                        OnTouchDown();
                    }
                }
                break;
            case NoteState.WAITING:
                playTime = m_noteData.playTime - noteSync;
                if (currentTime < playTime + badTime)
                {
                    Color tempColor = Color.white;
                    // Alpha goes from 1 at arrival to 0 at the end of the bad window. Example:
                    // badTime 0.2 and 0.05s after arrival give (0.2 - 0.05) / 0.2 = 0.75.
                    tempColor.a = Mathf.Lerp(0f, 1f, (playTime + badTime - currentTime) / badTime);
                    noteRenderer.color = tempColor;
                }
                else
                {
                    // In replay, the scheduled OnReplayStop or OnReplayDecide handles the timeout
                    // instead.
                    if (!isDecided && !isReplay)
                    {
                        SendDecide(NoteDecision.MISS);
                        Stop();
                    }
                }
                break;
            case NoteState.STOP:
                if (!noteParticle.isPlaying)
                {
                    // The note is returned to the pool only after the hit particles finish, so
                    // they are not cut off.
                    RemoveNote(m_noteData.type, this);
                    Reset();
                    return;
                }
                break;
        }

        if (isReplay && m_state != NoteState.NONE)
        {
            // Fires every scheduled replay action whose time has passed, so several can fire in
            // one frame.
            while (m_timeAction.Count > 0 && (currentTime >= m_timeAction.Time))
            {
                m_timeAction.Fire();
                m_timeAction.Next();
            }
        }
    }

    bool m_bPressed = false;
    Vector2 m_touchPos;
    Vector3 m_moveTo;

    TimeAction m_timeAction = new TimeAction(2);
    Color m_backColor;

    public override bool OnTouchDown()
    {
        if (m_bPressed) return false;

        if (isDecided) return false;

        // Judged on the remaining z distance before playTime, and on lateness after it.
        m_decide = CheckDecide(moveTrans.localPosition.z, m_noteData.playTime);

        // NONE means the touch is outside every window; returning false leaves the touch for other
        // notes.
        if (m_decide == NoteDecision.NONE)
        {
            return false;
        }

        m_touchTime = currentTime;
        noteParticle.Emit(20);

        // Directional notes only store the judgement and the touch start; the swipe handlers
        // decide later. Auto play skips the swipe.
        if (m_noteData.dir != NoteDirectionMode.NONE && !isAuto)
        {
            m_bPressed = true;
            if(UICamera.currentTouch != null)
                m_touchPos = UICamera.currentTouch.pos;
        }
        else
        {
            SendDecide(m_decide);
            Stop();
        }

        return true;
    }

    public override bool OnTouchOut()
    {
        if (!m_bPressed) return false;

        if (m_noteData.dir == NoteDirectionMode.NONE) return false;

        if (UICamera.currentTouch != null)
        {
            // The direction is taken from the whole drag since touch down; without a current
            // touch, the note stays pressed.
            Vector2 delta = UICamera.currentTouch.pos - m_touchPos;

            if (CheckDirMiss(delta))
            {
                SendDecide(NoteDecision.MISS);
            }
            else
            {
                SendDecide(m_decide);
            }

            Stop();
            return true;
        }

        return false;
    }

    public override bool OnTouchUp()
    {
        if (!m_bPressed) return false;

        // Releasing before any swipe counts as a miss for a directional note.
        SendDecide(NoteDecision.MISS);
        Stop();

        return true;
    }

    public override bool OnTouchMove(Vector2 delta)
    {
        if (!m_bPressed) return false;

        if (m_noteData.dir == NoteDirectionMode.NONE) return false;

        if (CheckDirMiss(delta))
        {
            SendDecide(NoteDecision.MISS);
        }
        else
        {
            SendDecide(m_decide);
        }
        Stop();
        return true;
    }

    /// <summary>
    /// Returns true when the drag does not go strictly in the required direction; a zero component
    /// counts as a miss, and diagonals need both components right. Example: TOPRIGHT with delta (3,
    /// -1) misses because y is not positive. Any other direction value never misses.
    /// </summary>
    private bool CheckDirMiss(Vector2 delta)
    {
        switch (m_noteData.dir)
        {
            case NoteDirectionMode.TOP:
                if (delta.y <= 0) return true;
                break;
            case NoteDirectionMode.TOPRIGHT:
                if (delta.y <= 0 || delta.x <= 0) return true;
                break;
            case NoteDirectionMode.RIGHT:
                if (delta.x <= 0) return true;
                break;
            case NoteDirectionMode.BOTTOMRIGHT:
                if (delta.x <= 0 || delta.y >= 0) return true;
                break;
            case NoteDirectionMode.BOTTOM:
                if (delta.y >= 0) return true;
                break;
            case NoteDirectionMode.BOTTOMLEFT:
                if (delta.y >= 0 || delta.x >= 0) return true;
                break;
            case NoteDirectionMode.LEFT:
                if (delta.x >= 0) return true;
                break;
            case NoteDirectionMode.TOPLEFT:
                if (delta.x >= 0 || delta.y <= 0) return true;
                break;
        }
        return false;
    }
}
