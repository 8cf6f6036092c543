/*
 * Runs a set of STween components over time. PlayForward or PlayReverse resets the clock and
 * enables the component. Update then pushes curve-eased progress to every tweener each frame. Once
 * the duration is reached, the next Update disables the component and fires the completion
 * callback.
 */
using UnityEngine;


public class STweenPlayer : MonoBehaviour
{
	public STween[]	tweeners;

	public float	openDuration = 0.4f;
	public float	closeDuration = 0.2f;

	public AnimationCurve	animationCurve = new AnimationCurve(	new Keyframe(0, 0, 0, 1),
																	new Keyframe(1, 1, 1, 0));
	
	System.Action	m_onComplete = null;
	
	enum State { None, Forward, Reverse }
	State	m_state = State.None;
	float	m_curTime = 0;
	float	m_duration = 0;
	
	// Update is called once per frame
	void Update()
	{
		if(m_state == State.None)
		{
			this.enabled = false;
			if(m_onComplete != null)
			{
				// The callback is cleared before it is invoked, so it can start a new play and
				// install its own callback.
				System.Action onComplete = m_onComplete;
				m_onComplete = null;
				onComplete();
			}
			return;
		}

		m_curTime += Time.deltaTime;
		// Reverse uses 1 - elapsed/duration, so t runs from 1 to 0; for example, at 0.1s of a 0.2s
		// close the curve is evaluated at 0.5.
		float t = animationCurve.Evaluate((m_state == State.Forward)? m_curTime / m_duration : 1f - m_curTime / m_duration);
		for(int i=0; i<tweeners.Length; i++)
			tweeners[i].OnUpdate(t);

		if(m_curTime >= m_duration)
			m_state = State.None;
	}

	public void PlayForward()
	{
		PlayForward(null);
	}

	public void PlayForward(System.Action onComplete)
	{
		m_state = State.Forward;
		m_onComplete = onComplete;
		m_curTime = 0;
		m_duration = openDuration;
		enabled = true;
	}

	public void PlayReverse(System.Action onComplete)
	{
		m_state = State.Reverse;
		m_onComplete = onComplete;
		m_curTime = 0;
		m_duration = closeDuration;
		enabled = true;
	}
}
