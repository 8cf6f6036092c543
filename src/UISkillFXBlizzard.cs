/*
 * Ice bursts fire at random moments in the last stretch of the skill's duration. Each burst shakes
 * the camera, plays its particle and sound, and applies part of the stone's damage. Play also
 * lowers and locks the note speed mode, and OnStop restores and unlocks it. In the Burst state
 * Update fires the scheduled bursts, then stops the looping particles once all have fired and the
 * duration has passed. In the Stopping state it waits for every particle to finish before calling
 * Stop.
 */
using UnityEngine;
using System.Collections.Generic;
using PriveRen;

public class UISkillFXBlizzard : UISkillFXBase
{
	[System.Serializable]
	public class IceBurst
	{
		public ParticleSystem particle;
		public Transform transform;
		[HideInInspector]
		public float time;
	}

	public ParticleSystem[] particles;
	public AudioClip effectSound;
	public IceBurst[] iceBurst;
	public float shakeAmout = 15;
	public float decreaseFactor = 0.5f;
	
	private enum State
	{
		None,
		Burst,
		Stopping,
	}
	/// <summary>
	/// The enum order matters: OnReset uses &gt;= Stopping to tell that the looping particles were
	/// already stopped and must be restarted.
	/// </summary>
	private State m_state = State.None;
	private float m_time = 0;
	private float m_damage = 0;
	private float m_duration = 0;
	private int m_damageIndex = 0;
	private float m_shakeDuration = 0;
	private Transform m_cameraTR;
	private Vector3 m_cameraOriginPos;
	private List<IceBurst> m_iceBurst;

	public override PrimaryAttribute primaryAttr
	{
		get { return PrimaryAttribute.Blizzard; }
	}

	protected override void OnInit()
	{
		m_cameraTR = UICamera.mainCamera.transform;
		m_cameraOriginPos = m_cameraTR.localPosition;
		// Copied into a list so it can be re-sorted by burst time without reordering the
		// serialized array.
		m_iceBurst = new List<IceBurst>(iceBurst);
	}

	protected override void OnReset()
	{
		for (int i = 0; i < m_iceBurst.Count; i++)
		{
			m_iceBurst[i].particle.Stop();
		}
		if (m_state >= State.Stopping)
		{
			for (int i = 0; i < particles.Length; i++)
			{
				particles[i].Play();
			}
		}
	}

	protected override void OnPlay(Stone stone, int value)
	{
		m_time = 0;
		// Duration is at least 5, so the burst window from duration-5 to duration-1 never starts
		// below zero. Example: duration 8 puts every burst between 3 and 7 seconds.
		m_duration = Mathf.Max(stone.duration, 5);
		// Each burst applies one sixth of the stone damage, however many bursts the list holds.
		m_damage = stone.damage / 6;
		m_damageIndex = 0;
		m_state = State.Burst;
		float startTime = m_duration - 5;
		float endTime = m_duration - 1;
		for (int i = 0; i < m_iceBurst.Count; i++)
		{
			m_iceBurst[i].time = Random.Range(startTime, endTime);
		}
		// Sorted by ascending time so OnUpdate can fire bursts in order using a single index.
		m_iceBurst.Sort((IceBurst o1, IceBurst o2) => { return o1.time.CompareTo(o2.time); });

		SpeedMode mode = UIPlaySceneManager.instance.noteManager.speedMode;
		// Modes above SPEED_10 clamp to SPEED_10, modes above SPEED_EX2 drop one step, and
		// SPEED_EX2 or below stay unchanged.
		if (mode > SpeedMode.SPEED_10) mode = SpeedMode.SPEED_10;
		else if (mode > SpeedMode.SPEED_EX2) mode -= 1;
		UIPlaySceneManager.instance.noteManager.OnChangeShowTime(mode.ToFloat());
		UIPlaySceneManager.instance.noteManager.SetSpeedLock("Blizzard", true);
	}

	protected override void OnStop()
	{
		if (m_shakeDuration > 0)
		{
			m_shakeDuration = 0;
			m_cameraTR.localPosition = m_cameraOriginPos;
		}
		// State None means no run changed the speed, so the speed is restored and unlocked only
		// after a real run.
		if (m_state != State.None)
		{
			UIPlaySceneManager.instance.noteManager.OnChangeShowTime(UIPlaySceneManager.instance.noteManager.speedMode.ToFloat());
			UIPlaySceneManager.instance.noteManager.SetSpeedLock("Blizzard", false);
			m_state = State.None;
		}
	}

	protected override void OnUpdate()
	{
		m_time += Time.deltaTime;
		if (m_shakeDuration > 0)
		{
			UpdateShake();
		}
		switch(m_state)
		{
			case State.Burst:
				if (m_damageIndex < m_iceBurst.Count)
				{
					// At most one burst fires per frame, so bursts due in the same frame go off on
					// consecutive frames.
					if (m_time >= m_iceBurst[m_damageIndex].time)
					{
						m_shakeDuration = 0.2f;
						m_iceBurst[m_damageIndex].particle.Play();
						playScore.SetDamage(m_damage);
						m_audio.PlayOneShot(effectSound);
						++m_damageIndex;
						if (Me.gameOption.vibration) Handheld.Vibrate();
					}
				}
				else if (m_time >= m_duration)
				{
					for (int i = 0; i < particles.Length; i++)
					{
						particles[i].Stop();
					}
					m_state = State.Stopping;
				}
				break;
			case State.Stopping:
				for (int i = 0; i < particles.Length; i++)
				{
					// Returning early keeps the effect alive until every particle has finished;
					// the shake was already updated this frame.
					if (particles[i].isPlaying) return;
				}
				for (int i = 0; i < m_iceBurst.Count; i++)
				{
					if (m_iceBurst[i].particle.isPlaying) return;
				}
				Stop();
				break;
		}
	}

	private void UpdateShake()
	{
		m_cameraTR.localPosition = m_cameraOriginPos + Random.insideUnitSphere * shakeAmout;
		m_shakeDuration -= Time.deltaTime * decreaseFactor;
		if (m_shakeDuration <= 0)
		{
			m_shakeDuration = 0;
			m_cameraTR.localPosition = m_cameraOriginPos;
		}
	}
}
