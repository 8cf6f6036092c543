/*
 * Speeds up note movement for one stone's duration: OnPlay moves the note manager's current
 * SpeedMode up by `value` enum steps, capped at SPEED_85, locks speed under the "Fast" key and
 * applies that mode's show time. OnUpdate counts time until stone.duration, then calls Stop.
 * OnStop unlocks the key and reapplies the show time of the manager's own speedMode, which this
 * effect never changes.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXFast : UISkillFXBase
{
    public override SecondaryAttribute secondaryAttr {
        get {
            return SecondaryAttribute.Fast;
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
        // Moves up by enum position, not by speed. For example, `value` 2 moves the mode two
        // entries up. Any sum at or above SPEED_85 becomes SPEED_85.
        if ((int)speedMode + m_speedValue < (int)SpeedMode.SPEED_85) {
            speedMode = (SpeedMode)((int)speedMode + m_speedValue);
        } else {
            speedMode = SpeedMode.SPEED_85;
        }

        // The lock key must match the one released in OnStop.
        m_noteManager.SetSpeedLock("Fast", true);
        m_noteManager.OnChangeShowTime(speedMode.ToFloat());
    }

    protected override void OnStop() {
        // Guards against unlocking and restoring twice if Stop is reached more than once.
        if (m_playing) {
            m_noteManager.SetSpeedLock("Fast", false);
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
