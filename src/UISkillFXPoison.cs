/*
 * Deals a stone's damage as poison in fixed-interval ticks over its duration. OnPlay sizes each
 * tick, and OnUpdate applies ticks until the duration ends.
 */
using PriveRen;

public class UISkillFXPoison : UISkillFXBase
{
    public float damageTickTime = 0.5f;

    private float m_time;
    private float m_duration;
    private float m_damageTime;
    private float m_damageAmount;

    public override PrimaryAttribute primaryAttr {
        get {
            return PrimaryAttribute.Poison;
        }
    }

    protected override void OnPlay(Stone stone, int value) {
        m_time = 0f;
        m_duration = stone.duration;
        m_damageTime = 0f;
        // With damage 30, duration 5 and tick 0.5, this gives 10 ticks of 3 each.
        m_damageAmount = stone.damage / (stone.duration / damageTickTime);
    }

    protected override void OnUpdate() {
        m_time += UnityEngine.Time.deltaTime;
        m_damageTime += UnityEngine.Time.deltaTime;
        if (m_damageTime >= damageTickTime) {
            // Subtracts rather than zeroing, so leftover frame time carries into the next tick.
            // Only one tick is applied per frame.
            m_damageTime -= damageTickTime;
            playScore.SetDamage(m_damageAmount);
        }
        if (m_time >= m_duration) {
            Stop();
        }
    }
}
