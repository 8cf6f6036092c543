/*
 * Slows note movement for one stone's duration: OnPlay moves the note manager's current SpeedMode
 * down by `value` enum steps, floored at SPEED_05, locks speed under the "Slow" key and applies
 * that mode's show time. OnUpdate counts time until stone.duration, then calls Stop. OnStop
 * unlocks the key and reapplies the show time of the manager's unchanged speedMode.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXSlow : UISkillFXBase
{
    public override SecondaryAttribute secondaryAttr {
        get {
            return SecondaryAttribute.Slow;
        }
    }

    protected override void OnInit()
    {
        m_noteManager = UIPlaySceneManager.instance.noteManager;
    }

    protected override void OnPlay(Stone stone, int value) {
        m_time = 0f;
        m_duration = stone.duration;
        m_playing = true;

        m_speedValue = value;
        SpeedMode speedMode = m_noteManager.speedMode;
        // Moves down by enum position. For example, `value` 2 moves the mode two entries down. Any
        // result at or below SPEED_05 becomes SPEED_05.
        if ((int)speedMode - m_speedValue > (int)SpeedMode.SPEED_05) {
            speedMode = (SpeedMode)((int)speedMode - m_speedValue);
        } else {
            speedMode = SpeedMode.SPEED_05;
        }

        // The lock key must match the one released in OnStop.
        m_noteManager.SetSpeedLock("Slow", true);
        m_noteManager.OnChangeShowTime(speedMode.ToFloat());
    }

    protected override void OnStop() {
        // Guards against unlocking and restoring twice if Stop is reached more than once.
        if (m_playing) {
            m_noteManager.SetSpeedLock("Slow", false);
            m_noteManager.OnChangeShowTime(m_noteManager.speedMode.ToFloat());
            m_playing = false;
        }
    }

    protected override void OnUpdate() {
        m_time += Time.deltaTime;

        if (m_time >= m_duration) {
            Stop();
        }
    }

    private UINoteManager m_noteManager;
    private float m_time;
    private float m_duration;
    private int m_speedValue;
    private bool m_playing;
}
