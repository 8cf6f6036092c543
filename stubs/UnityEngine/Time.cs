// Stand-in for UnityEngine.Time (engine not available here): the frame clock that EngineLoop advances; the
// real-time clock is the unscaled frame clock too, so stepped runs are repeatable.
namespace UnityEngine
{
	public static class Time
	{
		internal static float s_LevelLoadTime;

		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;

		public static float realtimeSinceStartup
		{
			get { return unscaledTime; }
		}

		public static float timeSinceLevelLoad
		{
			get { return time - s_LevelLoadTime; }
		}

		public static float fixedTime
		{
			get { return time; }
		}
	}
}
