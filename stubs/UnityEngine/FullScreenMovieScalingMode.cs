// Stand-in for UnityEngine.FullScreenMovieScalingMode (engine not available here).
namespace UnityEngine
{
	public enum FullScreenMovieScalingMode
	{
		None = 0,
		AspectFit = 1,
		AspectFill = 2,
		Fill = 3
	}
}
