/*
 * Lerps this object's local position between from and to as progress t runs from 0 to 1.
 */
using UnityEngine;


public class STweenPosition : STween
{
	public Vector3	from;
	public Vector3	to;
	
	Transform	m_transform;
	
	void Start()
	{
		m_transform = transform;
		m_transform.localPosition = from;
	}

	public override void OnUpdate (float t)
	{
		m_transform.localPosition = Vector3.Lerp(from, to, t);
	}
}
