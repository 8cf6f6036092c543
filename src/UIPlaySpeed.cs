/*
 * Shows the note scroll speed and the current music BPM, and lets the player change the speed by
 * swiping vertically over this object's collider. A press records the touch start, and the release
 * compares the vertical travel against dragDistance. A long enough swipe steps m_speedMode by one
 * within Min..Max and starts an animation that Update runs for duration seconds before disabling
 * itself. At the end of a successful step the two SpeedText slots swap roles and the note manager
 * receives the new speed. OnStop writes the speed back to the game options unless the mission has
 * a speed condition.
 */
using PriveRen;
using UnityEngine;

public class UIPlaySpeed : MonoBehaviour
{
    public TextMesh speedText;
    public TextMesh musicBPM;
    /// <summary>
    /// Two text slots that trade places after each successful change: curSpeed shows the active
    /// value, while nextSpeed stays hidden except when it slides in with the new value.
    /// </summary>
    public SpeedText curSpeed;
    public SpeedText nextSpeed;

    /// <summary>
    /// textColor is the resting colour and pushColor is shown while a touch is held; Update fades
    /// from pushColor back to textColor over duration.
    /// </summary>
    public Color textColor = Color.white;
    public Color pushColor = Color.white;

    /// <summary>
    /// Local positions for the slide. Moving up sends the current text from moveUp.from to
    /// moveUp.to while the next text arrives from moveDown.to to moveDown.from; moving down mirrors
    /// this.
    /// </summary>
    public MoveInfo moveUp;
    public MoveInfo moveDown;

    public float duration = 0.2f;
    /// <summary>
    /// Minimum vertical travel between press and release, in the touch's position units, before a
    /// swipe counts as a speed change.
    /// </summary>
    public float dragDistance = 10f;

    public GameObject speedObject;
    public GameObject lockObject;

    public AudioClip changeSound;
    public AudioClip cannotSound;

    private SpeedMode m_speedMode;
    private State m_state;
    /// <summary>
    /// The touch position at press time; m_bDrag is true from the press until its release is
    /// handled.
    /// </summary>
    private Vector2 m_vDrag = Vector2.zero;
    private bool m_bDrag;
    /// <summary>
    /// Seconds elapsed in the current animation; OnDragOut resets it to zero when a new animation
    /// starts.
    /// </summary>
    private float m_curTime;

    private bool m_bLockSpeed;
    /// <summary>
    /// The setter swaps the visible speed and lock objects and disables the collider, so presses
    /// stop arriving while the speed is locked.
    /// </summary>
    public bool isLockSpeed
    {
        get
        {
            return m_bLockSpeed;
        }
        set
        {
            m_bLockSpeed = value;
            speedObject.SetActive(!value);
            lockObject.SetActive(value);
            m_collider.enabled = !value;
        }
    }

    private Collider m_collider;

    private void Awake()
    {
        m_collider = GetComponent<Collider>();
        // The incoming slot is hidden until a change begins.
        nextSpeed.enabled = false;
    }

    private void Start()
    {
        UINoteManager.onInit += OnInit;
        UINoteManager.onStop += OnStop;
        UINoteManager.onChangeTrack += OnChangeTrack;

        // The initial speed comes from the mission when the mission supplies one, and from the
        // saved option otherwise.
        if (PlayInfo.gameMode == GameMode.MISSION)
        {
            SpeedMode targetSpeed;
            if (PlayInfo.mission.GetSpeedMode(out targetSpeed))
            {
                m_speedMode = targetSpeed;
                curSpeed.text = m_speedMode.ToText();
            }
            else
            {
                m_speedMode = Me.gameOption.speed;
                curSpeed.text = m_speedMode.ToText();
            }
        }
        else
        {
            m_speedMode = Me.gameOption.speed;
            curSpeed.text = m_speedMode.ToText();
        }

        // The BPM label is only written when both the music and its notes are present; otherwise
        // it keeps its previous text.
        if (PlayInfo.curMusic.music != null &&
            PlayInfo.curMusic.note != null)
        {
            musicBPM.text = string.Format("BPM {0}", PlayInfo.curMusic.music.bpm);
        }
    }

    private void OnDestroy()
    {
        UINoteManager.onInit -= OnInit;
        UINoteManager.onStop -= OnStop;
        UINoteManager.onChangeTrack -= OnChangeTrack;
    }

