/*
 * Runs a barrier effect for `value` seconds and calls Stop when that time is up. This effect uses
 * the OnPlay overload that takes no stone. For example, a value of 5 keeps it for 5 seconds.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXPassiveBarrier : UISkillFXBase
{
    public override SecondaryAttribute secondaryAttr {
        get {
            return SecondaryAttribute.PassiveBarrier;
        }
    }

    protected override void OnPlay(int value) {
        m_time = 0f;
        m_duration = value;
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
