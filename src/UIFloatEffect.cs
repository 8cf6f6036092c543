/*
 * Animates a label counting from 0 up to a target float. Setting value restarts from zero and
 * enables Update. Each frame, Update adds the full difference times deltaTime, so a change takes
 * about one second, stepping at least 3 and clamping at the target. initValue shows a value
 * without animating.
 */
using UnityEngine;

[RequireComponent (typeof(UILabel))]
public class UIFloatEffect : MonoBehaviour
{
	UILabel m_label;
	float	m_current = 0;
	float	m_target = 0;
	float	m_diff = 0;
	const float multiply = 1f;

	public string format = "{0:F2}%";

	public float value
	{
		get { return m_target; }

		set
		{
			m_current = 0;
			m_target = value;
			m_diff = m_target - m_current;
			enabled = true;
		}
	}

	public float initValue
	{
		set
		{
			m_current = m_target = value;
			m_diff = 0;
			if(m_label != null)
				m_label.text = string.Format(format, m_current);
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
			// A zero target snaps straight to 0 and stops.
			if(m_target == 0)
			{
				m_current = m_target;
				m_label.text = string.Format(format, m_current);
				enabled = false;
				return;
			}

			float plus = m_diff * (multiply) * Time.deltaTime;

			if(m_diff > 0)
			{
				// The minimum step of 3 means small targets finish in one frame; for example, a
				// target of 1.5 overshoots and clamps to 1.5.
				m_current += (Mathf.Abs(plus) < 3f)? 3f : plus;
				if(m_current > m_target)
					m_current = m_target;
			}
			else
			{
				m_current += (Mathf.Abs(plus) < 3f)? -3f : plus;
				if(m_current < m_target)
					m_current = m_target;
			}

			m_label.text = string.Format(format, m_current);
		}
		else
		{
			m_diff = 0;
			enabled = false;
		}
	}

	public void SetNone()
	{
		m_current = m_target = m_diff = 0;
		m_label.text = "-";
		enabled = false;
	}
}
