// Stand-in for UnityEngine.SceneManagement.Scene (engine not available here): a built scene's name and index.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal string m_Name;
		internal int m_BuildIndex;

		public string name
		{
			get { return m_Name; }
		}

		public int buildIndex
		{
			get { return m_BuildIndex; }
		}

		public bool isLoaded
		{
			get { return m_Name != null && m_Name == EngineLoop.activeScene; }
		}

		public bool IsValid()
		{
			return m_Name != null;
		}
	}
}
