// Stand-in for NGUI's UIProgressBar (NGUI not available here): a 0..1 value, optionally in steps, that runs onChange when it changes
// while the bar is shown.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;
	public Transform thumb;

	[SerializeField] private float mValue = 1f;

	/// <summary>
	/// 0 to 1.
	/// </summary>
	public float value
	{
		get { return mValue; }
		set
		{
			float before = mValue;
			mValue = Mathf.Clamp01(value);
			if (before != mValue && current == null && isActiveAndEnabled)
			{
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}

	protected void Update()
	{
	}
}
