/*
 * Drives a bomb note. It moves from the start position to its key and, partway there, fades from a
 * plain note look into a flashing bomb sprite. A touch that is judged at all counts as MISS and
 * fires the onBomb callback. PlayBomb sets the timings and sorting order and registers the note on
 * its key. Update then steps MOVING to WAITING to STOP. In STOP it hands the note back to the pool
 * and resets it. Stop and Reset unregister the key only while the note is MOVING or WAITING, so
 * the key is removed once per play.
 */
using UnityEngine;

using PriveRen;

public class UIBombNote : UINote
{
    public override NoteType noteType
    {
        get { return NoteType.BOMB; }
    }

    public Transform moveTrans;
    public SpriteRenderer noteRenderer;
    public SpriteRenderer bombRenderer;

    private Vector3 m_moveTo;
    private NoteKeyType m_noteKey;
    private float m_playTime;

    private float m_bombBlendTime;
    private float m_bombChangeTime;
    private bool m_bombChanged;

    private Color m_color;

    private void Awake()
    {
        // The plain-note renderer stays hidden until PlayBomb turns it on.
        noteRenderer.enabled = false;
    }

    public override void Reset()
    {
        // The key is only registered while MOVING or WAITING. STOP has already removed it, and
        // NONE never added it.
        if (m_state != NoteState.STOP && m_state != NoteState.NONE)
        {
            RemoveKey(m_noteKey, this);
        }

        m_state = NoteState.NONE;
        m_decide = NoteDecision.NONE;
        m_touchTime = 0;
        m_noteKey = NoteKeyType.NONE;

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

        RemoveKey(m_noteKey, this);
        m_state = NoteState.STOP;
        noteRenderer.enabled = false;
    }

    public override void PlayBomb(NoteKeyType key, float playTime)
    {
        m_noteKey = key;
        m_playTime = playTime;
        m_state = NoteState.MOVING;
        m_decide = NoteDecision.NONE;
        m_moveTo = m_noteKey.ToPosition();
        m_touchTime = 0.0f;
        m_bombChanged = false;

        m_color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

        moveTrans.localPosition = startPosition;
        bombRenderer.sortingOrder = UINote.nextDepth;
        bombRenderer.enabled = true;
        bombRenderer.color = m_color;

        noteRenderer.sortingOrder = UINote.nextDepth;
        noteRenderer.enabled = true;
        noteRenderer.color = startColor;

        AddKey(m_noteKey, this);

        float showTimeRatio = UINote.showTime / SpeedMode.SPEED_05.ToFloat();
        // Mathf.Lerp clamps the ratio to 0 through 1. For example, with showTime 2 and a ratio of
        // 0.5 the factor is 0.55, so the bomb look takes over 1.1 before playTime.
        m_bombChangeTime = m_playTime - UINote.showTime * Mathf.Lerp(0.8f, 0.3f, showTimeRatio);
        // The bomb sprite fades in over the 0.2 before the change time.
        m_bombBlendTime = m_bombChangeTime - 0.2f;

        gameObject.SetActive(true);
    }
    
    private void Update()
    {
        switch (m_state)
        {
            case NoteState.NONE:
                break;

            case NoteState.MOVING:
            {
                float moveTime = m_playTime - UINote.noteSync;

                if (UINote.currentTime < moveTime)
                {
                    // tick goes from 0 at playTime minus showTime to 1 at moveTime. For example,
                    // with playTime 10, showTime 2 and noteSync 0.1, tick is 0 at 8 and 1 at 9.9.
                    float tick = 1 - (moveTime - UINote.currentTime) / (UINote.showTime - UINote.noteSync);
                    moveTrans.localPosition = Vector3.Lerp(startPosition, m_moveTo, UINote.animationCurve.Evaluate(tick));

                    if (m_bombChanged == true)
                    {
                        // After the change, only the bomb renderer shows, and it swings between
                        // white and red five times per second of game time.
                        bombRenderer.color = Color.Lerp(Color.white, Color.red, Mathf.PingPong(Time.time * 5.0f, 1.0f));
                    }
                    else
                    {
                        noteRenderer.color = Color.Lerp(startColor, Color.white, tick);

                        if (UINote.currentTime >= m_bombBlendTime && UINote.currentTime < m_bombChangeTime)
                        {
                            // Alpha rises linearly from 0 at the blend time to 1 at the change
                            // time, so halfway through the 0.2 window it is 0.5.
                            m_color.a = (UINote.currentTime - m_bombBlendTime) / (m_bombChangeTime - m_bombBlendTime);
                            bombRenderer.color = m_color;
                        }
                        else if (UINote.currentTime >= m_bombChangeTime)
                        {
                            noteRenderer.enabled = false;
                            m_bombChanged = true;
                        }
                    }
                }
                else
                {
                    moveTrans.localPosition = m_moveTo;
                    bombRenderer.color = Color.white;
                    m_state = NoteState.WAITING;
                }

                break;
            }
            case NoteState.WAITING:
            {
                float waitTime = m_playTime - UINote.noteSync;

                // The waiting phase lasts goodTime past arrival, and the note renderer's alpha
                // falls from 1 at arrival to 0 at the end.
                if (UINote.currentTime < waitTime + goodTime)
                {
                    Color col = Color.white;
                    col.a = Mathf.Lerp(0.0f, 1.0f, ((waitTime + goodTime) - UINote.currentTime) / UINote.goodTime);
                    noteRenderer.color = col;
                }
                else
                {
                    Stop();
                }

                break;
            }
            case NoteState.STOP:
            {
                // The note reaches STOP through Stop, and on the next frame it is returned to the
                // pool and then reset, which deactivates it.
                RemoveNote(NoteType.BOMB, this);
                Reset();

                break;
            }
        }
    }

    public override bool OnTouchDown()
    {
        if (isDecided == true)
        {
            return false;
        }

        // NONE means the touch is outside the judging window, so the touch is not consumed and the
        // note stays live.
        m_decide = CheckDecide(moveTrans.localPosition.z, m_playTime);

        if (m_decide == NoteDecision.NONE)
        {
            return false;
        }

        m_touchTime = UINote.currentTime;
        // Whatever grade CheckDecide gave, a bomb touch is recorded as MISS.
        m_decide = NoteDecision.MISS;
        
        if(UINote.onBomb != null)
        {
            UINote.onBomb();
        }

        Stop();

        return true;
    }
}
