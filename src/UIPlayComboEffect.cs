/*
 * Shows the combo number with a short scale pop. Each SetCombo restarts the timer, and Update
 * scales from `from` toward `to` along animationCurve for duration seconds, then disables itself.
 */
using UnityEngine;

public class UIPlayComboEffect : MonoBehaviour {

	public UISpriteNumber comboNumber;
	public AnimationCurve animationCurve;

	private Transform		m_cachedTR;
	private float			m_curTime;

	public Vector3 from = Vector3.one;
	public Vector3 to = new Vector3(1.4f, 1.4f, 1.0f);
	public float duration = 0.1f;
	
	private void Start ()
	{
		m_cachedTR = transform;
		SetCombo (0);
	}
	
	public void Init()
	{
		SetCombo (0);
	}

	private void Update()
	{
		if(m_curTime < duration)
		{
			m_curTime += Time.deltaTime;
			m_cachedTR.localScale = Vector3.Lerp(from, to, animationCurve.Evaluate(m_curTime / duration));
		}
		else
		{
			enabled = false;
		}
	}
	
	public void SetCombo(int combo)
	{
		comboNumber.value = combo;
		m_curTime = 0;
		// A zero combo still sets the number but plays no pop, because Update stays off.
		enabled = combo > 0;
	}
}
