// Stand-in for UnityEngine.Handheld (engine not available here): counts vibrations, plays no movie.
namespace UnityEngine
{
	public static class Handheld
	{
		public static int vibrateCount { get; private set; }

		public static void Vibrate()
		{
			vibrateCount++;
		}

		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			Debug.Log("Handheld.PlayFullScreenMovie: " + path);
			return true;
		}
	}
}
