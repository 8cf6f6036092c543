// Stand-in for UnityEngine.FFTWindow (engine not available here).
namespace UnityEngine
{
	public enum FFTWindow
	{
		Rectangular = 0,
		Triangle = 1,
		Hamming = 2,
		Hanning = 3,
		Blackman = 4,
		BlackmanHarris = 5
	}
}
