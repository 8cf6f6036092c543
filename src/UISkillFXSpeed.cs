/*
 * Makes note speed swing for a stone's duration. Enter eases the show time from the current
 * speed's value to SPEED_05's. Play then repeatedly sweeps it between SPEED_05's value and the
 * target mode's value along aniCurve, one cycle every `duration` seconds. The speed stays locked
 * under the "Speed" key until OnStop restores the manager's own speedMode show time and releases
 * the lock.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXSpeed : UISkillFXBase
{
    private enum State
    {
        None = 0,
        Enter,
        Play,
    }

    public AnimationCurve aniCurve;
    public float duration = 3f;
    public float changeRate = 0.5f;

    private State m_state;
    private bool m_playing;
    private float m_time;
    private float m_duration;
    private float m_changeTime;
    private float m_min;
    private float m_max;
    private float m_cur;
    private UINoteManager m_noteManager;

    public override PrimaryAttribute primaryAttr {
        get {
            return PrimaryAttribute.Speed;
        }
    }

    protected override void OnInit() {
        m_noteManager = UIPlaySceneManager.instance.noteManager;
    }

    protected override void OnReset() {
        m_audio.Play();
    }

    protected override void OnPlay(Stone stone, int value) {
        m_state = State.Enter;
        m_playing = true;
        m_time = 0f;
        m_duration = stone.duration;

        SpeedMode speedMode = SpeedMode.SPEED_50;
        // An undefined `value` falls back to SPEED_50 as the upper end of the swing.
        if (System.Enum.IsDefined(typeof(SpeedMode), value)) {
            speedMode = (SpeedMode)value;
        }

        m_min = SpeedMode.SPEED_05.ToFloat();
        m_max = speedMode.ToFloat();
        m_cur = m_noteManager.speedMode.ToFloat();
        // The ease-in time grows with the current mode's enum position. Position 4 with a
        // changeRate of 0.5 gives 1.5 seconds. At position 1 or below, the time is 0 or less and
        // Enter ends on the first frame.
        m_changeTime = changeRate * ((int)m_noteManager.speedMode-1);
        m_noteManager.SetSpeedLock("Speed", true);
    }

    protected override void OnStop() {
        if (m_playing) {
            m_playing = false;
            m_noteManager.OnChangeShowTime(m_noteManager.speedMode.ToFloat());
            m_noteManager.SetSpeedLock("Speed", false);
        }
    }

    protected override void OnUpdate() {
        m_time += Time.deltaTime;

        switch (m_state)
        {
            case State.Enter:
                if (m_time < m_changeTime) {
                    float showTime = Mathf.Lerp(m_cur, m_min, m_time / m_changeTime);
                    m_noteManager.OnChangeShowTime(showTime, true);
                } else {
                    m_state = State.Play;
                    // Reused as the phase timer for the Play cycles.
                    m_changeTime = 0f;
                }
                break;
            case State.Play:
                // m_duration counts from the start of Enter, so the ease-in takes time from the
                // swinging phase.
                if (m_time < m_duration) {
                    m_changeTime += Time.deltaTime;
                    // Wraps the phase so the curve restarts every `duration` seconds. For example,
                    // 3.1 seconds into the cycle becomes 0.1.
                    if (m_changeTime > duration) {
                        m_changeTime -= duration;
                    }

                    m_cur = Mathf.Lerp(m_min, m_max, aniCurve.Evaluate(m_changeTime / duration));
                    m_noteManager.OnChangeShowTime(m_cur, true);
                } else {
                    Stop();
                }
                break;
        }
    }
}
