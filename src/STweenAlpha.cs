/*
 * Lerps the widget's alpha from 'from' to 'to' as player progress t runs from 0 to 1.
 */
using UnityEngine;


public class STweenAlpha : STween
{
	public UIWidget	widget;
	public float	from;
	public float	to;

	void Start()
	{
		widget.alpha = from;
	}

	public override void OnUpdate (float t)
	{
		widget.alpha = Mathf.Lerp(from, to, t);
	}
}
