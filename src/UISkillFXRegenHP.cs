/*
 * Runs for a stone's duration, counting elapsed time and calling Stop when it reaches that
 * duration.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXRegenHP : UISkillFXBase
{
    public override SecondaryAttribute secondaryAttr {
        get {
            return SecondaryAttribute.RegenerationHP;
        }
    }

    protected override void OnPlay(Stone stone, int value) {
        m_time = 0f;
        m_duration = stone.duration;
    }

    protected override void OnUpdate() {
        m_time += Time.deltaTime;

        if (m_time >= m_duration) {
            Stop();
        }
    }

    private float m_time;
    private float m_duration;
}
