/*
 * Shows the current and maximum HP numbers, fading them out after a change and blinking them red
 * while HP is low. SetHP decides whether to show the label, and Update runs either the blink or
 * the fade. SetShow shows or hides the numbers, the center renderer and the component itself
 * together.
 */
using UnityEngine;

public class UIPlayHPLabel : MonoBehaviour
{
    public float duration = 2f;
    public UISpriteNumber textCurHP;
    public SpriteRenderer centerRenderer;
    public UISpriteNumber textMaxHP;

    private float m_curHP;
    private float m_maxHP;
    private float m_showTime;

    private Color m_colWarning = Color.red;
    private Color m_colNormal = Color.white;

    private bool m_isWarning;

    void Start()
    {
        // The label is hidden at start unless SetHP has already set a positive maximum.
        if(m_maxHP <= 0f)
        {
            SetShow(false);
        }
    }

    public void SetHP(float value, float curHP, float maxHP)
    {
        if (m_curHP != curHP)
        {
            // value is the HP fraction. At or below 0.2 the label enters warning and is shown.
            // Above 0.2 it is shown only on a drop, on reaching full HP or on leaving warning, and
            // each of these restarts the 2 second timer.
            if(value <= 0.2f)
            {
                m_isWarning = true;
                textCurHP.value = (int)curHP;

                if(!enabled)
                {
                    SetShow(true);
                }
            }
            else
            {
                if (curHP < m_curHP || value >= 1f || m_isWarning)
                {
                    textCurHP.value = (int)curHP;
                    if (enabled)
                    {
                        // When the label is already showing, only the hold time restarts.
                        m_showTime = 2f;
                    }
                    else
                    {
                        SetShow(true);
                    }
                }
                m_isWarning = false;
            }
            m_curHP = curHP;
        }

        if(m_maxHP != maxHP)
        {
            m_maxHP = maxHP;
            textMaxHP.value = (int)maxHP;
        }
    }

    private void SetShow(bool bShow)
    {
        // Resetting to 2 seconds gives one second at full alpha, then a one second fade in Update.
        m_showTime = 2f;

        textCurHP.gameObject.SetActive(bShow);
        textMaxHP.gameObject.SetActive(bShow);
        centerRenderer.enabled = bShow;

        enabled = bShow;
    }

    void Update()
    {
        if(m_isWarning)
        {
            // Alpha rises and falls between 0 and 1 once per second, and the label stays shown
            // until SetHP clears the warning.
            m_colWarning.a = Mathf.PingPong(Time.time * 2f, 1f);

            textCurHP.color = m_colWarning;
            textMaxHP.color = m_colWarning;
            centerRenderer.color = m_colWarning;
        }
        else if(m_showTime > 0f)
        {
            m_showTime -= Time.deltaTime;

            if(m_showTime <= 1f)
            {
                m_colNormal.a = m_showTime;
                textCurHP.color = m_colNormal;
                textMaxHP.color = m_colNormal;
                centerRenderer.color = m_colNormal;
            }
            else if(m_colNormal.a < 1f || centerRenderer.color != m_colNormal)
            {
                m_colNormal.a = 1f;
                textCurHP.color = m_colNormal;
                textMaxHP.color = m_colNormal;
                centerRenderer.color = m_colNormal;
            }
        }
        else
        {
            SetShow(false);
        }
    }
}
