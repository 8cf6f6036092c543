/*
 * Cloud effect: a particle system plus cloud sprites that loop on their own, each fading in while
 * drifting, fading out, then respawning at a random offset. Play starts every cloud. Once the
 * stone duration minus the particle lifetime has passed, particle emission stops and each cloud is
 * told to finish its current fade. After that the effect calls Stop as soon as the particle system
 * is no longer playing.
 */
using UnityEngine;
using PriveRen;

public class UISkillFXCloud : UISkillFXBase
{
	[System.Serializable]
	public class Cloud
	{
		public SpriteRenderer sprite;
		private Transform transform;
		private float time = 0;
		private float speed = 0;
		private Vector3 dir = Vector3.zero;
		private Vector3 originPos = Vector3.zero;
		private enum State
		{
			None,
			Wait,
			Start,
			End,
		}
		/// <summary>
		/// The cycle runs as follows: Wait delays while time is negative, Start fades alpha up over
		/// one second, and End fades it down again. After End the cloud respawns into Start, or
		/// hides once Stop was called.
		/// </summary>
		private State state = State.None;
		private float to = 0;
		private bool bStop = false;
		private float depthRatio = 0;

		public void Init()
		{
			transform = sprite.transform;
			originPos = transform.localPosition;
			sprite.enabled = false;
		}
		
		public void Play()
		{
			state = State.Wait;
			bStop = false;
			sprite.enabled = true;
			// Random tint between light grey and white, with alpha 0, so the cloud starts
			// invisible until Start fades it in.
			sprite.color = Color.Lerp(new Color(0.7f, 0.7f, 0.7f, 0), new Color(1f, 1f, 1f, 0), Random.Range(0f, 1f));
		}
		
		public void Update()
		{
			switch (state)
			{
				case State.Wait:
				{
					if (time < 0)
					{
						time += Time.deltaTime;
					}
					else
					{
						state = State.Start;
						transform.localPosition = originPos + Random.insideUnitSphere * 150f;
						speed = Random.Range(0.5f, 1f);
						dir = Random.insideUnitSphere;
						to = Random.Range(0.6f, 1f);
						// A negative time acts as a hidden delay: Mathf.Lerp clamps its factor, so
						// alpha stays 0 until time passes 0, then reaches `to` at time 1. Example:
						// -1.5 keeps the cloud invisible, though moving, for 1.5 s.
						time = Random.Range(-2f, 0f);
						depthRatio = Random.Range(0.3f, 1f);
						// Caps the opacity of the nearest clouds at 0.9.
						if (depthRatio > 0.8f && to > 0.95f) to = 0.9f;
						// Maps depthRatio between UINote.farDepth and one past nearDepth; adding
						// 0.5 before the int cast rounds to the nearest order.
						sprite.sortingOrder = (int)(Mathf.Lerp(UINote.farDepth, UINote.nearDepth + 1, depthRatio) + 0.5f);
					}
					break;
				}
				case State.Start:
				{
					if (time < 1)
					{
						time += Time.deltaTime;
						Color color = sprite.color;
						color.a = Mathf.Lerp(0, to, time);
						sprite.color = color;
						transform.Translate(dir * Time.deltaTime * speed);
						sprite.sortingOrder = (int)(Mathf.Lerp(UINote.farDepth, UINote.nearDepth + 1, depthRatio) + 0.5f);
					}
					else
					{
						state = State.End;
					}
					break;
				}
				case State.End:
				{
					if (time > 0)
					{
						time -= Time.deltaTime;
						Color color = sprite.color;
						color.a = Mathf.Lerp(0, to, time);
						sprite.color = color;
						transform.Translate(dir * Time.deltaTime * speed);
						sprite.sortingOrder = (int)(Mathf.Lerp(UINote.farDepth, UINote.nearDepth + 1, depthRatio) + 0.5f);
					}
					else if (bStop)
					{
						state = State.None;
						sprite.enabled = false;
					}
					else
					{
						state = State.Start;
						transform.localPosition = originPos + Random.insideUnitSphere * 150f;
						// Respawns start at time 0, so unlike the spawn made from Wait there is no
						// hidden delay.
						time = 0;
						speed = Random.Range(0.5f, 1f);
						to = Random.Range(0.6f, 1f);
						dir = Random.insideUnitSphere;
						depthRatio = Random.Range(0.3f, 1f);
						if (depthRatio > 0.8f && to > 0.95f) to = 0.9f;
					}
					break;
				}
			}
		}
		
		public void Stop()
		{
			// Jumps straight to End so the cloud fades out from its current alpha; if time is
			// already at or below zero it hides on the next update.
			bStop = true;
			state = State.End;
		}
	}

	public ParticleSystem particle;
	public Cloud[] cloudItems;

	private float m_time = 0;
	private float m_duration = 0;
	private bool m_playing = false;

	public override PrimaryAttribute primaryAttr
	{
		get { return PrimaryAttribute.Cloud; }
	}

	protected override void OnInit()
	{
		for (int i = 0; i < cloudItems.Length; i++)
		{
			cloudItems[i].Init();
		}
	}

	/// <summary>
	/// Runs when Play hits an effect that is already running; OnPlay then restarts the clouds.
	/// </summary>
	protected override void OnReset()
	{
		particle.Play();
		m_audio.Play();
	}

	protected override void OnPlay(Stone stone, int value)
	{
		m_time = 0;
		// Emission stops early by the particle start lifetime, so the last particles die out near
		// the stone's duration, with at least 1 s kept. Example: duration 6 and lifetime 2 stop
		// emission at 4 s.
		m_duration = Mathf.Max(stone.duration - particle.main.startLifetime.constant, 1);
		m_playing = true;
		for (int i = 0; i < cloudItems.Length; i++)
		{
			cloudItems[i].Play();
		}
	}

	protected override void OnStop()
	{
		m_playing = false;
	}

	protected override void OnUpdate()
	{
		for (int i = 0; i < cloudItems.Length; i++)
		{
			cloudItems[i].Update();
		}
		if (m_playing)
		{
			m_time += Time.deltaTime;
			if (m_time >= m_duration)
			{
				m_playing = false;
				particle.Stop();
				for (int i = 0; i < cloudItems.Length; i++)
				{
					cloudItems[i].Stop();
				}
			}
		}
		else if (!particle.isPlaying)
		{
			Stop();
		}
	}
}
