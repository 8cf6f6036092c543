/*
 * Two-state button that swaps or fades between a normal and an active widget, with optional
 * radio-style groups. Enabled instances register in the static list. Switching one on in a nonzero
 * group turns the others in that group off through Set. Each real state change is reported through
 * the static onToggle. After Start, Set animates with coroutines when the object is active in the
 * hierarchy and switches instantly otherwise.
 */
using UnityEngine;
using System.Collections;
using System;

public class UIToggleButton : MonoBehaviour
{
	/// <summary>
	/// Holds only enabled buttons, since OnEnable adds and OnDisable removes; group exclusion never
	/// touches disabled ones.
	/// </summary>
	public static BetterList<UIToggleButton> list = new BetterList<UIToggleButton>();

	public static Action<UIToggleButton, bool> onToggle;

	public int group;		// if not zero, act on independence.
	public bool overlap;	// if true, not change normal widget alpha when toggle.

	public UIWidget normalWidget;
	public UIWidget activeWidget; // may null: if normal button.

	public bool startsActive;

	public float duration = 0.2f;
	
	public Color normal = Color.white;
	public Color disable = Color.white;

	public AudioClip sound;

	private bool m_Started;
	private bool m_IsDisable;

	private bool m_IsActive = true;
	private bool m_isClick;

	public bool value
	{
		get { return m_Started ? m_IsActive : startsActive; }
		set
		{
			if(!m_Started)
			{
				startsActive = value;
			}
			else if(group == 0 || value || !m_Started)
			{
				Set(value);
			}
		}
	}

	public bool isDisable
	{
		get { return m_IsDisable; }
		set
		{
			m_IsDisable = value;

			// Disabling forces the off state, tints normalWidget and dims its child widgets to 0.3
			// alpha. Re-enabling restores color and alpha but not the earlier on state.
			if(value)
				Set(false);

			normalWidget.color = value ? disable : normal;
			
			UIWidget[] widgets = normalWidget.GetComponentsInChildren<UIWidget>();

			for(int i=0; i<widgets.Length; ++i)
			{
				if(widgets[i] != normalWidget)
					widgets[i].alpha = value ? 0.3f : 1f;
			}
		}
	}

	void OnEnable() { list.Add(this); }
	
	void OnDisable()
	{
		list.Remove(this);

		// Snaps the widgets to the final state, so an interrupted fade leaves no widget partly
		// transparent.
		normalWidget.gameObject.SetActive(overlap || !m_IsActive);

		if(overlap || !m_IsActive)
			normalWidget.alpha = 1f;

		if(activeWidget == null)
			return;

		activeWidget.gameObject.SetActive(m_IsActive);

		if(m_IsActive)
			activeWidget.alpha = 1f;
	}

	public void Start()
	{
		if(m_Started)
			return;

		// m_IsActive is first set to the opposite so that Set's change check passes, and the
		// initial state is applied and reported.
		m_IsActive = !startsActive;
		m_Started = true;
		Set(startsActive);
	}

	void OnClick()
	{
		if(enabled && !m_IsDisable)
		{
			// Marks the change as user-driven, so Set plays the sound only for clicks, not for
			// changes made from code.
			m_isClick = true;

			value = !value;

			m_isClick = false;
		}
	}

