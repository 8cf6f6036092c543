// Stand-in for UnityEngine.Coroutine (engine not available here): a running coroutine, awaitable by another;
// EngineLoop steps it.
using System.Collections;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator m_Routine;
		internal MonoBehaviour m_Owner;
		internal string m_MethodName;
		internal Coroutine m_Parent;
		internal object m_Wait;
		internal float m_WaitUntil;
		internal int m_Frame;
		internal bool m_Done;

		internal Coroutine()
		{
		}
	}
}
