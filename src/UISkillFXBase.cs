/*
 * Base for skill effects kept on a child object that Play shows and Stop hides, with activeSelf
 * acting as the running flag. Play and Stop also report the effect's primary or secondary
 * attribute to a shared static PlayScore, so score-side skill state follows what is on screen.
 * Subclasses fill in the On… hooks, and Update forwards to OnUpdate only while not paused. Init
 * caches the AudioSource that subclass hooks use through m_audio, so it runs before Play.
 */
using UnityEngine;
using PriveRen;

public abstract class UISkillFXBase : MonoBehaviour
{
	/// <summary>
	/// Shared by every effect instance; while it is null, Play and Stop skip all score updates.
	/// </summary>
	private static PlayScore s_playSocre = null;
	private static Vector2 s_screenSize = Vector2.one;
	private bool m_pause = false;
	private bool m_pauseSound = false;
	protected AudioSource m_audio = null;

	public static void OnPlayScore(PlayScore playScore)
	{
		s_playSocre = playScore;
	}

	public static void SetScreenSize(Vector2 size)
	{
		s_screenSize = size;
	}

	protected PlayScore playScore
	{
		get { return s_playSocre; }
	}

	public virtual PrimaryAttribute primaryAttr
	{
		get { return PrimaryAttribute.None; }
	}

	public virtual SecondaryAttribute secondaryAttr
	{
		get { return SecondaryAttribute.None; }
	}

	public bool isActive
	{
		get { return gameObject.activeSelf; }
	}

	public Vector2 screenSize
	{
		get { return s_screenSize; }
	}

	/// <summary>
	/// Uses the primary attribute when set, otherwise the secondary; an effect with neither counts
	/// as non-self, so a Dispel stops it.
	/// </summary>
	public bool isSelfSkill
	{
		get
		{
			if (primaryAttr != PrimaryAttribute.None) return primaryAttr.IsSelf();
			else if (secondaryAttr != SecondaryAttribute.None) return secondaryAttr.IsSelf();
			else return false;
		}
	}

	public void Init()
	{
		m_pause = false;
		m_pauseSound = false;
		m_audio = GetComponent<AudioSource>();
		OnInit();
	}

	/// <summary>
	/// A running effect is restarted in place through OnReset instead of being re-activated. Either
	/// way the skill is reported active with the new value before OnPlay runs.
	/// </summary>
	public void Play(Stone stone, int value)
	{
		m_pause = false;
		m_pauseSound = false;
		if (isActive)
		{
			OnReset();
		}
		else
		{
			gameObject.SetActive(true);
		}
		if (s_playSocre != null)
		{
			if (primaryAttr != PrimaryAttribute.None) s_playSocre.ActivePrimarySkill(primaryAttr, value);
			if (secondaryAttr != SecondaryAttribute.None) s_playSocre.ActiveSecondarySkill(secondaryAttr, value);
		}
		OnPlay(stone, value);
	}

	/// <summary>
	/// Only effects with no primary attribute and a passive secondary one get past these checks;
	/// any other effect returns without changing state.
	/// </summary>
	public void Play(int value)
	{
		if (primaryAttr != PrimaryAttribute.None) return;
		if (secondaryAttr == SecondaryAttribute.None || !secondaryAttr.IsPassive()) return;

		m_pause = false;
		m_pauseSound = false;
		if (isActive)
		{
			OnReset();
		}
		else
		{
			gameObject.SetActive(true);
		}
		if (s_playSocre != null)
		{
			s_playSocre.ActiveSecondarySkill(secondaryAttr, value);
		}
		OnPlay(value);
	}

	/// <summary>
	/// On an inactive effect this only clears the pause flags, so repeated calls are harmless.
	/// OnStop runs before deactivation, while the object is still live.
	/// </summary>
	public void Stop()
	{
		m_pause = false;
		m_pauseSound = false;
		if (isActive)
		{
			OnStop();
			if (s_playSocre != null)
			{
				if (primaryAttr != PrimaryAttribute.None) s_playSocre.DeacivePrimarySkill(primaryAttr);
				if (secondaryAttr != SecondaryAttribute.None) s_playSocre.DeactiveSecondarySkill(secondaryAttr);
			}
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// When the app comes back, audio that Pause silenced is paused again, so it stays silent until
	/// Resume.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus) Pause();
		else if (m_pauseSound) m_audio.Pause();
	}

	/// <summary>
	/// m_pause makes repeated calls do nothing. Sound is flagged only when a clip exists, so Resume
	/// touches the audio only in that case.
	/// </summary>
	public void Pause()
	{
		if (!m_pause)
		{
			m_pause = true;
			if (m_audio != null && m_audio.clip != null)
			{
				m_pauseSound = true;
				m_audio.Pause();
			}
			OnPause();
		}
	}

	public void Resume()
	{
		if (m_pause)
		{
			m_pause = false;
			if (m_pauseSound)
			{
				m_audio.Play();
				m_pauseSound = false;
			}
			OnResume();
		}
	}

	void Update()
	{
		if (m_pause) return;
		OnUpdate();
	}

	protected virtual void OnInit() {}
	protected virtual void OnPlay(Stone stone, int value) {}
	protected virtual void OnPlay(int value) {}
	protected virtual void OnStop() {}
	protected virtual void OnReset() {}
	protected virtual void OnUpdate() {}
	protected virtual void OnPause() {}
	protected virtual void OnResume() {}
}
