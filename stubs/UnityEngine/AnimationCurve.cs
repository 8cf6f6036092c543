// Stand-in for UnityEngine.AnimationCurve (engine not available here): cubic Hermite keys, clamped outside its range.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		private readonly List<Keyframe> m_keys = new List<Keyframe>();

		public AnimationCurve()
		{
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return m_keys.ToArray(); }
			set
			{
				m_keys.Clear();
				if (value != null)
				{
					m_keys.AddRange(value);
					m_keys.Sort((a, b) => a.time.CompareTo(b.time));
				}
			}
		}

		public int length
		{
			get { return m_keys.Count; }
		}

		public Keyframe this[int index]
		{
			get { return m_keys[index]; }
		}

		public int AddKey(float time, float value)
		{
			return AddKey(new Keyframe(time, value));
		}

		public int AddKey(Keyframe key)
		{
			int index = 0;
			while (index < m_keys.Count && m_keys[index].time < key.time)
			{
				index++;
			}
			if (index < m_keys.Count && m_keys[index].time == key.time)
			{
				return -1;
			}
			m_keys.Insert(index, key);
			return index;
		}

		/// <summary>
		/// Unity also honours the curve's pre- and post-wrap modes and weighted tangents; this stub
		/// has neither and always does plain Hermite interpolation.
		/// </summary>
		public float Evaluate(float time)
		{
			int count = m_keys.Count;
			if (count == 0)
			{
				return 0f;
			}
			if (count == 1 || time <= m_keys[0].time)
			{
				return m_keys[0].value;
			}
			if (time >= m_keys[count - 1].time)
			{
				return m_keys[count - 1].value;
			}
			int i = 1;
			while (m_keys[i].time < time)
			{
				i++;
			}
			Keyframe k0 = m_keys[i - 1];
			Keyframe k1 = m_keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float m0 = k0.outTangent * dt;
			float m1 = k1.inTangent * dt;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
		}
	}
}
