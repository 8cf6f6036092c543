/*
 * Forwards press, drag, scroll and pan input from a music item to the UIScrollView above target,
 * and centers target when clicked.
 */
using UnityEngine;

public class UICampaignMusicDrag : MonoBehaviour {

	public Transform target;
	private UIScrollView m_scrollView;
	private bool m_pressed = false;

	void Start()
	{
		m_scrollView = NGUITools.FindInParents<UIScrollView>(target);
	}

	/// <summary>
	/// Releases a press still in progress so the scroll view does not stay pressed after this
	/// object is disabled.
	/// </summary>
	void OnDisable ()
	{
		if (m_pressed)
		{
			m_scrollView.Press(false);
			m_pressed = false;
		}
	}

	void OnClick ()
	{
		if (gameObject.activeSelf && m_scrollView.centerOnChild != null)
		{
			m_scrollView.centerOnChild.CenterOn(target);
		}
	}

	void OnPress (bool pressed)
	{
		if (gameObject.activeSelf)
		{
			m_pressed = pressed;
			m_scrollView.Press(pressed);
		}
	}

	void OnDrag (Vector2 delta)
	{
		if (gameObject.activeSelf)
		{
			m_scrollView.Drag();
		}
	}

	void OnScroll (float delta)
	{
		if (gameObject.activeSelf)
		{
			m_scrollView.Scroll(delta);
		}
	}

	public void OnPan (Vector2 delta)
	{
		if (gameObject.activeSelf)
		{
			m_scrollView.OnPan(delta);
		}
	}
}
