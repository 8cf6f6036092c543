// Stand-in for UnityEngine.AudioDataLoadState (engine not available here).
namespace UnityEngine
{
	public enum AudioDataLoadState
	{
		Unloaded = 0,
		Loading = 1,
		Loaded = 2,
		Failed = 3
	}
}
