/*
 * Eases the slider toward the last target with SmoothDamp; setting 0 or less resets it at once.
 * Once the target reaches 1, velocity is forced to the peak seen so far, at least 0.67, and the
 * thumb is hidden when full.
 */
using UnityEngine;

[AddComponentMenu("MIDALIX/UI LoadingBar")]
public class UILoadingBar : UISlider
{
	float	m_velocity = 0;
	float	m_target = 0;
	float	m_maxVec = 0;
	
	float	m_smoothTime = 1.0f;
	
	public new float value
	{
		get
		{
			return base.value;
		}
		set
		{
			if(value > 0)
			{
				m_target = value;
			}
			else
			{
				base.value = m_target = 0; 
			}
		}
	}
	
	protected void Update()
	{
		if(base.value < 1)
		{			
			base.value = Mathf.SmoothDamp(base.value, m_target, ref m_velocity, m_smoothTime);
			
			if(m_target >= 1)
			{
				m_velocity = Mathf.Max(m_maxVec, 0.67f);
			}
			else
			{
				m_maxVec = Mathf.Max(m_maxVec, m_velocity);
			}
			
			if(base.value >= 1)
			{
				base.value = 1f;
				if(thumb != null)
					thumb.gameObject.SetActive(false);
			}
		}
		base.Update();
	}
}
