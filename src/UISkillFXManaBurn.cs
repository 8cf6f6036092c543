/*
 * Applies mana burn as a fraction of `value` and lasts for a fixed inspector duration rather than
 * the stone's. For example, a value of 40 burns 0.4.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXManaBurn : UISkillFXBase
{
    public float duration = 3f;

    private float m_time;

    public override SecondaryAttribute secondaryAttr {
        get {
            return SecondaryAttribute.ManaBurn;
        }
    }

    protected override void OnPlay(Stone stone, int value) {
        m_time = 0f;
        playScore.SetManaBurn(value * 0.01f);
    }

    protected override void OnUpdate() {
        m_time += Time.deltaTime;

        // Uses a strict greater-than, so Stop comes on the first frame after `duration` has been
        // exceeded.
        if (m_time > duration) {
            Stop();
        }
    }
}
