// Stand-in for UnityEngine.AudioSource (engine not available here): plays nothing, but keeps the play position.
// While playing, time = start position + (Time.time - start time) * pitch, worked out when asked; playing ends at the
// clip's length unless loop is set. Output and spectrum data are zeros.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		private const float kDelaySampleRate = 44100f;

		private AudioClip m_clip;
		private float m_volume = 1f;
		private bool m_playing;
		private bool m_paused;
		private float m_position;
		private float m_startTime;
		private float m_oneShotEnd = float.NegativeInfinity;

		public AudioClip clip
		{
			get { return m_clip; }
			set
			{
				if (value != m_clip)
				{
					Stop();
				}
				m_clip = value;
			}
		}

		public float volume
		{
			get { return m_volume; }
			set { m_volume = Mathf.Clamp01(value); }
		}

		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;

		public bool isPlaying
		{
			get
			{
				Refresh();
				return (m_playing && !m_paused) || Time.time < m_oneShotEnd;
			}
		}

		// Seconds into the clip.
		public float time
		{
			get
			{
				Refresh();
				return Position();
			}
			set
			{
				if (m_clip == null)
				{
					return;
				}
				m_position = Mathf.Clamp(value, 0f, m_clip.length);
				m_startTime = Time.time;
			}
		}

		public int timeSamples
		{
			get { return m_clip != null ? (int)(time * m_clip.frequency) : 0; }
			set
			{
				if (m_clip != null && m_clip.frequency > 0)
				{
					time = (float)value / m_clip.frequency;
				}
			}
		}

		public void Play()
		{
			PlayDelayed(0f);
		}

		// delay in samples of a 44.1 kHz output, as Unity counts it.
		public void Play(ulong delay)
		{
			PlayDelayed(delay / kDelaySampleRate);
		}

		// Playing restarts from the beginning, resumes a pause, or starts a stopped source at the time set on it.
		public void PlayDelayed(float delay)
		{
			if (m_clip == null)
			{
				return;
			}
			Refresh();
			if (m_playing && m_paused)
			{
				m_paused = false;
				m_startTime = Time.time + delay;
				return;
			}
			if (m_playing)
			{
				m_position = 0f;
			}
			m_playing = true;
			m_paused = false;
			m_startTime = Time.time + delay;
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null && pitch > 0f)
			{
				m_oneShotEnd = Mathf.Max(m_oneShotEnd, Time.time + clip.length / pitch);
			}
		}

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
			m_position = 0f;
			m_oneShotEnd = float.NegativeInfinity;
		}

		public void Pause()
		{
			Refresh();
			if (m_playing && !m_paused)
			{
				m_position = Position();
				m_paused = true;
			}
		}

		public void UnPause()
		{
			if (m_playing && m_paused)
			{
				m_paused = false;
				m_startTime = Time.time;
			}
		}

		public void GetOutputData(float[] samples, int channel)
		{
			System.Array.Clear(samples, 0, samples.Length);
		}

		public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
		{
			System.Array.Clear(samples, 0, samples.Length);
		}

		private float Position()
		{
			if (!m_playing || m_paused)
			{
				return m_position;
			}
			return m_position + Mathf.Max(0f, Time.time - m_startTime) * pitch;
		}

		// Wraps a looping clip, or ends a clip that has played to its end.
		private void Refresh()
		{
			if (!m_playing || m_paused || m_clip == null || Time.time < m_startTime)
			{
				return;
			}
			float length = m_clip.length;
			float position = Position();
			if (position < length)
			{
				return;
			}
			if (loop && length > 0f)
			{
				m_position = position % length;
				m_startTime = Time.time;
			}
			else
			{
				m_playing = false;
				m_position = 0f;
			}
		}
	}
}