    /// <summary>
    /// Runs only while this component is enabled: OnDragOut enables it, and it disables itself once
    /// an animation finishes, or at once when the state is None.
    /// </summary>
    private void Update()
    {
        m_curTime += Time.deltaTime;

        if (m_curTime < duration)
        {
            // Example with duration 0.2: after 0.05 s, ratio is 0.25, so the colour is a quarter
            // of the way to textColor, the outgoing text has alpha 0.75 and the incoming text has
            // alpha 0.25.
            float ratio = m_curTime / duration;

            Color c = Color.Lerp(pushColor, textColor, ratio);
            musicBPM.color = c;
            speedText.color = c;

            switch (m_state)
            {
                case State.None:
                    enabled = false;
                    break;
                case State.MoveUP:
                    curSpeed.transform.localPosition = Vector3.Lerp(moveUp.from, moveUp.to, ratio);
                    nextSpeed.transform.localPosition = Vector3.Lerp(moveDown.to, moveDown.from, ratio);
                    curSpeed.alpha = 1 - ratio;
                    nextSpeed.alpha = ratio;
                    break;
                case State.MoveDown:
                    curSpeed.transform.localPosition = Vector3.Lerp(moveDown.from, moveDown.to, ratio);
                    nextSpeed.transform.localPosition = Vector3.Lerp(moveUp.to, moveUp.from, ratio);
                    curSpeed.alpha = 1 - ratio;
                    nextSpeed.alpha = ratio;
                    break;
                case State.CantMove:
                    // Time advances twice per frame here, so the shake lasts about half of
                    // duration. Meanwhile the current text jumps to a random point within radius
                    // 10 of its origin.
                    m_curTime += Time.deltaTime;
                    curSpeed.transform.localPosition = UnityEngine.Random.insideUnitSphere * 10f;
                    break;
            }
        }
        else
        {
            // Once time is up, the final positions are snapped: the shaken text returns to the
            // origin, or the incoming text settles fully visible.
            if (m_state == State.CantMove)
            {
                curSpeed.transform.localPosition = Vector3.zero;
            }
            else
            {
                nextSpeed.transform.localPosition = Vector3.zero;
                nextSpeed.alpha = 1f;
            }

            // m_speedMode was already changed in OnDragOut, but the note manager only learns of it
            // here, after the slide. Swapping the slots makes the text showing the new value the
            // current one and hides the old one for reuse.
            if (m_state == State.MoveDown || m_state == State.MoveUP)
            {
                SpeedText tmp = curSpeed;
                curSpeed = nextSpeed;
                nextSpeed = tmp;
                nextSpeed.enabled = false;

                NGUITools.PlaySound(changeSound);
                UIPlaySceneManager.instance.noteManager.OnChangeSpeed(m_speedMode);
            }

            Color c = textColor;
            musicBPM.color = c;
            speedText.color = c;
            m_state = State.None;
            enabled = false;
        }
    }

    /// <summary>
    /// Decides the effective speed and whether swiping is allowed for each play session. Replays
    /// and missions that supply a speed disable the collider; a mission without its own speed
    /// leaves the collider as it was.
    /// </summary>
    private void OnInit()
    {
        SpeedMode setting = Me.gameOption.speed;

        if (PlayInfo.gameMode == GameMode.REPLAY)
        {
            m_collider.enabled = false;
        }
        else if (PlayInfo.gameMode == GameMode.MISSION)
        {
            SpeedMode targetSpeed;
            if (PlayInfo.mission.GetSpeedMode(out targetSpeed))
            {
                setting = targetSpeed;
                m_collider.enabled = false;
            }
        }
        else
        {
            m_collider.enabled = true;
        }

        // The text is only rewritten when the speed changed, but visibility and alpha are always
        // restored so a half-finished slide doesn't leave a faded or doubled display.
        if (m_speedMode != setting)
        {
            m_speedMode = setting;
            curSpeed.text = m_speedMode.ToText();
        }
        curSpeed.enabled = true;
        curSpeed.alpha = 1f;
        nextSpeed.enabled = false;
    }

    private void OnStop()
    {
        // When the mission has a speed condition, the speed shown may be imposed by the mission,
        // so it is not stored as the player's option.
        bool missionSpeed = (PlayInfo.mission != null && PlayInfo.mission.HasCondition(Mission.Condition.Speed));
        if (!missionSpeed)
        {
            // The changed option is stored by assigning it back to Me.gameOption, and only when it
            // differs from the current option.
            GameOption option = Me.gameOption;
            if (option.speed != m_speedMode)
            {
                option.speed = m_speedMode;
                Me.gameOption = option;
            }
        }
    }

