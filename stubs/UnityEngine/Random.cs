// Stand-in for UnityEngine.Random (engine not available here): one seeded generator for the main thread.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static System.Random s_random = new System.Random();
		private static int s_seed;

		public static int seed
		{
			get { return s_seed; }
			set { InitState(value); }
		}

		public static void InitState(int seed)
		{
			s_seed = seed;
			s_random = new System.Random(seed);
		}

		// Float range: both ends included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// Int range: max excluded (min is returned when max <= min).
		public static int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			return s_random.Next(min, max);
		}

		public static float value
		{
			get { return (float)(s_random.Next(0, 16777217) / 16777216.0); }
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do
				{
					v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				}
				while (v.sqrMagnitude > 1f);
				return v;
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				Vector2 v;
				do
				{
					v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
				}
				while (v.sqrMagnitude > 1f);
				return v;
			}
		}
	}
}