	public void Set (bool state)
	{
		if(!m_Started)
		{
			m_IsActive = state;
			startsActive = state;
			normalWidget.gameObject.SetActive(overlap || !state);
			activeWidget.gameObject.SetActive(state);
		}
		else if(m_IsActive != state)
		{
			if(group != 0 && state)
			{
				int i = 0;
				int imax = list.size;
				
				// If a callback during the scan enables or disables buttons, the list size changes
				// and the scan restarts from 0.
				while(i < imax)
				{
					UIToggleButton tb = list[i];
					
					if(tb != this && tb.group == group)
					{
						tb.Set(false);
					}
					
					if(list.size != imax)
					{
						imax = list.size;
						i = 0;
					}
					else
					{
						++i;
					}
				}
			}

			m_IsActive = state;

			if(m_IsActive)
			{
				if(gameObject.activeInHierarchy)
				{
					StopAllCoroutines();

					// if overlap mode
					if(overlap)
					{
						if(activeWidget.gameObject.activeSelf)
						{
							if(activeWidget.alpha < 1f)
								activeWidget.alpha = 1f;
						}
						else
						{
							StartCoroutine(OverlapTween(activeWidget, true));
						}
					}
					// if replace mode
					else
					{
						// if active widget is alreay active.
						if(activeWidget.gameObject.activeSelf)
						{
							if(normalWidget.gameObject.activeSelf)
								normalWidget.gameObject.SetActive(false);

							if(activeWidget.alpha < 1f)
								activeWidget.alpha = 1f;
						}
						else
						{
							StartCoroutine(ToggleTween(activeWidget, normalWidget));
						}
					}
				}
				// if in active gameObject.
				else
				{
					// An inactive object cannot run coroutines, so the end state is applied
					// instantly.
					normalWidget.gameObject.SetActive(overlap || false);
					activeWidget.gameObject.SetActive(true);
					activeWidget.alpha = 1f;
				}

				if(m_isClick && sound != null)  NGUITools.PlaySound(sound);
			}
			else
			{
				if(gameObject.activeInHierarchy)
				{
					StopAllCoroutines();

					// if overlap mode
					if(overlap)
					{
						if(activeWidget.gameObject.activeSelf)
						{
							StartCoroutine(OverlapTween(activeWidget, false));
						}
					}
					// if replace mode
					else
					{
						if(normalWidget.gameObject.activeSelf)
						{
							if(activeWidget.gameObject.activeSelf)
								activeWidget.gameObject.SetActive(false);

							if(normalWidget.alpha < 1f)
								normalWidget.alpha = 1f;
						}
						else
						{
							StartCoroutine(ToggleTween(normalWidget, activeWidget));
						}
					}
				}
				else
				{
					activeWidget.gameObject.SetActive(overlap || false);
					normalWidget.gameObject.SetActive(true);					
					normalWidget.alpha = 1f;
				}
			}

			if(onToggle != null)
				onToggle(this, m_IsActive);
		}
	}

	IEnumerator OverlapTween(UIWidget w, bool show)
	{
		if(show)
		{
			w.alpha = 0f;
			w.gameObject.SetActive(true);

			float t = 0f;

			// Lerp clamps t/duration past 1 on the last frame. The check after the loop covers a
			// zero duration, where the loop never runs.
			while(t < duration)
			{
				t += Time.deltaTime;
				w.alpha = Mathf.Lerp(0f, 1f, t/duration);
				yield return null;
			}

			if(w.alpha < 1f)
				w.alpha = 1f;
		}
		else
		{
			float t = 0f;
			
			while(t < duration)
			{
				t += Time.deltaTime;
				w.alpha = Mathf.Lerp(1f, 0f, t/duration);
				yield return null;
			}		

			w.gameObject.SetActive(false);
		}
	}

	IEnumerator ToggleTween(UIWidget open, UIWidget close)
	{
		open.alpha = 0f;
		open.gameObject.SetActive(true);

		float t = 0f;
		float a = 0f;
		
		// With duration 0.2 and 0.05 s frames, the open/close alphas go 0.25/0.75, 0.5/0.5,
		// 0.75/0.25, 1/0, and then close is hidden.
		while(t < duration)
		{
			t += Time.deltaTime;
			a = Mathf.Lerp(0f, 1f, t/duration);
			
			open.alpha = a;
			close.alpha = 1f-a;

			yield return null;
		}

		close.gameObject.SetActive(false);

		if(open.alpha < 1f)
			open.alpha = 1f;
	}
}
