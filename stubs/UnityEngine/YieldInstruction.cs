// Stand-in for UnityEngine.YieldInstruction (engine not available here): base of what a coroutine may wait on.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
