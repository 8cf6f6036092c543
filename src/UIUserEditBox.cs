/*
 * Fades the alpha of its widgets from from to to along animationCurve over duration seconds, then
 * jumps back and repeats; enabling restarts the cycle.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIUserEditBox : MonoBehaviour
{
	[Range(0.1f, 10f)]
	public float	duration = 1f;
	[Range(0f, 1f)]
	public float	from = 0f;
	[Range(0f, 1f)]
	public float	to = 1f;
	
	public AnimationCurve	animationCurve = new AnimationCurve
		(
			new Keyframe(0, 0, 0, 1),
			new Keyframe(1, 1, 1, 0)
		);
	
	public UIWidget[] targets;
	
	private List<UIWidget> m_targets = new List<UIWidget>();
	private float m_time = 0f;
	
	private void Awake()
	{
		m_targets.AddRange(targets);
	}
	
	private void OnEnable()
	{
		m_time = 0f;
	}

	private void Update()
	{
		// With duration 1 and m_time 0.5, alpha is the curve value at 0.5, mapped between from and
		// to.
		float v = Mathf.Lerp(from, to, animationCurve.Evaluate(m_time / duration));
		
		for (int i = 0; i < m_targets.Count; ++i)
		{
			m_targets[i].alpha = v;
		}
		
		m_time += Time.deltaTime;
		
		if (m_time > duration)
		{
			m_time = 0f;
		}
	}
	
	public void Add(UIWidget widget)
	{
		if( !m_targets.Contains( widget ) )
			m_targets.Add( widget );
	}
	
	public void Remove(UIWidget widget)
	{
		m_targets.Remove( widget );
	}
}
