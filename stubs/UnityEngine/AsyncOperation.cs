// Stand-in for UnityEngine.AsyncOperation (engine not available here): a load that completes on a later frame.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;
		private bool m_AllowSceneActivation = true;

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			get { return m_IsDone ? 1f : m_Progress; }
		}

		public int priority { get; set; }

		public bool allowSceneActivation
		{
			get { return m_AllowSceneActivation; }
			set { m_AllowSceneActivation = value; }
		}

		internal void Complete()
		{
			m_IsDone = true;
			m_Progress = 1f;
		}
	}
}
