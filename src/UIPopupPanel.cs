/*
 * Base of the popups. OpenTween grows the panel into view (a short scale tween) and then runs the
 * given callback; CloseTween shrinks it and deactivates it, so the panel's own OnDisable does the
 * closing work. isClosing is true from CloseTween until the panel is gone, and popups ignore their
 * buttons meanwhile. Subclasses call these from their OnEnable and close buttons.
 */
using System;
using UnityEngine;
using PriveRen.Tween;

public class UIPopupPanel : MonoBehaviour
{
	private const float TweenTime = 0.15f;
	private const float TweenFromScale = 0.8f;

	private UITweenScale m_tween;
	private Vector3 m_scale = Vector3.one;
	private bool m_isClosing;

	public bool isClosing
	{
		get { return m_isClosing; }
	}

	/// <summary>
	/// Shows the panel growing from slightly small to its size; onComplete runs when it is there.
	/// </summary>
	protected void OpenTween(Action onComplete = null)
	{
		m_isClosing = false;
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}

		UITweenScale tween = GetTween();
		tween.isBackward = false;
		tween.Play(onComplete);
	}

	/// <summary>
	/// Shrinks the panel and then deactivates it; a panel already hidden is just deactivated.
	/// </summary>
	protected void CloseTween()
	{
		if (m_isClosing)
		{
			return;
		}

		if (!gameObject.activeInHierarchy)
		{
			gameObject.SetActive(false);
			return;
		}

		m_isClosing = true;
		UITweenScale tween = GetTween();
		tween.isBackward = true;
		tween.Play(() =>
		{
			gameObject.SetActive(false);
			transform.localScale = m_scale;
			m_isClosing = false;
		});
	}

	private UITweenScale GetTween()
	{
		if (m_tween == null)
		{
			m_scale = transform.localScale;
			m_tween = gameObject.AddComponent<UITweenScale>();
			m_tween.from = m_scale * TweenFromScale;
			m_tween.to = m_scale;
			m_tween.duration = TweenTime;
		}
		return m_tween;
	}
}
