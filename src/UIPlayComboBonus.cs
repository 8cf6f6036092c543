/*
 * Pops up a combo count that scales and fades over time. SetComboBonus resets the clock and
 * starting values and shows the object; Update advances the clock, drives each effect inside its
 * own window, and hides the object once the later effect ends.
 */
using UnityEngine;

public class UIPlayComboBonus : MonoBehaviour
{
	[System.Serializable]
	public class ScaleEffect
	{
		public AnimationCurve animationCurve;

		public Vector3 from;

		public Vector3 to;

		public float duration;

		public float delay;
	}

	[System.Serializable]
	public class AlphaEffect
	{
		public AnimationCurve animationCurve;

		public float from;

		public float to;

		public float duration;

		public float delay;
	}

	public UISpriteNumberText spriteText;

	public ScaleEffect scaleEffect;

	public AlphaEffect alphaEffect;

	private float m_curTime;

	private float m_endTime;

	private Transform m_cachedTR;

	private void Update()
	{
		m_curTime += Time.deltaTime;
		if (m_curTime < m_endTime)
		{
			// Each effect runs only while delay <= time < delay + duration, so a zero duration is
			// never evaluated and never divides by zero; the curve input climbs from 0 toward 1.
			if (m_curTime < scaleEffect.delay + scaleEffect.duration && m_curTime >= scaleEffect.delay)
			{
				m_cachedTR.localScale = Vector3.Lerp(scaleEffect.from, scaleEffect.to, scaleEffect.animationCurve.Evaluate((m_curTime - scaleEffect.delay) / scaleEffect.duration));
			}
			if (m_curTime < alphaEffect.delay + alphaEffect.duration && m_curTime >= alphaEffect.delay)
			{
				spriteText.alpha = Mathf.Lerp(alphaEffect.from, alphaEffect.to, alphaEffect.animationCurve.Evaluate((m_curTime - alphaEffect.delay) / alphaEffect.duration));
			}
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}

	public void Init()
	{
		base.gameObject.SetActive(false);
	}

	public void SetComboBonus(int combo)
	{
		if (m_cachedTR == null)
		{
			m_cachedTR = base.transform;
			// Worked out only on the first call: a scale effect ending at 0.1 + 0.3 and an alpha
			// effect ending at 0 + 0.5 give an end time of 0.5 seconds.
			m_endTime = Mathf.Max(scaleEffect.delay + scaleEffect.duration, alphaEffect.delay + alphaEffect.duration);
		}
		m_cachedTR.localScale = scaleEffect.from;
		spriteText.value = combo;
		spriteText.alpha = alphaEffect.from;
		m_curTime = 0f;
		base.gameObject.SetActive(true);
	}
}
