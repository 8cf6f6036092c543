/*
 * Drives alpha from the tween parameter t, lerping between from and to, on a UIWidget or, if there
 * is none, a SpriteRenderer on the same object. Both components are looked up once, on the first
 * evaluation, and OnActive switches whichever of them was cached.
 */
using UnityEngine;

namespace PriveRen.Tween
{
	/// <summary>
	/// Tween the object's alpha.
	/// </summary>

	public class UITweenAlpha : UITween
	{
		[Range(0f, 1f)] public float from = 1f;
		[Range(0f, 1f)] public float to = 1f;

		bool m_cached = false;
		UIWidget m_widget;
		SpriteRenderer m_spriterenderer;

		void Cache ()
		{
			m_cached = true;
			m_widget = GetComponent<UIWidget>();
			m_spriterenderer = GetComponent<SpriteRenderer>();
		}

		protected override void OnEvaluate(float t)
		{
			if (m_cached == false)
				Cache();

			if (m_widget != null)
			{
				m_widget.alpha = Mathf.Lerp(from, to, t);
			}
			else if (m_spriterenderer != null)
			{
				Color newColor = m_spriterenderer.color;
				newColor.a = Mathf.Lerp(from, to, t);
				m_spriterenderer.color = newColor;
			}
		}

		protected override void OnActive(bool bActive)
		{
			if (m_widget != null)
			{
				m_widget.enabled = bActive;
			}
			else if (m_spriterenderer != null)
			{
				m_spriterenderer.enabled = bActive;
			}
		}
	}
}
