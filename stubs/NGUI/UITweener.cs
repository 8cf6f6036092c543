// Stand-in for NGUI's UITweener (NGUI not available here): runs a 0..1 factor over frame time in Update, samples it into the subclass, and runs onFinished at the end.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	/// <summary>
	/// The tween whose onFinished is running.
	/// </summary>
	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	private bool m_started;
	private float m_delayLeft;
	private float m_factor;
	private float m_sign = 1f;

	/// <summary>
	/// Where the tween is, 0 to 1.
	/// </summary>
	public float tweenFactor
	{
		get { return m_factor; }
	}

	/// <summary>
	/// Factor per second, negative while playing in reverse.
	/// </summary>
	private float amountPerDelta
	{
		get { return (duration > 0f ? 1f / duration : 1000f) * m_sign; }
	}

	protected virtual void OnDisable()
	{
		m_started = false;
	}

	/// <summary>
	/// After the delay, moves the factor by the frame's time (unscaled when ignoreTimeScale); Once stops at either
	/// end, samples it as finished, runs onFinished with current set, and disables the tween unless a callback
	/// played it on.
	/// </summary>
	protected virtual void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!m_started)
		{
			m_started = true;
			m_delayLeft = delay;
		}
		if (m_delayLeft > 0f)
		{
			m_delayLeft -= delta;
			if (m_delayLeft > 0f)
			{
				return;
			}
			delta = -m_delayLeft;
			m_delayLeft = 0f;
		}

		m_factor += amountPerDelta * delta;
		if (style == Style.Loop)
		{
			if (m_factor > 1f || m_factor < 0f)
			{
				m_factor -= Mathf.Floor(m_factor);
			}
		}
		else if (style == Style.PingPong)
		{
			if (m_factor > 1f)
			{
				m_factor = 1f - (m_factor - Mathf.Floor(m_factor));
				m_sign = -m_sign;
			}
			else if (m_factor < 0f)
			{
				m_factor = -m_factor;
				m_factor -= Mathf.Floor(m_factor);
				m_sign = -m_sign;
			}
		}

		if (style == Style.Once && (duration == 0f || m_factor > 1f || m_factor < 0f))
		{
			m_factor = Mathf.Clamp01(m_factor);
			Sample(m_factor, true);
			UITweener before = current;
			current = this;
			EventDelegate.Execute(onFinished);
			current = before;
			if (duration == 0f || (m_factor == 1f && m_sign > 0f) || (m_factor == 0f && m_sign < 0f))
			{
				enabled = false;
			}
		}
		else
		{
			Sample(m_factor, false);
		}
	}

	public void SetOnFinished(EventDelegate.Callback del)
	{
		EventDelegate.Set(onFinished, del);
	}

	public void AddOnFinished(EventDelegate.Callback del)
	{
		EventDelegate.Add(onFinished, del);
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	/// <summary>
	/// Enables the tween in that direction from where it is; it shows its current factor at once.
	/// </summary>
	public void Play(bool forward)
	{
		m_sign = forward ? 1f : -1f;
		if (!enabled)
		{
			enabled = true;
			m_started = false;
		}
		Sample(m_factor, false);
	}

	/// <summary>
	/// Back to the start of the current direction (0 forward, 1 reverse), the delay to come again.
	/// </summary>
	public void ResetToBeginning()
	{
		m_started = false;
		m_factor = m_sign < 0f ? 1f : 0f;
		Sample(m_factor, false);
	}

	/// <summary>
	/// Shapes the factor by the method and the curve and applies it.
	/// </summary>
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		switch (method)
		{
			case Method.EaseIn:
				val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
				break;
			case Method.EaseOut:
				val = Mathf.Sin(0.5f * Mathf.PI * val);
				break;
			case Method.EaseInOut:
				val = val * val * (3f - 2f * val);
				break;
		}
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>
	/// The tween of that type on the object (added when missing), set to run once forward over the duration.
	/// </summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T[] found = go.GetComponents<T>();
		T comp = (found != null && found.Length > 0) ? found[0] : go.AddComponent<T>();
		comp.m_started = false;
		comp.duration = duration;
		comp.m_factor = 0f;
		comp.m_sign = 1f;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}
}
