// Stand-in for UnityEngine.AudioType (engine not available here).
namespace UnityEngine
{
	public enum AudioType
	{
		UNKNOWN = 0,
		ACC = 1,
		AIFF = 2,
		MPEG = 13,
		OGGVORBIS = 14,
		WAV = 20
	}
}
