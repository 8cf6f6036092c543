/*
 * Keeps a double in memory shifted by a random offset from 11 to 99, picked once per run when the
 * type is first used. Every conversion and operator removes the offset, applies the change and
 * adds the offset back, so stored values only make sense within the same run.
 */
using System;
using UnityEngine;

namespace PriveRen.Security
{
	public struct SecurityDouble
	{
		double m_value;

		public SecurityDouble(double x)
		{
			m_value = x + s_magic;
		}

		static int s_magic;
		static SecurityDouble()
		{
			s_magic = UnityEngine.Random.Range(11, 100);
		}

		public int ToInt()
		{
			// Adding 0.5 before flooring rounds the value: 2.5 with offset 40 is stored as 42.5,
			// becomes 43, and returns 3.
			return (int)Math.Floor(m_value + 0.5) - s_magic;
		}

		public static implicit operator SecurityDouble(double x)
		{
			return new SecurityDouble(x);
		}

		public static implicit operator double(SecurityDouble x)
		{
			return x.m_value - s_magic;
		}

		public static SecurityDouble operator +(SecurityDouble x, int y)
		{
			return new SecurityDouble(x.m_value - s_magic + y);
		}
		
		public static SecurityDouble operator -(SecurityDouble x, int y)
		{
			return new SecurityDouble(x.m_value - s_magic - y);
		}

		public static implicit operator int(SecurityDouble x)
		{
			return (int)Math.Floor(x.m_value + 0.5) - s_magic;
		}
	}
}
