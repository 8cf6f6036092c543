/*
 * Each frame adds that frame's scaled instantaneous rate and counts it. Once enough time passes,
 * the averaged rate goes to spriteText and its colour is updated.
 */
using UnityEngine;

public class UIFPS : MonoBehaviour
{
    enum State
    {
        Good,
        Normal,
        Bad
    }
    public UISpriteNumberText spriteText;
    public float updateInterval = 0.5f;
    float m_accum;
    int m_frames;
    float m_time;
    State m_state = State.Normal;

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        m_accum += Time.timeScale / Time.deltaTime;
        ++m_frames;
        m_time += Time.deltaTime;
        if (m_time >= updateInterval)
        {
            if (m_frames > 0)
            {
                float fValue = m_accum / m_frames;
                // The average is stored times ten, so 59.63 shows as 596. Values outside 0 to
                // 9999, such as rates of 1000 or more, leave the previous number on screen.
                int v = Mathf.FloorToInt(fValue * 10);
                if (v >= 0 && v < 10000)
                {      
                    spriteText.value = v;
                }
                // A rate of exactly 30 meets the first test, so it counts as Good.
                var s = fValue >= 30 ? State.Good : ((fValue <= 30 && fValue > 10) ? State.Normal : State.Bad);
                // The colour is written only on a change, so a first window that is Normal keeps
                // the sprite's existing colour.
                if (m_state != s)
                {
                    m_state = s;
                    switch (m_state)
                    {
                        case State.Good:
                            spriteText.color = Color.green;
                            break;
                        case State.Normal:
                            spriteText.color = Color.red;
                            break;
                        case State.Bad:
                            spriteText.color = Color.yellow;
                            break;
                    }
                }
                m_accum = 0;
                m_frames = 0;
            }
            // Subtracting rather than zeroing carries any overshoot into the next window.
            m_time -= updateInterval;
        }
    }
}
