/*
 * Holds a sound id and a volume kept within 0 to 1; setting 1.5 stores 1.
 */
using UnityEngine;

namespace PriveRen
{
	/// <summary>
	/// Sound.
	/// </summary>
	public class Sound
	{
		public int id { get; private set; }
		private float m_volume = 1.0f;

		public Sound(int soundId) {
			id = soundId;
		}

		public float volume {
			get {
				return m_volume;
			}
			set {
				m_volume = Mathf.Clamp(value, 0, 1);
			}
		}
	}
}
