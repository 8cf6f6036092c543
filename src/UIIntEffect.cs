/*
 * Animates an integer label toward a target, optionally reporting each shown value and completion
 * through callbacks. value restarts the count from 0, changeValue continues from the current
 * number, and initValue jumps with no animation. Update steps by the difference times deltaTime,
 * so a change takes about one second, moving at least 3 per frame and clamping at the target.
 * onComplete runs once and is then cleared.
 */
using UnityEngine;

[RequireComponent (typeof(UILabel))]
public class UIIntEffect : MonoBehaviour
{
	UILabel m_label;
	int	m_current = 0;
	int	m_target = 0;
	int	m_diff = 0;
	const float multiply = 1f;

	System.Action<int> m_onUpdate = null;
	System.Action m_onComplete = null;

	public string format = "{0:N0}";

	public int value
	{
		get { return m_target; }

		set
		{
			m_current = 0;
			m_target = value;
			m_diff = m_target - m_current;
			// A zero target finishes here, firing onComplete directly because Update is disabled.
			if(m_diff == 0)
			{
				m_current = m_target;

				if(m_label != null)
					m_label.text = string.Format(format, m_current);

				enabled = false;
				if(m_onComplete != null)
				{
					m_onComplete();
					m_onComplete = null;
				}
			}
			else
			{
				enabled = true;
			}
		}
	}

	public int initValue
	{
		set
		{
			m_current = m_target = value;
			m_diff = 0;
			if(m_label != null)
				m_label.text = string.Format(format, m_current);
			enabled = false;
		}
	}
	
	/// <summary>
	/// Unlike value, this keeps m_current, so the count continues from the number shown.
	/// </summary>
	public int changeValue
	{
		set
		{
			m_target = value;
			m_diff = m_target - m_current;
			enabled = true;
		}
	}
	
	// Use this for initialization
	void Awake()
	{
		m_label = GetComponent<UILabel>();
		if(m_target == 0)
		{
			m_current = m_diff = 0;
			enabled = false;
		}
		m_label.text = string.Format(format, m_current);
	}
	
	// Update is called once per frame
	void Update()
	{
		if(m_current != m_target)
		{
			// A zero target set through changeValue snaps to 0 instead of stepping, still
			// reporting and completing.
			if(m_target == 0)
			{
				m_current = m_target;
				m_label.text = string.Format(format, m_current);
				if(m_onUpdate != null)
					m_onUpdate(m_current);
				m_diff = 0;
				enabled = false;
				if(m_onComplete != null)
				{
					m_onComplete();
					m_onComplete = null;
				}
				return;
			}
			
			// The cast truncates; for example, a diff of 1000 at 0.016s gives 16, while a diff of
			// 100 gives 1, so the minimum of 3 applies.
			int plus = (int)(m_diff * (multiply) * Time.deltaTime);
			
			if(m_diff > 0)
			{
				m_current += (Mathf.Abs(plus) < 3)? 3 : plus;
				if(m_current > m_target)
					m_current = m_target;
			}
			else
			{
				m_current += (Mathf.Abs(plus) < 3)? -3 : plus;
				if(m_current < m_target)
					m_current = m_target;
			}
			
			m_label.text = string.Format(format, m_current);

			if(m_onUpdate != null)
				m_onUpdate(m_current);
		}
		else
		{
			// Reached when the target is met or was already equal, so onComplete fires on the
			// frame after the last step.
			m_diff = 0;
			enabled = false;
			if(m_onComplete != null)
			{
				m_onComplete();
				m_onComplete = null;
			}
		}
	}

	public void SetValue( int newValue, System.Action<int> onUpdate, System.Action onComplete )
	{
		m_onUpdate = onUpdate;
		m_onComplete = onComplete;
		value = newValue;
	}

	public void ChangeValue( int newValue, System.Action<int> onUpdate, System.Action onComplete )
	{
		m_onUpdate = onUpdate;
		m_onComplete = onComplete;
		changeValue = newValue;
	}

	public void SetNone()
	{
		m_current = m_target = m_diff = 0;
		m_label.text = "-";
		enabled = false;
	}
}
