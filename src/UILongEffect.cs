/*
 * Counts a UILabel's number up or down toward a target over about one second, formatting each step
 * with format. Setting value restarts the count from zero and enables the component. Update then
 * moves m_current by a per-frame step derived from m_diff and reports it through the optional
 * update callback. On reaching the target it disables itself and fires the completion callback
 * once. initValue and SetNone set the label at once, without counting.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UILongEffect : MonoBehaviour
{
    /// <summary>
    /// Scales the speed. The step per frame is m_diff × multiply × deltaTime, so with 1 the whole
    /// distance takes about one second.
    /// </summary>
    private const float multiply = 1f;
    
    private UILabel m_label;

    private long m_current;
    private long m_target;
    /// <summary>
    /// Full distance from the start to the target, fixed when counting begins; it sets the step
    /// size, not the remaining gap.
    /// </summary>
    private long m_diff;

    private System.Action<long> m_onUpdate;
    private System.Action m_onComplete;

    public string format = "{0:N0}";

    public long value
    {
        get
        {
            return m_target;
        }

        set
        {
            // Every new target counts from zero, not from the number currently shown.
            m_current = 0;
            m_target = value;
            m_diff = m_target - m_current;
            enabled = true;
        }
    }

    public long initValue
    {
        set
        {
            m_current = m_target = value;
            m_diff = 0;
            if (m_label != null)
            {
                m_label.text = string.Format(format, m_current);
            }
        }
    }

    void Awake()
    {
        m_label = GetComponent<UILabel>();
        
        // When no nonzero target was set before Awake, the component stays off and just shows the
        // current number.
        if (m_target == 0)
        {
            m_current = m_diff = 0;
            enabled = false;
        }

        m_label.text = string.Format(format, m_current);
    }

	void Update ()
	{
	    if (m_current != m_target)
	    {
            if (m_target == 0)
            {
                m_current = m_target;
                m_label.text = string.Format(format, m_current);
                enabled = false;
                return;
            }

            // Example: target 1000 at deltaTime 0.016 gives add 16, so about 63 frames. Target 100
            // gives (long)1.6 = 1, which is raised below to the minimum step of 3, so 34 frames.
            var add = (long)(m_diff * multiply * Time.deltaTime); 
			if (m_diff > 0)
			{
				m_current += Mathf.Abs(add) < 3 ?  3 : add; 
				// Clamps so the last step lands exactly on the target.
				if (m_current > m_target) m_current = m_target;
			}
			else
			{
                m_current += Mathf.Abs(add) < 3 ? -3 : add; 
                if (m_current < m_target) m_current = m_target; 
            }
            m_label.text = string.Format(format, m_current);

            if (m_onUpdate != null)
                m_onUpdate(m_current);
        }
        else
        {
            m_diff = 0;
		    enabled = false;

            if (m_onComplete != null)
            {
                m_onComplete();
                // The callbacks are cleared only when a completion callback was given.
                m_onUpdate = null;
                m_onComplete = null;
            }
		}
	}

    /// <summary>
    /// The int is widened to long. The callbacks are stored after the count restarts and take
    /// effect from the next Update.
    /// </summary>
    public void SetValue(int newValue, System.Action<long> onUpdate, System.Action onComplete)
    {
        value = newValue;
        m_onUpdate = onUpdate;
        m_onComplete = onComplete;
    }

    public void SetNone()
    {
        m_current = m_target = m_diff = 0;
        m_label.text = "-";
        enabled = false;
    }
}
