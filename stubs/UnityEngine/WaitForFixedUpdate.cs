// Stand-in for UnityEngine.WaitForFixedUpdate (engine not available here): resumes next frame.
namespace UnityEngine
{
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}
}
