/*
 * Uses the same scheme as SecurityDouble for float, with its own offset from 11 to 99 picked once
 * per run.
 */
using System;
using UnityEngine;

namespace PriveRen.Security
{
	public struct SecurityFloat
	{
		float m_value;

		public SecurityFloat(float x)
		{
			// The sum is rounded to float precision, so a value read back can differ from the
			// input in its last bits.
			m_value = x + s_magic;
		}

		static int s_magic;

		static SecurityFloat()
		{
			s_magic = UnityEngine.Random.Range(11, 100);
		}

		public static implicit operator SecurityFloat(float x)
		{
			return new SecurityFloat(x);
		}

		public static implicit operator float(SecurityFloat x)
		{
			return x.m_value - s_magic;
		}

		public static SecurityFloat operator +(SecurityFloat x, int y)
		{
			return new SecurityFloat(x.m_value - s_magic + y);
		}

		public static SecurityFloat operator -(SecurityFloat x, int y)
		{
			return new SecurityFloat(x.m_value - s_magic - y);
		}

		public static implicit operator int(SecurityFloat x)
		{
			return Mathf.FloorToInt(x.m_value + 0.5f) - s_magic;
		}
	}
}
