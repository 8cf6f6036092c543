// Stand-in for NGUI's TweenColor (NGUI not available here): tweens the color of the widget on its object.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	private UIWidget m_widget;
	private Color m_color = Color.white;

	/// <summary>
	/// The color of the object's widget (kept here when it has none).
	/// </summary>
	public Color value
	{
		get
		{
			UIWidget widget = target;
			return widget != null ? widget.color : m_color;
		}
		set
		{
			m_color = value;
			UIWidget widget = target;
			if (widget != null)
			{
				widget.color = value;
			}
		}
	}

	private UIWidget target
	{
		get
		{
			if (m_widget == null)
			{
				UIWidget[] widgets = GetComponents<UIWidget>();
				m_widget = (widgets != null && widgets.Length > 0) ? widgets[0] : null;
			}
			return m_widget;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}

	/// <summary>
	/// Tweens the object's color from what it is now to the given color; a duration of 0 or less sets it at once.
	/// </summary>
	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
