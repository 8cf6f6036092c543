/*
 * Smooths a progress bar toward a target value. The init setter jumps straight to a value and
 * stops the decrease tween. The value setter and Set change the target and enable the component.
 * Update then moves the current value toward the target at one unit per second and disables itself
 * on arrival. Both the value setter and Set play the decrease tween when the new target is below
 * the current value.
 */
using PriveRen.Tween;
using UnityEngine;

public class UISliderEffect : MonoBehaviour
{
    public SpriteProgress           progessHP;
    public UITween                  decreaseTween;
    private float                   m_current;
    private float                   m_target;

    public float init
    {
        set
        {
            // Current and target are made equal so that the next Update has nothing to animate and
            // disables the component.
            m_target = m_current = value;
            progessHP.value = value;
            if (decreaseTween != null && decreaseTween.isPlaying)
            {
                decreaseTween.Stop();
                decreaseTween.SetTweenActive(false);
            }
        }
    }

    public float value
    {
        set
        {
            m_target = value;
            enabled = true;
            // The value setter leaves the tween active after it plays. Set instead deactivates it
            // in the completion callback.
            if (decreaseTween != null && m_target < m_current)
            {
                decreaseTween.SetTweenActive(true);
                decreaseTween.Play();
            }
        }
    }

    void Awake()
    {
        progessHP.value = m_current;
        if(decreaseTween != null)
        {
            decreaseTween.Reset();
            decreaseTween.SetTweenActive(false);
        }
    }

    public void Set(float value)
    {
        m_target = value;
        enabled = true;
        if(decreaseTween != null && m_target < m_current)
        {
            decreaseTween.Play(() =>
            {
                decreaseTween.SetTweenActive(false);
            });
        }
    }

    void Update()
    {
        if (m_current < m_target)
        {
            // At one unit per second, moving from 0.2 to 0.7 takes 0.5 seconds. The value is
            // clamped to the target, so it never overshoots.
            m_current += Time.deltaTime;
            if (m_current >= m_target)
            {
                m_current = m_target;
                progessHP.value = m_current;
                enabled = false;
            }
            else
            {
                progessHP.value = m_current;
            }
        }
        else if (m_current > m_target)
        {
            m_current -= Time.deltaTime;
            if (m_current <= m_target)
            {
                m_current = m_target;
                progessHP.value = m_current;
                enabled = false;
            }
            else
            {
                progessHP.value = m_current;
            }
        }
        else
        {
            // Current already equals target, so the component turns off until a new target is set.
            enabled = false;
        }
    }
}
