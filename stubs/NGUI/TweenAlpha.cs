// Stand-in for NGUI's TweenAlpha (NGUI not available here): tweens the alpha of the widget or panel on its object.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	private UIRect m_rect;
	private float m_alpha = 1f;

	/// <summary>
	/// The alpha of the object's widget or panel (kept here when it has neither).
	/// </summary>
	public float value
	{
		get
		{
			UIRect rect = target;
			return rect != null ? rect.alpha : m_alpha;
		}
		set
		{
			m_alpha = value;
			UIRect rect = target;
			if (rect != null)
			{
				rect.alpha = value;
			}
		}
	}

	private UIRect target
	{
		get
		{
			if (m_rect == null)
			{
				UIRect[] rects = GetComponents<UIRect>();
				m_rect = (rects != null && rects.Length > 0) ? rects[0] : null;
			}
			return m_rect;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}
}
