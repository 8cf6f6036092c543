// Stand-in for UnityEngine.WaitForEndOfFrame (engine not available here): resumes after LateUpdate.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
