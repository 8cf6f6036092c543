// Stand-in for UnityEngine.ParticleSystem (engine not available here): keeps its settings and play state, draws nothing.
// Placeholder systems don't loop and last main.duration (1 s) after Play, so code waiting for the end goes on; one set to
// play on awake (main.playOnAwake, off for a blank one unless its content sets it) plays as its object is shown.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private bool m_playing;
		private bool m_paused;
		private float m_startTime;
		private float m_duration = 1f;
		private bool m_loop;
		private bool m_playOnAwake;
		private MinMaxCurve m_startDelay;
		private MinMaxCurve m_startSize = 1f;
		private MinMaxCurve m_startLifetime = 1f;

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		public bool isPlaying
		{
			get
			{
				if (m_playing && !m_paused && !m_loop && Time.time - m_startTime >= m_startDelay.constant + m_duration)
				{
					m_playing = false;
				}
				return m_playing && !m_paused;
			}
		}

		public bool isPaused
		{
			get { return m_playing && m_paused; }
		}

		public bool isStopped
		{
			get { return !isPlaying && !m_paused; }
		}

		public int particleCount
		{
			get { return 0; }
		}

		private void OnEnable()
		{
			if (m_playOnAwake)
			{
				Play();
			}
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			if (!m_paused || !m_playing)
			{
				m_startTime = Time.time;
			}
			m_playing = true;
			m_paused = false;
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			m_playing = false;
			m_paused = false;
		}

		public void Pause()
		{
			Pause(true);
		}

		public void Pause(bool withChildren)
		{
			if (m_playing)
			{
				m_paused = true;
			}
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool withChildren)
		{
		}

		public void Emit(int count)
		{
		}

		public struct MinMaxCurve
		{
			public float constant;

			public MinMaxCurve(float constant)
			{
				this.constant = constant;
			}

			public static implicit operator MinMaxCurve(float constant)
			{
				return new MinMaxCurve(constant);
			}
		}

		public struct MainModule
		{
			private readonly ParticleSystem m_system;

			internal MainModule(ParticleSystem system)
			{
				m_system = system;
			}

			public float duration
			{
				get { return m_system.m_duration; }
				set { m_system.m_duration = value; }
			}

			public bool loop
			{
				get { return m_system.m_loop; }
				set { m_system.m_loop = value; }
			}

			public bool playOnAwake
			{
				get { return m_system.m_playOnAwake; }
				set { m_system.m_playOnAwake = value; }
			}

			public MinMaxCurve startDelay
			{
				get { return m_system.m_startDelay; }
				set { m_system.m_startDelay = value; }
			}

			public MinMaxCurve startSize
			{
				get { return m_system.m_startSize; }
				set { m_system.m_startSize = value; }
			}

			public MinMaxCurve startLifetime
			{
				get { return m_system.m_startLifetime; }
				set { m_system.m_startLifetime = value; }
			}
		}
	}
}
