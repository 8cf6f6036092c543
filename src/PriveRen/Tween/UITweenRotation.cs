/*
 * Rotates the object locally by lerping Euler angles between from and to at t, so a 0 to 360 range
 * turns a full circle.
 */
using UnityEngine;

namespace PriveRen.Tween
{
	public class UITweenRotation : UITween
	{
		Transform m_cachedTR;

		public Vector3 from = Vector3.zero;
		public Vector3 to = Vector3.zero;

		void Awake()
		{
			m_cachedTR = transform;
		}

		protected override void OnEvaluate(float t)
		{
			m_cachedTR = m_cachedTR ?? transform;
			m_cachedTR.localRotation = Quaternion.Euler( Vector3.Lerp(from, to, t) );
		}
	}
}