    private void OnChangeTrack()
    {
        if (PlayInfo.curMusic.music != null &&
            PlayInfo.curMusic.note != null)
        {
            musicBPM.text = string.Format("BPM {0}", PlayInfo.curMusic.music.bpm);
        }
    }

    /// <summary>
    /// A press starts tracking a swipe and the release evaluates it; the speedLock option blocks
    /// both.
    /// </summary>
    private void OnPress(bool pressed)
    {
        if (Me.gameOption.speedLock)
        {
            return;
        }

        if (pressed)
        {
            OnDragOver();
        }
        else
        {
            OnDragOut();
        }
    }

    private void OnDragOver()
    {
        if (Me.gameOption.speedLock)
        {
            return;
        }

        // The m_bDrag guard keeps a repeated press from moving the recorded start position.
        if (!m_bDrag && UICamera.currentTouch != null)
        {
            m_bDrag = true;
            m_vDrag = UICamera.currentTouch.pos;
            Color c = pushColor;
            musicBPM.color = c;
            speedText.color = c;
        }
    }

    private void OnDragOut()
    {
        if (Me.gameOption.speedLock)
        {
            return;
        }

        if (m_bDrag && UICamera.currentTouch != null)
        {
            // Example with dragDistance 10: a press at y=100 and a release at y=115 give vec.y=15,
            // so the speed goes up one step. A release at y=95 gives |−5|<10, so nothing changes.
            Vector2 vec = UICamera.currentTouch.pos - m_vDrag;
            m_bDrag = false;

            if (Mathf.Abs(vec.y) < dragDistance)
            {
                // The colour is reset here only when no animation is running; otherwise Update
                // finishes the fade itself.
                if (m_state == State.None)
                {
                    Color c = textColor;
                    musicBPM.color = c;
                    speedText.color = c;
                }
                return;
            }

            if (vec.y > 0f)
            {
                // Stepping relies on the SpeedMode values being consecutive between Min and Max.
                if (m_speedMode < SpeedMode.Max)
                {
                    m_speedMode += 1;
                    m_state = State.MoveUP;
                    nextSpeed.enabled = true;
                    nextSpeed.text = m_speedMode.ToText();
                }
                else
                {
                    // At the limit the speed stays the same: the text shakes and a refusal sound
                    // plays.
                    m_state = State.CantMove;
                    NGUITools.PlaySound(cannotSound);
                }
            }
            else
            {
                if (m_speedMode > PriveRen.SpeedMode.Min)
                {
                    m_speedMode -= 1;
                    m_state = State.MoveDown;
                    nextSpeed.enabled = true;
                    nextSpeed.text = m_speedMode.ToText();
                }
                else
                {
                    m_state = State.CantMove;
                    NGUITools.PlaySound(cannotSound);
                }
            }

            // Restarts the clock and wakes Update, so a new swipe during a running animation
            // begins again from time zero with the new state.
            if (m_state != State.None)
            {
                m_curTime = 0f;
                enabled = true;
            }
        }
    }

    /// <summary>
    /// The animation Update is running: a slide up, a slide down, a shake at a limit, or nothing.
    /// </summary>
    private enum State
    {
        None,
        MoveUP,
        MoveDown,
        CantMove
    }

    [System.Serializable]
    public class MoveInfo
    {
        public Vector3 from = Vector3.zero;
        public Vector3 to = Vector3.zero;
    }

    /// <summary>
    /// Wraps one speed label's transform, renderer and text so the animation can move it, fade it
    /// and hide it.
    /// </summary>
    [System.Serializable]
    public class SpeedText
    {
        public Transform transform;
        public MeshRenderer renderer;
        public TextMesh textMesh;

        private Color m_color = Color.white;

        public string text
        {
            set
            {
                textMesh.text = value;
            }
        }

        public float alpha
        {
            set
            {
                // Only the alpha of the private colour changes, so the text's RGB is always white
                // whatever colour the TextMesh had before.
                m_color.a = value;
                textMesh.color = m_color;
            }
        }

        public bool enabled
        {
            set
            {
                // Hides only the renderer; the position and text can still be updated while
                // hidden.
                renderer.enabled = value;
            }
        }
    }
}
