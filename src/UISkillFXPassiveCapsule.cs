/*
 * Plays a capsule sound on reset and calls Stop after the fixed inspector duration of 1.3 seconds.
 * The `value` passed to OnPlay is ignored.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXPassiveCapsule : UISkillFXBase
{
    public float duration = 1.3f;

    private float m_time;

    public override SecondaryAttribute secondaryAttr {
        get {
            return SecondaryAttribute.PassiveCapsule;
        }
    }

    protected override void OnReset() {
        m_audio.Play();
    }

    protected override void OnPlay(int value) {
        m_time = 0f;
    }

    protected override void OnUpdate() {
        m_time += Time.deltaTime;

        if (m_time >= duration) {
            Stop();
        }
    }
}
