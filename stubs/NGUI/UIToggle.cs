// Stand-in for NGUI's UIToggle (NGUI not available here): an on/off state in an optional group of which one is on, shown by its
// mark; onChange runs with current set.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	private static readonly List<UIToggle> s_list = new List<UIToggle>();

	public static UIToggle current;

	/// <summary>
	/// Toggles of the same non-zero group turn each other off.
	/// </summary>
	public int group = 0;
	public bool startsActive = false;
	public bool instantTween = false;
	/// <summary>
	/// Its mark: seen (alpha 1) while it is on, not seen (alpha 0) while off.
	/// </summary>
	public UIWidget activeSprite;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	private bool m_isActive;
	private bool m_started;

	/// <summary>
	/// Setting it runs Set(value, true), except that a toggle of a group is not turned off this way (as a click on it
	/// does nothing).
	/// </summary>
	public bool value
	{
		get { return m_started ? m_isActive : startsActive; }
		set
		{
			if (group == 0 || value || !m_started)
			{
				Set(value, true);
			}
		}
	}

	private void OnEnable()
	{
		s_list.Add(this);
	}

	private void OnDisable()
	{
		s_list.Remove(this);
	}

	/// <summary>
	/// Takes the startsActive state, running onChange when it is on.
	/// </summary>
	private void Start()
	{
		if (m_started)
		{
			return;
		}
		m_started = true;
		m_isActive = false;
		if (activeSprite != null)
		{
			activeSprite.alpha = 0f;
		}
		if (startsActive)
		{
			Set(true, true);
		}
	}

	private void OnClick()
	{
		if (enabled)
		{
			value = !value;
		}
	}

	/// <summary>
	/// Before Start it only sets the starting state. Afterwards a change turns the other enabled toggles of the group
	/// off (first, each running its own onChange when notify is set), then runs this toggle's onChange with current set.
	/// </summary>
	public void Set(bool state, bool notify)
	{
		if (!m_started)
		{
			startsActive = state;
			return;
		}
		if (m_isActive == state)
		{
			return;
		}
		if (state && group != 0)
		{
			foreach (UIToggle other in s_list.ToArray())
			{
				if (other != this && other.group == group && other.m_started && other.m_isActive)
				{
					other.Set(false, notify);
				}
			}
		}
		m_isActive = state;
		if (activeSprite != null)
		{
			activeSprite.alpha = state ? 1f : 0f;
		}
		if (notify)
		{
			UIToggle before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}
}
