/*
 * Scales the object locally by lerping between from and to at t; both default to one, which leaves
 * the scale unchanged until they are set.
 */
using UnityEngine;

namespace PriveRen.Tween
{
	public class UITweenScale : UITween
	{
		Transform m_cachedTR;

		public Vector3 from = Vector3.one;
		public Vector3 to = Vector3.one;

		void Awake()
		{
			m_cachedTR = transform;
		}

		protected override void OnEvaluate(float t)
		{
			m_cachedTR = m_cachedTR ?? transform;
			m_cachedTR.localScale = Vector3.Lerp(from, to, t);
		}
	}
}
