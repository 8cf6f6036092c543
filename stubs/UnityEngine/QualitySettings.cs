// Stand-in for UnityEngine.QualitySettings (engine not available here): keeps what is set on it.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}
}
